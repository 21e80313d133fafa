/*
 * Runs a modal picker that queries a partner register over HTTP and lists the returned partners in
 * a read-only grid. Search criteria come from m_sId and m_sSearchTitle. InitializeDataGrid builds
 * a GetPartners request, Send posts it as compressed XML to the address stored in
 * Options/WndRpsPartners sAddress, and every Partner element in the answer becomes a row tagged
 * with its element. Return or a double click confirms the current row with OK, and Escape aborts.
 * A context menu switches between short and full titles; the switch stores the choice in the
 * options and queries the register again.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using System.Management;
using System.ServiceProcess;
using System.Security;
using System.Text;
using System.Runtime.InteropServices;
using System.Web.Services;
using System.Data.SqlClient;
using System.Net;
using System.IO;
using Microsoft.JScript;
partial class CWndRpsPartners : CWindow {

//Fields:

    //Static:
    public static CWndRpsPartners m_pInstance;

    //Instance:
    public string m_sId;
    /// <summary>
    /// Search criteria for GetPartners. Each non-null one becomes an attribute of the request, both
    /// can be sent together, and an empty string is still sent.
    /// </summary>
    public string m_sSearchTitle;
    public CPanel m_pLayout;
    /// <summary>
    /// Each row carries its Partner XmlElement in Tag, so after OK the chosen partner is the
    /// current row's Tag.
    /// </summary>
    public CDataGridView m_pDataGrid;
    public ArrayList m_aShortcuts;
    /// <summary>
    /// The grid's context menu, with items named DisplayShortTitle and DisplayFullTitle.
    /// InitializeScreen and OnSubmit find them by these names, so the names set in the constructor
    /// must match.
    /// </summary>
    public ContextMenuStrip m_pMenu;

    void ReleaseResources()
    {
        try
        {
        }
        catch (Exception ex)
        {
            string sTrace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace, CDebug.Error);
        }

    }

//Static:
    public static CWndRpsPartners Instance {
        get {
            try {
                // Creates the shared window on first use; the constructor registers itself in
                // m_pInstance.
                if (m_pInstance == null) m_pInstance = new CWndRpsPartners();
                return m_pInstance;
            } catch(Exception ex) {
                string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
                CDebug.Debug(sTrace);
                CDebug.Write(sTrace);
                CDebug.SendMail("Debug report", sTrace);
                CDebug.Show(sTrace,CDebug.Error);
            }
            return m_pInstance;
        }
    }

    /// <summary>
    /// The answer of the last search (null when the register was not reached).
    /// </summary>
    public XmlDocument m_pResponse;

    /// <summary>
    /// A second construction while an instance exists returns early without building anything. The
    /// flag keeps the finally from disposing the form after a reported failure; it is disposed only
    /// if the catch block itself throws.
    /// </summary>
    public CWndRpsPartners() {
        bool bInitialized=false;
        try {
            if (m_pInstance!=null) {
                bInitialized=true;
                return;
            }
            m_pInstance=this;
            m_aShortcuts=new ArrayList();
            Size=new System.Drawing.Size(760,420);
            Text=CTranslator.Translate("WndRpsPartners"+"_"+"TITLE","Register partnerjev");
            Shown+=new EventHandler(OnShown);
            KeyDown+=new KeyEventHandler(OnKeyDown);
            Closing+=new CancelEventHandler(OnClosing);
            Resize+=new EventHandler(OnResize);
            m_pLayout=new CPanel();
            // Two rows: the grid cell takes the remaining height, and a 30-pixel grey bar holds
            // the shortcut buttons at the left and right.
            m_pLayout.Initialize(
                "<table cellpadding=\"0\" cellspacing=\"0\">"+
                "<tr height=\"*\"><td width=\"*\" id=\"pDataGrid\"></td></tr>"+
                "<tr height=\"30px\" id=\"pStatus\">"+
                "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">"+
                "<table bgcolor=\"#808080\"><tr height=\"*\"><td width=\"*\" id=\"pShortcutsLeft\"></td><td width=\"200px\" id=\"pShortcutsRight\"></td></tr></table>"+
                "</td></tr>"+
                "</table>");
            Controls.Add(m_pLayout);
            FlowLayoutPanel pShortcutsLeft=new FlowLayoutPanel();
            pShortcutsLeft.Dock=DockStyle.Fill;
            m_pLayout["pShortcutsLeft"].Controls.Add(pShortcutsLeft);
            FlowLayoutPanel pShortcutsRight=new FlowLayoutPanel();
            pShortcutsRight.Dock=DockStyle.Fill;
            pShortcutsRight.FlowDirection=FlowDirection.RightToLeft;
            m_pLayout["pShortcutsRight"].Controls.Add(pShortcutsRight);
            m_aShortcuts.Add(AddShortcutButton(pShortcutsLeft,Keys.Escape,CTranslator.Translate("WndRpsPartners"+"_"+"CANCELLOWER","prekliči")));
            // Return is the confirm key; OnKeyDown routes it to Submit.
            m_aShortcuts.Add(AddShortcutButton(pShortcutsRight,Keys.Return,CTranslator.Translate("WndRpsPartners"+"_"+"SUBMITLOWER","potrdi")));

            m_pDataGrid=new CDataGridView();
            m_pDataGrid.AllowUserToAddRows=false;
            m_pDataGrid.AllowUserToDeleteRows=false;
            // Rows cannot be added, deleted or edited, and only one can be selected, so CurrentRow
            // is at most one partner.
            m_pDataGrid.ReadOnly=true;
            m_pDataGrid.MultiSelect=false;
            m_pDataGrid.DoubleClick+=new EventHandler(OnDoubleClick);
            m_pLayout["pDataGrid"].Controls.Add(m_pDataGrid);
            // Each row is column name, default header and width in pixels. InitializeDataGrid
            // fills each cell from the Partner attribute named like its column, and other code
            // looks up cells by "sCipher" and "sTitle", so these names serve as both column and
            // attribute names.
            string[,] aColumns=new string[,] { {"sCipher","Šifra","70"}, {"sId","Davčna št.","90"}, {"sRegisterNumber","Matična št.","90"}, {"sTitle","Naziv","220"}, {"sAddress","Naslov","140"}, {"sPost","Pošta","60"}, {"sCity","Kraj","100"} };
            for (int i=0; i<aColumns.GetLength(0); i++) {
                // The translation key is built from the column name in upper case; for example
                // "sCipher" gives "WndRpsPartners_SCIPHER". The width string "70" parses to 70.
                CDataGridViewTextBoxColumn pColumn=new CDataGridViewTextBoxColumn(aColumns[i,0],CTranslator.Translate("WndRpsPartners"+"_"+aColumns[i,0].ToUpper(),aColumns[i,1]),typeof(string),null);
                pColumn.Width=int.Parse(aColumns[i,2]);
                m_pDataGrid.Columns.Add(pColumn);
            }

            // Both menu items send Submit to OnSubmit, which tells them apart by Name.
            m_pMenu=new ContextMenuStrip();
            CToolStripMenuItem pShort=new CToolStripMenuItem();
            pShort.Name="DisplayShortTitle";
            pShort.Text=CTranslator.Translate("WndRpsPartners"+"_"+"DISPLAYSHORTTITLE","Prikazuj kratek naziv");
            pShort.Submit+=new MenuEventHandler(OnSubmit);
            m_pMenu.Items.Add(pShort);
            CToolStripMenuItem pFull=new CToolStripMenuItem();
            pFull.Name="DisplayFullTitle";
            pFull.Text=CTranslator.Translate("WndRpsPartners"+"_"+"DISPLAYFULLTITLE","Prikazuj polni naziv");
            pFull.Submit+=new MenuEventHandler(OnSubmit);
            m_pMenu.Items.Add(pFull);
            m_pDataGrid.ContextMenuStrip=m_pMenu;
            // Sets the check marks from the stored bFullTitle before the form is first shown.
            InitializeScreen();
            bInitialized=true;
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
            bInitialized=true;
        } finally {
            if (!bInitialized) base.Dispose(true);
        }
    }
    /// <summary>
    /// Marks the title kind the grid shows (Options/WndRpsPartners bFullTitle).
    /// </summary>
    public void InitializeScreen() {
        try {
            // A missing attribute, or one that does not convert to a bool, falls back to false,
            // which means the short title.
            bool bFullTitle=(CXml.XmlToObj(typeof(bool),COptions.m_pOptions["Options"]["WndRpsPartners"].GetAttribute("bFullTitle")) as bool?) ?? false;
            (m_pMenu.Items["DisplayShortTitle"] as CToolStripMenuItem).Checked=!bFullTitle;
            (m_pMenu.Items["DisplayFullTitle"] as CToolStripMenuItem).Checked=bFullTitle;
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    /// <summary>
    /// Asks the register (Options/WndRpsPartners sAddress) for the partners with the tax number
    /// m_sId or the title m_sSearchTitle, <c>&lt;Packet&gt;&lt;GetPartners sId|sTitle/&gt;&lt;/Packet&gt;</c>,
    /// and lists the Partner elements of the answer, each row carrying its element in Tag. The title
    /// column shows sFullTitle or the short sTitle as bFullTitle says. False when the register gave
    /// no answer.
    /// </summary>
    public bool InitializeDataGrid() {
        try {
            // Old rows are cleared first, so any failure below leaves the grid empty rather than
            // showing the previous answer.
            m_pDataGrid.Rows.Clear();
            string sAddress=CXml.XmlToObj(typeof(string),COptions.m_pOptions["Options"]["WndRpsPartners"].GetAttribute("sAddress")) as string;
            // An empty address is treated like a missing one, so Send uses its built-in scheme,
            // host and port.
            if (sAddress!=null && sAddress.Length==0) sAddress=null;
            XmlDocument pRequest=new XmlDocument();
            pRequest.AppendChild(pRequest.CreateXmlDeclaration("1.0","utf-8",null));
            pRequest.AppendChild(pRequest.CreateElement("Packet"));
            XmlElement pSearch=pRequest.CreateElement("GetPartners");
            if (m_sId!=null) pSearch.SetAttribute("sId",m_sId);
            if (m_sSearchTitle!=null) pSearch.SetAttribute("sTitle",m_sSearchTitle);
            pRequest.DocumentElement.AppendChild(pSearch);
            // The answer is stored in m_pResponse before any check, so it reads null after a
            // failed request.
            m_pResponse=Send(sAddress,pRequest);
            if (m_pResponse==null || m_pResponse.DocumentElement==null) return false;
            bool bFullTitle=(CXml.XmlToObj(typeof(bool),COptions.m_pOptions["Options"]["WndRpsPartners"].GetAttribute("bFullTitle")) as bool?) ?? false;
            foreach (XmlNode pNode in m_pResponse.DocumentElement.ChildNodes) {
                XmlElement pPartner=pNode as XmlElement;
                // Text nodes, comments and elements other than Partner are skipped.
                if (pPartner==null || pPartner.Name!="Partner") continue;
                DataGridViewRow pRow=m_pDataGrid.Rows[m_pDataGrid.Rows.Add()];
                pRow.Tag=pPartner;
                // XmlElement.GetAttribute returns an empty string for a missing attribute, so
                // absent values show as blank cells.
                foreach (DataGridViewColumn pColumn in m_pDataGrid.Columns) pRow.Cells[pColumn.Index].Value=pPartner.GetAttribute(pColumn.Name);
                // With full titles on, sFullTitle replaces the title only when it is non-empty;
                // otherwise the short sTitle stays.
                if (bFullTitle && pPartner.GetAttribute("sFullTitle")!="") pRow.Cells["sTitle"].Value=pPartner.GetAttribute("sFullTitle");
            }
            // Selecting the first row gives Submit a current row right away.
            if (m_pDataGrid.Rows.Count>0) m_pDataGrid.CurrentCell=m_pDataGrid["sCipher",0];
            return true;
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
        return false;
    }
    public new DialogResult ShowDialog() {
        try {
            // WinForms cannot show an already visible form modally, so a visible instance returns
            // Abort instead of calling the base method.
            if (Visible) return DialogResult.Abort;
            return base.ShowDialog();
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
        return DialogResult.Abort;
    }
    public void Submit() {
        try {
            // Without a current row, the error is shown and the dialog stays open.
            if (m_pDataGrid.CurrentRow == null) {
                CDebug.Show(CTranslator.Translate("WndRpsPartners"+"_"+"PARTNERNOTSELECTED","Partner ni izbran."),CDebug.Error);
                return;
            }
            // OK closes the modal form; the chosen partner remains available as the current row's
            // Tag.
            DialogResult=DialogResult.OK;
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    /// <summary>
    /// Posts pDocument to the address and returns the parsed XML answer. It returns null on every
    /// failure: an unsupported scheme, a port that does not parse, a network error, a response that
    /// is not text/xml, or XML that does not load. Callers cannot tell these cases apart.
    /// </summary>
    public static XmlDocument Send(string sAddress, XmlDocument pDocument) {
        string sScheme="http";
        int iPort=20000;
        string sHost="127.0.0.1";
        if (sAddress!=null) {
            int iPostSlash=sAddress.IndexOf("://");
            if (iPostSlash>=0) {
                sScheme=sAddress.Substring(0,iPostSlash).ToLower();
                if (sScheme!="http" && sScheme!="https") return null;
                sAddress=sAddress.Remove(0,iPostSlash+"://".Length);
            }
            int iPostColon=sAddress.IndexOf(":");
            if (iPostColon>=0) {
                try {
                    string s=sAddress.Substring(iPostColon+1);
                    // Everything after the first colon must parse as a number, so "host:8080/path"
                    // returns null.
                    iPort=Int32.Parse(s);
                } catch(Exception) {
                    return null;
                }
                sAddress=sAddress.Substring(0,iPostColon);
            }
            sHost=sAddress;
        }
        CHttpWebRequest pWebRequest=CHttpWebRequest.Create(string.Format("{0}://{1}:{2}/",sScheme,sHost,iPort));
        pWebRequest.Method="POST";
        // Ten seconds to connect, five minutes to send the header and body, and ten seconds for
        // each received buffer.
        pWebRequest.m_iTimeoutConnection=10*1000;
        pWebRequest.m_iTimeoutSendHeaderAndContent=5*60*1000;
        pWebRequest.m_iTimeoutReceiveOneBuffer=10*1000;
        pWebRequest.ContentType="text/xml";
        pWebRequest.Proxy=new WebProxy();
        // The body is sent chunked and gzip-encoded, and a gzip-encoded answer is accepted.
        pWebRequest.SendChunked=true;
        pWebRequest.SendGZipEncoded=true;
        pWebRequest.AcceptGZipEncoding=true;
        pWebRequest.TransmissionWarranty=false;
        try {
            // Closing the writer also closes the request stream, which completes the body before
            // GetResponse waits for the answer.
            XmlTextWriter pWriter=new XmlTextWriter(pWebRequest.GetRequestStream(), System.Text.Encoding.UTF8);
            pDocument.Save(pWriter);
            pWriter.Close();
            CHttpWebResponse pWebResponse=pWebRequest.GetResponse();
            Stream pResponseStream=pWebResponse.GetResponseStream();
            try {
            // Only the media type before any parameters is compared, so "text/xml; charset=utf-8"
            // matches. The comparison is case-sensitive, and any other type falls through to null.
            string sMediaType=(pWebResponse.ContentType==null ? null : pWebResponse.ContentType.Split(';')[0].Trim());
            if (sMediaType=="text/xml") {
                XmlReader pReader=new XmlTextReader(pResponseStream);
                try {
                    XmlDocument pResponseDocument=new XmlDocument();
                    pResponseDocument.Load(pReader);
                    return pResponseDocument;
                } catch(Exception) {
                    return null;
                }
            }
            } finally {
                // Runs on every path out of the inner block, including the return of a parsed
                // document.
                pResponseStream.Close();
            }
        } catch(Exception) {
            return null;
        }
        return null;
    }
    public void OnShown(object pSender, EventArgs pArgs) {
        try {
            // Hides the shared progress window and brings this form to the front once it is shown.
            CWndProgress.Hide();
            Activate();
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    public void OnValueChanged(object pSender, EventArgs pArgs) {
        try {
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    public void OnKeyDown(object pSender, KeyEventArgs pArgs) {
        try {
            Keys k=pArgs.KeyCode;
            switch (k) {
            case Keys.Escape: //Escape.
                DialogResult=DialogResult.Abort;
                pArgs.Handled=true;
                break;
            // Return confirms the current row through Submit, the same path as a double click.
            case Keys.Return: //Submit
                Submit();
                pArgs.Handled=true;
                break;
            // Row navigation keys are passed on to the grid so its selection moves even when the
            // form's handler receives the key.
            case Keys.PageUp:
            case Keys.PageDown:
            case Keys.Up:
            case Keys.Down:
                m_pDataGrid.ForceOnKeyDown(pArgs);
                pArgs.Handled=true;
                break;
            // Home and End jump to the sCipher cell of the first or last row. With an empty grid
            // they do nothing, and the key is marked handled in both cases.
            case Keys.Home:
                if (m_pDataGrid.Rows.Count>0) {
                    m_pDataGrid.CurrentCell=m_pDataGrid["sCipher",0];
                }
                pArgs.Handled=true;
                break;
            case Keys.End:
                if (m_pDataGrid.Rows.Count>0) {
                    m_pDataGrid.CurrentCell=m_pDataGrid["sCipher",m_pDataGrid.Rows.Count-1];
                }
                pArgs.Handled=true;
                break;
            }
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    public void OnDoubleClick(object pSender, EventArgs pArgs) {
        try {
            // Only a double click on the grid confirms a row.
            if (pSender==m_pDataGrid) {
                Submit();
            }
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    public void OnResize(object pSender, EventArgs pArgs) {
        try {
            // Each resize stores the window state and saves the options at once. Width and height
            // are stored only when the window is not maximized, so the remembered size stays the
            // normal one and a maximized window keeps whatever size was stored last.
            bool bMaximized=(WindowState==FormWindowState.Maximized);
            COptions.m_pOptions["Options"]["WndRpsPartners"].SetAttribute("bMaximized",CXml.ObjToXml(bMaximized));
            if (!bMaximized) {
                COptions.m_pOptions["Options"]["WndRpsPartners"].SetAttribute("iWidth",CXml.ObjToXml(Width));
                COptions.m_pOptions["Options"]["WndRpsPartners"].SetAttribute("iHeight",CXml.ObjToXml(Height));
            }
            COptions.SaveOptions();

        } catch (Exception ex) {
        string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    public void OnSubmit(object pSender, MenuEventArgs pArgs) {
        try {
            // Either item stores bFullTitle, saves the options, refreshes both check marks and
            // runs the search again. The register is queried anew, and the selection returns to
            // the first row.
            CToolStripMenuItem pItem=pArgs.m_pItem;
            if (pItem.Name=="DisplayShortTitle") {
                COptions.m_pOptions["Options"]["WndRpsPartners"].SetAttribute("bFullTitle", CXml.ObjToXml(false));
                COptions.SaveOptions();
                InitializeScreen();
                InitializeDataGrid();
            }
            if (pItem.Name=="DisplayFullTitle") {
                COptions.m_pOptions["Options"]["WndRpsPartners"].SetAttribute("bFullTitle", CXml.ObjToXml(true));
                COptions.SaveOptions();
                InitializeScreen();
                InitializeDataGrid();
            }
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    public void OnClosing(object pSender, CancelEventArgs pArgs) {
        try {
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    /// <summary>
    /// ReleaseResources runs first, and the finally makes sure the base dispose still happens if it
    /// throws.
    /// </summary>
    protected override void Dispose(bool bDisposing) {
        if (bDisposing) {
            try {
                ReleaseResources();
            } finally {
            base.Dispose(true);
            }
        } else {
        base.Dispose(false);
        }
    }
}//End of class CWndRpsPartners
