/*
 * Turns a small HTML-style markup of a table with rows and cells into a Windows Forms panel that
 * sizes and places its rows and cells itself and paints their backgrounds and borders. Initialize
 * parses the XML into Tr and Td objects, fills each cell's content panel with text or a nested
 * CPanel, and puts an Element handle for every id into a shared map. PositionPanel turns the
 * parsed sizes into pixel boxes, manages the vertical scroll bar and moves the cell panels; it
 * runs on resize, on scrolling and when most Element setters change a value. OnPaint draws from
 * the same row and cell fields, and the loop fields it shares with PositionPanel are saved and
 * restored around it. Initialize lays nothing out, so a resize or an explicit PositionPanel call
 * must follow it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

/// <summary>
/// Rows are not controls. The panel keeps Tr objects in a list and paints them, and only each
/// cell's content panel is a real child control, added directly to this panel rather than to a row.
/// A cell's painted box and its panel are therefore placed separately: the box through its Left,
/// Top, Width and Height fields, and the panel through its Location and Size.
/// </summary>
class CPanel : Panel {
    /// <summary>
    /// Shared by every panel. It multiplies pixel sizes at parse time (cell padding and spacing,
    /// row heights, cell widths, maximum sizes and padding styles) and the scroll bar width when
    /// the bar is first created, each product truncated toward zero; border widths and font sizes
    /// are not scaled. Example: a factor of 1.25 turns "20px" into 25 and "9px" into 11. Changing
    /// it after Initialize does not rescale anything already parsed.
    /// </summary>
    public static decimal m_iGlobalSizeFactor = 1;
    public object m_pData;
    /// <summary>
    /// The id map of this panel, used by the one-argument Initialize and by the indexer. A nested
    /// table is parsed into its outer table's map, so the nested panel's own map stays empty and
    /// its indexer finds nothing; such ids are found through the outer panel.
    /// </summary>
    public Hashtable m_pIds;
    /// <summary>
    /// Rows in markup order, hidden ones included. Layout and painting skip a hidden row but keep
    /// its index, and that index decides whether cell spacing goes before a row.
    /// </summary>
    private ArrayList m_aChildNodes;
    private string m_sId;
    /// <summary>
    /// The handle for the table itself; Initialize stores it in the id map under the table's id
    /// attribute.
    /// </summary>
    private Element m_pElement;
    /// <summary>
    /// Table border widths in pixels, 0 and black by default. They inset the rows: the top border
    /// moves the first row down, the left border moves every row right, and the left and right
    /// borders together narrow every row.
    /// </summary>
    private int m_iBorderTopSize;
    private Color m_pBorderTopColor;
    private int m_iBorderBottomSize;
    private Color m_pBorderBottomColor;
    private int m_iBorderLeftSize;
    private Color m_pBorderLeftColor;
    private int m_iBorderRightSize;
    private Color m_pBorderRightColor;
    private ScrollbarType m_iVerticalScrollbarType;
    /// <summary>
    /// Created by the first layout that needs it and then reused; later layouts only show or hide
    /// it, so its Value survives while it is hidden.
    /// </summary>
    private ScrollBar m_pVerticalScrollbar;
    private ScrollbarType m_iHorizontalScrollbarType;
    private ScrollBar m_pHorizontalScrollbar;
    /// <summary>
    /// Cell padding is added on all four sides of every cell's content panel, on top of that cell's
    /// own padding and border. Cell spacing is the gap between neighbouring rows and between
    /// neighbouring cells of a row, never at the outer edges of the table.
    /// </summary>
    private int m_iCellPadding;
    private int m_iCellSpacing;
    /// <summary>
    /// A boxed Color, or null when no colour was given. Null makes layout and painting fall back to
    /// the parent control's colour; the ValueType field type is what allows that null.
    /// </summary>
    private ValueType m_pBackColor;
    /// <summary>
    /// False hides every row and cell and skips the table borders, but the CPanel control itself
    /// stays shown with its background colour.
    /// </summary>
    private bool m_bVisible;
    /// <summary>
    /// These loop counters and the current row and cell are fields rather than locals, so
    /// PositionPanel and OnPaint work on the same four values. Any other method that loops with
    /// them and can run during a layout needs to save and restore them the same way OnPaint does.
    /// </summary>
    private int m_iChildNodes;
    private int m_iChildNodes2;
    private Tr m_pTr;
    private Td m_pTd;
    /// <summary>
    /// Set by the first layout pass when any visible row is an auto row. While it is true the
    /// scroll bar is not set up and m_iTotalHeight reports 0.
    /// </summary>
    private bool m_bAutoHeight;
    /// <summary>
    /// Scratch value: the base height in pixels that the current percentage row is measured
    /// against.
    /// </summary>
    private decimal m_iHeight;
    private bool m_bVerticalScrollbarVisible;
    /// <summary>
    /// Running top edge while rows are placed; it starts below the table's top border and is
    /// shifted up by the scroll value.
    /// </summary>
    private int m_iCurrentTop;
    private int m_iTop;
    private bool m_bAutoWidth;
    /// <summary>
    /// Scratch value: the base width in pixels that the current percentage cell is measured
    /// against.
    /// </summary>
    private decimal m_iWidth;
    private int m_iNewWidth;
    private int m_iNewHeight;
    private int m_iCurrentLeft;
    /// <summary>
    /// Sum of the table's top and bottom borders, the pixel and percentage row heights, and the
    /// spacing before each later pixel row; auto rows add nothing. It decides whether an Auto
    /// scroll bar is needed and how much height is left over for auto rows.
    /// </summary>
    private int p_iTotalHeight;
    /// <summary>
    /// Running width of the pixel and percentage cells of the row being laid out, spacing included;
    /// it is reset to 0 at the start of every row.
    /// </summary>
    private int p_iTotalWidth;
    /// <summary>
    /// The bottom and right border bands as last clamped by OnPaint; only OnPaint reads them.
    /// </summary>
    private int m_iRealBorderBottomSize;
    private int m_iRealBorderRightSize;
    /// <summary>
    /// The total height passed on with the last TotalHeightChanged; it starts at 0.
    /// </summary>
    private int p_iLastTotalHeight;
    private int m_iMaximum;
    /// <summary>
    /// The large change from the most recent layout. The scroll maximum is computed before this is
    /// refreshed from the new total, so each maximum uses the previous layout's large change, which
    /// is 0 on the first layout.
    /// </summary>
    private int m_iLargeChange;

    
    /// <summary>
    /// Raised from PositionPanel, with this panel as sender, when the fixed total height differs
    /// from the one last reported; handlers run synchronously inside the layout.
    /// </summary>
    public event EventHandler TotalHeightChanged;
    /// <summary>
    /// One brush reused for every fill in OnPaint; GetSolidBrush swaps its colour between fills.
    /// </summary>
    SolidBrush p_pSolidBrush;

    /// <summary>
    /// Sets every border to 0 and black and the table to visible, then docks the panel to fill its
    /// parent and hooks the size and mouse events. No rows exist until Initialize runs.
    /// </summary>
    public CPanel() {
        bool bDispose = false;
        try {
            m_aChildNodes = new ArrayList();
            m_pIds = new Hashtable();
            m_pElement = new Element(this, Type.Table);

            m_bVisible = true;
            m_iBorderTopSize = 0;
            m_pBorderTopColor = Color.Black;
            m_iBorderBottomSize = 0;
            m_pBorderBottomColor = Color.Black;
            m_iBorderLeftSize = 0;
            m_pBorderLeftColor = Color.Black;
            m_iBorderRightSize = 0;
            m_pBorderRightColor = Color.Black;

            // Fill docking makes the panel take its parent's whole client area; a nested table
            // therefore fills its cell's content panel, and every resize of that panel raises
            // Resize here.
            this.Dock = DockStyle.Fill;

            // Resize drives layout, so a panel that is never resized or docked into a parent is
            // only laid out when PositionPanel is called directly.
            this.Resize += new EventHandler(this.OnResize);
            this.MouseWheel += new MouseEventHandler(this.OnMouseWheel);
            // The mouse-down handler asks for focus, since wheel messages are sent to the focused
            // control.
            this.MouseDown += new MouseEventHandler(this.OnMouseDown);
            bDispose = true;
        }
        catch(Exception ePx) {
            // Every catch in this class builds the same report from the exception message, its
            // stack trace and the current call stack, passes it to the four CDebug calls and then
            // carries on, so no exception leaves the method to its caller.
            string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n", Environment.StackTrace);
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
            bDispose = true;
        }
        finally {
            if(!bDispose)
                this.Dispose(true);
        }
    }

    //[INDEXER]

    public Element this[string a] {
        // Reads this panel's own map: an unknown id gives null, since a Hashtable returns null for
        // a missing key and the as cast keeps it null.
        get {
            Element m_pElement = m_pIds[a] as Element;
            return m_pElement;
        }
    }

    //[/INDEXER]

    //[PUBLIC]

    public void Initialize(string sHtml, Hashtable pIds) {
        // i is never changed in this method, so rows and cells marked "*" store 0 as their height
        // or width value; their size comes only from the layout.
        int i = 0;

        // Initialize only builds rows, cells and controls; it never calls PositionPanel, so
        // nothing is placed until a resize or an explicit layout. The row list and the id map are
        // not cleared first, so a second call appends the new rows after the old ones.
        try {
            XmlDocument pXmlDocument = new XmlDocument();
            // With no resolver, external entities and DTDs referred to in the markup are not
            // fetched while it is parsed.
            pXmlDocument.XmlResolver = null;
            // The markup must be well-formed XML: a single root element, every tag closed and
            // every attribute value quoted. HTML-only entities such as &nbsp; are not declared, so
            // they make the load throw; the catch below reports it and the panel is left without
            // rows.
            pXmlDocument.InnerXml = sHtml;
            // Only a root element named exactly "table" is read. Any other root leaves the panel
            // empty and without rows, and no error is reported.
            XmlElement pXmlElement = pXmlDocument["table"];
            if(null == pXmlElement) return;
            foreach(XmlAttribute pXmlAttribute in pXmlElement.Attributes) {
                string sKey = CXml.XmlToObj(typeof(string), pXmlAttribute.Name) as string; // attribute name
                string sValue = CXml.XmlToObj(typeof(string), pXmlAttribute.Value) as string; // attribute value
                // Attributes with an empty value are logged and skipped, so an empty attribute
                // keeps the default instead of failing a parse.
                if(null == sValue || sValue.Equals("")) { CDebug.Debug("CPanel: Empty attribute value found for key [" + sKey + "]."); continue; }
                // The switch compares attribute names exactly, in lower case, so ID or BGCOLOR
                // does nothing. Attributes it does not list are dropped without a log entry,
                // unlike unknown style keys.
                switch(sKey) {
                    case "id":
                        string sCurrentId = sValue;
                        m_sId = sCurrentId;
                        // Ids go into the shared table given by the caller, so nested tables
                        // register their ids in the same map. A later element with the same id
                        // replaces the earlier entry.
                        pIds[sCurrentId] = m_pElement;
                        break;
                    case "bgcolor":
                        string sBackColor = sValue;
                        // A value FromHtml cannot read throws, and the catch at the end stops the
                        // whole parse; since rows are read after the table's attributes, no rows
                        // are built at all.
                        Color pColor = ColorTranslator.FromHtml(sBackColor);
                        // Storing the boxed colour turns the table's unset null into a set colour,
                        // which then wins over the parent's colour in both layout and painting.
                        m_pBackColor = pColor;
                        break;
                    case "cellpadding":
                    {
                        string s = sValue;
                        // Cell padding and spacing are only read in pixels and are scaled by the
                        // global size factor, truncating toward zero. Example: "5px" with a factor
                        // of 1.5 gives 7. Other units leave the value unchanged.
                        if(s.EndsWith("px")) {
                            // int.Parse takes only a whole number, so "1.5px" throws and ends the
                            // parse, while "-2px" is read as a negative size.
                            var x = int.Parse(s.Substring(0, s.Length - 2));
                            var k = (decimal) x;
                            var i2 = m_iGlobalSizeFactor * k;
                            m_iCellPadding = (int) i2;
                        };
                        break;
                    }
                    case "cellspacing":
                    {
                        string s = sValue;
                        if(s.EndsWith("px")) {
                            var x = int.Parse(s.Substring(0, s.Length - 2));
                            var k = (decimal) x;
                            var i2 = m_iGlobalSizeFactor * k;
                            m_iCellSpacing = (int) i2;
                        };
                        break;
                    }
                    case "style":
                        string sStyle = sValue;

                        // The style is split on ";" and each part on ":". A part that does not
                        // give exactly one key and one value, such as one containing a second
                        // colon, is skipped.
                        string[] componentsOfAttribute = sStyle.Split(new[] {';'});
                        foreach(string substring in componentsOfAttribute) {

                            string sCurrentSubstring = substring.Trim();
                            // A trailing ";" leaves an empty last part, which is skipped here.
                            if(sCurrentSubstring.Length == 0) continue;
                            string[] sAttribute = (sCurrentSubstring.Split(new[] {':'}));
                            if(sAttribute.Length != 2) continue;
                            // Style keys and values are lower-cased, so style matching ignores
                            // case, unlike attribute names; colour names and hex digits therefore
                            // reach FromHtml in lower case.
                            string sStyleKey = sAttribute[0].Trim().ToLower(); // key
                            string sStyleValue = sAttribute[1].Trim().ToLower(); // value

                            if(sStyleKey == "border" || sStyleKey == "border-left" || sStyleKey == "border-right" || sStyleKey == "border-top" || sStyleKey == "border-bottom") {
                                // The value is split on single spaces, so "1px  solid red" with
                                // two spaces gives four words and a non-zero border is skipped as
                                // malformed. A zero border still needs the suffix, as "0px": a
                                // bare "0" is one character, too short to cut two from, so
                                // Substring throws and the parse ends.
                                string[] parameters = sStyleValue.Split(new[] {' '});
                                if(parameters.Length ==
                                   0
                                ) continue; ;

                                // The border width is read by cutting the last two characters from
                                // the first word, so it expects a "px" suffix; any other form
                                // makes int.Parse throw, and the outer catch ends the whole parse.
                                // Border widths are not scaled by the global size factor.
                                var borderSize = int.Parse(parameters[0].Substring(0, parameters[0].Length -
                                                                                       2
                                ));
                                var borderColor =
                                    new Color(); // FYI: When border is 0, the name Border must still be in the style

                                // A zero-width border takes black and needs no further words. A
                                // non-zero width needs exactly three words (width, style, colour)
                                // and is otherwise skipped; the middle word is never read.
                                if(borderSize == 0) {
                                    borderColor = Color.Black;
                                } else {
                                    if(parameters.Length != 3) continue; ;
                                    // Only the third word is taken as the colour, so "1px red
                                    // solid" hands "solid" to FromHtml, which throws and ends the
                                    // parse.
                                    borderColor = ColorTranslator.FromHtml(parameters[2]);
                                };

                                // A later "border-top", "border-left" and so on overrides the
                                // matching side of an earlier "border", because the parts are
                                // applied in the order written.
                                if(sStyleKey == "border") {
                                    m_iBorderTopSize = borderSize;
                                    m_pBorderTopColor = borderColor;
                                    m_iBorderBottomSize = borderSize;
                                    m_pBorderBottomColor = borderColor;
                                    m_iBorderLeftSize = borderSize;
                                    m_pBorderLeftColor = borderColor;
                                    m_iBorderRightSize = borderSize;
                                    m_pBorderRightColor = borderColor;
                                } else {
                                    if(sStyleKey == "border-top") {
                                        m_iBorderTopSize = borderSize;
                                        m_pBorderTopColor = borderColor;
                                    } else {
                                        if(sStyleKey == "border-bottom") {
                                            m_iBorderBottomSize = borderSize;
                                            m_pBorderBottomColor = borderColor;
                                        } else {
                                            if(sStyleKey == "border-left") {
                                                m_iBorderLeftSize = borderSize;
                                                m_pBorderLeftColor = borderColor;
                                            } else {
                                                if(sStyleKey == "border-right") {
                                                    m_iBorderRightSize = borderSize;
                                                    m_pBorderRightColor = borderColor;
                                                };
                                            };
                                        };
                                    };
                                };
                            } else {
                                // Only "none" is acted on, and it only ever sets the flag to
                                // false, so a later "display: block" cannot undo an earlier
                                // "display: none".
                                if(sStyleKey == "display") {
                                    if(sStyleValue == "none") m_bVisible = false;
                                } else {
                                    if(sStyleKey == "overflow") {
                                        // "overflow" sets both directions; "overflow-x" and
                                        // "overflow-y" set one. Any other value leaves the current
                                        // setting, which starts as Hidden.
                                        if(sStyleValue == "auto") {
                                            m_iVerticalScrollbarType = ScrollbarType.Auto;
                                            m_iHorizontalScrollbarType = ScrollbarType.Auto;
                                        } else {
                                            if(sStyleValue == "scroll") {
                                                m_iVerticalScrollbarType = ScrollbarType.Visible;
                                                m_iHorizontalScrollbarType = ScrollbarType.Visible;
                                            } else {
                                                if(sStyleValue == "hidden") {
                                                    m_iVerticalScrollbarType = ScrollbarType.Hidden;
                                                    m_iHorizontalScrollbarType = ScrollbarType.Hidden;
                                                };
                                            };
                                        };
                                    } else {
                                        if(sStyleKey == "overflow-x") {
                                            if(sStyleValue == "auto") {
                                                m_iHorizontalScrollbarType = ScrollbarType.Auto;
                                            } else {
                                                if(sStyleValue == "scroll") {
                                                    m_iHorizontalScrollbarType = ScrollbarType.Visible;
                                                } else {
                                                    if(sStyleValue == "hidden") {
                                                        m_iHorizontalScrollbarType = ScrollbarType.Hidden;
                                                    };
                                                };
                                            };
                                        } else {
                                            if(sStyleKey == "overflow-y") {
                                                if(sStyleValue == "auto") {
                                                    m_iVerticalScrollbarType = ScrollbarType.Auto;
                                                } else {
                                                    if(sStyleValue == "scroll") {
                                                        m_iVerticalScrollbarType = ScrollbarType.Visible;
                                                    } else {
                                                        if(sStyleValue == "hidden") {
                                                            m_iVerticalScrollbarType = ScrollbarType.Hidden;
                                                        };
                                                    };
                                                };
                                            } else {
                                                    // Keys not handled above, such as text-align or font
                                                    // styles on the table, are logged with the key and
                                                    // otherwise ignored.
                                                    CDebug.Debug("CPanel: Unknown style attribute found [" + sStyleKey
                                                                 +
                                                                 "]");
                                                
                                            };
                                        };
                                    };
                                };
                            };
                        };
                        break;
                };
            };
            // Only element children named "tr" become rows. Iteration stops at the first child
            // that is not an element, such as a text node or comment, because the "as XmlElement"
            // cast yields null.
            for(XmlElement pTrXmlElement = pXmlElement.FirstChild as XmlElement; pTrXmlElement != null;
                pTrXmlElement = pTrXmlElement.NextSibling as XmlElement) {
                // Other elements, including tbody and thead, are skipped together with everything
                // inside them, so rows wrapped in tbody are never read. Whitespace between tags is
                // not kept as a node by default, so indented markup still reaches every row.
                if(pTrXmlElement.Name != "tr") continue; ;

                // A new row starts with the Unknown height unit. A row whose markup gives no
                // recognised height keeps that unit; layout never sets its Height, so it stays 0
                // and its cells get no room.
                Tr pTrPanel = new Tr();
                // The row is added to the table before its attributes are read, so a parse failure
                // after this point still leaves the row in the list.
                AppendChild(pTrPanel);

                foreach(XmlAttribute pXmlAttribute in pTrXmlElement.Attributes) {
                    string sKey = CXml.XmlToObj(typeof(string), pXmlAttribute.Name) as string; // attribute name
                    string sValue = CXml.XmlToObj(typeof(string), pXmlAttribute.Value) as string; // attribute value
                    if(null == sValue || sValue.Equals("")) { CDebug.Debug("CPanel: Empty attribute value found for key [" + sKey + "]."); continue; }
                    switch(sKey) {
                        case "id":
                            string sTrId = sValue;
                            // Registers the row's handle, so callers can change its height,
                            // maximum height, visibility, colour and borders by id.
                            pTrPanel.m_sId = sTrId;
                            pIds[sTrId] = pTrPanel.m_pElement;
                            break;
                        case "bgcolor":
                            string sTrBackColor = sValue;
                            Color pColor = ColorTranslator.FromHtml(sTrBackColor);
                            // The row colour is the fallback for its cells' panels and painted
                            // boxes when a cell has no colour of its own, and it fills the row
                            // background.
                            pTrPanel.m_pBackColor = pColor;
                            break;
                        case "height":
                        {
                            var s = sValue;
                            // A row height is "*" for an auto row, "Npx" for pixels scaled by the
                            // global size factor, or "N%" parsed with en-US rules so the decimal
                            // point does not depend on the machine culture. Any other text leaves
                            // the unit Unknown, and such a row takes no part in height sizing.
                            if(s == "*") {
                                pTrPanel.m_iHeightUnit = Unit.AutoSize;
                                var k = (decimal) i;
                                pTrPanel.m_iHeight = k;
                            } else {
                                if(s.EndsWith("px")) {
                                    pTrPanel.m_iHeightUnit = Unit.Pixel;
                                    // For a row, "40px" with a factor of 1.5 gives a height of 60;
                                    // the product is truncated to a whole number before it is
                                    // stored as a decimal.
                                    var x = int.Parse(s.Substring(0, s.Length - 2));
                                    var k = (decimal) x;
                                    var i2 = (int) (m_iGlobalSizeFactor * k);
                                    var k2 = (decimal) i2;
                                    pTrPanel.m_iHeight = k2;
                                } else {
                                    if(s.EndsWith("%")) {
                                        pTrPanel.m_iHeightUnit = Unit.Percent;
                                        string i3 = s.Substring(0, s.Length - 1);
                                        // The percentage is parsed with en-US culture so that
                                        // "12.5%" means twelve and a half on every machine.
                                        var c2 = new System.Globalization.CultureInfo("en-US");
                                        // decimal.Parse keeps fractions, so "33.3%" is stored as
                                        // 33.3 and only the pixel height computed from it in
                                        // layout is truncated.
                                        var i4 = decimal.Parse(i3, c2);
                                        pTrPanel.m_iHeight = i4;
                                    };
                                };
                            };
                            break;
                        }
                        case "style":
                            string sTrStyle = sValue;

                            string[] componentsOfAttribute = sTrStyle.Split(new[] {';'});
                            foreach(string substring in componentsOfAttribute) {
                                string sCurrentSubstring = substring.Trim();
                                if(sCurrentSubstring.Length == 0) continue;
                                string[] sAttribute = (sCurrentSubstring.Split(new[] {':'}));
                                if(sAttribute.Length != 2) continue;
                                string sStyleKey = sAttribute[0].Trim().ToLower(); // key
                                string sStyleValue = sAttribute[1].Trim().ToLower(); // value

                                // A "height" style on a row is read the same way as the height
                                // attribute; the one that comes later in the attribute list wins.
                                if(sStyleKey == "height") {
                                    var s = sStyleValue;
                                    if(s == "*") {
                                        pTrPanel.m_iHeightUnit = Unit.AutoSize;
                                        var k = (decimal) i;
                                        pTrPanel.m_iHeight = k;
                                    } else {
                                        if(s.EndsWith("px")) {
                                            pTrPanel.m_iHeightUnit = Unit.Pixel;
                                            var x = int.Parse(s.Substring(0, s.Length - 2));
                                            var k = (decimal) x;
                                            var i2 = (int) (m_iGlobalSizeFactor * k);
                                            var k2 = (decimal) i2;
                                            pTrPanel.m_iHeight = k2;
                                        } else {
                                            if(s.EndsWith("%")) {
                                                pTrPanel.m_iHeightUnit = Unit.Percent;
                                                string i3 = s.Substring(0, s.Length - 1);
                                                var c2 = new System.Globalization.CultureInfo("en-US");
                                                var i4 = decimal.Parse(i3, c2);
                                                pTrPanel.m_iHeight = i4;
                                            };
                                        };
                                    };
                                } else {
                                    // Max height is only accepted in pixels and is scaled like the
                                    // height; 0 means no limit.
                                    if(sStyleKey == "max-height") {
                                        // The maximum only caps percentage and auto rows; a pixel
                                        // height is used exactly as written.
                                        var s = sStyleValue;
                                        // Any other unit is logged and leaves the maximum as it
                                        // was, 0 unless set before, which means no limit.
                                        if(s.EndsWith("px")) {
                                            var x = int.Parse(s.Substring(0, s.Length - 2));
                                            var k = (decimal) x;
                                            var i2 = (int) (m_iGlobalSizeFactor * k);
                                            var k2 = (decimal) i2;
                                            pTrPanel.m_iMaxHeight = k2;
                                        } else {
                                                CDebug.Debug("CPanel: Unsupported unit for max-width style. Only px is supported.");
                                            
                                        };
                                    } else {
                                        // Row borders are parsed like table borders. They are
                                        // drawn inside the row box and the cells sit within them:
                                        // a top border moves every cell of the row down, and a
                                        // left border moves the first cell right.
                                        if(sStyleKey == "border" || sStyleKey == "border-left" ||
                                           sStyleKey == "border-right" ||
                                           sStyleKey == "border-top" || sStyleKey == "border-bottom") {
                                            string[] parameters = sStyleValue.Split(new[] {' '});
                                            if(parameters.Length ==
                                               0
                                            ) continue; ;

                                            var borderSize = int.Parse(parameters[0].Substring(0, parameters[0].Length -
                                                                                                   2
                                            ));
                                            var borderColor =
                                                new Color
                                                (); // FYI: When border is 0, the name Border must still be in the style

                                            if(borderSize == 0) {
                                                borderColor = Color.Black;
                                            } else {
                                                if(parameters.Length != 3) continue; ;
                                                borderColor = ColorTranslator.FromHtml(parameters[2]);
                                            };

                                            if(sStyleKey == "border") {
                                                pTrPanel.m_iBorderTopSize = borderSize;
                                                pTrPanel.m_pBorderTopColor = borderColor;
                                                pTrPanel.m_iBorderBottomSize = borderSize;
                                                pTrPanel.m_pBorderBottomColor = borderColor;
                                                pTrPanel.m_iBorderLeftSize = borderSize;
                                                pTrPanel.m_pBorderLeftColor = borderColor;
                                                pTrPanel.m_iBorderRightSize = borderSize;
                                                pTrPanel.m_pBorderRightColor = borderColor;
                                            } else {
                                                if(sStyleKey == "border-top") {
                                                    pTrPanel.m_iBorderTopSize = borderSize;
                                                    pTrPanel.m_pBorderTopColor = borderColor;
                                                } else {
                                                    if(sStyleKey == "border-bottom") {
                                                        pTrPanel.m_iBorderBottomSize = borderSize;
                                                        pTrPanel.m_pBorderBottomColor = borderColor;
                                                    } else {
                                                        if(sStyleKey == "border-left") {
                                                            pTrPanel.m_iBorderLeftSize = borderSize;
                                                            pTrPanel.m_pBorderLeftColor = borderColor;
                                                        } else {
                                                            if(sStyleKey == "border-right") {
                                                                pTrPanel.m_iBorderRightSize = borderSize;
                                                                pTrPanel.m_pBorderRightColor = borderColor;
                                                            };
                                                        };
                                                    };
                                                };
                                            };
                                        } else {
                                            if(sStyleKey == "display") {
                                                // A hidden row stays in the list; layout gives it no
                                                // height and hides the panels of all its cells.
                                                if(sStyleValue == "none") pTrPanel.m_bVisible = false;
                                            } else {

                                                    CDebug.Debug("CPanel: Unknown style attribute found [" + sStyleKey +
                                                                 "]");
                                            };
                                        };
                                    };
                                };
                            };
                            break;
                    };
                };

                // Cells are read like rows: only "td" elements count, and the first child that is
                // not an element ends the list.
                for(XmlElement pTdXmlElement = pTrXmlElement.FirstChild as XmlElement; pTdXmlElement != null;
                    pTdXmlElement = pTdXmlElement.NextSibling as XmlElement) {
                    if(pTdXmlElement.Name != "td") continue; ;

                    // A new cell starts with the Unknown width unit. With no recognised width,
                    // layout never sets its Width, so it stays 0 and the next cell starts at the
                    // same left edge.
                    Td pTdPanel = new Td();
                    // Adding the cell to its row also adds the cell's content panel to this
                    // table's controls, so Tr.AppendChild needs the row's parent already set.
                    pTrPanel.AppendChild(pTdPanel);

                    foreach(XmlAttribute pXmlAttribute in pTdXmlElement.Attributes) {
                        string sKey = CXml.XmlToObj(typeof(string), pXmlAttribute.Name) as string; // attribute name
                        string sValue = CXml.XmlToObj(typeof(string), pXmlAttribute.Value) as string; // attribute value
                        if(null == sValue || sValue.Equals("")) { CDebug.Debug("CPanel: Empty attribute value found for key [" + sKey + "]."); continue; }
                        switch(sKey) {
                            case "id":
                                string sTdId = sValue;
                                pTdPanel.m_sId = sTdId;
                                // Registers the cell's handle; through it a caller can put text
                                // into the cell's label or text box and change its width, borders,
                                // colour and visibility.
                                pIds[sTdId] = pTdPanel.m_pElement;
                                break;
                            case "bgcolor":
                                string sTdBackColor = sValue;
                                Color pColor = ColorTranslator.FromHtml(sTdBackColor);
                                // The cell colour is the first choice both for the content panel's
                                // BackColor and for the painted cell box.
                                pTdPanel.m_pBackColor = pColor;
                                break;
                            case "width":
                            {
                                var s = sValue;
                                // "*" makes an auto cell, which takes the row width left over by
                                // the pixel and percentage cells of its row.
                                if(s == "*") {
                                    pTdPanel.m_iWidthUnit = Unit.AutoSize;
                                    var k = (decimal) i;
                                    pTdPanel.m_iWidth = k;
                                } else {
                                    if(s.EndsWith("px")) {
                                        pTdPanel.m_iWidthUnit = Unit.Pixel;
                                        var x = int.Parse(s.Substring(0, s.Length - 2));
                                        var k = (decimal) x;
                                        var i2 = (int) (m_iGlobalSizeFactor * k);
                                        var k2 = (decimal) i2;
                                        pTdPanel.m_iWidth = k2;
                                    } else {
                                        if(s.EndsWith("%")) {
                                            pTdPanel.m_iWidthUnit = Unit.Percent;
                                            string i3 = s.Substring(0, s.Length - 1);
                                            var c2 = new System.Globalization.CultureInfo("en-US");
                                            var i4 = decimal.Parse(i3, c2);
                                            // A percentage cell is measured against the whole
                                            // table width, not against the room other cells leave,
                                            // so two 60% cells in one row overflow it.
                                            pTdPanel.m_iWidth = i4;
                                        };
                                    };
                                };
                                break;
                            };
                            // Alignment attributes are skipped here and read below in one place
                            // after all attributes.
                            case "align":
                                break;
                            case "valign":
                                break;
                            case "style":
                                string sTdStyle = sValue;

                                string[] componentsOfAttribute = sTdStyle.Split(new[] {';'});
                                foreach(string substring in componentsOfAttribute) {
                                    string sCurrentSubstring = substring.Trim();
                                    if(sCurrentSubstring.Length == 0) continue;
                                    string[] sAttribute = (sCurrentSubstring.Split(new[] {':'}));
                                    if(sAttribute.Length != 2) continue;
                                    string sStyleKey = sAttribute[0].Trim().ToLower(); // key
                                    string sStyleValue = sAttribute[1].Trim().ToLower(); // value

                                    if(sStyleKey == "width") {
                                        var s = sStyleValue;
                                        if(s == "*") {
                                            pTdPanel.m_iWidthUnit = Unit.AutoSize;
                                            var k = (decimal) i;
                                            pTdPanel.m_iWidth = k;
                                        } else {
                                            if(s.EndsWith("px")) {
                                                pTdPanel.m_iWidthUnit = Unit.Pixel;
                                                var x = int.Parse(s.Substring(0, s.Length - 2));
                                                var k = (decimal) x;
                                                var i2 = (int) (m_iGlobalSizeFactor * k);
                                                var k2 = (decimal) i2;
                                                pTdPanel.m_iWidth = k2;
                                            } else {
                                                if(s.EndsWith("%")) {
                                                    pTdPanel.m_iWidthUnit = Unit.Percent;
                                                    string i3 = s.Substring(0, s.Length - 1);
                                                    var c2 = new System.Globalization.CultureInfo("en-US");
                                                    var i4 = decimal.Parse(i3, c2);
                                                    pTdPanel.m_iWidth = i4;
                                                };
                                            };
                                        };
                                    } else {
                                        // The maximum only caps percentage and auto cells; a pixel
                                        // width is used exactly as written.
                                        if(sStyleKey == "max-width") {
                                            var s = sStyleValue;
                                            if(s.EndsWith("px")) {
                                                var x = int.Parse(s.Substring(0, s.Length - 2));
                                                var k = (decimal) x;
                                                var i2 = (int) (m_iGlobalSizeFactor * k);
                                                var k2 = (decimal) i2;
                                                pTdPanel.m_iMaxWidth = k2;
                                            } else {
                                                    CDebug.Debug("CPanel: Unsupported unit for max-width style. Only px is supported.");
                                                
                                            };
                                        } else {
                                            if(sStyleKey == "border" || sStyleKey == "border-left" ||
                                               sStyleKey == "border-right" ||
                                               sStyleKey == "border-top" || sStyleKey == "border-bottom") {
                                                string[] parameters = sStyleValue.Split(new[] {' '});
                                                if(parameters.Length ==
                                                   0
                                                ) continue; ;

                                                var borderSize = int.Parse(parameters[0].Substring(0,
                                                                                                   parameters[0].Length
                                                                                                   -
                                                                                                   2
                                                ));
                                                var borderColor = new Color();

                                                if(borderSize == 0) {
                                                    borderColor = Color.Black;
                                                } else {
                                                    if(parameters.Length != 3) continue; ;
                                                    borderColor = ColorTranslator.FromHtml(parameters[2]);
                                                };

                                                if(sStyleKey == "border") {
                                                    pTdPanel.m_iBorderTopSize = borderSize;
                                                    pTdPanel.m_pBorderTopColor = borderColor;
                                                    pTdPanel.m_iBorderBottomSize = borderSize;
                                                    pTdPanel.m_pBorderBottomColor = borderColor;
                                                    pTdPanel.m_iBorderLeftSize = borderSize;
                                                    pTdPanel.m_pBorderLeftColor = borderColor;
                                                    pTdPanel.m_iBorderRightSize = borderSize;
                                                    pTdPanel.m_pBorderRightColor = borderColor;
                                                } else {
                                                    if(sStyleKey == "border-top") {
                                                        pTdPanel.m_iBorderTopSize = borderSize;
                                                        pTdPanel.m_pBorderTopColor = borderColor;
                                                    } else {
                                                        if(sStyleKey == "border-bottom") {
                                                            pTdPanel.m_iBorderBottomSize = borderSize;
                                                            pTdPanel.m_pBorderBottomColor = borderColor;
                                                        } else {
                                                            if(sStyleKey == "border-left") {
                                                                pTdPanel.m_iBorderLeftSize = borderSize;
                                                                pTdPanel.m_pBorderLeftColor = borderColor;
                                                            } else {
                                                                if(sStyleKey == "border-right") {
                                                                    pTdPanel.m_iBorderRightSize = borderSize;
                                                                    pTdPanel.m_pBorderRightColor = borderColor;
                                                                };
                                                            };
                                                        };
                                                    };
                                                };
                                            } else {
                                                if(sStyleKey == "padding" || sStyleKey == "padding-left" ||
                                                   sStyleKey == "padding-right" ||
                                                   sStyleKey == "padding-top" || sStyleKey == "padding-bottom") {
                                                    // Padding is only taken in pixels and scaled by the
                                                    // global size factor; any other unit sets that side
                                                    // to 0 rather than leaving it.
                                                    var paddingSize = 0;
                                                    // Only one value is read: a shorthand such as "2px
                                                    // 4px" is cut to "2px 4", which int.Parse rejects,
                                                    // ending the parse. Example: "4px" with a factor of
                                                    // 1.5 gives 6 on the named side.
                                                    if(sStyleValue.EndsWith("px")) {
                                                        var x = int.Parse(
                                                            sStyleValue.Substring(0, sStyleValue.Length -
                                                                                     2
                                                        ));
                                                        var k = (decimal) x;
                                                        paddingSize = (int) (m_iGlobalSizeFactor * k);
                                                    };

                                                    if(sStyleKey == "padding") {
                                                        pTdPanel.m_iPaddingTop = paddingSize;
                                                        pTdPanel.m_iPaddingBottom = paddingSize;
                                                        pTdPanel.m_iPaddingLeft = paddingSize;
                                                        pTdPanel.m_iPaddingRight = paddingSize;
                                                    } else {
                                                        if(sStyleKey == "padding-top") {
                                                            pTdPanel.m_iPaddingTop = paddingSize;
                                                        } else {
                                                            if(sStyleKey == "padding-bottom") {
                                                                pTdPanel.m_iPaddingBottom = paddingSize;
                                                            } else {
                                                                if(sStyleKey == "padding-left") {
                                                                    pTdPanel.m_iPaddingLeft = paddingSize;
                                                                } else {
                                                                    if(sStyleKey == "padding-right") {
                                                                        pTdPanel.m_iPaddingRight = paddingSize;
                                                                    };
                                                                };
                                                            };
                                                        };
                                                    };
                                                } else {
                                                    if(sStyleKey == "display") {
                                                        // Hides only this cell. The next cell still gets
                                                        // spacing before it, because spacing depends on the
                                                        // cell's index in the row, not on which cells are
                                                        // shown.
                                                        if(sStyleValue == "none") pTdPanel.m_bVisible = false;
                                                    } else {
                                                        if(sStyleKey == "font-size") {
                                                            // Font size is read in pixels and is not scaled by
                                                            // the global size factor. The label later builds its
                                                            // font in pixel units from it.
                                                            if(sStyleValue.EndsWith("px")) {
                                                                var x = int.Parse(
                                                                    sStyleValue.Substring(0, sStyleValue.Length
                                                                                             -
                                                                                             2
                                                                ));
                                                                pTdPanel.m_iFontSize = x;
                                                            };
                                                        } else {
                                                            if(sStyleKey == "color") {
                                                                Color pForeColor =
                                                                    ColorTranslator.FromHtml(sStyleValue);
                                                                pTdPanel.m_pForeColor = pForeColor;
                                                            } else {
                                                                if(sStyleKey == "font-weight") {
                                                                    if(sStyleValue == "bold") {
                                                                        // Bold is added to the existing style bits, and any
                                                                        // other font-weight value leaves the style as it
                                                                        // was.
                                                                        pTdPanel.m_pFontStyle |= FontStyle.Bold;
                                                                    };
                                                                } else {
                                                                        CDebug.Debug("CPanel: Unknown style attribute found [" + sStyleKey +
                                                                                     "]");
                                                                    
                                                                };
                                                            };
                                                        };
                                                    };
                                                };
                                            };
                                        };
                                    };
                                };
                                break;
                        };
                    };
                    // GetAttribute gives an empty string for a missing attribute. Alignment comes
                    // only from these two attributes; a text-align style ends up in the
                    // unknown-key log instead.
                    string align = pTdXmlElement.GetAttribute("align");
                    string valign = pTdXmlElement.GetAttribute("valign");
                    // A missing align or valign defaults to left and top. An unknown value on
                    // either leaves the cell at the top-left it was given when it was created.
                    if(null == align || align.Equals("")) align = "left";
                    if(null == valign || valign.Equals("")) valign = "top";
                    // Values are matched exactly, without trimming or lower-casing: valign
                    // "middle" or "absmiddle" with align "right" gives MiddleRight, while "Right"
                    // in capitals counts as unknown.
                    if(valign == "top") {
                        if(align == "left") {
                            pTdPanel.m_pAlign = ContentAlignment.TopLeft;
                        } else {
                            if(align == "center") {
                                pTdPanel.m_pAlign = ContentAlignment.TopCenter;
                            } else {
                                if(align == "right") {
                                    pTdPanel.m_pAlign = ContentAlignment.TopRight;
                                };
                            };
                        };
                    } else {
                        if(valign == "middle" || valign == "absmiddle") {
                            if(align == "left") {
                                pTdPanel.m_pAlign = ContentAlignment.MiddleLeft;
                            } else {
                                if(align == "center") {
                                    pTdPanel.m_pAlign = ContentAlignment.MiddleCenter;
                                } else {
                                    if(align == "right") {
                                        pTdPanel.m_pAlign = ContentAlignment.MiddleRight;
                                    };
                                };
                            };
                        } else {
                            if(valign == "bottom") {
                                if(align == "left") {
                                    pTdPanel.m_pAlign = ContentAlignment.BottomLeft;
                                } else {
                                    if(align == "center") {
                                        pTdPanel.m_pAlign = ContentAlignment.BottomCenter;
                                    } else {
                                        if(align == "right") {
                                            pTdPanel.m_pAlign = ContentAlignment.BottomRight;
                                        };
                                    };
                                };
                            };
                        };
                    };

                    // Content
                    for(XmlNode pXmlNode2 = pTdXmlElement.FirstChild;
                        pXmlNode2 != null; pXmlNode2 = pXmlNode2.NextSibling) {
                        // Unlike the row and cell loops, this loop visits every child node, so
                        // text, inline elements and nested tables can come in any order inside a
                        // cell.
                        if(pXmlNode2.Name == "table") {
                            XmlElement pXmlElement2 = pXmlNode2 as XmlElement;
                            // A nested table is parsed from its own outer XML into a new panel
                            // that shares this id map, then docked inside the cell's content
                            // panel; its layout runs when that panel is sized.
                            CPanel pCPanel = new CPanel();
                            // A failure inside the nested table is caught by that call, so the
                            // outer parse goes on with the next node.
                            pCPanel.Initialize(pXmlElement2.OuterXml, pIds);
                            pTdPanel.m_pPanel.Controls.Add(pCPanel);
                        } else {
                            // Only plain text nodes match; a CDATA section has the name
                            // "#cdata-section" and adds no text.
                            if(pXmlNode2.Name == "#text") {
                                XmlText pXmlText2 = pXmlNode2 as XmlText;
                                // The label is created on first use from the font, colour and
                                // alignment read above, so the style must be parsed before the
                                // text.
                                CLabel pCLabel = pTdPanel.m_pElement.Label;
                                // When a nested table or other control came first, the getter
                                // gives null and the text is dropped. Several text nodes write
                                // into the same label in turn, so the last one wins.
                                if(null != pCLabel) pCLabel.Text = pXmlText2.Value;
                            } else if(pXmlNode2 is XmlElement) {
                                // Inline markup around a cell's text (font, a, u): the text is
                                // the cell's label, and an id on it names the cell as well.
                                foreach(XmlNode pXmlInline in pXmlNode2.SelectNodes("descendant-or-self::*[@id]")) {
                                    // The XPath picks the inline element itself and any descendant
                                    // that carries an id, so every id inside the inline markup
                                    // leads to this cell's handle.
                                    pIds[((XmlElement)pXmlInline).GetAttribute("id")] = pTdPanel.m_pElement;
                                };
                                // InnerText joins all text below the element, so "<b>Total
                                // <i>due</i></b>" gives "Total due"; the inline tags' own
                                // attributes, such as a font colour, are not applied.
                                if(pXmlNode2.InnerText != "") {
                                    pTdPanel.m_pElement.Label.Text = pXmlNode2.InnerText;
                                };
                            };
                        };
                    };
                };
            };
        }
        catch(Exception ePx) {
            // After a failure the rows, cells and panels already built stay in place and nothing
            // is undone; the ids registered so far also stay in the map.
            string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                            Environment.StackTrace);
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Loads the markup into this panel, using the panel's own id map.
    /// </summary>
    public void Initialize(string sHtml) {
        try {
            // Hands this panel's own map to the parser, so ids from this markup and from every
            // nested table inside it can be read back through the indexer.
            Initialize(sHtml, m_pIds);
        }
        catch(Exception ePx) {
            string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                            Environment.StackTrace);
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    /// <summary>
    /// Lays out rows and cells in five steps: row heights, scroll bar, row widths, row tops, then
    /// cell sizes and positions. Each step reads values set by the one before it, so their order is
    /// fixed.
    /// </summary>
    public void PositionPanel() {
        int dY = 0;
        // Count of visible auto rows and the spacing before them, gathered in the first pass and
        // used when the auto rows are given their height.
        int iAutoRows = 0;
        int iAutoSpacing = 0;
        try {
            // A table colour set in the markup wins; otherwise the panel copies its parent's
            // colour at layout time, so a later change to the parent shows only after the next
            // layout.
            if(m_pBackColor != null)
                BackColor = (Color) m_pBackColor;
            else {
                if(Parent != null) {
                    Color c = Parent.BackColor;
                    this.BackColor = c;
                };
            };

            //
            // First pass: Calculate total height.
            //
            {
                // Reset on every layout, so once the last auto row is hidden or changed the scroll
                // bar and the real total come back.
                m_bAutoHeight = false;
                // The table borders are counted up front, so the total is never below their sum,
                // even when there are no rows.
                p_iTotalHeight = m_iBorderTopSize + m_iBorderBottomSize;
                for(m_iChildNodes = 0; m_iChildNodes < m_aChildNodes.Count; m_iChildNodes++) {
                    m_pTr = m_aChildNodes[m_iChildNodes] as Tr;
                    // With the whole table hidden every row is skipped, and the total is just the
                    // top and bottom borders.
                    if(!m_bVisible || !m_pTr.m_bVisible) continue; ;
                    if(m_pTr.m_iHeightUnit == Unit.Pixel) {
                        // Example: table borders 1 and 1, spacing 2 and two pixel rows of 100 and
                        // 50 give 2 + 100 + 50 + 2 = 154.
                        m_pTr.Height = (int) m_pTr.m_iHeight;
                        p_iTotalHeight += (int) m_pTr.m_iHeight;
                        // The first row adds no cell spacing; every later pixel row adds one
                        // spacing to the running total. Percentage rows take their spacing out of
                        // the base height instead, and auto rows add nothing here.
                        if(m_iChildNodes > 0) p_iTotalHeight += m_iCellSpacing;
                    } else {
                        if(m_pTr.m_iHeightUnit == Unit.Percent) {
                            int iFixedCellSpacing;
                            if(m_iChildNodes > 0) {
                                iFixedCellSpacing = m_iCellSpacing;
                            } else
                                iFixedCellSpacing = 0
                                        ;
                            // A percentage row is sized against the panel height minus the table's
                            // top and bottom borders, the row's own top and bottom borders and,
                            // for every row but the first, one cell spacing. Example: height 500,
                            // table borders 1+1, row borders 0, spacing 2 on the second row gives
                            // a base of 496, so a 50% row becomes 248 pixels.
                            m_iHeight =
                            (decimal) (Height - m_iBorderTopSize - m_iBorderBottomSize - m_pTr.m_iBorderTopSize -
                                       m_pTr.m_iBorderBottomSize - iFixedCellSpacing);
                            // The percentage is of the full base, not of the height the other rows
                            // leave, so two 60% rows together are taller than the panel.
                            decimal x1 = m_pTr.m_iHeight * m_iHeight / 100;
                            m_iNewHeight = (int) (x1);
                            // The maximum height only applies when it is above zero (dY stays 0
                            // here), so an unset maximum never clamps a row.
                            if(m_pTr.m_iMaxHeight > dY && (decimal) m_iNewHeight > m_pTr.m_iMaxHeight)
                                m_iNewHeight = (int) m_pTr.m_iMaxHeight;
                            m_pTr.Height = m_iNewHeight;
                            p_iTotalHeight += m_pTr.Height;
                        } else {
                            if(m_pTr.m_iHeightUnit == Unit.AutoSize) {
                                // Auto rows add no height in the first pass; only their number
                                // and spacing are kept. Their height is filled in later from what
                                // the other rows leave over, and any auto row also suppresses the
                                // vertical scroll bar.
                                m_bAutoHeight = true;
                                iAutoRows++;
                                if(m_iChildNodes > 0) iAutoSpacing += m_iCellSpacing;
                            };
                        };
                    };
                };
            }

            //
            // Set vertical scrollbar visibility
            //
            {
                // Reset on every layout, so the flag only says the bar is shown when this layout
                // shows it.
                m_bVerticalScrollbarVisible = false;
                // Height here is the panel's own height. With Visible the bar appears even when
                // everything fits; with Auto only when the fixed rows and borders are taller than
                // the panel.
                if(m_iVerticalScrollbarType == ScrollbarType.Visible ||
                   (m_iVerticalScrollbarType == ScrollbarType.Auto && p_iTotalHeight > Height)) {
                    // When an auto row is present the scroll bar is left alone, because an auto
                    // row always takes the remaining height and the content can therefore never
                    // need scrolling.
                    if(m_bAutoHeight) {
                    } else {
                        if(m_pVerticalScrollbar == null) {
                            m_pVerticalScrollbar = new VScrollBar();
                            // The bar is 20 pixels wide times the global factor, fixed when it is
                            // created: a factor of 1.5 gives 30, and a factor changed later does
                            // not resize it.
                            var i1 = new decimal(20);

                            decimal x1 = m_iGlobalSizeFactor * i1;
                            m_pVerticalScrollbar.Width = (int) x1;
                            // The handler is attached only when the bar is made, so reusing the
                            // bar never adds a second handler.
                            m_pVerticalScrollbar.ValueChanged += new EventHandler(this.OnValueChanged);
                            this.Controls.Add(m_pVerticalScrollbar);
                        };
                        // The bar spans the full panel height at the right edge; the rows are
                        // narrowed by its width further down so they end where it begins.
                        m_pVerticalScrollbar.Height = Height;
                        var x2 = new Point(this.Width - m_pVerticalScrollbar.Width, 0);
                        m_pVerticalScrollbar.Location = x2;
                        m_pVerticalScrollbar.Minimum = 0;
                        // The maximum is taken from the table's total height minus the visible
                        // height, plus the large change minus one, so that with the usual scroll
                        // bar rule (Value can reach Maximum - LargeChange + 1) the last row can be
                        // scrolled fully into view. Example: total 1000, visible 400, large change
                        // 100 gives a maximum of 699, so the value can reach 600. A negative
                        // result is clamped to 0.
                        m_iMaximum = p_iTotalHeight - Height + m_iLargeChange - 1;
                        if(m_iMaximum < 0) m_iMaximum = 0
                                ;
                        m_pVerticalScrollbar.Maximum = m_iMaximum;
                        // The large change is a tenth of the total height and the small change a
                        // twentieth. Example: a total of 1000 gives 100 per page click and 50 per
                        // arrow click or wheel notch.
                        m_iLargeChange = p_iTotalHeight / 10;
                        // Example: a total under 20 gives a small change of 0, so arrow clicks and
                        // wheel notches then do not move the view.
                        m_pVerticalScrollbar.SmallChange = p_iTotalHeight / 20;
                        m_pVerticalScrollbar.LargeChange = m_iLargeChange;
                        m_pVerticalScrollbar.Visible = true;
                        m_bVerticalScrollbarVisible = true;
                    };
                } else {
                    // A hidden bar keeps its Value, but row tops only use it while the bar is
                    // shown, so the rows go back to the top.
                    if(m_pVerticalScrollbar != null) {
                        m_pVerticalScrollbar.Visible = false;
                    };
                };
            }

            //
            // Second pass: Calculate positions
            //
            {
                // Rows get their width here, before their tops and cells, because auto cells in
                // the last step read the row width.
                for(m_iChildNodes = 0; m_iChildNodes < m_aChildNodes.Count; m_iChildNodes++) {
                    m_pTr = m_aChildNodes[m_iChildNodes] as Tr;
                    if(!m_bVisible || !m_pTr.m_bVisible) continue; ;
                    m_pTr.Left = m_iBorderLeftSize;
                    int i1;
                    if(m_bVerticalScrollbarVisible) {
                        i1 = m_pVerticalScrollbar.Width;
                    } else
                        i1 = 0
                                ;
                    // Every visible row spans the client width minus the table's left and right
                    // borders and minus the scroll bar width while the bar is shown.
                    m_pTr.Width = ClientRectangle.Width - i1 - m_iBorderLeftSize - m_iBorderRightSize;
                };
            }

            //
            // Calculating vertical positions
            //
            {
                // Rows are laid out from just below the top border. When the scroll bar is shown,
                // its value is subtracted so rows above the view move to negative tops and are
                // clipped by the panel.
                m_iCurrentTop = m_iBorderTopSize;

                // Absolute top
                if(m_bVerticalScrollbarVisible) {
                    // The scroll value is a pixel offset: a value of 150 moves every row 150
                    // pixels up.
                    m_iTop = m_pVerticalScrollbar.Value;
                    if(m_iTop < 0) m_iTop = 0
                            ;

                    m_iCurrentTop -= m_iTop;
                };

                for(m_iChildNodes = 0; m_iChildNodes < m_aChildNodes.Count; m_iChildNodes++) {
                    m_pTr = m_aChildNodes[m_iChildNodes] as Tr;
                    if(!m_bVisible || !m_pTr.m_bVisible) continue; ;
                    // Cell spacing is added before every visible row except the one at index 0, so
                    // there is spacing only between rows. A hidden first row does not change this:
                    // the next row still gets spacing before it.
                    if(m_iCellSpacing > 0 && m_iChildNodes > 0) m_iCurrentTop += m_iCellSpacing;
                    // iAutoRows is at least 1 whenever this branch runs, because it only runs for
                    // a visible auto row, which the first pass counted. The division is integer,
                    // so a remainder is dropped: 197 pixels shared by two auto rows gives 98 each.
                    if(m_pTr.m_iHeightUnit == Unit.AutoSize) {
                        // An auto row gets an equal share of the panel height minus the fixed
                        // total from the first pass (which already holds the table borders) and
                        // the cell spacing before every auto row. Example: height 500, a total of
                        // 302 with borders, one auto second row with spacing 2 gives
                        // 500 - 302 - 2 = 196. The result can be zero or negative when fixed rows
                        // overflow.
                        m_iNewHeight = (Height - p_iTotalHeight - iAutoSpacing) / iAutoRows;
                        if(m_pTr.m_iMaxHeight > dY && (decimal) m_iNewHeight > m_pTr.m_iMaxHeight)
                            m_iNewHeight = (int) m_pTr.m_iMaxHeight;
                        m_pTr.Height = m_iNewHeight;
                    };
                    // Row tops and heights are plain fields, not controls. Only the cell panels
                    // are moved later, and OnPaint draws the row backgrounds and borders from
                    // these values.
                    m_pTr.Top = m_iCurrentTop;
                    // Pixel and percentage rows keep the Height from the first pass, so each row's
                    // top is the top border plus the heights and spacing before it, less the
                    // scroll value.
                    m_iCurrentTop += m_pTr.Height;
                };
            }

            //
            // Calculating horizontal positions
            //
            {
                // This loop has no row-level visibility check, so hidden rows still reach the
                // inner loop, where all their cell panels are hidden.
                for(m_iChildNodes = 0; m_iChildNodes < m_aChildNodes.Count; m_iChildNodes++) {
                    m_pTr = m_aChildNodes[m_iChildNodes] as Tr;

                    m_bAutoWidth = false;
                    p_iTotalWidth = 0;

                    // First pass: Checking for back color
                    //
                    for(m_iChildNodes2 = 0; m_iChildNodes2 < m_pTr.m_aChildNodes.Count; m_iChildNodes2++) {
                        m_pTd = m_pTr.m_aChildNodes[m_iChildNodes2] as Td;
                        // Hidden cells, and every cell of a hidden row or hidden table, have their
                        // panel hidden here, because the panels are real child controls and would
                        // otherwise stay on screen at their old place.
                        if(!m_bVisible || !m_pTr.m_bVisible || !m_pTd.m_bVisible) {
                            m_pTd.m_pPanel.Visible = false;
                            continue;
                        } else {
                                // A cell panel takes the first colour that is set, in this order:
                                // the cell's own, the row's, the table's, and finally the parent
                                // control's back colour. OnPaint follows the same order so the
                                // painted area under the panel matches it.
                                if(m_pTd.m_pBackColor != null)
                                    m_pTd.m_pPanel.BackColor = (Color) m_pTd.m_pBackColor;
                                else {
                                    if(m_pTr.m_pBackColor != null)
                                        m_pTd.m_pPanel.BackColor = (Color) m_pTr.m_pBackColor;
                                    else {
                                        if(m_pBackColor != null)
                                            m_pTd.m_pPanel.BackColor = (Color) m_pBackColor;
                                        else {
                                            // With no colour on the cell, row or table and no
                                            // parent, the cell panel keeps whatever BackColor it
                                            // had.
                                            if(Parent != null) {
                                                Color c = Parent.BackColor;
                                                m_pTd.m_pPanel.BackColor = c;
                                            };
                                        };
                                    };
                                };

                            if(m_pTd.m_iWidthUnit == Unit.Pixel) {
                                // Like rows, cells add spacing before every cell except the first,
                                // and pixel and percentage cells add it to the running width
                                // before their own width.
                                if(m_iChildNodes2 > 0) p_iTotalWidth += m_iCellSpacing
                                        ;
                                // Pixel widths are used exactly as written, without the maximum
                                // width cap.
                                m_pTd.Width = (int) (m_pTd.m_iWidth);
                                p_iTotalWidth += m_pTd.Width;
                            } else {
                                if(m_pTd.m_iWidthUnit == Unit.Percent) {
                                    if(m_iChildNodes2 > 0) p_iTotalWidth += m_iCellSpacing
                                            ;
                                    int i1;
                                    if(m_bVerticalScrollbarVisible) {
                                        i1 = m_pVerticalScrollbar.Width;
                                    } else
                                        i1 = 0
                                                ;
                                    int i2;
                                    if(m_iChildNodes2 > 0) {
                                        i2 = m_iCellSpacing;
                                    } else
                                        i2 = 0
                                                ;
                                    // A percentage cell is sized against the table width less the
                                    // table and row side borders, the scroll bar width while it is
                                    // shown, and one cell spacing for every cell but the first.
                                    // Example: width 600, borders all 0, no scroll bar, 25% on the
                                    // second cell with spacing 4 gives 596 * 25 / 100 = 149.
                                    m_iWidth =
                                    (decimal)
                                    (Width - m_iBorderLeftSize - m_iBorderRightSize - m_pTr.m_iBorderLeftSize -
                                     m_pTr.m_iBorderRightSize - i1 - i2);
                                    decimal i3 = new decimal(100);
                                    decimal x1 = (m_pTd.m_iWidth * m_iWidth / i3);
                                    // The share is truncated: 25% of 599 is 149.75 and becomes
                                    // 149.
                                    m_iNewWidth = (int) (x1);
                                    // On the last cell of the row, if the running width plus this
                                    // cell would pass the inner table width, one pixel is taken
                                    // off. This absorbs the rounding from truncating each
                                    // percentage share, for example four 25% cells of 149.75 that
                                    // truncate and then add spacing.
                                    if(m_iChildNodes2 == m_pTr.m_aChildNodes.Count - 1 && p_iTotalWidth + m_iNewWidth >
                                       Width - m_iBorderLeftSize - m_iBorderRightSize)
                                        m_iNewWidth--;
                                    // Applied after the last-cell adjustment. A maximum above zero
                                    // caps the share, and the capped width is what the running
                                    // total and any auto cell see.
                                    if(m_pTd.m_iMaxWidth > dY && (decimal) m_iNewWidth > m_pTd.m_iMaxWidth)
                                        m_iNewWidth = (int) m_pTd.m_iMaxWidth;
                                    m_pTd.Width = m_iNewWidth;
                                    p_iTotalWidth += m_pTd.Width;
                                } else {
                                    if(m_pTd.m_iWidthUnit == Unit.AutoSize) {
                                        // Auto cells get no width here; their width needs the
                                        // running total of every fixed cell in the row, so it is
                                        // set in the second pass.
                                        m_bAutoWidth = true;
                                    };
                                };
                            };
                        };
                    };

                    // Second pass: Calculate the positions
                    //
                    m_iCurrentLeft = m_pTr.Left + m_pTr.m_iBorderLeftSize;
                    // Cells start inside the row's left border, and the row's Left already
                    // includes the table's left border.
                    for(m_iChildNodes2 = 0; m_iChildNodes2 < m_pTr.m_aChildNodes.Count; m_iChildNodes2++) {
                        m_pTd = m_pTr.m_aChildNodes[m_iChildNodes2] as Td;
                        if(!m_bVisible || !m_pTr.m_bVisible || !m_pTd.m_bVisible) continue; ;
                        if(m_iCellSpacing > 0 && m_iChildNodes2 > 0) m_iCurrentLeft += m_iCellSpacing
                                ;

                        // Each auto cell is sized from the same running total, which covers only
                        // pixel and percentage cells, so several auto cells in a row do not split
                        // the remainder; each is given about all of it.
                        if(m_pTd.m_iWidthUnit == Unit.AutoSize) {
                            int iFixedCellSpacing;
                            if(m_iChildNodes2 > 0) {
                                iFixedCellSpacing = m_iCellSpacing;
                            } else
                                iFixedCellSpacing = 0
                                        ;
                            // An auto cell takes what is left of the row width after the fixed
                            // cells, the row's side borders and its own spacing. Example: row 596
                            // wide, fixed cells totalling 300, borders 0, spacing 4 gives 292. If
                            // the maximum width is above zero it caps the result.
                            m_iNewWidth = m_pTr.Width - p_iTotalWidth - m_pTr.m_iBorderLeftSize - m_pTr.m_iBorderRightSize -
                                          iFixedCellSpacing;
                            if(m_pTd.m_iMaxWidth > dY && (decimal) m_iNewWidth > m_pTd.m_iMaxWidth)
                                m_iNewWidth = (int) m_pTd.m_iMaxWidth;
                            // The auto width is not added to the running total, and it comes out
                            // zero or negative when the fixed cells already fill the row.
                            m_pTd.Width = m_iNewWidth;
                        };

                        // A cell always fills the row height inside the row's top and bottom
                        // borders.
                        m_pTd.Height = m_pTr.Height - m_pTr.m_iBorderTopSize - m_pTr.m_iBorderBottomSize;
                        // Every cell of a row shares the same top, just inside the row's top
                        // border, whatever its content.
                        m_pTd.Top = m_pTr.Top + m_pTr.m_iBorderTopSize;

                        m_pTd.Left = m_iCurrentLeft;
                        // The content panel sits inside the cell's border, its padding on that
                        // side and the table cell padding. Its size takes off both borders, both
                        // paddings and twice the cell padding. Example: cell 100x40, borders 1,
                        // padding 2, cell padding 3 gives a panel at (+6,+6) of 88x28.
                        Point pm_LocationPoint =
                            new Point(
                            m_pTd.Left + m_pTd.m_iBorderLeftSize + m_pTd.m_iPaddingLeft + m_iCellPadding,
                            m_pTd.Top + m_pTd.m_iBorderTopSize + m_pTd.m_iPaddingTop + m_iCellPadding);
                        m_pTd.m_pPanel.Location = pm_LocationPoint;
                        Size pm_SizePoint = new Size(
                            m_pTd.Width - m_pTd.m_iBorderLeftSize - m_pTd.m_iBorderRightSize - m_pTd.m_iPaddingLeft -
                            m_pTd.m_iPaddingRight - m_iCellPadding * 2,
                            m_pTd.Height - m_pTd.m_iBorderTopSize - m_pTd.m_iBorderBottomSize - m_pTd.m_iPaddingTop -
                            m_pTd.m_iPaddingBottom - m_iCellPadding * 2);
                        m_pTd.m_pPanel.Size = pm_SizePoint;
                        // Shows again any panel hidden by an earlier layout, once its cell, row
                        // and table are all visible.
                        m_pTd.m_pPanel.Visible = true;
                        // The next cell starts at this cell's right edge, plus the spacing added
                        // at the top of the loop.
                        m_iCurrentLeft += m_pTd.Width;
                    };
                };
            }

            // TotalHeightChanged is raised only when the computed total differs from the value
            // seen at the last raise, so repeated layouts at the same size do not fire it. The
            // first layout fires when the total is not 0.
            if(p_iTotalHeight != p_iLastTotalHeight) {
                // The event tracks p_iTotalHeight, which excludes auto rows, even though
                // m_iTotalHeight reports 0 while an auto row exists. Handlers run before the new
                // total is stored, so a layout started inside one compares against the older
                // value.
                raise_TotalHeightChanged(this, new EventArgs());
                p_iLastTotalHeight = p_iTotalHeight;
            };

            // The borders and backgrounds are painted in OnPaint, not by child controls, so the
            // whole panel is repainted after every layout.
            this.Invalidate();
        }
        catch(Exception ePx) {
            string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                            Environment.StackTrace);
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    //[/PUBLIC]
    //[STATIC]
    public static Element Container(Element a) {
        try {
        }
        catch(Exception ePx) {
            string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                            Environment.StackTrace);
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }

        // Gives back its argument unchanged and has no other effect.
        return a;
    }
    //[STATIC]

    //[PROPERTY]

    public int m_iTotalHeight {
        // While an auto row is present the total height is reported as 0, because such a table
        // fills whatever height it is given and has no natural height of its own.
        get {
            // The value comes from the most recent layout and is 0 before the first one.
            int iHeight;
            if(m_bAutoHeight)
                iHeight = 0;
            else
                iHeight = p_iTotalHeight;
            return iHeight;
        }
        // [READ-ONLY]
    }

    //[/PROPERTY]

    //[EVENT/DELEGATE]

    protected void raise_TotalHeightChanged(object value0, EventArgs value1) {
        // Copying the delegate before the null check means a handler removed in between cannot
        // leave the call with a null delegate.
        var ch = TotalHeightChanged;
        if(null != ch) ch(value0, value1);
    }

    //[/EVENT/DELEGATE]

    //[PRIVATE]

    private void AppendChild(Tr pTr) {
        try {
            // Only the parent link and the list are set; a row is not a control, so nothing joins
            // Controls until its cells are appended.
            pTr.m_pParent = this;
            m_aChildNodes.Add(pTr);
        }
        catch(Exception ePx) {
            string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                            Environment.StackTrace);
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    private void OnResize(object o, EventArgs e) {
        try {
            // Resizing an outer table resizes each cell panel, which resizes any nested table
            // docked in it and so lays that table out too.
            PositionPanel();
        }
        catch(Exception ePx) {
            string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                            Environment.StackTrace);
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    private void OnValueChanged(object o, EventArgs e) {
        try {
            // Only this panel's own bar triggers layout; the sender is compared by reference.
            if(o == m_pVerticalScrollbar) {
                PositionPanel();
            };
        }
        catch(Exception ePx) {
            string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                            Environment.StackTrace);
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    private void OnMouseWheel(object o, MouseEventArgs e) {
        try {
            if(m_pVerticalScrollbar != null) {
                int m_Value;
                int i = 1;
                // A positive delta (wheel rolled away from the user) lowers the value and scrolls
                // the content up into view; a negative delta scrolls down. Each notch moves by
                // exactly one small change, whatever the size of the delta.
                if(e.Delta < 0) i = -1
                        ;
                // Example: Value 100 and SmallChange 50; a notch away from the user gives 50, a
                // notch toward the user gives 150, which is then clamped below.
                m_Value = m_pVerticalScrollbar.Value - i * m_pVerticalScrollbar.SmallChange;
                if(m_Value < m_pVerticalScrollbar.Minimum) m_Value = m_pVerticalScrollbar.Minimum
                        ;
                // The wheel never pushes the value past Maximum - LargeChange, and that limit is
                // never below Minimum. This keeps the same range a drag of the thumb can reach and
                // stops the assignment below from throwing.
                int iMaximum = m_pVerticalScrollbar.Maximum - m_pVerticalScrollbar.LargeChange;
                // Example: Maximum 699 and LargeChange 100 give a wheel limit of 599.
                if(iMaximum < m_pVerticalScrollbar.Minimum) iMaximum = m_pVerticalScrollbar.Minimum
                        ;
                if(m_Value > iMaximum) m_Value = iMaximum
                        ;
                // Setting the value raises ValueChanged, and OnValueChanged then calls
                // PositionPanel, which moves every row.
                m_pVerticalScrollbar.Value = m_Value;
            };
        }
        catch(Exception ePx) {
            string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                            Environment.StackTrace);
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    private void OnMouseDown(object o, MouseEventArgs e) {
        try {
            // Focus returns false when the control cannot take focus; the result is not checked.
            this.Focus();
        }
        catch(Exception ePx) {
            string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                            Environment.StackTrace);
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
    }

    //[/PRIVATE]

    private SolidBrush GetSolidBrush(Color pColor) {
        // One brush is created on first use and only its colour is changed on later calls.
        if(null == p_pSolidBrush) {
            // The brush is shared, so each caller must finish its fill before asking for another
            // colour; OnPaint uses each brush at once in a single fill.
            p_pSolidBrush = new SolidBrush(pColor);
        } else {
            p_pSolidBrush.Color = pColor;
        }

        return p_pSolidBrush;
    }

    protected override void OnPaint(PaintEventArgs pEventArgs) {
        // Under Mono a paint can run inside PositionPanel (while it shows or hides a cell panel),
        // so the row and cell loop fields PositionPanel is using are given back afterwards.
        int iChildNodes = m_iChildNodes;
        int iChildNodes2 = m_iChildNodes2;
        Tr pTr = m_pTr;
        Td pTd = m_pTd;
        try {
            // When the table is hidden its borders are skipped, and the row and cell loops below
            // skip every entry, leaving only the background.
            if(m_bVisible) {
                // The table borders are drawn as filled bands along the client edges. The top,
                // bottom and right bands stop short of the scroll bar while it is visible; the
                // left band always runs the full height.
                if(m_iBorderTopSize > 0 && pEventArgs != null) {
                    int iVerticalScrollbarWidth;
                    if(m_pVerticalScrollbar != null && m_pVerticalScrollbar.Visible) {
                        iVerticalScrollbarWidth = m_pVerticalScrollbar.Width;
                    } else
                        iVerticalScrollbarWidth = 0
                            ;
                    // Example: client width 300, a visible 20-pixel bar and a 2-pixel top border
                    // give a band from x 0 to 280 along the top.
                    pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pBorderTopColor), 0, 0,
                                                      ClientRectangle.Width - iVerticalScrollbarWidth, m_iBorderTopSize);
                };
                if(m_iBorderBottomSize > 0 && pEventArgs != null) {
                    int iVerticalScrollbarWidth;
                    if(m_pVerticalScrollbar != null && m_pVerticalScrollbar.Visible) {
                        iVerticalScrollbarWidth = m_pVerticalScrollbar.Width;
                    } else
                        iVerticalScrollbarWidth = 0
                            ;
                    pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pBorderBottomColor), 0,
                                                      ClientRectangle.Height -
                                                      m_iBorderBottomSize, ClientRectangle.Width -
                                                                           iVerticalScrollbarWidth,
                                                      m_iBorderBottomSize);
                };
                if(m_iBorderLeftSize > 0 && pEventArgs != null) {
                    pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pBorderLeftColor), 0, 0, m_iBorderLeftSize,
                                                      ClientRectangle.Height);
                };
                if(m_iBorderRightSize > 0 && pEventArgs != null) {
                    int iVerticalScrollbarWidth;
                    if(m_pVerticalScrollbar != null && m_pVerticalScrollbar.Visible) {
                        iVerticalScrollbarWidth = m_pVerticalScrollbar.Width;
                    } else
                        iVerticalScrollbarWidth = 0
                            ;
                    // The right band sits just left of the scroll bar while it is shown: width
                    // 300, bar 20 and border 2 put it at x 278.
                    pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pBorderRightColor),
                                                      ClientRectangle.Width -
                                                      m_iBorderRightSize - iVerticalScrollbarWidth, 0,
                                                      m_iBorderRightSize,
                                                      ClientRectangle.Height);
                };
            };


            //| Table
            for(m_iChildNodes = 0; m_iChildNodes < m_aChildNodes.Count; m_iChildNodes++) {
                // Rows scrolled above the view have negative tops; drawing there is clipped by the
                // panel.
                m_pTr = m_aChildNodes[m_iChildNodes] as Tr;
                if(!m_bVisible || !m_pTr.m_bVisible) continue; ;

                // Row backgrounds use the row colour, then the table colour, then the parent's
                // colour, with white when none of these is available.
                Color pColor = Color.White;
                if(m_pTr.m_pBackColor != null) pColor = (Color) m_pTr.m_pBackColor;
                else {
                    if(m_pBackColor != null) pColor = (Color) m_pBackColor;
                    else {
                        if(Parent != null) {
                            pColor = Parent.BackColor;
                        }
                    }
                }

                // The row box is filled first, and the row's borders are drawn over it inside the
                // same box.
                pEventArgs.Graphics.FillRectangle(GetSolidBrush(pColor), m_pTr.Left, m_pTr.Top, m_pTr.Width, m_pTr.Height);


                if(m_pTr.m_iBorderTopSize > 0 && pEventArgs != null) {
                    int iBorderTopSize;
                    // A row border is never painted taller than the row: the top band shrinks to
                    // the row height, and the bottom band to whatever the top band leaves.
                    if(m_pTr.Height - m_pTr.m_iBorderTopSize < 0) {
                        iBorderTopSize = m_pTr.Height;
                    } else
                        iBorderTopSize = m_pTr.m_iBorderTopSize
                            ;

                    pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pTr.m_pBorderTopColor), m_pTr.Left, m_pTr.Top,
                                                      m_pTr.Width,
                                                      iBorderTopSize);
                };

                if(m_pTr.m_iBorderBottomSize > 0 && pEventArgs != null) {
                    int iBorderBottomSize;
                    // Example: a row 6 high with top and bottom borders of 4 draws a top band of 4
                    // and a bottom band of 2.
                    if(m_pTr.Height - m_pTr.m_iBorderTopSize - m_pTr.m_iBorderBottomSize < 0) {
                        iBorderBottomSize = m_pTr.Height - m_pTr.m_iBorderTopSize;
                    } else
                        iBorderBottomSize = m_pTr.m_iBorderBottomSize
                            ;

                    m_iRealBorderBottomSize = iBorderBottomSize;

                    pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pTr.m_pBorderBottomColor), m_pTr.Left,
                                                      m_pTr.Top + m_pTr.Height -
                                                      m_iRealBorderBottomSize, m_pTr.Width,
                                                      m_iRealBorderBottomSize);
                };

                // Row side bands are not clamped; they always run the full row height at the row's
                // left and right edges.
                if(m_pTr.m_iBorderLeftSize > 0) {
                    pEventArgs?.Graphics.FillRectangle(GetSolidBrush(m_pTr.m_pBorderLeftColor), m_pTr.Left, m_pTr.Top,
                                                       m_pTr.m_iBorderLeftSize, m_pTr.Height);
                };

                if(m_pTr.m_iBorderRightSize > 0) {
                    pEventArgs?.Graphics.FillRectangle(GetSolidBrush(m_pTr.m_pBorderRightColor),
                                                       m_pTr.Left +
                                                       m_pTr.Width - m_pTr.m_iBorderRightSize, m_pTr.Top,
                                                       m_pTr.m_iBorderRightSize,
                                                       m_pTr.Height);
                };
            };

            //| Row
            for(m_iChildNodes = 0; m_iChildNodes < m_aChildNodes.Count; m_iChildNodes++) {
                // Cells are painted after all rows, over the row backgrounds. The content panels
                // then cover each cell's inner area, so only the borders, padding and cell padding
                // show this fill.
                m_pTr = m_aChildNodes[m_iChildNodes] as Tr;
                for(m_iChildNodes2 = 0; m_iChildNodes2 < m_pTr.m_aChildNodes.Count; m_iChildNodes2++) {
                    m_pTd = m_pTr.m_aChildNodes[m_iChildNodes2] as Td;
                    if(!m_bVisible || !m_pTr.m_bVisible || !m_pTd.m_bVisible) continue; ;

                    Color pColor = Color.White;
                    if(m_pTd.m_pBackColor != null) pColor = (Color) m_pTd.m_pBackColor;
                    else {
                        if(m_pTr.m_pBackColor != null) pColor = (Color) m_pTr.m_pBackColor;
                        else {
                            if(m_pBackColor != null) pColor = (Color) m_pBackColor;
                            else {
                                if(Parent != null) {
                                    pColor = Parent.BackColor;
                                }
                            }
                        }
                    }
                    pEventArgs.Graphics.FillRectangle(GetSolidBrush(pColor), m_pTd.Left, m_pTd.Top, m_pTd.Width,
                                                      m_pTd.Height);

                    // Top and bottom cell bands are not clamped to the cell height, unlike the
                    // side bands below.
                    if(m_pTd.m_iBorderTopSize > 0) {
                        pEventArgs?.Graphics.FillRectangle(GetSolidBrush(m_pTd.m_pBorderTopColor), m_pTd.Left, m_pTd.Top,
                                                           m_pTd.Width,
                                                           m_pTd.m_iBorderTopSize);
                    };

                    if(m_pTd.m_iBorderBottomSize > 0) {
                        pEventArgs?.Graphics.FillRectangle(GetSolidBrush(m_pTd.m_pBorderBottomColor), m_pTd.Left,
                                                           m_pTd.Top + m_pTd.Height -
                                                           m_pTd.m_iBorderBottomSize, m_pTd.Width,
                                                           m_pTd.m_iBorderBottomSize);
                    };

                    if(m_pTd.m_iBorderLeftSize > 0 && pEventArgs != null) {
                        int iBorderLeftSize;
                        // Cell side borders are clamped the same way against the cell width: the
                        // left band shrinks to the width, and the right band to the width the left
                        // band leaves.
                        if(m_pTd.Width - m_pTd.m_iBorderLeftSize < 0) {
                            iBorderLeftSize = m_pTd.Width;
                        } else
                            iBorderLeftSize = m_pTd.m_iBorderLeftSize
                                ;
                        pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pTd.m_pBorderLeftColor), m_pTd.Left, m_pTd.Top,
                                                          iBorderLeftSize, m_pTd.Height);
                    };

                    if(m_pTd.m_iBorderRightSize > 0 && pEventArgs != null) {
                        int iBorderRightSize;
                        // Example: a cell 6 wide with left and right borders of 4 draws 4 on the
                        // left and 2 on the right.
                        if(m_pTd.Width - m_pTd.m_iBorderLeftSize - m_pTd.m_iBorderRightSize < 0) {
                            iBorderRightSize = m_pTd.Width - m_pTd.m_iBorderLeftSize;
                        } else
                            iBorderRightSize = m_pTd.m_iBorderRightSize
                                ;

                        m_iRealBorderRightSize = iBorderRightSize;

                        pEventArgs.Graphics.FillRectangle(GetSolidBrush(m_pTd.m_pBorderRightColor), m_pTd.Left +
                                                                                                    m_pTd.Width -
                                                                                                    m_iRealBorderRightSize,
                                                          m_pTd.Top, m_iRealBorderRightSize,
                                                          m_pTd.Height);
                    };
                };
            };

            // The base painting runs after the custom drawing, so Paint event handlers added by
            // callers draw on top of the borders.
            base.OnPaint(pEventArgs);
        }
        catch(Exception ePx) {
            string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                            Environment.StackTrace);
            CDebug.Debug(sMessage);
            CDebug.Write(sMessage);
            CDebug.SendMail("Debug report", sMessage);
            CDebug.Show(sMessage, CDebug.Error);
        }
        finally {
            m_iChildNodes = iChildNodes;
            m_iChildNodes2 = iChildNodes2;
            m_pTr = pTr;
            m_pTd = pTd;
        }
    }

    /// <summary>
    /// A handle to a table, row or cell that callers find by id. Setting a property through it
    /// changes the owner and lays out the owning table again only when the value really changes.
    /// </summary>
    public class Element {
        /// <summary>
        /// The owner is a CPanel, a Tr or a Td, as m_iOwnerType says. Every property casts it with
        /// as according to that type, and the type never changes after construction.
        /// </summary>
        public object m_pOwner;
        public Type m_iOwnerType;

        public Element(object pOwner, Type iOwnerType) {
            try {
                m_pOwner = pOwner;
                m_iOwnerType = iOwnerType;
            }
            catch(Exception ePx) {
                string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                Environment.StackTrace);
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }

        public ControlCollection Controls {
            get {
                ControlCollection pControlCollection;
                try {
                    // For a table this is the panel's own collection, which also holds every cell
                    // panel and the scroll bar, so a control added there sits beside the cells
                    // rather than inside one.
                    pControlCollection = m_pPanel.Controls;
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                    // Controls returns null when the owner has no panel, which is always the case
                    // for a row.
                    return null;
                }

                return pControlCollection;
            }
        }

        public Control m_pPanel {
            get {
                Control pPanel;
                try {
                    if(m_iOwnerType == Type.Table) {
                        pPanel = m_pOwner as CPanel;
                        return pPanel;
                    }
                    else if(m_iOwnerType == Type.Tr) {
                        // Rows have no control of their own, so they give no panel.
                        return null;
                    }
                    else if(m_iOwnerType == Type.Td) {
                        // For a cell this is the content panel that layout sizes and places inside
                        // the cell box.
                        pPanel = (m_pOwner as Td).m_pPanel;
                        return pPanel;
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }

                return null;
            }
        }

        public CLabel Label {
            get {
                CLabel pCLabel;
                try {
                    if(m_iOwnerType == Type.Table) {
                        // Tables and rows have no label; the thrown exception is caught below,
                        // logged, and the getter gives null.
                        throw new Exception("CPanel: Unsupported.");
                    }
                    else if(m_iOwnerType == Type.Tr) {
                        throw new Exception("CPanel: Unsupported.");
                    }
                    else if(m_iOwnerType == Type.Td) {
                        Td pOwner = m_pOwner as Td;
                        pCLabel = null;
                        // The label is created only while the cell panel is empty. Otherwise the
                        // first control is returned as a label, which gives null when that control
                        // is something else, such as a nested table or a text box.
                        if(0 == pOwner.m_pPanel.Controls.Count) {
                            pCLabel = new CLabel();
                            pCLabel.Dock = DockStyle.Fill;
                            // Alignment, font and colour are copied from the cell when the label
                            // is created; later changes to those cell fields do not reach a label
                            // that already exists.
                            pCLabel.TextAlign = pOwner.m_pAlign;
                            pCLabel.Font = new Font("Arial", pOwner.m_iFontSize, pOwner.m_pFontStyle, GraphicsUnit.Pixel);
                            pCLabel.ForeColor = pOwner.m_pForeColor;
                            pOwner.m_pPanel.Controls.Add(pCLabel);
                        } else {
                            pCLabel = pOwner.m_pPanel.Controls[0] as CLabel;
                        };
                        return pCLabel;
                    }
                    else {
                        throw new Exception("Unknown element type.");
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }

                return null;
            }
        }

        public CTextBox TextBox {
            get {
                CTextBox pCTextBox;
                try {
                    if(m_iOwnerType == Type.Table) {
                        throw new Exception("CPanel: Unsupported.");
                    }
                    else if(m_iOwnerType == Type.Tr) {
                        throw new Exception("CPanel: Unsupported.");
                    }
                    else if(m_iOwnerType == Type.Td) {
                        Td pOwner = m_pOwner as Td;
                        pCTextBox = null;
                        // The text box shares the cell panel slot with the label: whichever is
                        // asked for first is created, and asking for the other later gives null.
                        if(0 == pOwner.m_pPanel.Controls.Count) {
                            // Unlike the label, the text box is not given the cell's alignment.
                            pCTextBox = new CTextBox(typeof(string));
                            pCTextBox.Dock = DockStyle.Fill;
                            pCTextBox.Font = new Font("Arial", pOwner.m_iFontSize, pOwner.m_pFontStyle, GraphicsUnit.Pixel);
                            pCTextBox.ForeColor = pOwner.m_pForeColor;
                            pCTextBox.m_bCapsLock = false;
                            // The text box is created read only, using the same font and colour as
                            // a label would.
                            pCTextBox.ReadOnly = true;
                            pOwner.m_pPanel.Controls.Add(pCTextBox);
                        } else {
                            pCTextBox = pOwner.m_pPanel.Controls[0] as CTextBox;
                        };
                        return pCTextBox;
                    }
                    else {
                        throw new Exception("Unknown element type.");
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }

                return null;
            }
        }

        public bool m_bVisible {
            get {
                try {
                    if(m_iOwnerType == Type.Table) {
                        // Each owner reports only its own flag, so a cell still reports true while
                        // its row or table is hidden.
                        return (m_pOwner as CPanel).m_bVisible;
                    }
                    else if(m_iOwnerType == Type.Tr) {
                        return (m_pOwner as Tr).m_bVisible;
                    }
                    else if(m_iOwnerType == Type.Td) {
                        return (m_pOwner as Td).m_bVisible;
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }

                return false;
            }
            set {
                try {
                    if(m_iOwnerType == Type.Table) {
                        // The layout that follows hides or shows the cell panels and repaints, so
                        // a visibility change takes effect without further calls.
                        if((m_pOwner as CPanel).m_bVisible != value) {
                            (m_pOwner as CPanel).m_bVisible = value;
                            (m_pOwner as CPanel).PositionPanel();
                        };
                    }
                    else if(m_iOwnerType == Type.Tr) {
                        if((m_pOwner as Tr).m_bVisible != value) {
                            (m_pOwner as Tr).m_bVisible = value;
                            (m_pOwner as Tr).m_pParent.PositionPanel();
                        };
                    }
                    else if(m_iOwnerType == Type.Td) {
                        if((m_pOwner as Td).m_bVisible != value) {
                            (m_pOwner as Td).m_bVisible = value;
                            (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                        };
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }
            }
        }

        /// <summary>
        /// Hides the table, row or cell, the same as setting m_bVisible to false.
        /// </summary>
        public void Hide() {
            try {
                // Goes through the setter, so hiding something already hidden causes no layout.
                m_bVisible = false;
            }
            catch(Exception ePx) {
                string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                Environment.StackTrace);
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }

        public decimal m_iHeight {
            get {
                try {
                    if(m_iOwnerType == Type.Table) {
                    }
                    else if(m_iOwnerType == Type.Tr) {
                        // Only rows have a height here; tables and cells fall through to 0.
                        return (m_pOwner as Tr).m_iHeight;
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }

                // Owners without a height value, and any failure, give 0.
                int i2 = 0;
                return i2;
            }
            set {
                try {
                    if(m_iOwnerType == Type.Table) {
                    }
                    else if(m_iOwnerType == Type.Tr) {
                        // The value is in the row's current unit and is not scaled by the global
                        // size factor: 120 on a pixel row gives 120 pixels, on a percentage row
                        // 120 percent, and on an auto row layout ignores it.
                        if((m_pOwner as Tr).m_iHeight != value) {
                            (m_pOwner as Tr).m_iHeight = value;
                            (m_pOwner as Tr).m_pParent.PositionPanel();
                        };
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }
            }
        }

        public decimal m_iWidth {
            get {
                try {
                    if(m_iOwnerType == Type.Table) {
                    }
                    else if(m_iOwnerType == Type.Tr) {
                    }
                    else if(m_iOwnerType == Type.Td) {
                        // Only cells have a width here; tables, rows and any failure give 0.
                        return (m_pOwner as Td).m_iWidth;
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }

                int i2 = 0;
                return i2;
            }
            set {
                try {
                    if(m_iOwnerType == Type.Table) {
                    }
                    else if(m_iOwnerType == Type.Tr) {
                    }
                    else if(m_iOwnerType == Type.Td) {
                        // Units work as for row heights: 80 on a pixel cell gives 80 unscaled
                        // pixels, on a percentage cell 80 percent, and an auto cell ignores it.
                        if((m_pOwner as Td).m_iWidth != value) {
                            (m_pOwner as Td).m_iWidth = value;
                            (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                        };
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }
            }
        }

        public Unit m_iWidthUnit {
            get {
                try {
                    if(m_iOwnerType == Type.Table) {
                    }
                    else if(m_iOwnerType == Type.Tr) {
                    }
                    else if(m_iOwnerType == Type.Td) {
                        return (m_pOwner as Td).m_iWidthUnit;
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }

                return Unit.Unknown;
            }
            set {
                try {
                    if(m_iOwnerType == Type.Table) {
                    }
                    else if(m_iOwnerType == Type.Tr) {
                    }
                    else if(m_iOwnerType == Type.Td) {
                        // Switching a "*" cell to Pixel or Percent uses its stored width, which is
                        // 0, so the cell collapses unless a width is also set.
                        if((m_pOwner as Td).m_iWidthUnit != value) {
                            (m_pOwner as Td).m_iWidthUnit = value;
                            (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                        };
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }
            }
        }

        public decimal m_iMaxWidth {
            get {
                try {
                    if(m_iOwnerType == Type.Table) {
                    }
                    else if(m_iOwnerType == Type.Tr) {
                    }
                    else if(m_iOwnerType == Type.Td) {
                        return (m_pOwner as Td).m_iMaxWidth;
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }

                int i2 = 0;
                return i2;
            }
            set {
                try {
                    if(m_iOwnerType == Type.Table) {
                    }
                    else if(m_iOwnerType == Type.Tr) {
                    }
                    else if(m_iOwnerType == Type.Td) {
                        // 0 removes the cap; the cap applies only to percentage and auto cells.
                        if((m_pOwner as Td).m_iMaxWidth != value) {
                            (m_pOwner as Td).m_iMaxWidth = value;
                            (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                        };
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }
            }
        }

        public decimal m_iMaxHeight {
            get {
                try {
                    if(m_iOwnerType == Type.Table) {
                    }
                    else if(m_iOwnerType == Type.Tr) {
                        return (m_pOwner as Tr).m_iMaxHeight;
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }

                int i2 = 0;
                return i2;
            }
            set {
                try {
                    if(m_iOwnerType == Type.Table) {
                    }
                    else if(m_iOwnerType == Type.Tr) {
                        // 0 removes the cap; the cap applies only to percentage and auto rows.
                        if((m_pOwner as Tr).m_iMaxHeight != value) {
                            (m_pOwner as Tr).m_iMaxHeight = value;
                            (m_pOwner as Tr).m_pParent.PositionPanel();
                        };
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }
            }
        }

        public Unit m_iHeightUnit {
            get {
                try {
                    if(m_iOwnerType == Type.Table) {
                    }
                    else if(m_iOwnerType == Type.Tr) {
                        return (m_pOwner as Tr).m_iHeightUnit;
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }

                return Unit.Unknown;
            }
            set {
                try {
                    if(m_iOwnerType == Type.Table) {
                    }
                    else if(m_iOwnerType == Type.Tr) {
                        // Switching a "*" row to Pixel or Percent uses its stored height, which is
                        // 0, so the row collapses unless a height is also set.
                        if((m_pOwner as Tr).m_iHeightUnit != value) {
                            (m_pOwner as Tr).m_iHeightUnit = value;
                            (m_pOwner as Tr).m_pParent.PositionPanel();
                        };
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }
            }
        }

        public bool m_bAutoScroll {
            get {
                try {
                    if(m_iOwnerType == Type.Table) {
                    }
                    else if(m_iOwnerType == Type.Tr) {
                    }
                    else if(m_iOwnerType == Type.Td) {
                        // This is the cell content panel's own AutoScroll, which lets content
                        // larger than that panel scroll inside it.
                        return (m_pOwner as Td).m_pPanel.AutoScroll;
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }

                return false;
            }
            set {
                try {
                    if(m_iOwnerType == Type.Table) {
                    }
                    else if(m_iOwnerType == Type.Tr) {
                    }
                    else if(m_iOwnerType == Type.Td) {
                        // No layout follows, because the cell box and panel sizes do not depend on
                        // this setting.
                        if((m_pOwner as Td).m_pPanel.AutoScroll != value) {
                            (m_pOwner as Td).m_pPanel.AutoScroll = value;
                        };
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }
            }
        }

        /// <summary>
        /// The property has only a setter, and once set a colour cannot be returned to the unset
        /// state through it, because the value is always a Color.
        /// </summary>
        public Color m_pBackColor {
            set {
                try {
                    if(m_iOwnerType == Type.Table) {
                        // Colours are compared as boxed objects, which compares references, so
                        // this check is always true and every assignment lays out the table again.
                        if((object) (m_pOwner as CPanel).m_pBackColor != (object) value) {
                            (m_pOwner as CPanel).m_pBackColor = value;
                            (m_pOwner as CPanel).PositionPanel();
                        };
                    }
                    else if(m_iOwnerType == Type.Tr) {
                        if((object) (m_pOwner as Tr).m_pBackColor != (object) value) {
                            (m_pOwner as Tr).m_pBackColor = value;
                            (m_pOwner as Tr).m_pParent.PositionPanel();
                        };
                    }
                    else if(m_iOwnerType == Type.Td) {
                        if((object) (m_pOwner as Td).m_pBackColor != (object) value) {
                            (m_pOwner as Td).m_pBackColor = value;
                            (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                        };
                    }
                    else {
                        throw new Exception("Unknown element type.");
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }
            }
        }

        /// <summary>
        /// Sets all four border widths at once and lays out only when any side differs from the new
        /// value.
        /// </summary>
        public int m_iBorderSize {
            set {
                // These border setters and getters have no catch, so an unknown owner type or a
                // missing parent throws straight to the caller. Border widths change the geometry,
                // so the layout after them moves the cell panels.
                if(m_iOwnerType == Type.Table) {
                    if((m_pOwner as CPanel).m_iBorderLeftSize != value ||
                       (m_pOwner as CPanel).m_iBorderTopSize != value ||
                       (m_pOwner as CPanel).m_iBorderBottomSize != value ||
                       (m_pOwner as CPanel).m_iBorderRightSize != value) {
                        (m_pOwner as CPanel).m_iBorderLeftSize = value;
                        (m_pOwner as CPanel).m_iBorderTopSize = value;
                        (m_pOwner as CPanel).m_iBorderBottomSize = value;
                        (m_pOwner as CPanel).m_iBorderRightSize = value;
                        (m_pOwner as CPanel).PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Tr) {
                    if((m_pOwner as Tr).m_iBorderLeftSize != value || (m_pOwner as Tr).m_iBorderTopSize != value ||
                       (m_pOwner as Tr).m_iBorderBottomSize != value ||
                       (m_pOwner as Tr).m_iBorderRightSize != value) {
                        (m_pOwner as Tr).m_iBorderLeftSize = value;
                        (m_pOwner as Tr).m_iBorderTopSize = value;
                        (m_pOwner as Tr).m_iBorderBottomSize = value;
                        (m_pOwner as Tr).m_iBorderRightSize = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Td) {
                    if((m_pOwner as Td).m_iBorderLeftSize != value || (m_pOwner as Td).m_iBorderTopSize != value ||
                       (m_pOwner as Td).m_iBorderBottomSize != value ||
                       (m_pOwner as Td).m_iBorderRightSize != value) {
                        (m_pOwner as Td).m_iBorderLeftSize = value;
                        (m_pOwner as Td).m_iBorderTopSize = value;
                        (m_pOwner as Td).m_iBorderBottomSize = value;
                        (m_pOwner as Td).m_iBorderRightSize = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    };
                }
                else {
                    throw new Exception("Unknown element type.");
                }
            }
        }

        public Color m_pBorderColor {
            set {
                if(m_iOwnerType == Type.Table) {
                    // Color equality also compares how a colour was made, so a named colour and
                    // the same ARGB value count as different. Colour changes go through
                    // PositionPanel because it ends in Invalidate, which repaints.
                    if((m_pOwner as CPanel).m_pBorderLeftColor != value || (m_pOwner as CPanel).m_pBorderTopColor != value ||
                       (m_pOwner as CPanel).m_pBorderBottomColor != value ||
                       (m_pOwner as CPanel).m_pBorderRightColor != value) {
                        (m_pOwner as CPanel).m_pBorderLeftColor = value;
                        (m_pOwner as CPanel).m_pBorderTopColor = value;
                        (m_pOwner as CPanel).m_pBorderBottomColor = value;
                        (m_pOwner as CPanel).m_pBorderRightColor = value;
                        (m_pOwner as CPanel).PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Tr) {
                    if((m_pOwner as Tr).m_pBorderLeftColor != value || (m_pOwner as Tr).m_pBorderTopColor != value ||
                       (m_pOwner as Tr).m_pBorderBottomColor != value ||
                       (m_pOwner as Tr).m_pBorderRightColor != value) {
                        (m_pOwner as Tr).m_pBorderLeftColor = value;
                        (m_pOwner as Tr).m_pBorderTopColor = value;
                        (m_pOwner as Tr).m_pBorderBottomColor = value;
                        (m_pOwner as Tr).m_pBorderRightColor = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Td) {
                    if((m_pOwner as Td).m_pBorderLeftColor != value || (m_pOwner as Td).m_pBorderTopColor != value ||
                       (m_pOwner as Td).m_pBorderBottomColor != value ||
                       (m_pOwner as Td).m_pBorderRightColor != value) {
                        (m_pOwner as Td).m_pBorderLeftColor = value;
                        (m_pOwner as Td).m_pBorderTopColor = value;
                        (m_pOwner as Td).m_pBorderBottomColor = value;
                        (m_pOwner as Td).m_pBorderRightColor = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    };
                }
                else {
                    throw new Exception("Unknown element type.");
                }
            }
        }

        /// <summary>
        /// On a table the left border moves every row right and narrows it; on a row it moves the
        /// first cell right; on a cell it moves the content panel right and narrows it.
        /// </summary>
        public int m_iBorderLeftSize {
            get {
                int i2;
                if(m_iOwnerType == Type.Table) {
                    i2 = (m_pOwner as CPanel).m_iBorderLeftSize;
                }
                else if(m_iOwnerType == Type.Tr) {
                    i2 = (m_pOwner as Tr).m_iBorderLeftSize;
                }
                else if(m_iOwnerType == Type.Td) {
                    i2 = (m_pOwner as Td).m_iBorderLeftSize;
                }
                else {
                    throw new Exception("Unknown element type.");
                }

                return i2;
            }
            set {
                if(m_iOwnerType == Type.Table) {
                    if((m_pOwner as CPanel).m_iBorderLeftSize != value) {
                        (m_pOwner as CPanel).m_iBorderLeftSize = value;
                        (m_pOwner as CPanel).PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Tr) {
                    if((m_pOwner as Tr).m_iBorderLeftSize != value) {
                        (m_pOwner as Tr).m_iBorderLeftSize = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Td) {
                    if((m_pOwner as Td).m_iBorderLeftSize != value) {
                        (m_pOwner as Td).m_iBorderLeftSize = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    };
                }
                else {
                    throw new Exception("Unknown element type.");
                }
            }
        }

        /// <summary>
        /// Border colours affect painting only, yet a change still runs a full layout on the owning
        /// table.
        /// </summary>
        public Color m_pBorderLeftColor {
            get {
                Color i2;
                if(m_iOwnerType == Type.Table) {
                    i2 = (m_pOwner as CPanel).m_pBorderLeftColor;
                }
                else if(m_iOwnerType == Type.Tr) {
                    i2 = (m_pOwner as Tr).m_pBorderLeftColor;
                }
                else if(m_iOwnerType == Type.Td) {
                    i2 = (m_pOwner as Td).m_pBorderLeftColor;
                }
                else {
                    throw new Exception("Unknown element type.");
                }

                return i2;
            }
            set {
                if(m_iOwnerType == Type.Table) {
                    if((m_pOwner as CPanel).m_pBorderLeftColor != value) {
                        (m_pOwner as CPanel).m_pBorderLeftColor = value;
                        (m_pOwner as CPanel).PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Tr) {
                    if((m_pOwner as Tr).m_pBorderLeftColor != value) {
                        (m_pOwner as Tr).m_pBorderLeftColor = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Td) {
                    if((m_pOwner as Td).m_pBorderLeftColor != value) {
                        (m_pOwner as Td).m_pBorderLeftColor = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    };
                }
                else {
                    throw new Exception("Unknown element type.");
                }
            }
        }

        /// <summary>
        /// On a table the bottom border is added to the fixed total, which can bring up an Auto
        /// scroll bar; on a row it takes height from every cell of that row.
        /// </summary>
        public int m_iBorderBottomSize {
            get {
                int i2;
                if(m_iOwnerType == Type.Table) {
                    i2 = (m_pOwner as CPanel).m_iBorderBottomSize;
                }
                else if(m_iOwnerType == Type.Tr) {
                    i2 = (m_pOwner as Tr).m_iBorderBottomSize;
                }
                else if(m_iOwnerType == Type.Td) {
                    i2 = (m_pOwner as Td).m_iBorderBottomSize;
                }
                else {
                    throw new Exception("Unknown element type.");
                }

                return i2;
            }
            set {
                if(m_iOwnerType == Type.Table) {
                    if((m_pOwner as CPanel).m_iBorderBottomSize != value) {
                        (m_pOwner as CPanel).m_iBorderBottomSize = value;
                        (m_pOwner as CPanel).PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Tr) {
                    if((m_pOwner as Tr).m_iBorderBottomSize != value) {
                        (m_pOwner as Tr).m_iBorderBottomSize = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Td) {
                    if((m_pOwner as Td).m_iBorderBottomSize != value) {
                        (m_pOwner as Td).m_iBorderBottomSize = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    };
                }
                else {
                    throw new Exception("Unknown element type.");
                }
            }
        }

        /// <summary>
        /// The stored colour is returned even when the matching width is 0, and a colour on a
        /// zero-width side is never painted.
        /// </summary>
        public Color m_pBorderBottomColor {
            get {
                Color i2;
                if(m_iOwnerType == Type.Table) {
                    i2 = (m_pOwner as CPanel).m_pBorderBottomColor;
                }
                else if(m_iOwnerType == Type.Tr) {
                    i2 = (m_pOwner as Tr).m_pBorderBottomColor;
                }
                else if(m_iOwnerType == Type.Td) {
                    i2 = (m_pOwner as Td).m_pBorderBottomColor;
                }
                else {
                    throw new Exception("Unknown element type.");
                }

                return i2;
            }
            set {
                if(m_iOwnerType == Type.Table) {
                    if((m_pOwner as CPanel).m_pBorderBottomColor != value) {
                        (m_pOwner as CPanel).m_pBorderBottomColor = value;
                        (m_pOwner as CPanel).PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Tr) {
                    if((m_pOwner as Tr).m_pBorderBottomColor != value) {
                        (m_pOwner as Tr).m_pBorderBottomColor = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Td) {
                    if((m_pOwner as Td).m_pBorderBottomColor != value) {
                        (m_pOwner as Td).m_pBorderBottomColor = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    };
                }
                else {
                    throw new Exception("Unknown element type.");
                }
            }
        }

        /// <summary>
        /// On a table the top border pushes the first row down; on a cell it pushes the content
        /// panel down and shortens it.
        /// </summary>
        public int m_iBorderTopSize {
            get {
                int i2;
                if(m_iOwnerType == Type.Table) {
                    i2 = (m_pOwner as CPanel).m_iBorderTopSize;
                }
                else if(m_iOwnerType == Type.Tr) {
                    i2 = (m_pOwner as Tr).m_iBorderTopSize;
                }
                else if(m_iOwnerType == Type.Td) {
                    i2 = (m_pOwner as Td).m_iBorderTopSize;
                }
                else {
                    throw new Exception("Unknown element type.");
                }

                return i2;
            }
            set {
                if(m_iOwnerType == Type.Table) {
                    if((m_pOwner as CPanel).m_iBorderTopSize != value) {
                        (m_pOwner as CPanel).m_iBorderTopSize = value;
                        (m_pOwner as CPanel).PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Tr) {
                    if((m_pOwner as Tr).m_iBorderTopSize != value) {
                        (m_pOwner as Tr).m_iBorderTopSize = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Td) {
                    if((m_pOwner as Td).m_iBorderTopSize != value) {
                        (m_pOwner as Td).m_iBorderTopSize = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    };
                }
                else {
                    throw new Exception("Unknown element type.");
                }
            }
        }

        public Color m_pBorderTopColor {
            get {
                Color i2;
                if(m_iOwnerType == Type.Table) {
                    i2 = (m_pOwner as CPanel).m_pBorderTopColor;
                }
                else if(m_iOwnerType == Type.Tr) {
                    i2 = (m_pOwner as Tr).m_pBorderTopColor;
                }
                else if(m_iOwnerType == Type.Td) {
                    i2 = (m_pOwner as Td).m_pBorderTopColor;
                }
                else {
                    throw new Exception("Unknown element type.");
                }

                return i2;
            }
            set {
                if(m_iOwnerType == Type.Table) {
                    if((m_pOwner as CPanel).m_pBorderTopColor != value) {
                        (m_pOwner as CPanel).m_pBorderTopColor = value;
                        (m_pOwner as CPanel).PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Tr) {
                    if((m_pOwner as Tr).m_pBorderTopColor != value) {
                        (m_pOwner as Tr).m_pBorderTopColor = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Td) {
                    if((m_pOwner as Td).m_pBorderTopColor != value) {
                        (m_pOwner as Td).m_pBorderTopColor = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    };
                }
                else {
                    throw new Exception("Unknown element type.");
                }
            }
        }

        /// <summary>
        /// On a table the right border narrows every row and is painted just left of a shown scroll
        /// bar; on a cell its painted band is clamped to the width the left band leaves.
        /// </summary>
        public int m_iBorderRightSize {
            get {
                int i2;
                if(m_iOwnerType == Type.Table) {
                    i2 = (m_pOwner as CPanel).m_iBorderRightSize;
                }
                else if(m_iOwnerType == Type.Tr) {
                    i2 = (m_pOwner as Tr).m_iBorderRightSize;
                }
                else if(m_iOwnerType == Type.Td) {
                    i2 = (m_pOwner as Td).m_iBorderRightSize;
                }
                else {
                    throw new Exception("Unknown element type.");
                }

                return i2;
            }
            set {
                if(m_iOwnerType == Type.Table) {
                    if((m_pOwner as CPanel).m_iBorderRightSize != value) {
                        (m_pOwner as CPanel).m_iBorderRightSize = value;
                        (m_pOwner as CPanel).PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Tr) {
                    if((m_pOwner as Tr).m_iBorderRightSize != value) {
                        (m_pOwner as Tr).m_iBorderRightSize = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Td) {
                    if((m_pOwner as Td).m_iBorderRightSize != value) {
                        (m_pOwner as Td).m_iBorderRightSize = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    };
                }
                else {
                    throw new Exception("Unknown element type.");
                }
            }
        }

        public Color m_pBorderRightColor {
            get {
                Color i2;
                if(m_iOwnerType == Type.Table) {
                    i2 = (m_pOwner as CPanel).m_pBorderRightColor;
                }
                else if(m_iOwnerType == Type.Tr) {
                    i2 = (m_pOwner as Tr).m_pBorderRightColor;
                }
                else if(m_iOwnerType == Type.Td) {
                    i2 = (m_pOwner as Td).m_pBorderRightColor;
                }
                else {
                    throw new Exception("Unknown element type.");
                }

                return i2;
            }
            set {
                if(m_iOwnerType == Type.Table) {
                    if((m_pOwner as CPanel).m_pBorderRightColor != value) {
                        (m_pOwner as CPanel).m_pBorderRightColor = value;
                        (m_pOwner as CPanel).PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Tr) {
                    if((m_pOwner as Tr).m_pBorderRightColor != value) {
                        (m_pOwner as Tr).m_pBorderRightColor = value;
                        (m_pOwner as Tr).m_pParent.PositionPanel();
                    };
                }
                else if(m_iOwnerType == Type.Td) {
                    if((m_pOwner as Td).m_pBorderRightColor != value) {
                        (m_pOwner as Td).m_pBorderRightColor = value;
                        (m_pOwner as Td).m_pParent.m_pParent.PositionPanel();
                    };
                }
                else {
                    throw new Exception("Unknown element type.");
                }
            }
        }

        /// <summary>
        /// For a table this is the control's height; for a row, the height the last layout gave it,
        /// 0 before any layout.
        /// </summary>
        public int Height {
            get {
                try {
                    if(m_iOwnerType == Type.Table) {
                        return (m_pOwner as CPanel).Height;
                    }
                    else if(m_iOwnerType == Type.Tr) {
                        return (m_pOwner as Tr).Height;
                    }
                    else if(m_iOwnerType == Type.Td) {
                        // A cell reports its row's height and width, not its own.
                        return (m_pOwner as Td).m_pParent.Height;
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }

                return 0;
            }
        }

        /// <summary>
        /// For a row this is the laid-out width, the client width less the table borders and a
        /// shown scroll bar; a cell reports that row width too.
        /// </summary>
        public int Width {
            get {
                try {
                    if(m_iOwnerType == Type.Table) {
                        return (m_pOwner as CPanel).Width;
                    }
                    else if(m_iOwnerType == Type.Tr) {
                        return (m_pOwner as Tr).Width;
                    }
                    else if(m_iOwnerType == Type.Td) {
                        return (m_pOwner as Td).m_pParent.Width;
                    }
                }
                catch(Exception ePx) {
                    string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                    Environment.StackTrace);
                    CDebug.Debug(sMessage);
                    CDebug.Write(sMessage);
                    CDebug.SendMail("Debug report", sMessage);
                    CDebug.Show(sMessage, CDebug.Error);
                }

                return 0;
            }
        }
    }

    /// <summary>
    /// A row holds its cells in order and its layout box. Height, Top, Left and Width are plain
    /// fields set by the owning table's layout, not by a control.
    /// </summary>
    public class Tr {
        /// <summary>
        /// Set by CPanel.AppendChild; Tr.AppendChild uses it to reach the table's controls, and the
        /// Element setters use it to lay the table out.
        /// </summary>
        public CPanel m_pParent;
        /// <summary>
        /// Cells in markup order, hidden ones included.
        /// </summary>
        public ArrayList m_aChildNodes;
        public Element m_pElement;
        public string m_sId;
        /// <summary>
        /// A row left at Unknown is passed over by every sizing step.
        /// </summary>
        public Unit m_iHeightUnit;
        /// <summary>
        /// The parsed number in the row's unit: pixels already scaled, a percentage, or 0 for "*".
        /// </summary>
        public decimal m_iHeight;
        /// <summary>
        /// 0 means no cap.
        /// </summary>
        public decimal m_iMaxHeight;
        public int m_iBorderTopSize;
        public Color m_pBorderTopColor;
        public int m_iBorderBottomSize;
        public Color m_pBorderBottomColor;
        public int m_iBorderLeftSize;
        public Color m_pBorderLeftColor;
        public int m_iBorderRightSize;
        public Color m_pBorderRightColor;
        /// <summary>
        /// Null means unset; the cells and the painted row then fall back to the table's colour.
        /// </summary>
        public ValueType m_pBackColor;
        public bool m_bVisible;
        /// <summary>
        /// Layout output in the table panel's coordinates; Top is negative for rows scrolled above
        /// the view.
        /// </summary>
        public int Height;
        public int Top;
        public int Left;
        public int Width;

        public Tr() {
            try {
                m_aChildNodes = new ArrayList();
                m_pElement = new Element(this, Type.Tr);

                m_bVisible = true;
                m_iBorderTopSize = 0;
                m_pBorderTopColor = Color.Black;
                m_iBorderBottomSize = 0;
                m_pBorderBottomColor = Color.Black;
                m_iBorderLeftSize = 0;
                m_pBorderLeftColor = Color.Black;
                m_iBorderRightSize = 0;
                m_pBorderRightColor = Color.Black;
            }
            catch(Exception ePx) {
                string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                Environment.StackTrace);
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }

        public void AppendChild(Td pTd) {
            try {
                // Cells are kept in markup order, which decides their left-to-right placement and
                // which cell gets no spacing before it.
                pTd.m_pParent = this;
                m_aChildNodes.Add(pTd);
                // The cell's panel is added to the parent table's controls, so m_pParent must be
                // set before cells are appended.
                m_pParent.Controls.Add(pTd.m_pPanel);
            }
            catch(Exception ePx) {
                string sMessage = string.Concat(ePx.Message, "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                Environment.StackTrace);
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }
    }

    /// <summary>
    /// A cell holds its markup settings and a content panel. Height, Top, Left and Width give the
    /// outer cell box; the panel sits inside it, less borders and padding.
    /// </summary>
    public class Td {
        /// <summary>
        /// Set by Tr.AppendChild; the Element setters go through m_pParent.m_pParent to reach the
        /// table for layout.
        /// </summary>
        public Tr m_pParent;
        /// <summary>
        /// The only real control of a cell. Its first control decides what Label and TextBox give
        /// back, and layout sets its location, size, colour and visibility.
        /// </summary>
        public Panel m_pPanel;
        public Element m_pElement;
        public string m_sId;
        public Unit m_iWidthUnit;
        /// <summary>
        /// The parsed number in the cell's unit: pixels already scaled, a percentage, or 0 for "*".
        /// </summary>
        public decimal m_iWidth;
        public decimal m_iMaxWidth;
        public int m_iBorderTopSize;
        public Color m_pBorderTopColor;
        public int m_iBorderBottomSize;
        public Color m_pBorderBottomColor;
        public int m_iBorderLeftSize;
        public Color m_pBorderLeftColor;
        public int m_iBorderRightSize;
        public Color m_pBorderRightColor;
        /// <summary>
        /// Padding per side in scaled pixels, applied inside the cell border and before the table's
        /// cell padding.
        /// </summary>
        public int m_iPaddingTop;
        public int m_iPaddingBottom;
        public int m_iPaddingLeft;
        public int m_iPaddingRight;
        public int m_iFontSize;
        /// <summary>
        /// Regular unless a bold font-weight style was read.
        /// </summary>
        public FontStyle m_pFontStyle;
        public Color m_pForeColor;
        /// <summary>
        /// Used only when the label is created.
        /// </summary>
        public ContentAlignment m_pAlign;
        public ValueType m_pBackColor;
        public bool m_bVisible;
        /// <summary>
        /// The outer cell box in the table panel's coordinates, borders and padding included;
        /// Height is the row height less the row's top and bottom borders.
        /// </summary>
        public int Height;
        public int Top;
        public int Left;
        public int Width;

        public Td() {
            try {
                // The panel is created here but only joins a table's controls when the cell is
                // appended to a row that already has its parent.
                m_pPanel = new Panel();
                m_pElement = new Element(this, Type.Td);

                m_bVisible = true;
                m_iBorderTopSize = 0;
                m_pBorderTopColor = Color.Black;
                m_iBorderBottomSize = 0;
                m_pBorderBottomColor = Color.Black;
                m_iBorderLeftSize = 0;
                m_pBorderLeftColor = Color.Black;
                m_iBorderRightSize = 0;
                m_pBorderRightColor = Color.Black;
                // A cell with no font-size style uses 12 pixels, black text, regular style and
                // top-left alignment.
                m_iFontSize = 12;
                m_pForeColor = Color.Black;
                m_pFontStyle = FontStyle.Regular;
                m_pAlign = ContentAlignment.TopLeft;
            }
            catch(Exception ePx) {
                string sMessage = string.Concat(ePx.Message + "(", ePx.StackTrace, ")\n\nSTACK TRACE: \n",
                                                Environment.StackTrace);
                CDebug.Debug(sMessage);
                CDebug.Write(sMessage);
                CDebug.SendMail("Debug report", sMessage);
                CDebug.Show(sMessage, CDebug.Error);
            }
        }
    }

    /// <summary>
    /// How a table decides on its vertical scroll bar: Visible always shows it, Auto shows it only
    /// when the rows are taller than the panel, and Hidden never does. The horizontal setting is
    /// stored but never used for layout.
    /// </summary>
    public enum ScrollbarType {
        /// <summary>
        /// Visible comes from an overflow value of "scroll" and Auto from "auto".
        /// </summary>
        Visible = 2,
        Auto = 1,
        Hidden = 0,
    }

    /// <summary>
    /// Inside CPanel this enum hides System.Type, so an unqualified Type means this enum; typeof
    /// expressions are not affected.
    /// </summary>
    public enum Type {
        Td = 3,
        Tr = 2,
        Table = 1,
    }

    /// <summary>
    /// Unknown is the default for a size that was never parsed, and it is also what the Element
    /// properties give for owners they do not support.
    /// </summary>
    public enum Unit {
        /// <summary>
        /// Set by "*" in a height or width.
        /// </summary>
        AutoSize = 2,
        Unknown = 0,
        /// <summary>
        /// Percent comes from values ending in "%", Pixel from values ending in "px".
        /// </summary>
        Percent = 4,
        Pixel = 3,
    }
}
