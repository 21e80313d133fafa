/*
 * Edits one touch keyboard, shown either as a grid of keys or as a plain article list, and saves
 * it to the server. The constructor builds the whole form once from table markup in a CPanel;
 * other methods reach each cell through the m_pLayout["id"] indexer and switch rows on and off
 * with m_bVisible. OnLoad resets the shared state and fetches the keyboard named by m_iTouchMenu,
 * or starts an empty one when it is null. Touching a key makes it m_pCurrentKey, and
 * OnValueChanged, OnBackColorChanged and the button handlers then write every edit straight onto
 * that key object, with key images kept apart in m_pImages. Submit serialises the grid or the list
 * into an AddTouchKeyboard or UpdateTouchKeyboard packet. Sub-menus are edited in a second window
 * of the same class taken from Instances, which hands the saved keyboard id back through
 * m_iTouchMenu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System.Runtime.InteropServices;

partial class CWndAddTouchMenu : CWindow
{
    /// <summary>
    /// Private, so windows are made only by Instance and Instances, and both cache and reuse them.
    /// Controls are built once here, which is why the per-keyboard state is reset in OnLoad and not
    /// in this constructor.
    /// </summary>
    private CWndAddTouchMenu()
    {
        // bDestroy becomes true on the success path and again after the catch has reported, so the
        // finally block disposes the half-built window only if the reporting inside the catch
        // itself throws.
        bool bDestroy = false;

        try
        {
            //Events
            this.Closed += new System.EventHandler(this.OnWindowClose);
            // OnLoad does the server fetch, so the keyboard is read when the form loads and not
            // when the object is built.
            this.Load += new System.EventHandler(this.OnLoad);
            this.Shown += new System.EventHandler(this.OnShown);
            // OnKeyDown maps F3, F12 and Escape to adding a list article, saving and cancelling.
            this.KeyDown += new KeyEventHandler(this.OnKeyDown);

            //Initialize variables
            m_pImages = new Hashtable();

            //Create controls
            CPanel pShortcuts;

            // Every id in this markup is looked up later through m_pLayout["id"]. Renaming an id
            // here without renaming its lookup breaks that lookup.
            StringBuilder pHtml = new StringBuilder();
            // Outer layout from top to bottom: a settings row, the touch grid row, the list row, a
            // row for the key or list editors, and the status bar.
            pHtml.Append("<table cellpadding=\"0\" cellspacing=\"0\" width=\"100%\" height=\"100%\">");
            pHtml.Append("<tr height=\"*\">");
            pHtml.Append("<td width=\"*\" style=\"padding: 1px\">");
            pHtml.Append("<table cellpadding=\"0\" cellspacing=\"1px\">");
            // The first row is split in two: title, display type and grid size on the left, the
            // two sort buttons on the right.
            pHtml.Append("<tr height=\"87px\">");
            pHtml.Append("<td width=\"380px\">");
            pHtml.Append("<table cellpadding=\"0\" cellspacing=\"1px\">");
            pHtml.Append("<tr height=\"20px\">");
            pHtml.Append("<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "4BD0CDBF", "Naziv")) + "</td>");
            // The cell is left empty here; the constructor later adds m_pTitle into it by this id.
            pHtml.Append("<td width=\"160px\" id=\"pTitle\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("<tr height=\"22px\" id=\"pDisplayTypeContainer\">");
            pHtml.Append("<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "4C82EAFB", "Način prikaza")) + "</td>");
            pHtml.Append("<td width=\"*\" id=\"pDisplayType\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            // OnCheckedChanged hides this row and the column row in list mode, since a list has no
            // grid size.
            pHtml.Append("<tr height=\"21px\" id=\"pRowsContainer\">");
            pHtml.Append("<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "4BD0CDC3", "Št. vrstic")) + "</td>");
            pHtml.Append("<td width=\"40px\" id=\"pRows\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("<tr height=\"21px\" id=\"pColumnsContainer\">");
            pHtml.Append("<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "4BD0CDC7", "Št. stolpcev")) + "</td>");
            pHtml.Append("<td width=\"40px\" id=\"pColumns\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("</table>");
            pHtml.Append("</td>");
            pHtml.Append("<td width=\"*\">");
            pHtml.Append("<table cellpadding=\"0\" cellspacing=\"1px\">");
            // Only the horizontal sort row has a container id, so OnCheckedChanged hides this row,
            // while the vertical sort button below is disabled instead.
            pHtml.Append("<tr height=\"20px\" id=\"pSortHorizontalContainer\">");
            pHtml.Append("<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "4C372219", "Razvrsti po abecedi po stolpcih")) + "</td>");
            pHtml.Append("<td width=\"70px\" id=\"pSortHorizontal\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("<tr height=\"20px\">");
            pHtml.Append("<td width=\"180px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "4C372220", "Razvrsti po abecedi po vrsticah")) + "</td>");
            pHtml.Append("<td width=\"70px\" id=\"pSortVertical\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("</table>");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            // The touch grid and the list grid both start hidden with display: none.
            pHtml.Append("<tr height=\"*\" style=\"display: none\" id=\"pTouchMenuContainer\">");
            pHtml.Append("<td width=\"*\" id=\"pTouchMenu\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            // The list view pairs the 260px article grid with a narrow column holding the delete
            // button.
            pHtml.Append("<tr height=\"*\" style=\"display: none\" id=\"pListDataGridContainer\">");
            pHtml.Append("<td width=\"260px\" id=\"pListDataGrid\">");
            pHtml.Append("</td>");
            pHtml.Append("<td width=\"80px\">");
            pHtml.Append("<table>");
            pHtml.Append("<tr height=\"22px\">");
            pHtml.Append("<td width=\"*\" id=\"pListItemDelete\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("</table>");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            // This row holds the list editor and the key editor side by side, plus the sub-menu
            // image column; OnCheckedChanged and OnSubmit decide which of them is visible.
            pHtml.Append("<tr height=\"130px\">");
            // List settings and key settings start hidden. OnSubmit reveals pKeySettings once a
            // key is picked.
            pHtml.Append("<td width=\"*\" id=\"pListSettings\" style=\"display: none\">");
            pHtml.Append("<table>");
            pHtml.Append("<tr height=\"22px\">");
            pHtml.Append("<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "4C82F8B6", "Dodaj artikel")) + "</td>");
            pHtml.Append("<td width=\"160px\" id=\"pListItemSearch\">");
            pHtml.Append("</td>");
            pHtml.Append("<td width=\"70px\" id=\"pListItemAdd\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("</table>");
            pHtml.Append("</td>");
            // The key editor is a single 480px cell whose inner rows each carry a container id, so
            // OnSubmit can show only the rows that fit the key's type.
            pHtml.Append("<td width=\"480px\" id=\"pKeySettings\" style=\"display: none\">");
            pHtml.Append("<table cellspacing=\"1px\">");
            pHtml.Append("<tr height=\"26px\" id=\"pKeyTypeContainer\">");
            pHtml.Append("<td width=\"100px\" valign=\"middle\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "4BD0CDCE", "Vrsta tipke")) + "</td>");
            pHtml.Append("<td width=\"*\" id=\"pKeyType\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            // The sub-menu row holds the keyboard picker and the buttons to create a new sub-menu
            // or edit the chosen one; OnSubmit shows it only for sub-menu keys.
            pHtml.Append("<tr height=\"21px\" id=\"pKeySubMenuContainer\">");
            pHtml.Append("<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "4BD0CDE1", "Podmenu")) + "</td>");
            pHtml.Append("<td width=\"160px\" id=\"pKeySubMenu\">");
            pHtml.Append("</td>");
            pHtml.Append("<td width=\"90px\" id=\"pKeyAddSubMenu\">");
            pHtml.Append("</td>");
            pHtml.Append("<td width=\"90px\" id=\"pKeyUpdateSubMenu\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            // The article row holds the article search box plus amount, discount and extra
            // discount; OnSubmit shows it only for article keys.
            pHtml.Append("<tr height=\"20px\" id=\"pKeyItemSearchContainer\">");
            pHtml.Append("<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "ITEM", "Artikel")) + "</td>");
            pHtml.Append("<td width=\"200px\" id=\"pKeyItemSearch\">");
            pHtml.Append("</td>");
            pHtml.Append("<td width=\"50px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "4C876A24", "Količina")) + "</td>");
            pHtml.Append("<td width=\"30px\" id=\"pKeyItemAmount\">");
            pHtml.Append("</td>");
            pHtml.Append("<td width=\"50px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "4C876A43", "Popust")) + "</td>");
            pHtml.Append("<td width=\"30px\" id=\"pKeyItemDiscount\">");
            pHtml.Append("</td>");
            // Static percent suffix beside the discount box; it holds no control.
            pHtml.Append("<td width=\"15px\">%</td>");
            pHtml.Append("<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "5126204A", "Dodatni popust")) + "</td>");
            pHtml.Append("<td width=\"30px\" id=\"pKeyItemExtraDiscount\">");
            pHtml.Append("</td>");
            pHtml.Append("<td width=\"15px\">%</td>");
            pHtml.Append("</tr>");
            // Three columns of style options: colours, then bold and font size, then image and
            // hidden caption.
            pHtml.Append("<tr height=\"60px\">");
            pHtml.Append("<td width=\"150px\">");
            pHtml.Append("<table>");
            pHtml.Append("<tr height=\"30px\" id=\"pKeyBackColorContainer\">");
            pHtml.Append("<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "4BD0CDDA", "Barva ozadja")) + "</td>");
            pHtml.Append("<td width=\"40px\" id=\"pKeyBackColor\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("<tr height=\"30px\" id=\"pKeyForeColorContainer\">");
            pHtml.Append("<td width=\"100px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "4BD0CDDD", "Barva pisave")) + "</td>");
            pHtml.Append("<td width=\"40px\" id=\"pKeyForeColor\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("</table>");
            pHtml.Append("</td>");
            pHtml.Append("<td width=\"170px\">");
            pHtml.Append("<table>");
            pHtml.Append("<tr height=\"30px\" id=\"pKeyBoldContainer\">");
            pHtml.Append("<td width=\"130px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "4C691CC2", "Odebeljena pisava")) + "</td>");
            pHtml.Append("<td width=\"40px\" id=\"pKeyBold\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("<tr height=\"30px\" id=\"pKeyFontSizeContainer\">");
            pHtml.Append("<td width=\"130px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "4C691CD4", "Velikost pisave")) + "</td>");
            pHtml.Append("<td width=\"40px\" id=\"pKeyFontSize\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("</table>");
            pHtml.Append("</td>");
            pHtml.Append("<td width=\"170px\">");
            pHtml.Append("<table>");
            pHtml.Append("<tr height=\"30px\" id=\"pKeyImageContainer\">");
            pHtml.Append("<td width=\"130px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "53148E90", "Prikazuj sliko")) + "</td>");
            pHtml.Append("<td width=\"40px\" id=\"pKeyImage\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("<tr height=\"30px\" id=\"pKeyHideTitleContainer\">");
            pHtml.Append("<td width=\"130px\">" + CXml.Escape(CTranslator.Translate("WndAddTouchMenu" + "_" + "53149104", "Skrij napis na tipki")) + "</td>");
            pHtml.Append("<td width=\"40px\" id=\"pKeyHideTitle\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("</table>");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("</table>");
            pHtml.Append("</td>");
            // The submenu image preview and its button start hidden and are shown by OnSubmit only
            // for submenu keys.
            pHtml.Append("<td width=\"100px\" id=\"pKeySetImageSubMenuContainer\" style=\"display: none\">");
            pHtml.Append("<table>");
            pHtml.Append("<tr height=\"100px\">");
            // The gray-bordered cell frames the picture box that the constructor docks into it.
            pHtml.Append("<td width=\"100px\" style=\"border: 1px solid gray\" id=\"pKeySetImageSubMenuPreview\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            // A 1px row used only as a gap between the preview and its button.
            pHtml.Append("<tr height=\"1px\">");
            pHtml.Append("</tr>");
            pHtml.Append("<tr height=\"22px\">");
            pHtml.Append("<td width=\"*\" id=\"pKeySetImageSubMenu\">");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("</table>");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("</table>");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            // The status bar row; the constructor fills its pShortcuts cell with a second panel
            // holding the shortcut buttons.
            pHtml.Append("<tr height=\"30px\" id=\"pStatus\">");
            pHtml.Append("<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">");
            pHtml.Append("<table bgcolor=\"#808080\">");
            pHtml.Append("<tr height=\"*\">");
            pHtml.Append("<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\">");
            pHtml.Append("");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("</table>");
            pHtml.Append("</td>");
            pHtml.Append("</tr>");
            pHtml.Append("</table>");

            //Layout
            m_pLayout = new CPanel();
            // The markup is parsed here, so every m_pLayout["id"] lookup below depends on this
            // call having run first.
            m_pLayout.Initialize(pHtml.ToString());
            this.Controls.Add(m_pLayout);

            //Shortcut indicator
            pShortcuts = new CPanel();
            // Splits the status bar into a stretching left cell for the cancel shortcut and a
            // fixed 200px right cell for the confirm shortcut.
            pShortcuts.Initialize("<table bgcolor=\"#808080\">" +
                "<tr height=\"*\">" +
                "<td width=\"*\" id=\"pShortcutsLeft\">" +
                "" +
                "</td>" +
                "<td width=\"200px\" id=\"pShortcutsRight\">" +
                "" +
                "</td>" +
                "</tr>" +
                "</table>");
            // The second panel goes into the status bar cell; its own ids are looked up on
            // pShortcuts, not on m_pLayout.
            m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

            // The left cell gets a default left-to-right flow panel that fills it.
            FlowLayoutPanel pShortcutsLeft = new FlowLayoutPanel();
            pShortcutsLeft.Dock = DockStyle.Fill;
            pShortcuts["pShortcutsLeft"].Controls.Add(pShortcutsLeft);
            FlowLayoutPanel pShortcutsRight = new FlowLayoutPanel();
            pShortcutsRight.Dock = DockStyle.Fill;
            // RightToLeft keeps the confirm shortcut flush against the right edge.
            pShortcutsRight.FlowDirection = FlowDirection.RightToLeft;
            pShortcuts["pShortcutsRight"].Controls.Add(pShortcutsRight);
            // Escape and F12 are the same keys that OnKeyDown handles, so the status bar labels
            // match the keyboard behaviour.
            AddShortcutButton(pShortcutsLeft, Keys.Escape, CTranslator.Translate("WndAddTouchMenu" + "_" + "CANCELLOWER", "prekliči"));
            AddShortcutButton(pShortcutsRight, Keys.F12, CTranslator.Translate("WndAddTouchMenu" + "_" + "SUBMITLOWER", "potrdi"));

            // Starts as a 0 by 0 grid. Keys are created as CTouchMenu.CKey, which OnSubmit relies
            // on when it casts the touched key.
            m_pTouchMenu = new CTouchScreen(0, 0, typeof(CTouchMenu.CKey));
            // The key is selected on MouseDown, not on click.
            m_pTouchMenu.MouseDown += new CTouchScreen.TouchEventHandler(this.OnSubmit);
            // The grid is sized later by AllocateKeys, called from OnValueChanged when the row or
            // column combo changes.
            m_pLayout["pTouchMenu"].Controls.Add(m_pTouchMenu);

            // The typed constructor makes m_pValue hold a string; Submit reads and trims it.
            m_pTitle = new CTextBox(typeof(string));
            m_pLayout["pTitle"].Controls.Add(m_pTitle);
            // Title edits reach OnValueChanged, but no branch there acts on m_pTitle; the title is
            // read directly in Submit and by a parent window after the dialog closes.
            m_pTitle.ValueChanged += new System.EventHandler(this.OnValueChanged);

            // Both display radio buttons are placed in this one flow panel.
            m_pDisplayType = new FlowLayoutPanel();
            m_pDisplayType.Dock = DockStyle.Fill;
            m_pLayout["pDisplayType"].Controls.Add(m_pDisplayType);

            // OnCheckedChanged reacts to this button and to the list button, and switches the
            // layout between grid and list.
            m_pDisplayTouch = new CRadioButton();
            m_pDisplayTouch.Text = CTranslator.Translate("WndAddTouchMenu" + "_" + "4C82EBDA", "Touch");
            m_pDisplayTouch.AutoSize = true;
            m_pDisplayTouch.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
            m_pDisplayType.Controls.Add(m_pDisplayTouch);

            // Its CheckedChanged goes to the same handler as the touch button.
            m_pDisplayList = new CRadioButton();
            m_pDisplayList.Text = CTranslator.Translate("WndAddTouchMenu" + "_" + "4C82EBF8", "Spisek (samo za TS Mobile)");
            m_pDisplayList.AutoSize = true;
            m_pDisplayList.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
            m_pDisplayType.Controls.Add(m_pDisplayList);

            // Item 0 is the null placeholder and items 1 to 20 carry boxed ints, so m_pValue is
            // either null or an int from 1 to 20.
            m_pRows = new CComboBox();
            m_pLayout["pRows"].Controls.Add(m_pRows);
            // Placeholder with a null value, so "no row count chosen" reads as null. Real choices
            // are 1 to 20.
            m_pRows.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddTouchMenu" + "_" + "4BD0D5C3", "Izberite št. vrstic")));
            for (int i = 0; i < 20; i++)
            {
                // For i = 0 the item gets value 1 and text "1"; for i = 19 it gets value 20 and
                // text "20".
                m_pRows.Items.Add(new CComboBoxItem(i + 1, (i + 1).ToString()));
            }
            // The placeholder is selected before ValueChanged is attached, so building the window
            // does not fire OnValueChanged.
            m_pRows.SelectedIndex = 0;
            m_pRows.ValueChanged += new System.EventHandler(this.OnValueChanged);

            m_pColumns = new CComboBox();
            m_pLayout["pColumns"].Controls.Add(m_pColumns);
            // Same placeholder scheme as the rows: null first, then 1 to 20.
            m_pColumns.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddTouchMenu" + "_" + "4BD0D5C9", "Izberite št. stolpcev")));
            for (int i = 0; i < 20; i++)
            {
                m_pColumns.Items.Add(new CComboBoxItem(i + 1, (i + 1).ToString()));
            }
            // As with the rows, the placeholder is selected before the handler is attached.
            m_pColumns.SelectedIndex = 0;
            m_pColumns.ValueChanged += new System.EventHandler(this.OnValueChanged);

            // Panel holding the three key-type radio buttons.
            m_pKeyType = new FlowLayoutPanel();
            m_pKeyType.Dock = DockStyle.Fill;
            m_pLayout["pKeyType"].Controls.Add(m_pKeyType);

            // Key-type buttons report to both handlers: OnCheckedChanged ignores them, and
            // OnValueChanged resets the key to the type that was checked.
            m_pKeyTypeNone = new CRadioButton();
            m_pKeyTypeNone.Text = CTranslator.Translate("WndAddTouchMenu" + "_" + "4E36AB62", "Prazna tipka");
            m_pKeyTypeNone.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
            m_pKeyTypeNone.ValueChanged += new System.EventHandler(this.OnValueChanged);
            // Fixed widths, unlike the AutoSize display buttons, so the three buttons line up.
            m_pKeyTypeNone.Width = 100;
            m_pKeyType.Controls.Add(m_pKeyTypeNone);

            m_pKeyTypeItem = new CRadioButton();
            m_pKeyTypeItem.Text = CTranslator.Translate("WndAddTouchMenu" + "_" + "4E36AB87", "Artikel");
            m_pKeyTypeItem.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
            m_pKeyTypeItem.ValueChanged += new System.EventHandler(this.OnValueChanged);
            m_pKeyTypeItem.Width = 70;
            m_pKeyType.Controls.Add(m_pKeyTypeItem);

            m_pKeyTypeTouchMenu = new CRadioButton();
            m_pKeyTypeTouchMenu.Text = CTranslator.Translate("WndAddTouchMenu" + "_" + "4E36AB92", "Podmeni");
            m_pKeyTypeTouchMenu.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
            m_pKeyTypeTouchMenu.ValueChanged += new System.EventHandler(this.OnValueChanged);
            m_pKeyTypeTouchMenu.Width = 80;
            m_pKeyType.Controls.Add(m_pKeyTypeTouchMenu);

            // Filled by InitializeSubMenus on each OnLoad; its value is a boxed keyboard id or
            // null for the placeholder.
            m_pKeySubMenu = new CComboBox();
            m_pLayout["pKeySubMenu"].Controls.Add(m_pKeySubMenu);
            m_pKeySubMenu.ValueChanged += new System.EventHandler(this.OnValueChanged);

            // Clicking opens a colour dialog in the EventArgs OnSubmit, and the new BackColor
            // reaches the key through OnBackColorChanged.
            m_pKeyBackColor = new CButton();
            m_pLayout["pKeyBackColor"].Controls.Add(m_pKeyBackColor);
            m_pKeyBackColor.Submit += new System.EventHandler(this.OnSubmit);
            m_pKeyBackColor.BackColorChanged += new System.EventHandler(this.OnBackColorChanged);

            // The foreground swatch also shows its colour as BackColor, and OnBackColorChanged
            // copies that to the key's ForeColor.
            m_pKeyForeColor = new CButton();
            m_pLayout["pKeyForeColor"].Controls.Add(m_pKeyForeColor);
            m_pKeyForeColor.Submit += new System.EventHandler(this.OnSubmit);
            m_pKeyForeColor.BackColorChanged += new System.EventHandler(this.OnBackColorChanged);

            // Toggling bold makes OnValueChanged rebuild the key's font using the current size
            // from m_pKeyFontSize.
            m_pKeyBold = new CCheckBox();
            m_pLayout["pKeyBold"].Controls.Add(m_pKeyBold);
            m_pKeyBold.ValueChanged += new System.EventHandler(this.OnValueChanged);

            // Sets only the key's m_bImage flag; the image data itself is kept in m_pImages and
            // set with the sub-menu image button.
            m_pKeyImage = new CCheckBox();
            m_pLayout["pKeyImage"].Controls.Add(m_pKeyImage);
            m_pKeyImage.ValueChanged += new System.EventHandler(this.OnValueChanged);

            m_pKeyHideTitle = new CCheckBox();
            m_pLayout["pKeyHideTitle"].Controls.Add(m_pKeyHideTitle);
            m_pKeyHideTitle.ValueChanged += new System.EventHandler(this.OnValueChanged);

            m_pKeyFontSize = new CComboBox();
            // Only 7 to 20 points are offered.
            for (int i = 7; i <= 20; i++)
            {
                // Value and text are the same number, for example value 12 with text "12";
                // OnValueChanged and OnLoad use these as pixel sizes, since they build fonts with
                // GraphicsUnit.Pixel.
                m_pKeyFontSize.Items.Add(new CComboBoxItem(i, i.ToString()));
            }
            m_pLayout["pKeyFontSize"].Controls.Add(m_pKeyFontSize);
            m_pKeyFontSize.ValueChanged += new System.EventHandler(this.OnValueChanged);
            
            // Opens an empty child window that creates a new keyboard for the current key to open.
            m_pKeyAddSubMenu = new CButton();
            m_pKeyAddSubMenu.Text = CTranslator.Translate("WndAddTouchMenu" + "_" + "4BBF1E4F", "Dodaj novega");
            m_pLayout["pKeyAddSubMenu"].Controls.Add(m_pKeyAddSubMenu);
            m_pKeyAddSubMenu.Submit += new System.EventHandler(this.OnSubmit);

            // Opens the child window on the keyboard chosen in m_pKeySubMenu; OnSubmit refuses
            // when none is chosen.
            m_pKeyUpdateSubMenu = new CButton();
            m_pKeyUpdateSubMenu.Text = CTranslator.Translate("WndAddTouchMenu" + "_" + "4BBF1E52", "Uredi podmeni");
            m_pLayout["pKeyUpdateSubMenu"].Controls.Add(m_pKeyUpdateSubMenu);
            m_pKeyUpdateSubMenu.Submit += new System.EventHandler(this.OnSubmit);

            m_pKeySetImageSubMenu = new CButton();
            // The caption stays empty until InitializeImage sets it to either add image or delete
            // image.
            m_pKeySetImageSubMenu.Text = null;
            m_pLayout["pKeySetImageSubMenu"].Controls.Add(m_pKeySetImageSubMenu);
            m_pKeySetImageSubMenu.Submit += new System.EventHandler(this.OnSubmit);

            // Shows the 96px thumbnail of the current key's image, or nothing.
            m_pKeySetImageSubMenuPreview = new CPictureBox();
            m_pKeySetImageSubMenuPreview.Dock = DockStyle.Fill;
            m_pLayout["pKeySetImageSubMenuPreview"].Controls.Add(m_pKeySetImageSubMenuPreview);

            m_pKeyItemSearch = new CTextBox(typeof(string));
            // Every change of this box runs a cipher lookup in OnValueChanged.
            m_pLayout["pKeyItemSearch"].Controls.Add(m_pKeyItemSearch);
            m_pKeyItemSearch.m_bSelectAll = true;
            m_pKeyItemSearch.ValueChanged += new System.EventHandler(this.OnValueChanged);

            // Decimal boxes: OnValueChanged copies their boxed m_pValue into the key's m_iAmount,
            // m_iDiscount and m_iExtraDiscount.
            m_pKeyItemAmount = new CTextBox(typeof(decimal));
            m_pKeyItemAmount.ValueChanged += new System.EventHandler(this.OnValueChanged);
            m_pLayout["pKeyItemAmount"].Controls.Add(m_pKeyItemAmount);

            m_pKeyItemDiscount = new CTextBox(typeof(decimal));
            m_pKeyItemDiscount.ValueChanged += new System.EventHandler(this.OnValueChanged);
            m_pLayout["pKeyItemDiscount"].Controls.Add(m_pKeyItemDiscount);

            m_pKeyItemExtraDiscount = new CTextBox(typeof(decimal));
            m_pKeyItemExtraDiscount.ValueChanged += new System.EventHandler(this.OnValueChanged);
            m_pLayout["pKeyItemExtraDiscount"].Controls.Add(m_pKeyItemExtraDiscount);

            // Sorts the grid with CTouchScreen.SortType.Horizontal; the caption is fixed text and
            // not translated.
            m_pSortHorizontal = new CButton();
            m_pSortHorizontal.Text = "Razvrsti";
            m_pLayout["pSortHorizontal"].Controls.Add(m_pSortHorizontal);
            m_pSortHorizontal.Submit += new System.EventHandler(this.OnSubmit);

            // The vertical counterpart; in list mode OnCheckedChanged disables it instead of
            // hiding it.
            m_pSortVertical = new CButton();
            m_pSortVertical.Text = "Razvrsti";
            m_pLayout["pSortVertical"].Controls.Add(m_pSortVertical);
            m_pSortVertical.Submit += new System.EventHandler(this.OnSubmit);

            //Create components
            m_pListDataGrid = new CDataGridView();
            m_pListDataGrid.Dock = DockStyle.Fill;
            m_pListDataGrid.AllowUserToAddRows = false;
            m_pListDataGrid.AllowUserToDeleteRows = false;
            m_pListDataGrid.AllowUserToResizeRows = false;
            m_pListDataGrid.ReadOnly = true;
            m_pLayout["pListDataGrid"].Controls.Add(m_pListDataGrid);
            // Hidden column carrying each row's article id. Only sTitle is visible, and it fills
            // the remaining width.
            CDataGridViewTextBoxColumn pColumniItem = new CDataGridViewTextBoxColumn("iItem", "iItem", typeof(int), null);
            pColumniItem.Visible = false;
            m_pListDataGrid.Columns.Add(pColumniItem);
            CDataGridViewTextBoxColumn pColumnsTitle = new CDataGridViewTextBoxColumn("sTitle", CTranslator.Translate("WndAddTouchMenu" + "_" + "4C82EFB2", "Naziv"), typeof(string), null);
            pColumnsTitle.m_bFill = true;
            m_pListDataGrid.Columns.Add(pColumnsTitle);

            // This box has no ValueChanged handler; it is read only when the add button or F3 is
            // used.
            m_pListItemSearch = new CTextBox(typeof(string));
            m_pLayout["pListItemSearch"].Controls.Add(m_pListItemSearch);

            m_pListItemAdd = new CButton();
            m_pListItemAdd.Text = CTranslator.Translate("WndAddTouchMenu" + "_" + "ADD", "Dodaj");
            m_pListItemAdd.Submit += new System.EventHandler(this.OnSubmit);
            // F3 is the shortcut shown on the button for adding an article to the list.
            m_pListItemAdd.m_sShortcut = "F3";
            m_pLayout["pListItemAdd"].Controls.Add(m_pListItemAdd);

            // Removes the grid's current row; OnSubmit shows an error when no row is current.
            m_pListItemDelete = new CButton();
            m_pListItemDelete.Text = CTranslator.Translate("WndAddTouchMenu" + "_" + "DELETE", "Briši");
            m_pListItemDelete.Submit += new System.EventHandler(this.OnSubmit);
            m_pLayout["pListItemDelete"].Controls.Add(m_pListItemDelete);
            
            //Mark OK
            bDestroy = true;
        }
        catch (Exception pException)
        {
            //Save exception
            string sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            // The report goes to the debug output, a written log, a mail and a message box. It
            // holds both the exception's own stack and the current stack.
            CDebug.Debug(sText);
            CDebug.Write(sText);
            CDebug.SendMail("Debug report", sText);
            CDebug.Show(sText, CDebug.Error);

            // A reported error counts as handled, so the window is kept rather than disposed.
            bDestroy = true;
        }
        finally
        {
            //Destroy object
            if (bDestroy == false)
            {
                // Calls the base Dispose directly, bypassing this class's override, so lm is not
                // run for a window that was never fully built.
                base.Dispose(true);
            }
        }
    }

    private void lm()
    {
        string sText = "";

        try
        {
        }
        catch (Exception pException)
        {
            //Save exception
            sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sText);
            CDebug.Write(sText);
            CDebug.SendMail("Debug report", sText);
            CDebug.Show(sText, CDebug.Error);

            return;
        }
    }


// Pointers
public static CWndAddTouchMenu m_pInstance;
/// <summary>
/// One window per key object. Keys are compared with the dictionary's default equality.
/// </summary>
public static readonly Dictionary<object, CWndAddTouchMenu> m_pInstances = new Dictionary<object, CWndAddTouchMenu>();

// Declarations
public ValueType m_bRoot;
/// <summary>
/// Boxed so that null can mean "not set".
/// </summary>
public ValueType m_iTouchMenu;               //Current major sub-menu

// Definitions
public static CWndAddTouchMenu Instance   //Pointer to instance
{
    // Get
    get
    {
        // Declarations
        string sText = "";

        // If construction throws, the error is reported and m_pInstance stays null, so this access
        // returns null and the next access tries again.
        try
        {
            // Creates the single shared window lazily, on first access.
            if (m_pInstance == null)
            {
                m_pInstance = new CWndAddTouchMenu();
            }
        }
        catch (Exception pException)
        {
            //Save exception
            sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sText);
            CDebug.Write(sText);
            CDebug.SendMail("Debug report", sText);
            CDebug.Show(sText, CDebug.Error);
        }

        // Result
        return m_pInstance;
    }
}

/// <summary>
/// Returns the window cached under pInstance and creates it on the first request for that key.
/// </summary>
public static CWndAddTouchMenu Instances(object pInstance)   //Pointer to instance
{
    // Declarations
    string sText = "";

    try
    {
        // Keys are matched by the dictionary's default equality. OnSubmit passes the calling
        // window itself, so each window gets one child that is reused every time a sub-menu is
        // opened from it; a child that opens its own sub-menu gets a grandchild the same way.
        if (m_pInstances.ContainsKey(pInstance) == false)
        {
            m_pInstances[pInstance] = new CWndAddTouchMenu();
        }
    }
    catch (Exception pException)
    {
        //Save exception
        sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sText);
        CDebug.Write(sText);
        CDebug.SendMail("Debug report", sText);
        CDebug.Show(sText, CDebug.Error);
    }

    // Result
    return m_pInstances[pInstance];
}

// Declarations
public CWndAddTouchMenu m_pParent;           //Parent
/// <summary>
/// Set by OnSubmit before the sub-menu dialog opens; after an OK result its m_iTouchMenu and
/// m_pTitle are copied onto the current key.
/// </summary>
public CWndAddTouchMenu m_pChild;            //Child

// Controls
public CPanel m_pLayout;
/// <summary>
/// m_iRows and m_iColumns mirror the last AllocateKeys call and bound every grid loop in OnSubmit
/// and Submit.
/// </summary>
public CTouchScreen m_pTouchMenu;
public CTextBox m_pTitle;
public FlowLayoutPanel m_pDisplayType;
public CRadioButton m_pDisplayTouch;
public CRadioButton m_pDisplayList;
/// <summary>
/// Null while the placeholder is selected; OnValueChanged then treats the row count as 0.
/// </summary>
public CComboBox m_pRows;
/// <summary>
/// Null means no column count chosen, which OnValueChanged treats as 0 columns.
/// </summary>
public CComboBox m_pColumns;
/// <summary>
/// Null until the user touches a key. The colour handlers return early while it is null.
/// </summary>
public CTouchMenu.CKey m_pCurrentKey;        //Current key in touch menu panel
public CButton m_pSortHorizontal;
public CButton m_pSortVertical;
    
/// <summary>
/// The TouchKeyboard element from the last load, or null for a new keyboard; Submit reads bRoot and
/// iOffice from it.
/// </summary>
public XmlElement m_pXmlTouchMenu;

    /// <summary>
    /// Creates a brand new keyboard through the child window.
    /// </summary>
    public CButton m_pKeyAddSubMenu;
    public CButton m_pKeyUpdateSubMenu;
    public CButton m_pKeySetImageSubMenu;
    /// <summary>
    /// Fill-docked into the bordered preview cell.
    /// </summary>
    public CPictureBox m_pKeySetImageSubMenuPreview;

    // Controls for Lists
    public CDataGridView m_pListDataGrid;
    /// <summary>
    /// Holds a cipher typed by the user, looked up by the add button.
    /// </summary>
    public CTextBox m_pListItemSearch;
    public CButton m_pListItemAdd;
    /// <summary>
    /// Deletes the current grid row.
    /// </summary>
    public CButton m_pListItemDelete;

    // Declarations for Lists
    public ValueType m_iListItem;
    /// <summary>
    /// Scratch values of the add-to-list step: both are reset to null before each lookup and filled
    /// only when the server returns an Item.
    /// </summary>
    public string m_sListItemTitle;

    // Collections for Lists
    public Hashtable m_pCashiers;
    /// <summary>
    /// Maps each CTouchMenu.CKey object to its TImage. A key with no entry has no image, and
    /// Hashtable returns null for such a key.
    /// </summary>
    public Hashtable m_pImages;
    /// <summary>
    /// One key's image. m_sKey is a fresh GUID string for a newly chosen file and the stored sKey
    /// for a loaded one. m_bDelete marks an image for removal: the entry stays in m_pImages, but
    /// InitializeImage shows no image and Submit leaves it out.
    /// </summary>
    public class TImage
    {
        public String m_sKey;
        public String m_sExtension;
        public String m_sTitle;
        /// <summary>
        /// The raw file bytes, sent to the server Base64-encoded in Submit.
        /// </summary>
        public Byte[] m_aData;
        /// <summary>
        /// A 96px high copy built by ThumbnailOf, used only for the preview.
        /// </summary>
        public Image m_pThumbnail;
        /// <summary>
        /// Set by the delete button; a new image chosen afterwards replaces the whole entry.
        /// </summary>
        public Boolean m_bDelete;
    };

    // Controls for keys
    public FlowLayoutPanel m_pKeyType;
    /// <summary>
    /// Checking this clears the key's type to null, so Submit leaves the key out.
    /// </summary>
    public CRadioButton m_pKeyTypeNone;
    public CRadioButton m_pKeyTypeItem;
    public CRadioButton m_pKeyTypeTouchMenu;
    public CComboBox m_pKeySubMenu;
    /// <summary>
    /// Text in this box is tried as an article cipher on each change.
    /// </summary>
    public CTextBox m_pKeyItemSearch;
    /// <summary>
    /// Copied into the current key's m_iAmount.
    /// </summary>
    public CTextBox m_pKeyItemAmount;
    public CTextBox m_pKeyItemDiscount;
    public CTextBox m_pKeyItemExtraDiscount;
    /// <summary>
    /// Boxed article id of the key being edited; null means no article, and InitializeItem then
    /// leaves the key caption blank.
    /// </summary>
    public ValueType m_iKeyItem;
    /// <summary>
    /// Both colour buttons show the chosen colour as their own BackColor; that colour is the value
    /// they hold.
    /// </summary>
    public CButton m_pKeyBackColor;
    public CButton m_pKeyForeColor;
    public CCheckBox m_pKeyBold;
    public CCheckBox m_pKeyImage;
    public CCheckBox m_pKeyHideTitle;
    /// <summary>
    /// Items 7 to 20 only, with no null placeholder.
    /// </summary>
    public CComboBox m_pKeyFontSize;

/// <summary>
/// Loads the article in m_iKeyItem from the server, stores its id on the current key and sets the
/// key's caption. A non-empty touch title wins over the plain title: sTitle "Coffee" with
/// sTouchTitle "" gives "Coffee"; with sTouchTitle "Cof" it gives "Cof".
/// </summary>
public void InitializeItem()                    //Initialize
{
    // Declarations
    CCommunicationDocument pDocument;
    string sText = "";

    try
    {
        // Events are suppressed while the search box is cleared, so OnValueChanged does not treat
        // this as user input.
        m_pKeyItemSearch.m_bEventsDisabled = true;
        // Clearing it while events are on would run a cipher lookup in OnValueChanged.
        m_pKeyItemSearch.m_pValue = null;
        m_pKeyItemSearch.m_bEventsDisabled = false;

        if (m_pCurrentKey != null)
        {
            // The caption is cleared first, so the key stays blank when m_iKeyItem is null or when
            // the server call throws.
            m_pCurrentKey.Text = null;
        }

        // With a null id the method ends here, leaving the key with no caption and the search box
        // empty.
        if (m_iKeyItem != null)
        {
            if (m_pCurrentKey != null)
            {
                // The id is stored on the key before the server call, so it is kept even if the
                // call fails.
                m_pCurrentKey.m_iItem = m_iKeyItem;
            }

            // GetItems request for the one article m_iKeyItem, in the manager's region and
            // registry language.
            pDocument = new CCommunicationDocument();
            pDocument["Packet"].AppendChild(pDocument.CreateElement("GetItems"));
            pDocument["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
            pDocument["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
            pDocument["Packet"]["GetItems"].SetAttribute("bEmptyRegions", CXml.ObjToXml(true));
            pDocument["Packet"]["GetItems"].SetAttribute("bEmptyLanguages", CXml.ObjToXml(true));
            pDocument["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(m_iKeyItem));
            // Synchronous round-trip; the call returns only after the reply arrives or one of the
            // three manager timeouts expires.
            pDocument = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

            m_pKeyItemSearch.m_bEventsDisabled = true;
            // The search box always shows the plain article title, even when the key caption uses
            // the touch title.
            m_pKeyItemSearch.m_pValue = CXml.XmlToObj(typeof(string), pDocument["Packet"]["Item"].Attributes["sTitle"].Value) as string;
            m_pKeyItemSearch.m_bEventsDisabled = false;

            // If Send returns null or the reply has no Item element, these reads throw and the
            // catch reports it; the key then keeps its new id but no caption.
            string sTitle = CXml.XmlToObj(typeof(string), pDocument["Packet"]["Item"].Attributes["sTitle"].Value) as string;
            string sTouchTitle = CXml.XmlToObj(typeof(string), pDocument["Packet"]["Item"].Attributes["sTouchTitle"].Value) as string;

            if (sTouchTitle != null && sTouchTitle.Equals("") == false)
            {
                sTitle = sTouchTitle;
            }

            if (m_pCurrentKey != null)
            {
                // The caption is the touch title when that is non-empty and the plain title
                // otherwise.
                m_pCurrentKey.Text = sTitle;
            }
        }
    }
    catch (Exception pException)
    {
        sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sText);
        CDebug.Write(sText);
        CDebug.SendMail("Debug report", sText);
        CDebug.Show(sText, CDebug.Error);

        return;
    }
}

public void OnWindowClose(object pSender, System.EventArgs pEvent)
{
    // Declarations
    string sText = "";

    try
    {
    }
    catch (Exception pException)
    {
        //Save exception
        sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sText);
        CDebug.Write(sText);
        CDebug.SendMail("Debug report", sText);
        CDebug.Show(sText, CDebug.Error);

        return;
    }
}

public void OnShown(object pSender, System.EventArgs pEvent)
{
    // Declarations
    string sText = "";

    try
    {
    }
    catch (Exception pException)
    {
        //Save exception
        sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sText);
        CDebug.Write(sText);
        CDebug.SendMail("Debug report", sText);
        CDebug.Show(sText, CDebug.Error);

        return;
    }
}

/// <summary>
/// Handles a touch on the menu grid: selects the key, highlights it and loads its settings into the
/// key editor. For any other sender nothing is done.
/// </summary>
public void OnSubmit(object pSender, CTouchScreen.TouchEventArgs pEvent)  //On submit, Execute Query
{
    // Declarations
    CCommunicationDocument pDocument;
    string sText = "";

    try
    {
        // Touches on the grid arrive here, and OnValueChanged also calls this method with
        // m_pTouchMenu as sender to redraw the editor after a type change.
        if (pSender == m_pTouchMenu)          //Touch menu panel
        {
            // m_pCurrentKey must be set before the colour swatches further down change, because
            // OnBackColorChanged writes swatch colours back to whichever key is current at that
            // moment.
            m_pCurrentKey = pEvent.m_pKey as CTouchMenu.CKey;

            // Clears the highlight on every key, so afterwards exactly one key, the touched one,
            // carries the border.
            for (int i = 0; i < m_pTouchMenu.m_iRows; i++)
            {
                for (int j = 0; j < m_pTouchMenu.m_iColumns; j++)
                {
                    m_pTouchMenu.Keys(i, j).m_bInsideBorder = false;
                }
            }
            // Selection border: 1px padding and a 3px solid dark-grey line.
            m_pCurrentKey.m_bInsideBorder = true;
            m_pCurrentKey.m_iInsideBorderPadding = 1;
            m_pCurrentKey.m_iInsideBorderSize = 3;
            m_pCurrentKey.m_pInsideBorderDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            m_pCurrentKey.m_pInsideBorderColor = ColorTranslator.FromHtml("#404040");

            // The key editor becomes visible on the first touch; OnLoad hides it again and list
            // mode hides it too.
            m_pLayout["pKeySettings"].m_bVisible = true;
            // A null key type is shown as an empty key. A value matching none of the branches
            // below leaves the radio buttons as they were.
            if (m_pCurrentKey.m_iKeyType == null)
            {
                // Radio buttons are set with events disabled, so loading a key's settings does not
                // count as the user changing its type.
                m_pKeyTypeNone.m_bEventsDisabled = true;
                m_pKeyTypeNone.Checked = true;
                m_pKeyTypeNone.m_bEventsDisabled = false;
            }
            else if ((int)m_pCurrentKey.m_iKeyType == CTouchMenu.KeyType.Item)
            {
                m_pKeyTypeItem.m_bEventsDisabled = true;
                m_pKeyTypeItem.Checked = true;
                m_pKeyTypeItem.m_bEventsDisabled = false;
            }
            else if ((int)m_pCurrentKey.m_iKeyType == CTouchMenu.KeyType.SubMenu)
            {
                m_pKeyTypeTouchMenu.m_bEventsDisabled = true;
                m_pKeyTypeTouchMenu.Checked = true;
                m_pKeyTypeTouchMenu.m_bEventsDisabled = false;
            }

            // Every type-specific row is hidden first and re-shown below for the new key's type,
            // so nothing from the previously selected key stays visible.
            m_pLayout["pKeySubMenuContainer"].m_bVisible = false;
            m_pLayout["pKeyItemSearchContainer"].m_bVisible = false;
            m_pLayout["pKeyBackColorContainer"].m_bVisible = false;
            m_pLayout["pKeyForeColorContainer"].m_bVisible = false;
            m_pLayout["pKeyBoldContainer"].m_bVisible = false;
            m_pLayout["pKeyImageContainer"].m_bVisible = false;
            m_pLayout["pKeyHideTitleContainer"].m_bVisible = false;
            m_pLayout["pKeyFontSizeContainer"].m_bVisible = false;
            m_pLayout["pKeySetImageSubMenuContainer"].m_bVisible = false;

            // Events are disabled because OnValueChanged would otherwise copy the combo text onto
            // the key as its caption.
            m_pKeySubMenu.m_bEventsDisabled = true;
            m_pKeySubMenu.m_pValue = m_pCurrentKey.m_iTouchMenu;
            m_pKeySubMenu.m_bEventsDisabled = false;

            // Reads m_pCurrentKey, so it must run after the key has been assigned.
            InitializeImage();

            m_pKeyItemSearch.m_bEventsDisabled = true;
            m_pKeyItemSearch.m_pValue = null;
            m_pKeyItemSearch.m_bEventsDisabled = false;
            // Taken from the key itself, not from any lookup, so a key without an article leaves
            // m_iKeyItem null and the item search box blank.
            m_iKeyItem = m_pCurrentKey.m_iItem;

            Color pBackColor = m_pCurrentKey.BackColor;
            // Setting the swatch raises OnBackColorChanged, which copies the same colour straight
            // back onto the current key, so loading a key leaves its colour unchanged.
            m_pKeyBackColor.BackColor = pBackColor;

            Color pForeColor = m_pCurrentKey.ForeColor;
            // The key's foreground colour is displayed as this swatch's background colour;
            // OnBackColorChanged reads it back from BackColor for the same reason.
            m_pKeyForeColor.BackColor = pForeColor;

            // Bold is set silently so that loading a key does not make OnValueChanged rebuild its
            // font.
            m_pKeyBold.m_bEventsDisabled = true;
            m_pKeyBold.Checked = m_pCurrentKey.Font.Bold;
            m_pKeyBold.m_bEventsDisabled = false;

            // Unlike bold, these three are set with events on; the matching OnValueChanged
            // branches write the values straight back to the current key, and for the font size
            // that write-back builds the font at the whole size chosen here.
            m_pKeyImage.Checked = m_pCurrentKey.m_bImage;
            m_pKeyHideTitle.Checked = m_pCurrentKey.m_bHideTitle;
            // The cast truncates the key's font size: 9.75 becomes 9 and 11.25 becomes 11.
            m_pKeyFontSize.m_pValue = (int)m_pCurrentKey.Font.Size;

            // Empty keys get no colour, font or image options; only article and submenu keys show
            // them.
            if (m_pKeyTypeItem.Checked ||
                m_pKeyTypeTouchMenu.Checked)
            {
                m_pLayout["pKeyBackColorContainer"].m_bVisible = true;
                m_pLayout["pKeyForeColorContainer"].m_bVisible = true;
                m_pLayout["pKeyBoldContainer"].m_bVisible = true;
                m_pLayout["pKeyImageContainer"].m_bVisible = true;
                m_pLayout["pKeyHideTitleContainer"].m_bVisible = true;
                m_pLayout["pKeyFontSizeContainer"].m_bVisible = true;

                if (m_pKeyTypeItem.Checked == true)
                {
                    m_pLayout["pKeyItemSearchContainer"].m_bVisible = true;

                    // Article keys with no article yet show only the empty search row.
                    if (m_iKeyItem != null)
                    {
                        pDocument = new CCommunicationDocument();
                        pDocument["Packet"].AppendChild(pDocument.CreateElement("GetItems"));
                        pDocument["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
                        pDocument["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
                        pDocument["Packet"]["GetItems"].SetAttribute("bEmptyRegions", CXml.ObjToXml(true));
                        pDocument["Packet"]["GetItems"].SetAttribute("bEmptyLanguages", CXml.ObjToXml(true));
                        pDocument["Packet"]["GetItems"].SetAttribute("iItem", CXml.ObjToXml(m_iKeyItem));
                        // Same GetItems request as InitializeItem, blocking until the reply or a
                        // timeout.
                        pDocument = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;

                        // Amount and both discounts are loaded only when the server returns an
                        // Item element; otherwise those boxes keep whatever values they held
                        // before.
                        if (pDocument["Packet"]["Item"] != null)
                        {
                            m_pKeyItemSearch.m_bEventsDisabled = true;
                            m_pKeyItemSearch.m_pValue = CXml.XmlToObj(typeof(string), pDocument["Packet"]["Item"].Attributes["sTitle"].Value) as string;
                            m_pKeyItemSearch.m_bEventsDisabled = false;

                            // These come from the key itself, not from the reply; the reply only
                            // supplies the article title.
                            m_pKeyItemAmount.m_pValue = m_pCurrentKey.m_iAmount;
                            m_pKeyItemDiscount.m_pValue = m_pCurrentKey.m_iDiscount;
                            m_pKeyItemExtraDiscount.m_pValue = m_pCurrentKey.m_iExtraDiscount;
                        }
                    }
                }

                // Sub-menu keys add the picker row and the image column to the style rows shown
                // above.
                if (m_pKeyTypeTouchMenu.Checked == true)
                {
                    m_pLayout["pKeySubMenuContainer"].m_bVisible = true;
                    m_pLayout["pKeySetImageSubMenuContainer"].m_bVisible = true;
                }
            }
        }
    }
    catch (Exception pException)
    {
        sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sText);
        CDebug.Write(sText);
        CDebug.SendMail("Debug report", sText);
        CDebug.Show(sText, CDebug.Error);

        return;
    }
}

/// <summary>
/// Shared by both swatches; the sender decides whether the key's back or fore colour changes. Does
/// nothing until a key has been selected.
/// </summary>
public void OnBackColorChanged(object pSender, System.EventArgs pEvent)
{
    // Declarations
    string sText = "";

    try
    {
        // The two ifs test separate senders, so one call changes at most one of the two colours.
        if (pSender == m_pKeyBackColor)
        {
            if (m_pCurrentKey == null)
            {
                return;
            }
            // The key takes the swatch's colour directly.
            m_pCurrentKey.BackColor = m_pKeyBackColor.BackColor;
        }
        if (pSender == m_pKeyForeColor)
        {
            if (m_pCurrentKey == null)
            {
                return;
            }
            // The foreground colour is read from the swatch's BackColor, where it is displayed.
            m_pCurrentKey.ForeColor = m_pKeyForeColor.BackColor;
        }
    }
    catch (Exception pException)
    {
        //Save exception
        sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sText);
        CDebug.Write(sText);
        CDebug.SendMail("Debug report", sText);
        CDebug.Show(sText, CDebug.Error);

        return;
    }
}

/// <summary>
/// Loads the keyboard in m_iTouchMenu (or starts a new one when it is null): title, display type,
/// size, keys and list articles, and the keyboards a key can open as its sub-menu.
/// </summary>
public void OnLoad(object pSender, System.EventArgs pEvent)
{
    // Declarations
    CCommunicationDocument pDocument;
    string sText = "";

    try
    {
        // Clearing the current key first makes handlers fired while the controls are refilled find
        // no key and return before writing anything.
        m_pCurrentKey = null;
        m_pXmlTouchMenu = null;
        // Images belong to the keys of one keyboard, so all entries from a previous load are
        // dropped.
        m_pImages.Clear();
        // The editor stays hidden until a key is touched.
        m_pLayout["pKeySettings"].m_bVisible = false;
        // Empties the article list so only the loaded keyboard's ListItem rows appear.
        m_pListDataGrid.Rows.Clear();
        m_pListItemSearch.m_pValue = null;
        m_pTouchMenu.Clear();

        // Run before the fetch, so the picker already lists the other keyboards when keys are
        // touched; it leaves out m_iTouchMenu itself.
        InitializeSubMenus();

        // A null id means a new keyboard: nothing is fetched, the title is empty, touch mode is
        // selected and the grid is 0 by 0.
        if (m_iTouchMenu != null)
        {
            pDocument = new CCommunicationDocument();
            pDocument["Packet"].AppendChild(pDocument.CreateElement("GetTouchKeyboards"));
            pDocument["Packet"]["GetTouchKeyboards"].SetAttribute("iTouchKeyboard", CXml.ObjToXml(m_iTouchMenu));
            pDocument = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // Setting DialogResult on a form shown with ShowDialog closes it, so a missing
            // keyboard closes the window with Abort.
            if (pDocument == null || pDocument["Packet"]["TouchKeyboard"] == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddTouchMenu" + "_" + "NOTFOUND", "Tipkovnica ne obstaja."), CDebug.Error);
                DialogResult = DialogResult.Abort;
                return;
            }
            m_pXmlTouchMenu = pDocument["Packet"]["TouchKeyboard"];
        }

        m_pTitle.m_bEventsDisabled = true;
        // The title is set silently; m_pXmlTouchMenu is null for a new keyboard.
        m_pTitle.m_pValue = (m_pXmlTouchMenu == null) ? null : CXml.XmlToObj(typeof(string), m_pXmlTouchMenu.GetAttribute("sTitle")) as string;
        m_pTitle.m_bEventsDisabled = false;

        // Only a value that converts to true selects list mode, so a missing or empty attribute
        // leaves the keyboard in touch mode.
        bool bList = m_pXmlTouchMenu != null && CXml.XmlToObj(typeof(bool), m_pXmlTouchMenu.GetAttribute("bList")) as bool? == true;
        // Both buttons are silenced while set, so the layout is switched exactly once by the
        // explicit call below instead of once per button.
        m_pDisplayList.m_bEventsDisabled = true;
        m_pDisplayTouch.m_bEventsDisabled = true;
        m_pDisplayList.Checked = bList;
        m_pDisplayTouch.Checked = !bList;
        m_pDisplayList.m_bEventsDisabled = false;
        m_pDisplayTouch.m_bEventsDisabled = false;
        // OnCheckedChanged reads m_pDisplayList.Checked, so passing the touch button as sender
        // works for both modes.
        OnCheckedChanged(m_pDisplayTouch, pEvent);

        // The size comes first, so the keys loaded below fall into the grid.
        m_pRows.m_pValue = (m_pXmlTouchMenu == null) ? null : CXml.XmlToObj(typeof(int), m_pXmlTouchMenu.GetAttribute("iRows"));
        // These stored values decide the size that the keys below are placed into.
        m_pColumns.m_pValue = (m_pXmlTouchMenu == null) ? null : CXml.XmlToObj(typeof(int), m_pXmlTouchMenu.GetAttribute("iColumns"));
        // One call sizes both dimensions because OnValueChanged reads both combos: rows 3 and
        // columns 4 give AllocateKeys(3, 4), and two null values give 0 by 0.
        OnValueChanged(m_pRows, pEvent);

        if (m_pXmlTouchMenu != null)
        {
            // Child elements are ListItem rows for list mode and Key cells for touch mode; any
            // other name is skipped.
            for (XmlElement pXmlKey = m_pXmlTouchMenu.FirstChild as XmlElement; pXmlKey != null; pXmlKey = pXmlKey.NextSibling as XmlElement)
            {
                if (pXmlKey.Name == "ListItem")
                {
                    DataGridViewRow pRow = new DataGridViewRow();
                    // Values in grid column order: article id, then title.
                    pRow.CreateCells(m_pListDataGrid, new object[] { CXml.XmlToObj(typeof(int), pXmlKey.GetAttribute("iItem")), CXml.XmlToObj(typeof(string), pXmlKey.GetAttribute("sTitle")) });
                    m_pListDataGrid.Rows.Add(pRow);
                    continue;
                }
                if (pXmlKey.Name != "Key")
                {
                    continue;
                }

                // The key is found by the stored row and column, which must fall inside the grid
                // sized above.
                CTouchMenu.CKey pKey = m_pTouchMenu.Keys((int)CXml.XmlToObj(typeof(int), pXmlKey.GetAttribute("iRow")), (int)CXml.XmlToObj(typeof(int), pXmlKey.GetAttribute("iColumn"))) as CTouchMenu.CKey;
                pKey.m_iKeyType = CXml.XmlToObj(typeof(int), pXmlKey.GetAttribute("iKeyType")) as ValueType;
                pKey.m_iItem = CXml.XmlToObj(typeof(int), pXmlKey.GetAttribute("iItem")) as ValueType;
                pKey.m_iTouchMenu = CXml.XmlToObj(typeof(int), pXmlKey.GetAttribute("iTouchKeyboard")) as ValueType;
                // Amount and both discounts are boxed decimals, matching the decimal text boxes
                // that later edit them.
                pKey.m_iAmount = CXml.XmlToObj(typeof(decimal), pXmlKey.GetAttribute("iAmount")) as ValueType;
                pKey.m_iDiscount = CXml.XmlToObj(typeof(decimal), pXmlKey.GetAttribute("iDiscount")) as ValueType;
                pKey.m_iExtraDiscount = CXml.XmlToObj(typeof(decimal), pXmlKey.GetAttribute("iExtraDiscount")) as ValueType;
                pKey.m_bImage = CXml.XmlToObj(typeof(bool), pXmlKey.GetAttribute("bImage")) as bool? == true;
                pKey.m_bHideTitle = CXml.XmlToObj(typeof(bool), pXmlKey.GetAttribute("bHideTitle")) as bool? == true;
                pKey.Text = CXml.XmlToObj(typeof(string), pXmlKey.GetAttribute("sTitle")) as string;
                // An empty attribute keeps the key's default colour; otherwise ColorTranslator
                // reads it, as written by ToHtml in Submit.
                if (pXmlKey.GetAttribute("sBackColor") != "")
                {
                    pKey.BackColor = ColorTranslator.FromHtml(pXmlKey.GetAttribute("sBackColor"));
                }
                if (pXmlKey.GetAttribute("sForeColor") != "")
                {
                    pKey.ForeColor = ColorTranslator.FromHtml(pXmlKey.GetAttribute("sForeColor"));
                }
                ValueType iFontSize = CXml.XmlToObj(typeof(int), pXmlKey.GetAttribute("iFontSize")) as ValueType;
                bool bBold = CXml.XmlToObj(typeof(bool), pXmlKey.GetAttribute("bBold")) as bool? == true;
                // The family is kept while size and weight come from the XML: iFontSize "14" with
                // bBold "true" gives a 14-pixel bold font, and a missing size keeps the current
                // size.
                pKey.Font = new Font(pKey.Font.FontFamily, (iFontSize == null) ? pKey.Font.Size : (int)iFontSize, bBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);

                // An Image child holds Base64 data; it is decoded and thumbnailed and stored under
                // the key object.
                XmlElement pXmlImage = pXmlKey["Image"];
                if (pXmlImage != null)
                {
                    TImage pImage = new TImage();
                    pImage.m_sKey = CXml.XmlToObj(typeof(string), pXmlImage.GetAttribute("sKey")) as string;
                    pImage.m_sExtension = CXml.XmlToObj(typeof(string), pXmlImage.GetAttribute("sExtension")) as string;
                    pImage.m_sTitle = CXml.XmlToObj(typeof(string), pXmlImage.GetAttribute("sTitle")) as string;
                    pImage.m_aData = Convert.FromBase64String(pXmlImage.GetAttribute("aData"));
                    pImage.m_pThumbnail = ThumbnailOf(pImage.m_aData);
                    m_pImages[pKey] = pImage;
                }
            }
            // Redrawn once after every key has been filled in.
            m_pTouchMenu.ReDraw();
        }
    }
    catch (Exception pException)
    {
        sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sText);
        CDebug.Write(sText);
        CDebug.SendMail("Debug report", sText);
        CDebug.Show(sText, CDebug.Error);

        return;
    }
}

/// <summary>
/// The keyboards a key can open: every stored keyboard but this one.
/// </summary>
public void InitializeSubMenus()
{
    // Declarations
    CCommunicationDocument pDocument;
    string sText = "";

    try
    {
        // Events stay off while the list is rebuilt, so clearing and refilling does not write onto
        // the current key.
        m_pKeySubMenu.m_bEventsDisabled = true;
        m_pKeySubMenu.Items.Clear();
        // Null placeholder first, so a key with no sub-menu shows the placeholder.
        m_pKeySubMenu.Items.Add(new CComboBoxItem(null, CTranslator.Translate("WndAddTouchMenu" + "_" + "SELECTSUBMENU", "Izberite podmeni")));

        pDocument = new CCommunicationDocument();
        pDocument["Packet"].AppendChild(pDocument.CreateElement("GetTouchKeyboards"));
        // No filter attributes are sent, and every TouchKeyboard element in the reply becomes a
        // choice.
        pDocument = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        // A null reply leaves only the placeholder.
        if (pDocument != null)
        {
            for (XmlElement pXmlTouchMenu = pDocument["Packet"].FirstChild as XmlElement; pXmlTouchMenu != null; pXmlTouchMenu = pXmlTouchMenu.NextSibling as XmlElement)
            {
                if (pXmlTouchMenu.Name != "TouchKeyboard")
                {
                    continue;
                }
                object iTouchMenu = CXml.XmlToObj(typeof(int), pXmlTouchMenu.GetAttribute("iTouchKeyboard"));
                // Boxed ints compare by value: when editing keyboard 7 with replies 5, 7 and 9,
                // the list holds the placeholder, 5 and 9.
                if (m_iTouchMenu != null && m_iTouchMenu.Equals(iTouchMenu))
                {
                    continue;
                }
                m_pKeySubMenu.Items.Add(new CComboBoxItem(iTouchMenu, CXml.XmlToObj(typeof(string), pXmlTouchMenu.GetAttribute("sTitle")) as string));
            }
        }
        // Restores the current key's choice after the rebuild, or the placeholder when no key is
        // selected.
        m_pKeySubMenu.m_pValue = (m_pCurrentKey == null) ? null : m_pCurrentKey.m_iTouchMenu;
        m_pKeySubMenu.m_bEventsDisabled = false;
    }
    catch (Exception pException)
    {
        sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sText);
        CDebug.Write(sText);
        CDebug.SendMail("Debug report", sText);
        CDebug.Show(sText, CDebug.Error);

        return;
    }
}

/// <summary>
/// A 96 pixel high picture of the image data, for the preview; null when the data is no image.
/// </summary>
public static Image ThumbnailOf(byte[] aData)
{
    // Any failure, whether bad data or not an image, yields null, which OnSubmit uses to reject a
    // chosen file.
    try
    {
        // The stream and the decoded image are disposed on exit; the returned Bitmap is a separate
        // copy.
        using (System.IO.MemoryStream pStream = new System.IO.MemoryStream(aData))
        using (Image pImage = Image.FromStream(pStream))
        {
            int iHeight = 96;
            // Integer scaling at a fixed height: a 400 by 200 image gives 96 * 400 / 200 = 192
            // wide. The inner Max avoids a zero divisor, and the outer one keeps a 1 by 500 image,
            // which scales to 0, at least 1 pixel wide.
            int iWidth = Math.Max(1, pImage.Width * iHeight / Math.Max(1, pImage.Height));
            return new Bitmap(pImage, iWidth, iHeight);
        }
    }
    catch (Exception)
    {
        return null;
    }
}

/// <summary>
/// Shows the image of the current key in the sub-menu preview; its button adds an image when the
/// key has none and deletes it when it has one.
/// </summary>
public void InitializeImage()
{
    // Declarations
    string sText = "";

    try
    {
        // Hashtable returns null for a key with no entry, so a key without an image gives null
        // here.
        TImage pImage = (m_pCurrentKey == null) ? null : m_pImages[m_pCurrentKey] as TImage;
        // An image marked for deletion is shown as no image.
        if (pImage != null && pImage.m_bDelete)
        {
            pImage = null;
        }

        m_pKeySetImageSubMenuPreview.Image = (pImage == null) ? null : pImage.m_pThumbnail;
        // The button caption follows the state: with no image it offers to add one, otherwise to
        // delete.
        m_pKeySetImageSubMenu.Text = (pImage == null) ? CTranslator.Translate("WndAddTouchMenu" + "_" + "ADDIMAGE", "Dodaj sliko") : CTranslator.Translate("WndAddTouchMenu" + "_" + "DELETEIMAGE", "Briši sliko");
    }
    catch (Exception pException)
    {
        sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sText);
        CDebug.Write(sText);
        CDebug.SendMail("Debug report", sText);
        CDebug.Show(sText, CDebug.Error);

        return;
    }
}

/// <summary>
/// Display type: the touch grid (with its size and sorting) or the article list of TS Mobile.
/// </summary>
public void OnCheckedChanged(object pSender, System.EventArgs pEvent)
{
    // Declarations
    string sText = "";

    try
    {
        // Key-type buttons also send CheckedChanged here; they match neither sender and are
        // ignored.
        if (pSender == m_pDisplayTouch || pSender == m_pDisplayList)
        {
            bool bList = m_pDisplayList.Checked;
            m_pLayout["pRowsContainer"].m_bVisible = !bList;
            m_pLayout["pColumnsContainer"].m_bVisible = !bList;
            m_pLayout["pSortHorizontalContainer"].m_bVisible = !bList;
            // The vertical sort row has no container id, so its button is disabled rather than
            // hidden.
            m_pSortVertical.Enabled = !bList;
            m_pLayout["pTouchMenuContainer"].m_bVisible = !bList;
            m_pLayout["pListDataGridContainer"].m_bVisible = bList;
            m_pLayout["pListSettings"].m_bVisible = bList;
            // Switching back to touch mode does not re-show these; they appear again only when a
            // key is touched.
            if (bList)
            {
                m_pLayout["pKeySettings"].m_bVisible = false;
                m_pLayout["pKeySetImageSubMenuContainer"].m_bVisible = false;
            }
        }
    }
    catch (Exception pException)
    {
        sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sText);
        CDebug.Write(sText);
        CDebug.SendMail("Debug report", sText);
        CDebug.Show(sText, CDebug.Error);

        return;
    }
}

/// <summary>
/// Size of the grid, and every setting of the current key as it is changed: type, article (by its
/// cipher), amount, discounts, sub-menu, font and image flags.
/// </summary>
public void OnValueChanged(object pSender, System.EventArgs pEvent)
{
    // Declarations
    CCommunicationDocument pDocument;
    string sText = "";

    try
    {
        // Grid size needs no selected key, so it is handled before the key check; a null combo
        // counts as 0, so rows 3 with no columns gives AllocateKeys(3, 0).
        if (pSender == m_pRows || pSender == m_pColumns)
        {
            int iRows = (m_pRows.m_pValue == null) ? 0 : (int)m_pRows.m_pValue;
            int iColumns = (m_pColumns.m_pValue == null) ? 0 : (int)m_pColumns.m_pValue;
            m_pTouchMenu.AllocateKeys(iRows, iColumns);
            m_pTouchMenu.m_iRows = iRows;
            m_pTouchMenu.m_iColumns = iColumns;
            return;
        }

        // Every remaining branch edits the current key, so without one the change is ignored.
        if (m_pCurrentKey == null)
        {
            return;
        }

        if (pSender == m_pKeyTypeNone || pSender == m_pKeyTypeItem || pSender == m_pKeyTypeTouchMenu)
        {
            // Both the button that goes off and the one that comes on report; the second decides.
            if ((pSender as CRadioButton).Checked == false)
            {
                return;
            }
            // A new type wipes caption, article, sub-menu, amount and discounts, while colours,
            // font and image flags are kept.
            m_pCurrentKey.Text = null;
            m_pCurrentKey.m_iItem = null;
            m_pCurrentKey.m_iTouchMenu = null;
            m_pCurrentKey.m_iAmount = null;
            m_pCurrentKey.m_iDiscount = null;
            m_pCurrentKey.m_iExtraDiscount = null;
            if (pSender == m_pKeyTypeNone)
            {
                m_pCurrentKey.m_iKeyType = null;
            }
            else if (pSender == m_pKeyTypeItem)
            {
                m_pCurrentKey.m_iKeyType = CTouchMenu.KeyType.Item;
            }
            else
            {
                m_pCurrentKey.m_iKeyType = CTouchMenu.KeyType.SubMenu;
            }
            // The editor is shown again for the key as it is now.
            CTouchScreen.TouchEventArgs pTouch = new CTouchScreen.TouchEventArgs();
            pTouch.m_pKey = m_pCurrentKey;
            OnSubmit(m_pTouchMenu, pTouch);
        }
        else if (pSender == m_pKeyItemSearch)
        {
            // An article is chosen by its cipher: as soon as the text is a cipher, the key takes it.
            string sCipher = m_pKeyItemSearch.m_pValue as string;
            // Empty or whitespace-only text is ignored and the key keeps its article.
            if (sCipher == null || sCipher.Trim() == "")
            {
                return;
            }
            pDocument = new CCommunicationDocument();
            pDocument["Packet"].AppendChild(pDocument.CreateElement("GetItems"));
            pDocument["Packet"]["GetItems"].SetAttribute("sCipher", CXml.ObjToXml(sCipher.Trim()));
            pDocument["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
            pDocument["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
            pDocument = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
            // A partial or unknown cipher matches nothing and leaves the key unchanged, so typing
            // longer ciphers does not clear the article on the way.
            if (pDocument == null || pDocument["Packet"]["Item"] == null)
            {
                return;
            }
            // The id goes to m_iKeyItem, and InitializeItem stores it on the key and fetches the
            // title for the caption.
            m_iKeyItem = CXml.XmlToObj(typeof(int), pDocument["Packet"]["Item"].GetAttribute("iItem")) as ValueType;
            InitializeItem();
        }
        else if (pSender == m_pKeyItemAmount)
        {
            // The boxed value is copied as is; a value that is not a ValueType becomes null.
            m_pCurrentKey.m_iAmount = m_pKeyItemAmount.m_pValue as ValueType;
        }
        else if (pSender == m_pKeyItemDiscount)
        {
            m_pCurrentKey.m_iDiscount = m_pKeyItemDiscount.m_pValue as ValueType;
        }
        else if (pSender == m_pKeyItemExtraDiscount)
        {
            m_pCurrentKey.m_iExtraDiscount = m_pKeyItemExtraDiscount.m_pValue as ValueType;
        }
        else if (pSender == m_pKeySubMenu)
        {
            m_pCurrentKey.m_iTouchMenu = m_pKeySubMenu.m_pValue as ValueType;
            // The caption becomes the picked keyboard's title, or null when the placeholder is
            // picked.
            m_pCurrentKey.Text = (m_pKeySubMenu.m_pValue == null) ? null : m_pKeySubMenu.Text;
        }
        else if (pSender == m_pKeyBold || pSender == m_pKeyFontSize)
        {
            // With no size picked the current size is kept; otherwise the whole-number size is
            // used.
            float iSize = (m_pKeyFontSize.m_pValue == null) ? m_pCurrentKey.Font.Size : (int)m_pKeyFontSize.m_pValue;
            // Rebuilt in pixel units with both bold and size taken from the controls, whichever of
            // them changed.
            m_pCurrentKey.Font = new Font(m_pCurrentKey.Font.FontFamily, iSize, m_pKeyBold.Checked ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);
        }
        else if (pSender == m_pKeyImage)
        {
            m_pCurrentKey.m_bImage = m_pKeyImage.Checked;
        }
        else if (pSender == m_pKeyHideTitle)
        {
            m_pCurrentKey.m_bHideTitle = m_pKeyHideTitle.Checked;
        }
    }
    catch (Exception pException)
    {
        sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sText);
        CDebug.Write(sText);
        CDebug.SendMail("Debug report", sText);
        CDebug.Show(sText, CDebug.Error);

        return;
    }
}

/// <summary>
/// Buttons of the editor: key colours, new or edited sub-menu, sub-menu image, sorting, and the
/// articles of a list.
/// </summary>
public override void OnSubmit(object pSender, System.EventArgs pEvent)
{
    // Declarations
    CCommunicationDocument pDocument;
    string sText = "";

    try
    {
        if (pSender == m_pKeyBackColor || pSender == m_pKeyForeColor)
        {
            // The dialog starts on the swatch's current colour.
            ColorDialog pDialog = new ColorDialog();
            pDialog.Color = (pSender as CButton).BackColor;
            // A cancelled dialog leaves swatch and key unchanged.
            if (pDialog.ShowDialog(this) == DialogResult.OK)
            {
                // OnBackColorChanged hands the colour on to the current key.
                (pSender as CButton).BackColor = pDialog.Color;
            }
        }
        else if (pSender == m_pKeyAddSubMenu || pSender == m_pKeyUpdateSubMenu)
        {
            // Both sub-menu buttons need a selected key, since the result is stored on it.
            if (m_pCurrentKey == null)
            {
                return;
            }
            // Creating a sub-menu needs no selection; editing one does.
            if (pSender == m_pKeyUpdateSubMenu && m_pKeySubMenu.m_pValue == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddTouchMenu" + "_" + "SUBMENUNOTSELECTED", "Podmeni ni izbran."), CDebug.Error);
                return;
            }
            // A sub-menu is edited in a window of its own, kept per parent window.
            m_pChild = Instances(this);
            m_pChild.m_pParent = this;
            // False makes the child's Submit save a new keyboard as a sub-menu; null makes it keep
            // the root flag stored for the keyboard being edited.
            m_pChild.m_bRoot = (pSender == m_pKeyAddSubMenu) ? (ValueType)false : null;
            // A null id opens the child on an empty new keyboard; otherwise it loads the chosen
            // one.
            m_pChild.m_iTouchMenu = (pSender == m_pKeyAddSubMenu) ? null : m_pKeySubMenu.m_pValue as ValueType;
            // The child's Submit sets OK and leaves the saved keyboard's id in its m_iTouchMenu.
            if (m_pChild.ShowDialog(this) == DialogResult.OK)
            {
                // The list is rebuilt first so a newly created keyboard is there to be selected.
                InitializeSubMenus();
                m_pKeySubMenu.m_pValue = m_pChild.m_iTouchMenu;
                // The key is also set directly, with the child's own title as its caption.
                m_pCurrentKey.m_iTouchMenu = m_pChild.m_iTouchMenu;
                m_pCurrentKey.Text = m_pChild.m_pTitle.m_pValue as string;
            }
        }
        else if (pSender == m_pKeySetImageSubMenu)
        {
            if (m_pCurrentKey == null)
            {
                return;
            }
            // Null for a key with no entry; a deleted image still has its entry.
            TImage pImage = m_pImages[m_pCurrentKey] as TImage;
            // An existing image is only marked deleted after confirmation; the entry stays in the
            // table.
            if (pImage != null && pImage.m_bDelete == false)
            {
                if (!CDebug.Question(CTranslator.Translate("WndAddTouchMenu" + "_" + "DELETEIMAGEQUESTION", "Ali ste prepričani, da želite izbrisati sliko?"), CDebug.Warning, false))
                {
                    return;
                }
                pImage.m_bDelete = true;
            }
            else
            {
                // Reached when the key has no image or only a deleted one.
                OpenFileDialog pDialog = new OpenFileDialog();
                pDialog.Filter = "Slike (*.jpg;*.jpeg;*.png;*.gif;*.bmp)|*.jpg;*.jpeg;*.png;*.gif;*.bmp";
                if (pDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                pImage = new TImage();
                pImage.m_sKey = Guid.NewGuid().ToString();
                // For a file photo.png the extension is ".png" with its dot and the title is
                // "photo".
                pImage.m_sExtension = System.IO.Path.GetExtension(pDialog.FileName);
                pImage.m_sTitle = System.IO.Path.GetFileNameWithoutExtension(pDialog.FileName);
                pImage.m_aData = System.IO.File.ReadAllBytes(pDialog.FileName);
                pImage.m_pThumbnail = ThumbnailOf(pImage.m_aData);
                // A file that does not decode as an image is rejected and not stored.
                if (pImage.m_pThumbnail == null)
                {
                    CDebug.Show(CTranslator.Translate("WndAddTouchMenu" + "_" + "NOIMAGE", "Datoteka ni slika."), CDebug.Error);
                    return;
                }
                // Replaces any deleted entry for the key.
                m_pImages[m_pCurrentKey] = pImage;
            }
            // Refreshes the preview and the button caption.
            InitializeImage();
        }
        else if (pSender == m_pSortHorizontal)
        {
            // Sorting is left to CTouchScreen.Sort with the horizontal order.
            m_pTouchMenu.Sort(CTouchScreen.SortType.Horizontal);
        }
        else if (pSender == m_pSortVertical)
        {
            m_pTouchMenu.Sort(CTouchScreen.SortType.Vertical);
        }
        else if (pSender == m_pListItemAdd)
        {
            // The list takes the article whose cipher is written in the search box.
            m_iListItem = null;
            m_sListItemTitle = null;
            string sCipher = m_pListItemSearch.m_pValue as string;
            // An empty or whitespace-only cipher skips the server call.
            if (sCipher != null && sCipher.Trim() != "")
            {
                pDocument = new CCommunicationDocument();
                pDocument["Packet"].AppendChild(pDocument.CreateElement("GetItems"));
                pDocument["Packet"]["GetItems"].SetAttribute("sCipher", CXml.ObjToXml(sCipher.Trim()));
                pDocument["Packet"]["GetItems"].SetAttribute("iRegion", CXml.ObjToXml(CManager.Region));
                pDocument["Packet"]["GetItems"].SetAttribute("sLanguage", CXml.ObjToXml(CManager.RegistryLanguage));
                pDocument = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
                if (pDocument != null && pDocument["Packet"]["Item"] != null)
                {
                    m_iListItem = CXml.XmlToObj(typeof(int), pDocument["Packet"]["Item"].GetAttribute("iItem")) as ValueType;
                    m_sListItemTitle = CXml.XmlToObj(typeof(string), pDocument["Packet"]["Item"].GetAttribute("sTitle")) as string;
                }
            }
            if (m_iListItem == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddTouchMenu" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
                m_pListItemSearch.Focus();
                return;
            }
            DataGridViewRow pRow = new DataGridViewRow();
            // Cells in column order, id then title, as Submit reads them back by name.
            pRow.CreateCells(m_pListDataGrid, new object[] { m_iListItem, m_sListItemTitle });
            m_pListDataGrid.Rows.Add(pRow);
            // Clears the box and refocuses it, ready for the next cipher.
            m_pListItemSearch.m_pValue = null;
            m_pListItemSearch.Focus();
        }
        else if (pSender == m_pListItemDelete)
        {
            // CurrentRow is null when the grid is empty or no row is current.
            if (m_pListDataGrid.CurrentRow == null)
            {
                CDebug.Show(CTranslator.Translate("WndAddTouchMenu" + "_" + "ITEMNOTSELECTED", "Artikel ni izbran."), CDebug.Error);
                return;
            }
            m_pListDataGrid.Rows.Remove(m_pListDataGrid.CurrentRow);
        }
        else
        {
            // Any other sender goes to the base class handler.
            base.OnSubmit(pSender, pEvent);
        }
    }
    catch (Exception pException)
    {
        sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sText);
        CDebug.Write(sText);
        CDebug.SendMail("Debug report", sText);
        CDebug.Show(sText, CDebug.Error);

        return;
    }
}

/// <summary>
/// F3 adds the article to the list, F12 saves the keyboard, Escape cancels.
/// </summary>
public void OnKeyDown(object pSender, KeyEventArgs pEvent)
{
    // Declarations
    string sText = "";

    try
    {
        switch (pEvent.KeyCode)
        {
            case Keys.F3:
                // F3 only acts in list mode; in touch mode the key is left unhandled.
                if (m_pDisplayList.Checked)
                {
                    // The KeyEventArgs goes through as plain EventArgs to the button handler.
                    OnSubmit(m_pListItemAdd, pEvent);
                    pEvent.Handled = true;
                }
                break;

            case Keys.F12:
                // Submit validates first; the window closes only when Submit sets DialogResult to
                // OK.
                Submit();
                pEvent.Handled = true;
                break;

            case Keys.Escape:
                // Setting Cancel closes the modal window without saving.
                DialogResult = DialogResult.Cancel;
                pEvent.Handled = true;
                break;
        }
    }
    catch (Exception pException)
    {
        sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sText);
        CDebug.Write(sText);
        CDebug.SendMail("Debug report", sText);
        CDebug.Show(sText, CDebug.Error);

        return;
    }
}

/// <summary>
/// Saves the keyboard (AddTouchKeyboard / UpdateTouchKeyboard) with its keys or list articles;
/// the id of the saved keyboard is left in m_iTouchMenu.
/// </summary>
public void Submit()
{
    // Declarations
    CCommunicationDocument pDocument;
    string sText = "";

    try
    {
        // The title is required and saved trimmed: "  Bar " is saved as "Bar".
        string sTitle = m_pTitle.m_pValue as string;
        if (sTitle == null || sTitle.Trim() == "")
        {
            CDebug.Show(CTranslator.Translate("WndAddTouchMenu" + "_" + "TITLEEMPTY", "Naziv ni vnešen."), CDebug.Error);
            m_pTitle.Focus();
            return;
        }
        bool bList = m_pDisplayList.Checked;
        // Row and column counts are required only in touch mode; a list keyboard may leave them
        // unset.
        if (!bList && m_pRows.m_pValue == null)
        {
            CDebug.Show(CTranslator.Translate("WndAddTouchMenu" + "_" + "ROWSEMPTY", "Št. vrstic ni izbrano."), CDebug.Error);
            m_pRows.Focus();
            return;
        }
        if (!bList && m_pColumns.m_pValue == null)
        {
            CDebug.Show(CTranslator.Translate("WndAddTouchMenu" + "_" + "COLUMNSEMPTY", "Št. stolpcev ni izbrano."), CDebug.Error);
            m_pColumns.Focus();
            return;
        }

        // A new keyboard is a root one unless it was made as a sub-menu; an edited one stays as it was.
        object bRoot = m_bRoot;
        if (bRoot == null)
        {
            // Example: with m_bRoot null and no loaded XML, bRoot is true; for a loaded keyboard
            // whose bRoot attribute is "false", it stays false.
            bRoot = (m_pXmlTouchMenu == null) ? true : CXml.XmlToObj(typeof(bool), m_pXmlTouchMenu.GetAttribute("bRoot"));
        }

        // A null id means the keyboard has never been saved, so it is added; otherwise the
        // existing one is updated.
        string sCommand = (m_iTouchMenu == null) ? "AddTouchKeyboard" : "UpdateTouchKeyboard";
        pDocument = new CCommunicationDocument();
        XmlElement pXmlTouchMenu = pDocument.CreateElement(sCommand);
        pDocument["Packet"].AppendChild(pXmlTouchMenu);
        if (m_iTouchMenu != null)
        {
            pXmlTouchMenu.SetAttribute("iTouchKeyboard", CXml.ObjToXml(m_iTouchMenu));
        }
        pXmlTouchMenu.SetAttribute("sTitle", CXml.ObjToXml(sTitle.Trim()));
        pXmlTouchMenu.SetAttribute("bRoot", CXml.ObjToXml(bRoot));
        pXmlTouchMenu.SetAttribute("bList", CXml.ObjToXml(bList));
        // Written in both modes; in list mode these may be null.
        pXmlTouchMenu.SetAttribute("iRows", CXml.ObjToXml(m_pRows.m_pValue));
        pXmlTouchMenu.SetAttribute("iColumns", CXml.ObjToXml(m_pColumns.m_pValue));
        if (m_pXmlTouchMenu != null && m_pXmlTouchMenu.HasAttribute("iOffice"))
        {
            // iOffice is copied as the raw attribute string from the loaded keyboard, without
            // conversion.
            pXmlTouchMenu.SetAttribute("iOffice", m_pXmlTouchMenu.GetAttribute("iOffice"));
        }

        if (bList)
        {
            // Articles are saved in the grid's current row order.
            foreach (DataGridViewRow pRow in m_pListDataGrid.Rows)
            {
                XmlElement pXmlListItem = pDocument.CreateElement("ListItem");
                pXmlListItem.SetAttribute("iItem", CXml.ObjToXml(pRow.Cells["iItem"].Value));
                pXmlListItem.SetAttribute("sTitle", CXml.ObjToXml(pRow.Cells["sTitle"].Value));
                pXmlTouchMenu.AppendChild(pXmlListItem);
            }
        }
        else
        {
            // The loops run over the grid's current size, so keys outside it are not saved.
            for (int i = 0; i < m_pTouchMenu.m_iRows; i++)
            {
                for (int j = 0; j < m_pTouchMenu.m_iColumns; j++)
                {
                    CTouchMenu.CKey pKey = m_pTouchMenu.Keys(i, j) as CTouchMenu.CKey;
                    // Empty keys are not stored.
                    if (pKey.m_iKeyType == null)
                    {
                        continue;
                    }
                    XmlElement pXmlKey = pDocument.CreateElement("Key");
                    pXmlKey.SetAttribute("iRow", CXml.ObjToXml(i));
                    pXmlKey.SetAttribute("iColumn", CXml.ObjToXml(j));
                    pXmlKey.SetAttribute("iKeyType", CXml.ObjToXml(pKey.m_iKeyType));
                    pXmlKey.SetAttribute("sTitle", CXml.ObjToXml(pKey.Text));
                    pXmlKey.SetAttribute("iItem", CXml.ObjToXml(pKey.m_iItem));
                    pXmlKey.SetAttribute("iTouchKeyboard", CXml.ObjToXml(pKey.m_iTouchMenu));
                    pXmlKey.SetAttribute("iAmount", CXml.ObjToXml(pKey.m_iAmount));
                    pXmlKey.SetAttribute("iDiscount", CXml.ObjToXml(pKey.m_iDiscount));
                    pXmlKey.SetAttribute("iExtraDiscount", CXml.ObjToXml(pKey.m_iExtraDiscount));
                    // ToHtml gives a name for known colours and a #RRGGBB value otherwise, and
                    // OnLoad reads both back with FromHtml.
                    pXmlKey.SetAttribute("sBackColor", ColorTranslator.ToHtml(pKey.BackColor));
                    pXmlKey.SetAttribute("sForeColor", ColorTranslator.ToHtml(pKey.ForeColor));
                    pXmlKey.SetAttribute("bBold", CXml.ObjToXml(pKey.Font.Bold));
                    // The size is truncated to a whole number: 9.75 is saved as 9.
                    pXmlKey.SetAttribute("iFontSize", CXml.ObjToXml((int)pKey.Font.Size));
                    pXmlKey.SetAttribute("bImage", CXml.ObjToXml(pKey.m_bImage));
                    pXmlKey.SetAttribute("bHideTitle", CXml.ObjToXml(pKey.m_bHideTitle));

                    // Only images not marked deleted are sent; a deleted one is simply left out of
                    // the key.
                    TImage pImage = m_pImages[pKey] as TImage;
                    if (pImage != null && pImage.m_bDelete == false)
                    {
                        XmlElement pXmlImage = pDocument.CreateElement("Image");
                        pXmlImage.SetAttribute("sKey", CXml.ObjToXml(pImage.m_sKey));
                        pXmlImage.SetAttribute("sExtension", CXml.ObjToXml(pImage.m_sExtension));
                        pXmlImage.SetAttribute("sTitle", CXml.ObjToXml(pImage.m_sTitle));
                        // Base64, matching the Convert.FromBase64String in OnLoad.
                        pXmlImage.SetAttribute("aData", Convert.ToBase64String(pImage.m_aData));
                        pXmlKey.AppendChild(pXmlImage);
                    }
                    pXmlTouchMenu.AppendChild(pXmlKey);
                }
            }
        }

        pDocument = CManager.Send(CManager.m_pSession, pDocument, CManager.m_iTimeoutConnection, CManager.m_iTimeoutSendHeaderAndContent, CManager.m_iTimeoutReceiveOneBuffer, true, false, true, false) as CCommunicationDocument;
        // Send has already reported the failure; the keyboard stays open for another try.
        if (pDocument == null)
        {
            return;
        }
        // When the reply carries a TouchKeyboard, its id replaces m_iTouchMenu, which is how a new
        // keyboard gets its id for the parent window.
        if (pDocument["Packet"]["TouchKeyboard"] != null)
        {
            m_iTouchMenu = CXml.XmlToObj(typeof(int), pDocument["Packet"]["TouchKeyboard"].GetAttribute("iTouchKeyboard")) as ValueType;
        }
        // OK closes the dialog, and a parent window then reads m_iTouchMenu and m_pTitle.
        DialogResult = DialogResult.OK;
    }
    catch (Exception pException)
    {
        sText = pException.Message + "(" + pException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sText);
        CDebug.Write(sText);
        CDebug.SendMail("Debug report", sText);
        CDebug.Show(sText, CDebug.Error);

        return;
    }
}

/// <summary>
/// Runs lm before the base dispose. The finally makes sure the base dispose still happens if lm
/// throws. The finalizer path skips lm.
/// </summary>
protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
{
    if (bDisposing)
    {
        try
        {
            lm();
        }
        finally
        {
            base.Dispose(true);
        }
    }
    else
    {
        // The finalizer path skips lm and passes false to the base.
        base.Dispose(false);
    }
}

}
