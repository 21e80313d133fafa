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
    public string m_sSearchTitle;
    public CPanel m_pLayout;
    public CDataGridView m_pDataGrid;
    public ArrayList m_aShortcuts;
    public ContextMenuStrip m_pMenu;

    void ReleaseResources()
    {
        try
        {
        }
        catch (Exception ex)
        {
            // Every handler in this class reports errors the same way. It logs, mails and shows
            // the exception message with its stack, followed by the current call stack, and does
            // not rethrow.
            string sTrace = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace, CDebug.Error);
        }

    }

//Static:
    public static CWndRpsPartners Instance {
        // Creates the single shared dialog on first use. If creation throws, the error is reported
        // and whatever m_pInstance holds, possibly null, is returned.
        get {
            try {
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
    public new DialogResult ShowDialog() {
        try {
            // Windows Forms throws when ShowDialog is called on a form that is already visible, so
            // a repeated request returns Abort without showing anything.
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
    /// <summary>
    /// Closes the modal dialog with OK only when a grid row is current. Otherwise the error is
    /// shown and the dialog stays open for another choice.
    /// </summary>
    public void Submit() {
        try {
            if (m_pDataGrid.CurrentRow == null) {
                CDebug.Show(CTranslator.Translate("WndRpsPartners"+"_"+"PARTNERNOTSELECTED","Partner ni izbran."),CDebug.Error);
                return;
            }
            DialogResult=DialogResult.OK;
        } catch(Exception ex) {
            string sTrace=ex.Message+ "("+ex.StackTrace+")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug(sTrace);
            CDebug.Write(sTrace);
            CDebug.SendMail("Debug report", sTrace);
            CDebug.Show(sTrace,CDebug.Error);
        }
    }
    public static XmlDocument Send(string sAddress, XmlDocument pDocument) {
        string sScheme="http";
        int iPort=20000;
        string sHost="127.0.0.1";
        if (sAddress!=null) {
            int iPostSlash=sAddress.IndexOf("://");
            if (iPostSlash>=0) {
                sScheme=sAddress.Substring(0,iPostSlash).ToLower();
                // The scheme is lowercased before the check. Only http and https are accepted; any
                // other scheme returns null before anything is sent.
                if (sScheme!="http" && sScheme!="https") return null;
                sAddress=sAddress.Remove(0,iPostSlash+"://".Length);
            }
            // Everything after the first colon must parse as an integer, so a trailing path such
            // as "host:80/x" makes the call return null.
            int iPostColon=sAddress.IndexOf(":");
            if (iPostColon>=0) {
                try {
                    string s=sAddress.Substring(iPostColon+1);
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
        // Timeouts are in milliseconds: 10 s to connect, 5 minutes to send headers and body, and
        // 10 s for each received buffer.
        pWebRequest.m_iTimeoutConnection=10*1000;
        pWebRequest.m_iTimeoutSendHeaderAndContent=5*60*1000;
        pWebRequest.m_iTimeoutReceiveOneBuffer=10*1000;
        pWebRequest.ContentType="text/xml";
        pWebRequest.Proxy=new WebProxy();
        pWebRequest.SendChunked=true;
        pWebRequest.SendGZipEncoded=true;
        pWebRequest.AcceptGZipEncoding=true;
        pWebRequest.TransmissionWarranty=false;
        try {
            XmlTextWriter pWriter=new XmlTextWriter(pWebRequest.GetRequestStream(), System.Text.Encoding.UTF8);
            pDocument.Save(pWriter);
            // The writer is closed before GetResponse so the whole request body has been written
            // first.
            pWriter.Close();
            CHttpWebResponse pWebResponse=pWebRequest.GetResponse();
            Stream pResponseStream=pWebResponse.GetResponseStream();
            // Parameters after ';' are dropped, so "text/xml; charset=utf-8" counts as "text/xml".
            // Any other media type, or none, yields null.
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
        } catch(Exception) {
            return null;
        }
        return null;
    }
    /// <summary>
    /// Hides the shared progress window once the dialog is on screen, then brings the dialog to the
    /// front.
    /// </summary>
    public void OnShown(object pSender, EventArgs pArgs) {
        try {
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
            // Escape ends with Abort, not Cancel; only Submit sets OK.
            case Keys.Escape: //Escape.
                DialogResult=DialogResult.Abort;
                pArgs.Handled=true;
                break;
            case Keys.Return: //Submit
                Submit();
                pArgs.Handled=true;
                break;
            // Paging and arrow keys are forwarded to the grid so they move its selection. They are
            // marked handled so they are not processed again.
            case Keys.PageUp:
            case Keys.PageDown:
            case Keys.Up:
            case Keys.Down:
                m_pDataGrid.ForceOnKeyDown(pArgs);
                pArgs.Handled=true;
                break;
            case Keys.Home:
                // Home and End need at least one row. The grid must have a column named "sCipher",
                // or the indexer throws and the key press is only reported.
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
            // The maximized flag is stored on every resize, but width and height only while not
            // maximized, so the restored size survives maximizing.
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
            CToolStripMenuItem pItem=pArgs.m_pItem;
            // Both menu items save bFullTitle first, then rebuild the screen and the grid to apply
            // it. The item names must match exactly.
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
