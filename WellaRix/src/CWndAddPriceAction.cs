/*
 * Edits one price action in a modal dialog: its title, active flag, date and time window,
 * weekdays, which partners it covers, and either one discount for all items or a discount and
 * prices per chosen item. A single window is reused through Instance. m_iPriceAction, read at each
 * Load, selects the action to edit, and null means a new one. OnLoad fills the controls from a
 * GetPriceActions reply, fetching partner and item titles in one batched request, or applies
 * defaults for a new action. The radio buttons show or hide sections through OnCheckedChanged,
 * which resizes them with PositionPanel, and the add, delete and search buttons are dispatched by
 * OnSubmit. F12 or Submit checks the entries, sends AddPriceAction or UpdatePriceAction, and on
 * success closes with OK, leaving the stored key in m_iPriceAction.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

internal partial class CWndAddPriceAction:CWindow
{
/// <summary>
/// Set by the first constructor call. Instance returns it on every later call, so one window with
/// its grids and search boxes serves every price action edited.
/// </summary>
public static CWndAddPriceAction m_pInstance;

/// <summary>
/// Boxed key of the action being edited, or null for a new one. OnLoad reads it to choose between
/// fetching and defaults. Submit picks AddPriceAction or UpdatePriceAction by it, and after a
/// successful save it overwrites it with the key from the reply.
/// </summary>
public System.ValueType m_iPriceAction;
public CPanel m_pLayout;
public CCheckBox m_pActive;
public CTextBox m_pTitle;
public CDateTimePicker m_pDateBegin;
public CDateTimePicker m_pDateEnd;
public CDateTimePicker m_pTimeBegin;
public CDateTimePicker m_pTimeEnd;
/// <summary>
/// The check boxes' Text is what Submit joins into sDays and what OnLoad matches back, so a day
/// title that changes after an action was saved no longer matches that saved day.
/// </summary>
public Hashtable m_pDays;
public CButton m_pSubmit;
public FlowLayoutPanel m_pPartnersType;
public CRadioButton m_pPartnersEveryone;
public CRadioButton m_pPartnersSpecific;
public CRadioButton m_pPartnersAllPartners;
/// <summary>
/// Id of the partner last picked through AddPartner. InitializePartner shows its title in the
/// search box, and AddPartner uses it as the key of a new grid row. OnLoad resets it to null.
/// </summary>
public System.ValueType m_iPartner;
public CDataGridView m_pPartnersGrid;
public CTextBox m_pPartnerSearch;
public CButton m_pPartnerAdd;
public CButton m_pPartnerDelete;
/// <summary>
/// Id of the item being added. InitializeItem shows its title and sets it back to null when the
/// server has no such item, which tells AddItem to stop.
/// </summary>
public System.ValueType m_iItem;
public FlowLayoutPanel m_pItemsType;
public CRadioButton m_pItemsAll;
public CRadioButton m_pItemsSpecific;
public CDataGridView m_pItemsGrid;
public ContextMenuStrip m_pItemsGridMenu;
public CTextBox m_pItemSearch;
public CButton m_pItemAdd;
public CButton m_pItemSearchInside;
public CButton m_pItemDelete;
public CTextBox m_pItemDiscount;
public CTextBox m_pItemValue;
public CCheckBox m_pOffices;
public CTreeView m_pOfficesTreeView;
public CCheckBox m_pGroups;
public CTreeView m_pGroupsTreeView;
public CCheckBox m_pGroupsProperties;
public CTreeView m_pGroupsPropertiesTreeView;
/// <summary>
/// Read only by OnCheckedChanged, which expects each value to be a Hashtable holding a CheckBox
/// under the key "pEnabled".
/// </summary>
public readonly Dictionary<int,Hashtable> m_pAmountActions;
public CButton m_pAllDays;

/// <summary>
/// Builds the whole window on the first construction: its size, the layout table whose cell ids
/// host every control, the shortcut bar, the controls, and the event handlers. An exception during
/// building is reported through CDebug and leaves the window built only up to that point.
/// </summary>
public CWndAddPriceAction()
{string sError;
  try{
      // A second construction returns early with nothing built, so callers use Instance.
      if(m_pInstance!=null){
          return;
      }
      m_pInstance=this;
      // Created only after the single-instance check, so only the first object gets the
      // dictionary.
      m_pAmountActions=new Dictionary<int,Hashtable>();

      Size=new Size(800,600);
      Text=CTranslator.Translate("WndAddPriceAction"+"_"+"4BBF2EE0","Cenovna akcija");
      StartPosition=FormStartPosition.CenterScreen;
      FormBorderStyle=FormBorderStyle.Sizable;
      Load+=OnLoad;
      Shown+=OnShown;
      KeyDown+=OnKeyDown;
      Resize+=OnResize;
      Closing+=OnClosing;
      // With KeyPreview on, the form's KeyDown sees Escape and F12 before the focused control, so
      // the shortcuts work from inside a text box or the grid.
      KeyPreview=true;
      // The stored size applies only when the element exists and both attributes are non-empty.
      // Otherwise the window keeps 800 x 600. OnResize writes these attributes.
      XmlElement pOptions=COptions.m_pOptions["Options"]["WndAddPriceAction"];
      if(pOptions!=null&&pOptions.GetAttribute("iWidth")!=""&&pOptions.GetAttribute("iHeight")!=""){
          Size=new Size((int)CXml.XmlToObj(typeof(int),pOptions.GetAttribute("iWidth")),(int)CXml.XmlToObj(typeof(int),pOptions.GetAttribute("iHeight")));
      }

      // Builds seven cells with ids pDays[0] to pDays[6]. The check-box loop below looks them up
      // by the same ids, so both loops must cover 0 to 6.
      string sDays="";
      for(int i=0;i<=6;i++){
          sDays+="<td width=\"50px\" id=\"pDays["+i+"]\"></td>";
      }
      m_pLayout=new CPanel();
      // The cell ids in this markup are the names used with m_pLayout[...] below and in
      // PositionPanel and OnCheckedChanged. pPartnersPanel starts at 22px and pItemsPanel at 44px,
      // the same pixel heights PositionPanel restores. Both specific containers start hidden until
      // OnCheckedChanged shows one.
      m_pLayout.Initialize(
        "<table>"+
        "<tr height=\"22px\">"+
          "<td width=\"100px\">"+CXml.Escape(CTranslator.Translate("WndAddPriceAction"+"_"+"4BBF258A","Opis akcije"))+"</td>"+
          "<td width=\"*\" id=\"pTitle\"></td>"+
          "<td width=\"100px\" id=\"pActive\" style=\"padding-left: 10px\"></td>"+
        "</tr>"+
        "<tr height=\"22px\">"+
          "<td width=\"100px\">"+CXml.Escape(CTranslator.Translate("WndAddPriceAction"+"_"+"4BBF258F","Datum začetka"))+"</td>"+
          "<td width=\"110px\" id=\"pDateBegin\"></td>"+
          "<td width=\"100px\" style=\"padding-left: 10px\">"+CXml.Escape(CTranslator.Translate("WndAddPriceAction"+"_"+"4BBF2592","Datum konca"))+"</td>"+
          "<td width=\"110px\" id=\"pDateEnd\"></td>"+
        "</tr>"+
        "<tr height=\"22px\">"+
          "<td width=\"100px\">"+CXml.Escape(CTranslator.Translate("WndAddPriceAction"+"_"+"4BBF259C","Čas začetka"))+"</td>"+
          "<td width=\"110px\" id=\"pTimeBegin\"></td>"+
          "<td width=\"100px\" style=\"padding-left: 10px\">"+CXml.Escape(CTranslator.Translate("WndAddPriceAction"+"_"+"4BBF25A0","Čas konca"))+"</td>"+
          "<td width=\"110px\" id=\"pTimeEnd\"></td>"+
        "</tr>"+
        "<tr height=\"22px\">"+
          "<td width=\"100px\">"+CXml.Escape(CTranslator.Translate("WndAddPriceAction"+"_"+"4BBF2595","Dnevi"))+"</td>"+
          sDays+
          "<td width=\"80px\" id=\"pAllDays\"></td>"+
        "</tr>"+
        "<tr height=\"22px\" id=\"pPartnersPanel\">"+
          "<td width=\"*\">"+
            "<table>"+
            "<tr height=\"22px\">"+
              "<td width=\"100px\">"+CXml.Escape(CTranslator.Translate("WndAddPriceAction"+"_"+"PARTNERS","Kupci"))+"</td>"+
              "<td width=\"*\" id=\"pPartnersType\"></td>"+
            "</tr>"+
            "<tr height=\"*\" id=\"pPartnersSpecificContainer\" style=\"display: none\">"+
              "<td width=\"*\" id=\"pPartnersGrid\"></td>"+
              "<td width=\"130px\" style=\"padding-left: 5px\">"+
                "<table>"+
                "<tr height=\"22px\"><td width=\"*\" id=\"pPartnerSearch\"></td></tr>"+
                "<tr height=\"24px\"><td width=\"*\" id=\"pPartnerAdd\"></td></tr>"+
                "<tr height=\"24px\"><td width=\"*\" id=\"pPartnerDelete\"></td></tr>"+
                "</table>"+
              "</td>"+
            "</tr>"+
            "</table>"+
          "</td>"+
        "</tr>"+
        "<tr height=\"44px\" id=\"pItemsPanel\">"+
          "<td width=\"*\">"+
            "<table>"+
            "<tr height=\"22px\">"+
              "<td width=\"100px\">"+CXml.Escape(CTranslator.Translate("WndAddPriceAction"+"_"+"ITEMS","Artikli"))+"</td>"+
              "<td width=\"*\" id=\"pItemsType\"></td>"+
            "</tr>"+
            "<tr height=\"22px\" id=\"pItemsAllContainer\">"+
              "<td width=\"100px\">"+CXml.Escape(CTranslator.Translate("WndAddPriceAction"+"_"+"DISCOUNT","Popust %"))+"</td>"+
              "<td width=\"80px\" id=\"pItemDiscount\"></td>"+
            "</tr>"+
            "<tr height=\"*\" id=\"pItemsSpecificContainer\" style=\"display: none\">"+
              "<td width=\"*\" id=\"pItemsGrid\"></td>"+
              "<td width=\"130px\" style=\"padding-left: 5px\">"+
                "<table>"+
                "<tr height=\"22px\"><td width=\"*\" id=\"pItemSearch\"></td></tr>"+
                "<tr height=\"24px\"><td width=\"*\" id=\"pItemAdd\"></td></tr>"+
                "<tr height=\"24px\"><td width=\"*\" id=\"pItemSearchInside\"></td></tr>"+
                "<tr height=\"24px\"><td width=\"*\" id=\"pItemDelete\"></td></tr>"+
                "</table>"+
              "</td>"+
            "</tr>"+
            "</table>"+
          "</td>"+
        "</tr>"+
        "<tr height=\"*\"></tr>"+
        "<tr height=\"30px\" id=\"pStatus\">"+
          "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">"+
            "<table bgcolor=\"#808080\">"+
            "<tr height=\"*\">"+
            "<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>"+
            "</tr>"+
            "</table>"+
          "</td>"+
        "</tr>"+
        "</table>");
      Controls.Add(m_pLayout);

      // A nested panel splits the gray status row into a left flow and a right-to-left flow, so
      // the cancel shortcut sits at the left and the submit shortcut at the right edge.
      CPanel pButtons=new CPanel();
      pButtons.Initialize(
        "<table bgcolor=\"#808080\">"+
        "<tr height=\"*\">"+
        "<td width=\"*\" id=\"pShortcutsLeft\"></td>"+
        "<td width=\"200px\" id=\"pShortcutsRight\"></td>"+
        "</tr>"+
        "</table>");
      m_pLayout["pShortcuts"].Controls.Add(pButtons);
      FlowLayoutPanel pShortcutsLeft=new FlowLayoutPanel();
      pShortcutsLeft.Dock=DockStyle.Fill;
      pButtons["pShortcutsLeft"].Controls.Add(pShortcutsLeft);
      FlowLayoutPanel pShortcutsRight=new FlowLayoutPanel();
      pShortcutsRight.Dock=DockStyle.Fill;
      pShortcutsRight.FlowDirection=FlowDirection.RightToLeft;
      pButtons["pShortcutsRight"].Controls.Add(pShortcutsRight);
      AddShortcutButton(pShortcutsLeft,Keys.Escape,CTranslator.Translate("WndAddPriceAction"+"_"+"CANCELLOWER","prekliči"));
      // The submit button is kept so that its colors can be set. The return value for the cancel
      // button is not stored.
      m_pSubmit=AddShortcutButton(pShortcutsRight,Keys.F12,CTranslator.Translate("WndAddPriceAction"+"_"+"SUBMITLOWER","potrdi"));
      m_pSubmit.BackColor=ColorTranslator.FromHtml("#16D535");
      m_pSubmit.m_pBorderColor=ColorTranslator.FromHtml("#565656");

      m_pTitle=new CTextBox(typeof(string));
      m_pLayout["pTitle"].Controls.Add(m_pTitle);
      m_pActive=new CCheckBox();
      m_pActive.Text=CTranslator.Translate("WndAddPriceAction"+"_"+"4BBF27F1","Aktivna");
      m_pLayout["pActive"].Controls.Add(m_pActive);

      // Dates and times use separate pickers. Submit sends the date pickers' Date parts and the
      // time pickers' whole values.
      m_pDateBegin=new CDateTimePicker();
      m_pDateBegin.Format=DateTimePickerFormat.Custom;
      m_pDateBegin.CustomFormat="dd.MM.yyyy";
      m_pLayout["pDateBegin"].Controls.Add(m_pDateBegin);
      m_pDateEnd=new CDateTimePicker();
      m_pDateEnd.Format=DateTimePickerFormat.Custom;
      m_pDateEnd.CustomFormat="dd.MM.yyyy";
      m_pLayout["pDateEnd"].Controls.Add(m_pDateEnd);
      // The time pickers show only hours and minutes and use up-down arrows instead of a drop-down
      // calendar.
      m_pTimeBegin=new CDateTimePicker();
      m_pTimeBegin.Format=DateTimePickerFormat.Custom;
      m_pTimeBegin.CustomFormat="HH:mm";
      m_pTimeBegin.ShowUpDown=true;
      m_pLayout["pTimeBegin"].Controls.Add(m_pTimeBegin);
      m_pTimeEnd=new CDateTimePicker();
      m_pTimeEnd.Format=DateTimePickerFormat.Custom;
      m_pTimeEnd.CustomFormat="HH:mm";
      m_pTimeEnd.ShowUpDown=true;
      m_pLayout["pTimeEnd"].Controls.Add(m_pTimeEnd);

      // The seven weekday boxes, keyed 0 (Monday) to 6 (Sunday).
      string[] aDays=new string[]{
        CTranslator.Translate("WndAddPriceAction"+"_"+"MONDAY","Pon"),
        CTranslator.Translate("WndAddPriceAction"+"_"+"TUESDAY","Tor"),
        CTranslator.Translate("WndAddPriceAction"+"_"+"WEDNESDAY","Sre"),
        CTranslator.Translate("WndAddPriceAction"+"_"+"THURSDAY","Čet"),
        CTranslator.Translate("WndAddPriceAction"+"_"+"FRIDAY","Pet"),
        CTranslator.Translate("WndAddPriceAction"+"_"+"SATURDAY","Sob"),
        CTranslator.Translate("WndAddPriceAction"+"_"+"SUNDAY","Ned")};
      m_pDays=new Hashtable();
      for(int i=0;i<=6;i++){
          CCheckBox pDay=new CCheckBox();
          pDay.Text=aDays[i];
          m_pDays[i]=pDay;
          m_pLayout["pDays["+i+"]"].Controls.Add(pDay);
      }
      // Goes through OnSubmit like the other buttons of this window.
      m_pAllDays=new CButton();
      m_pAllDays.Text=CTranslator.Translate("WndAddPriceAction"+"_"+"ALLDAYS","Vsi dnevi");
      m_pAllDays.Submit+=OnSubmit;
      m_pLayout["pAllDays"].Controls.Add(m_pAllDays);

      // partners: everyone, the chosen ones, or every registered partner
      m_pPartnersType=new FlowLayoutPanel();
      m_pPartnersType.Dock=DockStyle.Fill;
      m_pLayout["pPartnersType"].Controls.Add(m_pPartnersType);
      // The three partner radios share m_pPartnersType as their container, so WinForms unchecks
      // the others when one is checked. The item radios sit in their own panel and form a separate
      // group. Every switch raises CheckedChanged for both the radio losing the check and the one
      // gaining it.
      m_pPartnersEveryone=new CRadioButton();
      m_pPartnersEveryone.Text=CTranslator.Translate("WndAddPriceAction"+"_"+"EVERYONE","Vsi kupci");
      m_pPartnersEveryone.AutoSize=true;
      m_pPartnersEveryone.CheckedChanged+=OnCheckedChanged;
      m_pPartnersType.Controls.Add(m_pPartnersEveryone);
      m_pPartnersSpecific=new CRadioButton();
      m_pPartnersSpecific.Text=CTranslator.Translate("WndAddPriceAction"+"_"+"SPECIFICPARTNERS","Izbrani partnerji");
      m_pPartnersSpecific.AutoSize=true;
      m_pPartnersSpecific.CheckedChanged+=OnCheckedChanged;
      m_pPartnersType.Controls.Add(m_pPartnersSpecific);
      m_pPartnersAllPartners=new CRadioButton();
      m_pPartnersAllPartners.Text=CTranslator.Translate("WndAddPriceAction"+"_"+"ALLPARTNERS","Vsi partnerji");
      m_pPartnersAllPartners.AutoSize=true;
      m_pPartnersAllPartners.CheckedChanged+=OnCheckedChanged;
      m_pPartnersType.Controls.Add(m_pPartnersAllPartners);

      // Read-only: rows come only from OnLoad and AddPartner and leave only through DeletePartner.
      // Rows.Add calls must pass the values in column order, the id first and then the title.
      m_pPartnersGrid=new CDataGridView();
      m_pPartnersGrid.AllowUserToAddRows=false;
      m_pPartnersGrid.AllowUserToDeleteRows=false;
      m_pPartnersGrid.AllowUserToResizeRows=false;
      m_pPartnersGrid.ReadOnly=true;
      m_pLayout["pPartnersGrid"].Controls.Add(m_pPartnersGrid);
      // The hidden iPartner column keeps the key that Submit sends and that AddPartner compares
      // against, looked up by this column name.
      m_pPartnersGrid.Columns.Add(new CDataGridViewTextBoxColumn("iPartner","iPartner",typeof(int),null){Visible=false});
      m_pPartnersGrid.Columns.Add(new CDataGridViewTextBoxColumn("sTitle",CTranslator.Translate("WndAddPriceAction"+"_"+"PARTNER","Partner"),typeof(string),null){m_bFill=true});
      m_pPartnerSearch=new CTextBox(typeof(string));
      m_pLayout["pPartnerSearch"].Controls.Add(m_pPartnerSearch);
      m_pPartnerAdd=new CButton();
      m_pPartnerAdd.Text=CTranslator.Translate("WndAddPriceAction"+"_"+"ADDLOWER","dodaj");
      m_pPartnerAdd.Submit+=OnSubmit;
      m_pLayout["pPartnerAdd"].Controls.Add(m_pPartnerAdd);
      m_pPartnerDelete=new CButton();
      m_pPartnerDelete.Text=CTranslator.Translate("WndAddPriceAction"+"_"+"DELETELOWER","odstrani");
      m_pPartnerDelete.Submit+=OnSubmit;
      m_pLayout["pPartnerDelete"].Controls.Add(m_pPartnerDelete);

      // items: every item with one discount, or the chosen items with their own prices
      m_pItemsType=new FlowLayoutPanel();
      m_pItemsType.Dock=DockStyle.Fill;
      m_pLayout["pItemsType"].Controls.Add(m_pItemsType);
      m_pItemsAll=new CRadioButton();
      m_pItemsAll.Text=CTranslator.Translate("WndAddPriceAction"+"_"+"ALLITEMS","Vsi artikli");
      m_pItemsAll.AutoSize=true;
      m_pItemsAll.CheckedChanged+=OnCheckedChanged;
      m_pItemsType.Controls.Add(m_pItemsAll);
      m_pItemsSpecific=new CRadioButton();
      m_pItemsSpecific.Text=CTranslator.Translate("WndAddPriceAction"+"_"+"SPECIFICITEMS","Izbrani artikli");
      m_pItemsSpecific.AutoSize=true;
      m_pItemsSpecific.CheckedChanged+=OnCheckedChanged;
      m_pItemsType.Controls.Add(m_pItemsSpecific);
      // A single discount, shown with two decimals, is sent only while the all-items radio is
      // checked.
      m_pItemDiscount=new CTextBox(typeof(decimal));
      m_pItemDiscount.m_sFormat="N2";
      m_pLayout["pItemDiscount"].Controls.Add(m_pItemDiscount);

      // Unlike the partner grid, this grid is editable, but its read-only columns leave only
      // iDiscount, iValueNett and iValue open for input. CellEnter moves the cursor from the text
      // columns onto a price column.
      m_pItemsGrid=new CDataGridView();
      m_pItemsGrid.AllowUserToAddRows=false;
      m_pItemsGrid.AllowUserToDeleteRows=false;
      m_pItemsGrid.AllowUserToResizeRows=false;
      m_pItemsGrid.CellEnter+=OnCellEnter;
      m_pLayout["pItemsGrid"].Controls.Add(m_pItemsGrid);
      // Submit and the handlers read the cells by these column names. OnLoad and AddItem add eight
      // values in exactly this order: iItem, sCipher, sTitle, iOriginalValueNett, iOriginalValue,
      // iDiscount, iValueNett, iValue.
      m_pItemsGrid.Columns.Add(new CDataGridViewTextBoxColumn("iItem","iItem",typeof(int),null){Visible=false});
      m_pItemsGrid.Columns.Add(new CDataGridViewTextBoxColumn("sCipher",CTranslator.Translate("WndAddPriceAction"+"_"+"CIPHER","Šifra"),typeof(string),null){Width=80,ReadOnly=true});
      m_pItemsGrid.Columns.Add(new CDataGridViewTextBoxColumn("sTitle",CTranslator.Translate("WndAddPriceAction"+"_"+"4BBF25C0","Naziv"),typeof(string),null){m_bFill=true,ReadOnly=true});
      // The original prices are shown only; the action's discount or prices are typed in.
      m_pItemsGrid.Columns.Add(new CDataGridViewTextBoxColumn("iOriginalValueNett",CTranslator.Translate("WndAddPriceAction"+"_"+"ORIGINALVALUENETT","Cena brez DDV"),typeof(decimal),"N2"){Width=80,ReadOnly=true});
      m_pItemsGrid.Columns.Add(new CDataGridViewTextBoxColumn("iOriginalValue",CTranslator.Translate("WndAddPriceAction"+"_"+"ORIGINALVALUE","Cena"),typeof(decimal),"N2"){Width=80,ReadOnly=true});
      m_pItemsGrid.Columns.Add(new CDataGridViewTextBoxColumn("iDiscount",CTranslator.Translate("WndAddPriceAction"+"_"+"DISCOUNT","Popust %"),typeof(decimal),"N2"){Width=70});
      m_pItemsGrid.Columns.Add(new CDataGridViewTextBoxColumn("iValueNett",CTranslator.Translate("WndAddPriceAction"+"_"+"VALUENETT","Akc. cena brez DDV"),typeof(decimal),"N2"){Width=90});
      m_pItemsGrid.Columns.Add(new CDataGridViewTextBoxColumn("iValue",CTranslator.Translate("WndAddPriceAction"+"_"+"VALUE","Akc. cena"),typeof(decimal),"N2"){Width=80});
      // The item search text opens the item picker prefilled in AddItem and is the pattern for
      // SearchItemInside.
      m_pItemSearch=new CTextBox(typeof(string));
      m_pLayout["pItemSearch"].Controls.Add(m_pItemSearch);
      m_pItemAdd=new CButton();
      m_pItemAdd.Text=CTranslator.Translate("WndAddPriceAction"+"_"+"ADDLOWER","dodaj");
      m_pItemAdd.Submit+=OnSubmit;
      m_pLayout["pItemAdd"].Controls.Add(m_pItemAdd);
      m_pItemSearchInside=new CButton();
      m_pItemSearchInside.Text=CTranslator.Translate("WndAddPriceAction"+"_"+"SEARCHINSIDE","išči v seznamu");
      m_pItemSearchInside.Submit+=OnSubmit;
      m_pLayout["pItemSearchInside"].Controls.Add(m_pItemSearchInside);
      m_pItemDelete=new CButton();
      m_pItemDelete.Text=CTranslator.Translate("WndAddPriceAction"+"_"+"DELETELOWER","odstrani");
      m_pItemDelete.Submit+=OnSubmit;
      m_pLayout["pItemDelete"].Controls.Add(m_pItemDelete);
  }catch(Exception pException){
      // The report joins the exception message, the exception's own stack trace and the current
      // call stack, then goes to CDebug's log, file, mail and message box. The same block ends
      // every method of this window.
      sError=pException.Message+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
/// <summary>
/// Runs only from Dispose(true), inside the try block whose finally still calls base.Dispose.
/// </summary>
private void ReleaseResources()
{
string sError;
  try{

  }catch(Exception pException){
      sError=pException.Message+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
/// <summary>
/// Creates the window on first access. If construction throws, the error is reported and the getter
/// returns null on that call.
/// </summary>
public static CWndAddPriceAction Instance
{
    get
    {string sError;
      try{
            if(m_pInstance==null){
                m_pInstance=new CWndAddPriceAction();
            }
      }catch(Exception pException){
          sError=pException.Message+"("+pException.StackTrace+
             ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
      }
      return m_pInstance;
    }
}
/// <summary>
/// Splits the window height between the partner and item sections. A section in specific mode gets
/// a percentage and any other section gets a fixed pixel height. With only items specific, partners
/// get 22 px and items 50 %. With both specific, each gets 50 %.
/// </summary>
public void PositionPanel()
{
// Pixel heights used for a section that is not in specific mode.
int iMaxRowsPanel=22;
int iMaxRowsGrid=44;
string sError;
  try{
      // Counts the sections in specific mode. Only the two specific radios are counted, so the
      // value is 0, 1 or 2.
      int iChecked=0;
      if(m_pPartnersSpecific.Checked){
        iChecked++;
      }
      if(m_pItemsSpecific.Checked){
        iChecked++;
      }
      decimal iValue;
      // No grid is shown, so both sections get fixed heights that match their visible rows: 22 px
      // for the partner choice line, and 44 px for the item choice line plus the discount line.
      if(iChecked==0){
        CPanel.Container(m_pLayout["pPartnersPanel"]).m_iHeight=iMaxRowsPanel;
        CPanel.Container(m_pLayout["pPartnersPanel"]).m_iHeightUnit=CPanel.Unit.Pixel;
        CPanel.Container(m_pLayout["pItemsPanel"]).m_iHeight=iMaxRowsGrid;
        CPanel.Container(m_pLayout["pItemsPanel"]).m_iHeightUnit=CPanel.Unit.Pixel;
      }else{
        // Percentage for each specific section: 50 whether one section or both are specific.
        int iMax=0;
        if(iChecked==1){
          iMax=50;
        }
        if(iChecked==2){
          iMax=50;
        }
        if(iChecked==3){
          iMax=33;
        }
        // Example: with partners specific and items on all items, partners get 50 % and items keep
        // 44 px.
        if(m_pPartnersSpecific.Checked){
          iValue=iMax;
          CPanel.Container(m_pLayout["pPartnersPanel"]).m_iHeight=iValue;
          CPanel.Container(m_pLayout["pPartnersPanel"]).m_iHeightUnit=CPanel.Unit.Percent;
        }else{
          iValue=iMaxRowsPanel;
          CPanel.Container(m_pLayout["pPartnersPanel"]).m_iHeight=iValue;
          CPanel.Container(m_pLayout["pPartnersPanel"]).m_iHeightUnit=CPanel.Unit.Pixel;
        }
        if(m_pItemsSpecific.Checked){
          iValue=iMax;
          CPanel.Container(m_pLayout["pItemsPanel"]).m_iHeight=iValue;
          CPanel.Container(m_pLayout["pItemsPanel"]).m_iHeightUnit=CPanel.Unit.Percent;
        }else{
          iValue=iMaxRowsGrid;
          CPanel.Container(m_pLayout["pItemsPanel"]).m_iHeight=iValue;
          CPanel.Container(m_pLayout["pItemsPanel"]).m_iHeightUnit=CPanel.Unit.Pixel;
        }
      }

      // The heights set above take effect only when the layout is recomputed here.
      m_pLayout.PositionPanel();
  }catch(Exception pException){
      sError=pException.Message.ToString()+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
public void DeletePartner()
{string sError;
  try{
      // When no row is selected, nothing is removed and the user is told instead.
      if(m_pPartnersGrid.CurrentRow==null){
          CDebug.Show(CTranslator.Translate(
            "WndAddPriceAction"+"_"+"4BBF2EF1","Kupec ni izbran."),
            CDebug.Error);
          return;
      }
      // Only the current row goes. Submit sends whatever rows remain when the partners are in
      // specific mode.
      m_pPartnersGrid.Rows.Remove(m_pPartnersGrid.CurrentRow);
  }catch(Exception pException){
      sError=pException.Message.ToString()+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
/// <summary>
/// Shows the title of the partner in m_iPartner in the search box. The box is cleared first, so it
/// stays empty when m_iPartner is null or the request throws.
/// </summary>
public void InitializePartner()
{
string sError;
  try{
      // Events are disabled around each programmatic write so the search box does not react as if
      // the user had typed.
      m_pPartnerSearch.m_bEventsDisabled=true;
      m_pPartnerSearch.m_pValue=null;
      m_pPartnerSearch.m_bEventsDisabled=false;
      // The request asks the server for this one partner, and the Partner element of the reply
      // supplies the title.
      if(m_iPartner!=null){
          CCommunicationDocument pReq=new CCommunicationDocument();
          pReq["Packet"].AppendChild(pReq.CreateElement("GetPartners"));
          pReq["Packet"]["GetPartners"].SetAttribute("iPartner",CXml.ObjToXml(m_iPartner));
          CCommunicationDocument pRes=CManager.Send(CManager.m_pSession,pReq,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false, true, false) as CCommunicationDocument;
          XmlElement pPartner=pRes["Packet"]["Partner"];
          string sTitle=CXml.XmlToObj(typeof(string),pPartner.Attributes["sTitle"].Value) as string;
          m_pPartnerSearch.m_bEventsDisabled=true;
          m_pPartnerSearch.m_pValue=sTitle;
          m_pPartnerSearch.m_bEventsDisabled=false;
      }
  }catch(Exception pException){
      sError=pException.Message.ToString()+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
/// <summary>
/// Removes the current row of the items grid, taking its discount and action prices with it. With
/// no current row the user is told and nothing changes.
/// </summary>
public void DeleteItem()
{string sError;
  try{
      if(m_pItemsGrid.CurrentRow==null){
          CDebug.Show(CTranslator.Translate(
            "WndAddPriceAction"+"_"+"ITEMNOTSELECTED","Artikel ni izbran."),
            CDebug.Error);
          return;
      }
      m_pItemsGrid.Rows.Remove(m_pItemsGrid.CurrentRow);
  }catch(Exception pException){
      sError=pException.Message.ToString()+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
/// <summary>
/// Works like InitializePartner for m_iItem, except that a missing item is reported to the user.
/// </summary>
public void InitializeItem()
{CCommunicationDocument pReq;
string sError;
   try{m_pItemSearch.m_bEventsDisabled=true;
      m_pItemSearch.m_pValue=null;
      m_pItemSearch.m_bEventsDisabled=false;
      if(m_iItem!=null){
          pReq=new CCommunicationDocument();
          pReq["Packet"].AppendChild(pReq.CreateElement("GetItems"));
          // Asks for the item in the current region and registry language. bEmptyRegions and
          // bEmptyLanguages are both sent as true, as AddItem and OnLoad send them.
          pReq["Packet"]["GetItems"].SetAttribute("iRegion",CXml.ObjToXml(CManager.Region));
          pReq["Packet"]["GetItems"].SetAttribute("bEmptyRegions",CXml.ObjToXml(true));
          pReq["Packet"]["GetItems"].SetAttribute("bEmptyLanguages",CXml.ObjToXml(true));
          pReq["Packet"]["GetItems"].SetAttribute("sLanguage",CXml.ObjToXml(CManager.RegistryLanguage));
          pReq["Packet"]["GetItems"].SetAttribute("iItem",CXml.ObjToXml(m_iItem));
          CCommunicationDocument pRes;
          pRes=CManager.Send(CManager.m_pSession,pReq,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
          XmlElement pItem;
          pItem=pRes["Packet"]["Item"];
          // A reply without an Item element means the server has no item with this id.
          if(pItem!=null){
              m_pItemSearch.m_bEventsDisabled=true;
              m_pItemSearch.m_pValue=CXml.XmlToObj(typeof(string),pItem.Attributes["sTitle"].Value) as string;
              m_pItemSearch.m_bEventsDisabled=false;
          }else{
              CDebug.Show(CTranslator.Translate(
                "WndAddPriceAction"+"_"+"4D90AC57","Artikel ne obstaja."),
                CDebug.Error);
                // The id is cleared so no item id remains set without a title shown for it.
                m_iItem=null;
          }
      }
  }catch(Exception pException){
      sError=pException.Message.ToString()+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
/// <summary>
/// Shows the price action m_iPriceAction (GetPriceActions), or the defaults of a new one: active,
/// today, the whole day, every weekday, everyone, every item.
/// </summary>
public void OnLoad(object a,EventArgs b)
{string sError;
  try{
      // The rows of the previous showing go; the current cell first, so the grid checks no cell
      // of a row that is being removed.
      m_pPartnersGrid.CurrentCell=null;
      m_pPartnersGrid.Rows.Clear();
      m_pItemsGrid.CancelEdit();
      m_pItemsGrid.CurrentCell=null;
      m_pItemsGrid.Rows.Clear();
      // The previous showing's picks are forgotten, so the search boxes and ids do not carry over
      // into another action.
      m_iPartner=null;
      m_iItem=null;
      m_pPartnerSearch.m_pValue=null;
      m_pItemSearch.m_pValue=null;
      XmlElement pPriceAction=null;
      // Only an existing action is fetched. For a new one pPriceAction stays null and the defaults
      // branch runs.
      if(m_iPriceAction!=null){
          CCommunicationDocument pReq=new CCommunicationDocument();
          pReq["Packet"].AppendChild(pReq.CreateElement("GetPriceActions"));
          pReq["Packet"]["GetPriceActions"].SetAttribute("iPriceAction",CXml.ObjToXml(m_iPriceAction));
          CCommunicationDocument pRes=CManager.Send(CManager.m_pSession,pReq,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
          // A missing reply ends the dialog with Abort before any field is filled. The grids are
          // already empty by then.
          if(pRes==null){
              DialogResult=DialogResult.Abort;
              return;
          }
          pPriceAction=pRes["Packet"]["PriceAction"];
      }
      if(pPriceAction==null){
          m_pTitle.m_pValue=null;
          m_pActive.Checked=true;
          m_pDateBegin.Value=DateTime.Today;
          m_pDateEnd.Value=DateTime.Today;
          m_pTimeBegin.Value=DateTime.Today;
          // 23*60+59 = 1439 minutes after midnight is 23:59 today, so the default window covers
          // the whole day.
          m_pTimeEnd.Value=DateTime.Today.AddMinutes(23*60+59);
          for(int i=0;i<=6;i++){
              (m_pDays[i] as CCheckBox).Checked=true;
          }
          m_pPartnersEveryone.Checked=true;
          m_pItemsAll.Checked=true;
          m_pItemDiscount.m_pValue=null;
      }else{
          m_pTitle.m_pValue=CXml.XmlToObj(typeof(string),pPriceAction.GetAttribute("sTitle"));
          // An absent bActive reads as inactive, although a new action starts active.
          m_pActive.Checked=pPriceAction.GetAttribute("bActive")!=""&&(bool)CXml.XmlToObj(typeof(bool),pPriceAction.GetAttribute("bActive"));
          // An absent date or time attribute leaves the picker with the value from the previous
          // showing.
          if(pPriceAction.GetAttribute("pDateBegin")!=""){
              m_pDateBegin.Value=(DateTime)CXml.XmlToObj(typeof(DateTime),pPriceAction.GetAttribute("pDateBegin"));
          }
          if(pPriceAction.GetAttribute("pDateEnd")!=""){
              m_pDateEnd.Value=(DateTime)CXml.XmlToObj(typeof(DateTime),pPriceAction.GetAttribute("pDateEnd"));
          }
          if(pPriceAction.GetAttribute("pTimeBegin")!=""){
              m_pTimeBegin.Value=(DateTime)CXml.XmlToObj(typeof(DateTime),pPriceAction.GetAttribute("pTimeBegin"));
          }
          if(pPriceAction.GetAttribute("pTimeEnd")!=""){
              m_pTimeEnd.Value=(DateTime)CXml.XmlToObj(typeof(DateTime),pPriceAction.GetAttribute("pTimeEnd"));
          }
          // sDays lists the titles of the checked weekdays, as the page shows them.
          List<string> aDays=new List<string>(pPriceAction.GetAttribute("sDays").Split(new string[]{", "},StringSplitOptions.RemoveEmptyEntries));
          // Example with the default titles: sDays "Pon, Sre" checks Monday and Wednesday and
          // clears the other five days.
          for(int i=0;i<=6;i++){
              CCheckBox pDay=m_pDays[i] as CCheckBox;
              pDay.Checked=aDays.Contains(pDay.Text);
          }
          // This is the mapping Submit writes: "" or "0" is everyone, "1" is specific and "2" is
          // all partners. Any other value leaves all three unchecked, and OnCheckedChanged then
          // hides the grid.
          string iPartners=pPriceAction.GetAttribute("iPartnersType");
          m_pPartnersEveryone.Checked=iPartners==""||iPartners=="0";
          m_pPartnersSpecific.Checked=iPartners=="1";
          m_pPartnersAllPartners.Checked=iPartners=="2";
          // Any iItemsType other than "1", an absent one included, selects all items.
          m_pItemsAll.Checked=pPriceAction.GetAttribute("iItemsType")!="1";
          m_pItemsSpecific.Checked=pPriceAction.GetAttribute("iItemsType")=="1";
          m_pItemDiscount.m_pValue=pPriceAction.GetAttribute("iDiscount")==""?null:CXml.XmlToObj(typeof(decimal),pPriceAction.GetAttribute("iDiscount"));

          // the titles of the chosen partners and items come from their registries
          CCommunicationDocument pReq=new CCommunicationDocument();
          foreach(XmlNode pNode in pPriceAction.ChildNodes){
              XmlElement pChild=pNode as XmlElement;
              if(pChild==null){
                  continue;
              }
              if(pChild.Name=="Partner"){
                  XmlElement pGet=pReq.CreateElement("GetPartners");
                  pGet.SetAttribute("iPartner",pChild.GetAttribute("iPartner"));
                  pReq["Packet"].AppendChild(pGet);
              }
              if(pChild.Name=="Item"){
                  XmlElement pGet=pReq.CreateElement("GetItems");
                  pGet.SetAttribute("iRegion",CXml.ObjToXml(CManager.Region));
                  pGet.SetAttribute("bEmptyRegions",CXml.ObjToXml(true));
                  pGet.SetAttribute("bEmptyLanguages",CXml.ObjToXml(true));
                  pGet.SetAttribute("sLanguage",CXml.ObjToXml(CManager.RegistryLanguage));
                  pGet.SetAttribute("iItem",pChild.GetAttribute("iItem"));
                  pReq["Packet"].AppendChild(pGet);
              }
          }
          // Reply rows are indexed by element name plus id, for example "Partner12" and "Item12",
          // so a partner and an item with the same id stay apart.
          Hashtable pTitles=new Hashtable();
          if(pReq["Packet"].HasChildNodes){
              CCommunicationDocument pRes=CManager.Send(CManager.m_pSession,pReq,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
              // Without a reply the rows are still added below, with empty titles and empty
              // original prices.
              if(pRes!=null){
                  foreach(XmlNode pNode in pRes["Packet"].ChildNodes){
                      XmlElement pRow=pNode as XmlElement;
                      if(pRow!=null&&(pRow.Name=="Partner"||pRow.Name=="Item")){
                          pTitles[pRow.Name+pRow.GetAttribute("i"+pRow.Name)]=pRow;
                      }
                  }
              }
          }
          // The second pass adds the rows in the order the action lists its partners and items.
          foreach(XmlNode pNode in pPriceAction.ChildNodes){
              XmlElement pChild=pNode as XmlElement;
              if(pChild==null){
                  continue;
              }
              if(pChild.Name=="Partner"){
                  XmlElement pPartner=pTitles["Partner"+pChild.GetAttribute("iPartner")] as XmlElement;
                  // A partner the reply did not return still gets a row, with its id and an empty
                  // title.
                  m_pPartnersGrid.Rows.Add(CXml.XmlToObj(typeof(int),pChild.GetAttribute("iPartner")),pPartner==null?null:pPartner.GetAttribute("sTitle"));
              }
              if(pChild.Name=="Item"){
                  XmlElement pItem=pTitles["Item"+pChild.GetAttribute("iItem")] as XmlElement;
                  // The cipher, title and original prices come from the registry reply, and the
                  // discount and action prices from the action's own Item element. Each absent
                  // attribute gives an empty cell.
                  m_pItemsGrid.Rows.Add(
                    CXml.XmlToObj(typeof(int),pChild.GetAttribute("iItem")),
                    pItem==null?null:pItem.GetAttribute("sCipher"),
                    pItem==null?null:pItem.GetAttribute("sTitle"),
                    pItem==null||pItem.GetAttribute("iValueNett")==""?null:CXml.XmlToObj(typeof(decimal),pItem.GetAttribute("iValueNett")),
                    pItem==null||pItem.GetAttribute("iValue")==""?null:CXml.XmlToObj(typeof(decimal),pItem.GetAttribute("iValue")),
                    pChild.GetAttribute("iDiscount")==""?null:CXml.XmlToObj(typeof(decimal),pChild.GetAttribute("iDiscount")),
                    pChild.GetAttribute("iValueNett")==""?null:CXml.XmlToObj(typeof(decimal),pChild.GetAttribute("iValueNett")),
                    pChild.GetAttribute("iValue")==""?null:CXml.XmlToObj(typeof(decimal),pChild.GetAttribute("iValue")));
              }
          }
      }
      // the radio buttons' handler shows the sections that belong to the choices
      OnCheckedChanged(m_pPartnersEveryone,EventArgs.Empty);
      // Any radio of a group can serve as sender, because the handler reads the Checked states of
      // the whole group and not the sender's.
      OnCheckedChanged(m_pItemsAll,EventArgs.Empty);
  }catch(Exception pException){
      sError=pException.Message+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
/// <summary>
/// The grids leave no current cell behind: the next showing creates their handles again, and a grid
/// commits its current cell then, before OnLoad has put the new rows in.
/// </summary>
public void OnClosing(object a,System.ComponentModel.CancelEventArgs b)
{string sError;
  try{
      // A value still being typed in the items grid is dropped, not committed, when the window
      // closes.
      m_pItemsGrid.CancelEdit();
      m_pItemsGrid.CurrentCell=null;
      m_pPartnersGrid.CurrentCell=null;
  }catch(Exception pException){
      sError=pException.Message+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
public void OnKeyDown(object a,KeyEventArgs b)
{string sError;
  try{
      switch(b.KeyCode){
          case Keys.Escape:
              // Setting DialogResult closes the modal dialog with Cancel. Nothing is sent.
              DialogResult=DialogResult.Cancel;
              b.Handled=true;
              break;
          case Keys.F12:
              // Submit closes the dialog only when the save succeeds. After a failed check the
              // window stays open with its message.
              Submit();
              b.Handled=true;
              break;
      }
  }catch(Exception pException){
      sError=pException.Message+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
/// <summary>
/// Checks the entries and stores the price action (AddPriceAction for a new one, UpdatePriceAction
/// with its key otherwise) with its chosen partners and items as Partner and Item children. The
/// dialog closes with OK and m_iPriceAction holds the stored key.
/// </summary>
public void Submit()
{string sError;
  try{
      // A price being typed is taken over; a cell only entered keeps its value.
      if(m_pItemsGrid.IsCurrentCellDirty){
          m_pItemsGrid.EndEdit();
      }
      string sTitle=m_pTitle.m_pValue as string;
      // A title of only spaces counts as empty. The trimmed title is what gets stored.
      if(sTitle==null||sTitle.Trim()==""){
          CDebug.Show(CTranslator.Translate(
            "WndAddPriceAction"+"_"+"TITLEEMPTY","Opis akcije ni vnesen."),
            CDebug.Error);
          m_pTitle.Focus();
          return;
      }
      // Only the days are compared, so an end on the same day as the begin passes. The two times
      // are not compared with each other.
      if(m_pDateEnd.Value.Date<m_pDateBegin.Value.Date){
          CDebug.Show(CTranslator.Translate(
            "WndAddPriceAction"+"_"+"DATEENDBEFOREBEGIN","Datum konca je pred datumom začetka."),
            CDebug.Error);
          return;
      }
      // Specific mode needs at least one row. The other partner choices ignore the grid.
      if(m_pPartnersSpecific.Checked&&m_pPartnersGrid.Rows.Count==0){
          CDebug.Show(CTranslator.Translate(
            "WndAddPriceAction"+"_"+"4BBF2EF1","Kupec ni izbran."),
            CDebug.Error);
          return;
      }
      if(m_pItemsSpecific.Checked&&m_pItemsGrid.Rows.Count==0){
          CDebug.Show(CTranslator.Translate(
            "WndAddPriceAction"+"_"+"ITEMNOTSELECTED","Artikel ni izbran."),
            CDebug.Error);
          return;
      }
      // Joins the checked day titles with ", " in Monday-to-Sunday order. With the default titles,
      // Monday and Friday give "Pon, Pet", and no checked day gives an empty string.
      string sDays="";
      for(int i=0;i<=6;i++){
          CCheckBox pDay=m_pDays[i] as CCheckBox;
          if(pDay.Checked){
              sDays+=(sDays==""?"":", ")+pDay.Text;
          }
      }
      string sCommand=m_iPriceAction==null?"AddPriceAction":"UpdatePriceAction";
      CCommunicationDocument pReq=new CCommunicationDocument();
      XmlElement pPriceAction=pReq.CreateElement(sCommand);
      pReq["Packet"].AppendChild(pPriceAction);
      if(m_iPriceAction!=null){
          pPriceAction.SetAttribute("iPriceAction",CXml.ObjToXml(m_iPriceAction));
      }
      pPriceAction.SetAttribute("sTitle",CXml.ObjToXml(sTitle.Trim()));
      pPriceAction.SetAttribute("bActive",CXml.ObjToXml(m_pActive.Checked));
      // The date pickers send midnight of their day. The time pickers send their whole value, date
      // part included.
      pPriceAction.SetAttribute("pDateBegin",CXml.ObjToXml(m_pDateBegin.Value.Date));
      pPriceAction.SetAttribute("pDateEnd",CXml.ObjToXml(m_pDateEnd.Value.Date));
      pPriceAction.SetAttribute("pTimeBegin",CXml.ObjToXml(m_pTimeBegin.Value));
      pPriceAction.SetAttribute("pTimeEnd",CXml.ObjToXml(m_pTimeEnd.Value));
      pPriceAction.SetAttribute("sDays",CXml.ObjToXml(sDays));
      // The codes 0, 1 and 2 are the ones OnLoad maps back to the three partner radios.
      pPriceAction.SetAttribute("iPartnersType",CXml.ObjToXml(m_pPartnersSpecific.Checked?1:m_pPartnersAllPartners.Checked?2:0));
      pPriceAction.SetAttribute("iItemsType",CXml.ObjToXml(m_pItemsSpecific.Checked?1:0));
      // The single discount is sent only with all items. With specific items, each Item child
      // carries its own values.
      pPriceAction.SetAttribute("iDiscount",CXml.ObjToXml(m_pItemsAll.Checked?m_pItemDiscount.m_pValue:null));
      // Grid rows go out only in specific mode, so rows left in a grid after switching to another
      // choice are not part of the saved action.
      if(m_pPartnersSpecific.Checked){
          foreach(DataGridViewRow pRow in m_pPartnersGrid.Rows){
              XmlElement pPartner=pReq.CreateElement("Partner");
              pPartner.SetAttribute("iPartner",CXml.ObjToXml(pRow.Cells["iPartner"].Value));
              pPriceAction.AppendChild(pPartner);
          }
      }
      if(m_pItemsSpecific.Checked){
          foreach(DataGridViewRow pRow in m_pItemsGrid.Rows){
              XmlElement pItem=pReq.CreateElement("Item");
              pItem.SetAttribute("iItem",CXml.ObjToXml(pRow.Cells["iItem"].Value));
              // An empty cell is passed on as its null value, so a row may carry a discount,
              // prices, both or neither.
              pItem.SetAttribute("iDiscount",CXml.ObjToXml(pRow.Cells["iDiscount"].Value));
              pItem.SetAttribute("iValueNett",CXml.ObjToXml(pRow.Cells["iValueNett"].Value));
              pItem.SetAttribute("iValue",CXml.ObjToXml(pRow.Cells["iValue"].Value));
              pPriceAction.AppendChild(pItem);
          }
      }
      CCommunicationDocument pRes=CManager.Send(CManager.m_pSession,pReq,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
      // Send has already reported a refused write; the dialog stays open.
      if(pRes==null||pRes["Packet"]["PriceAction"]==null){
          return;
      }
      // The key from the reply lets the caller find the action, which matters most when a new one
      // was just added.
      m_iPriceAction=CXml.XmlToObj(typeof(int),pRes["Packet"]["PriceAction"].GetAttribute("iPriceAction")) as ValueType;
      DialogResult=DialogResult.OK;
  }catch(Exception pException){
      sError=pException.Message+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
/// <summary>
/// Adds an item to the action's items. Without iItem the item is chosen in CWndItems, searched
/// by the text of the item search box. An item that does not exist is reported by InitializeItem
/// and not added; one already in the list is only selected.
/// </summary>
public void AddItem(ValueType iItem)
{string sError;
  try{
      if(iItem==null){
          // The item picker opens with this window's search text. Its events are off while the
          // text is set, so the prefill raises no ValueChanged handling in the picker.
          CWndItems pItems=CWndItems.Instance;
          pItems.m_pInput.m_bEventsDisabled=true;
          pItems.m_pInput.m_pValue=m_pItemSearch.m_pValue;
          pItems.m_pInput.m_bEventsDisabled=false;
          // Cancel, or OK with no selected row, adds nothing.
          if(pItems.ShowDialog()!=DialogResult.OK||pItems.m_pDataGrid.CurrentRow==null){
              return;
          }
          iItem=pItems.m_pDataGrid.CurrentRow.Cells["iItem"].Value as ValueType;
      }
      // InitializeItem checks the id against the server and clears m_iItem when the item is
      // missing, which the next check catches.
      m_iItem=iItem;
      InitializeItem();
      if(m_iItem==null){
          return;
      }
      // Equals matches only a cell holding the same boxed type and value, for example int 15
      // against int 15. Selecting sCipher raises OnCellEnter, which moves the cursor on to a price
      // cell of that row.
      foreach(DataGridViewRow pRow in m_pItemsGrid.Rows){
          if(m_iItem.Equals(pRow.Cells["iItem"].Value)){
              m_pItemsGrid.CurrentCell=pRow.Cells["sCipher"];
              return;
          }
      }
      // This second GetItems request fetches the cipher, title and prices for the new row.
      CCommunicationDocument pReq=new CCommunicationDocument();
      pReq["Packet"].AppendChild(pReq.CreateElement("GetItems"));
      pReq["Packet"]["GetItems"].SetAttribute("iRegion",CXml.ObjToXml(CManager.Region));
      pReq["Packet"]["GetItems"].SetAttribute("bEmptyRegions",CXml.ObjToXml(true));
      pReq["Packet"]["GetItems"].SetAttribute("bEmptyLanguages",CXml.ObjToXml(true));
      pReq["Packet"]["GetItems"].SetAttribute("sLanguage",CXml.ObjToXml(CManager.RegistryLanguage));
      pReq["Packet"]["GetItems"].SetAttribute("iItem",CXml.ObjToXml(m_iItem));
      CCommunicationDocument pRes=CManager.Send(CManager.m_pSession,pReq,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
      if(pRes==null||pRes["Packet"]["Item"]==null){
          return;
      }
      XmlElement pItem=pRes["Packet"]["Item"];
      // A new row starts with no discount and no action prices. The cursor lands on iDiscount, one
      // of the price columns, so OnCellEnter leaves it there.
      int iIndex=m_pItemsGrid.Rows.Add(
        m_iItem,
        pItem.GetAttribute("sCipher"),
        pItem.GetAttribute("sTitle"),
        pItem.GetAttribute("iValueNett")==""?null:CXml.XmlToObj(typeof(decimal),pItem.GetAttribute("iValueNett")),
        pItem.GetAttribute("iValue")==""?null:CXml.XmlToObj(typeof(decimal),pItem.GetAttribute("iValue")),
        null,null,null);
      m_pItemsGrid.CurrentCell=m_pItemsGrid.Rows[iIndex].Cells["iDiscount"];
  }catch(Exception pException){
      sError=pException.Message+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
/// <summary>
/// Adds a partner chosen in CWndPartners, searched by the text of the partner search box. One
/// already in the list is only selected.
/// </summary>
public void AddPartner()
{string sError;
  try{
      CWndPartners pPartners=CWndPartners.Instance;
      pPartners.m_pInput.m_bEventsDisabled=true;
      pPartners.m_pInput.m_pValue=m_pPartnerSearch.m_pValue;
      pPartners.m_pInput.m_bEventsDisabled=false;
      if(pPartners.ShowDialog()!=DialogResult.OK){
          return;
      }
      // The picker's chosen id becomes m_iPartner. InitializePartner then shows that partner's
      // title in the search box, and the box's text becomes the new row's title.
      m_iPartner=pPartners.m_iPartner;
      InitializePartner();
      // Null when the picker returned no partner.
      if(m_iPartner==null){
          return;
      }
      foreach(DataGridViewRow pRow in m_pPartnersGrid.Rows){
          if(m_iPartner.Equals(pRow.Cells["iPartner"].Value)){
              m_pPartnersGrid.CurrentCell=pRow.Cells["sTitle"];
              return;
          }
      }
      int iIndex=m_pPartnersGrid.Rows.Add(m_iPartner,m_pPartnerSearch.m_pValue);
      m_pPartnersGrid.CurrentCell=m_pPartnersGrid.Rows[iIndex].Cells["sTitle"];
  }catch(Exception pException){
      sError=pException.Message+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
/// <summary>
/// Looks for the text of the item search box in the ciphers and titles of the action's own items,
/// starting after the current row, and makes the next match current.
/// </summary>
public void SearchItemInside()
{string sError;
  try{
      string sSearch=m_pItemSearch.m_pValue as string;
      if(sSearch==null||sSearch.Trim()==""){
          return;
      }
      // Both sides are lower-cased with ToLower, so a search for "ABC" finds the cipher "abc12".
      sSearch=sSearch.Trim().ToLower();
      int iCount=m_pItemsGrid.Rows.Count;
      // The search starts after the current row and wraps around. Example: with 5 rows and current
      // row 3, it checks rows 4, 0, 1, 2 and 3.
      int iStart=m_pItemsGrid.CurrentRow==null?0:m_pItemsGrid.CurrentRow.Index+1;
      // With an empty grid the loop does not run, so the modulo never divides by zero, and the
      // not-found message follows.
      for(int i=0;i<iCount;i++){
          DataGridViewRow pRow=m_pItemsGrid.Rows[(iStart+i)%iCount];
          // Convert.ToString turns an empty cell into an empty string, which matches no search
          // text here, since blank searches returned earlier.
          if(Convert.ToString(pRow.Cells["sCipher"].Value).ToLower().Contains(sSearch)||
             Convert.ToString(pRow.Cells["sTitle"].Value).ToLower().Contains(sSearch)){
              m_pItemsGrid.CurrentCell=pRow.Cells["sCipher"];
              return;
          }
      }
      CDebug.Show(CTranslator.Translate(
        "WndAddPriceAction"+"_"+"ITEMNOTINLIST","Artikla ni v seznamu."),
        CDebug.Error);
  }catch(Exception pException){
      sError=pException.Message+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
public void OnShown(object a,EventArgs b)
{string sError;
  try{
    // Brings the window to the front with focus each time it is shown.
    Activate();
  }catch(Exception pException){
      sError=pException.Message+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
/// <summary>
/// Dispatches the window's buttons by sender. base.OnSubmit still runs for every sender, including
/// the ones handled here.
/// </summary>
public override void OnSubmit(object a,EventArgs b)
{string sError;
  try{
      if(a==m_pAllDays){
        // m_pDays holds the seven weekday check boxes keyed 0 to 6. This button only checks them
        // and never clears them.
        for(int i=0;i<=6;i++){
            CCheckBox pCheckBox=m_pDays[i] as CCheckBox;
            pCheckBox.Checked=true;
        }
      }
      if(a==m_pPartnerAdd){
          AddPartner();
      }
      if(a==m_pPartnerDelete){
          DeletePartner();
      }
      if(a==m_pItemAdd){
          AddItem(null);
      }
      if(a==m_pItemSearchInside){
          SearchItemInside();
      }
      if(a==m_pItemDelete){
          DeleteItem();
      }
      base.OnSubmit(a,b);
  }catch(Exception pException){
      sError=pException.Message.ToString()+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
public void OnCheckedChanged(object a,EventArgs b)
{string sError;
  try{
    IDictionaryEnumerator pEnum;
     // The amount-action scan runs first for every sender. A sender that is not one of those check
     // boxes passes through it without changing anything.
     pEnum=m_pAmountActions.GetEnumerator();
      while(pEnum.MoveNext()){
          Hashtable pInfo=pEnum.Value as Hashtable;
          CheckBox pAmountEnabled=
            pInfo["pEnabled"] as CheckBox;
          // Amount actions behave as a radio group: checking one clears all the others. Unchecking
          // changes nothing else, so all of them may end up cleared.
          if(a==pAmountEnabled){
              if(pAmountEnabled.Checked){
                  IDictionaryEnumerator pEnum2=m_pAmountActions.GetEnumerator();
                  while(pEnum2.MoveNext()){
                      Hashtable pInfo2=pEnum2.Value as Hashtable;
                      CheckBox pAmountEnabled2=
                        pInfo2["pEnabled"] as CheckBox;
                      if(a!=pAmountEnabled2){
                          pAmountEnabled2.Checked=false;
                      }
                  }
                  // The sender has been found, so the outer scan can stop.
                  break;
              }
          }
      }
      // Only the specific choice shows the partner grid; the other two choices hide it.
      if(a==m_pPartnersEveryone||a==m_pPartnersSpecific||a==m_pPartnersAllPartners){
          if(m_pPartnersEveryone.Checked||m_pPartnersAllPartners.Checked){
              m_pLayout["pPartnersSpecificContainer"].m_bVisible=false;
          }else if(m_pPartnersSpecific.Checked){
              m_pLayout["pPartnersSpecificContainer"].m_bVisible=true;
          }else{
              // Reached when none of the three is checked, for example after an iPartnersType
              // outside 0 to 2.
              m_pLayout["pPartnersSpecificContainer"].m_bVisible=false;
          }
          // Visibility changes alter how much room each section needs, so the heights are
          // recomputed.
          PositionPanel();
      }
      if(a==m_pItemsAll||a==m_pItemsSpecific){
          // All items shows only the discount line, specific items shows only the grid, and with
          // neither checked both are hidden.
          if(m_pItemsAll.Checked){
              m_pLayout["pItemsAllContainer"].m_bVisible=true;
              m_pLayout["pItemsSpecificContainer"].m_bVisible=false;
          }else if(m_pItemsSpecific.Checked){
              m_pLayout["pItemsAllContainer"].m_bVisible=false;
              m_pLayout["pItemsSpecificContainer"].m_bVisible=true;
          }else{
              m_pLayout["pItemsSpecificContainer"].m_bVisible=false;
              m_pLayout["pItemsAllContainer"].m_bVisible=false;
          }
          PositionPanel();
      }
  }catch(Exception pException){
      sError=pException.Message+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
/// <summary>
/// Saves the window state on every resize. Width and height are stored only when the window is not
/// maximized, so the remembered normal size survives a maximized session.
/// </summary>
public void OnResize(object a,EventArgs b)
{string sError;
  try{
      bool bMaximized=WindowState==FormWindowState.Maximized;
      // The maximized flag is stored on every resize, whatever the state.
      COptions.m_pOptions["Options"]["WndAddPriceAction"].SetAttribute(
        "bMaximized",CXml.ObjToXml(bMaximized));
      if(!bMaximized){
          COptions.m_pOptions["Options"]["WndAddPriceAction"].SetAttribute(
            "iWidth",CXml.ObjToXml(Width));
          COptions.m_pOptions["Options"]["WndAddPriceAction"].SetAttribute(
            "iHeight",CXml.ObjToXml(Height));
      }
      // The options file is written on every Resize event, including each step of a drag.
      COptions.SaveOptions();
  }catch(Exception pException){
      sError=pException.Message+"("+pException.StackTrace+
     ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
/// <summary>
/// When the user enters a non-price cell in the items grid, focus moves to a price cell in the same
/// row.
/// </summary>
public void OnCellEnter(object a,DataGridViewCellEventArgs b)
{
string sError;
  try{
      // Only the items grid is handled. Any other sender does nothing.
      if(a==m_pItemsGrid){
        if(m_pItemsGrid.m_bEventsDisabled)
          return;
        // Header cells report negative indexes.
        if(b.ColumnIndex<0||b.RowIndex<0)
          return;
        DataGridViewRow pRow=m_pItemsGrid.Rows[b.RowIndex];
        if(pRow==null)
          return;
        DataGridViewCell pCell=pRow.Cells[b.ColumnIndex];
        if(pCell==null)
          return;
         // A cell in one of the five price columns stays as entered. The hidden iItem, sCipher and
         // sTitle send the cursor on to a price cell.
         if(pCell.ColumnIndex!=m_pItemsGrid.Columns["iOriginalValueNett"].Index&&
         pCell.ColumnIndex!=m_pItemsGrid.Columns["iOriginalValue"].Index&&
            pCell.ColumnIndex!=m_pItemsGrid.Columns["iValue"].Index&&
            pCell.ColumnIndex!=m_pItemsGrid.Columns["iValueNett"].Index&&
            pCell.ColumnIndex!=m_pItemsGrid.Columns["iDiscount"].Index){
            // Later checks override earlier ones. The first column holding a decimal, in the order
            // iValue, iValueNett, iOriginalValue, iOriginalValueNett, is chosen; when none holds
            // one, iDiscount is used.
            DataGridViewCell pCell2=pRow.Cells["iDiscount"];
            if(pRow.Cells["iOriginalValueNett"].Value is decimal){
                pCell2=pRow.Cells["iOriginalValueNett"];
            }
            if(pRow.Cells["iOriginalValue"].Value is decimal){
                pCell2=pRow.Cells["iOriginalValue"];
            }
            if(pRow.Cells["iValueNett"].Value is decimal){
                pCell2=pRow.Cells["iValueNett"];
            }
            // Example: with iValue and iValueNett empty and iOriginalValue 12.00, the cursor goes
            // to iOriginalValue.
            if(pRow.Cells["iValue"].Value is decimal){
                pCell2=pRow.Cells["iValue"];
            }
            // Setting CurrentCell from inside a cell-enter handler is a reentrant call that
            // DataGridView rejects. The change is therefore queued to run after this event
            // finishes.
            m_pItemsGrid.BeginInvoke(new SetCurrentCellDelegate(SetCurrentCell),pCell2);
        }
    }
  }catch(Exception pException){
      sError=pException.Message.ToString()+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
/// <summary>
/// Matches SetCurrentCell, so that BeginInvoke can queue a call with one cell as its argument.
/// </summary>
public delegate void SetCurrentCellDelegate(DataGridViewCell pCell);
/// <summary>
/// This runs later through BeginInvoke, when the row may already have been removed, so any failure
/// while setting the cell is ignored.
/// </summary>
public void SetCurrentCell(DataGridViewCell pCell)
{string sError;
  try{
      try{
      m_pItemsGrid.CurrentCell=pCell;
      }catch(Exception){}
  }catch(Exception pException){
      sError=pException.Message.ToString()+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}

/// <summary>
/// base.Dispose must run even if ReleaseResources throws, which is why it sits in the finally
/// block.
/// </summary>
protected override void Dispose(bool a)
{
  if(a){
    try{
      ReleaseResources();
    }finally{
       base.Dispose(true);
    }
  }else{
      // The finalizer path skips ReleaseResources and lets only the base class clean up.
      base.Dispose(false);
  }
}
}
