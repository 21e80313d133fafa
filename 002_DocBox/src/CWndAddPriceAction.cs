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
public static CWndAddPriceAction m_pInstance;

public System.ValueType m_iPriceAction;
public CPanel m_pLayout;
public CCheckBox m_pActive;
public CTextBox m_pTitle;
public CDateTimePicker m_pDateBegin;
public CDateTimePicker m_pDateEnd;
public CDateTimePicker m_pTimeBegin;
public CDateTimePicker m_pTimeEnd;
public Hashtable m_pDays;
public CButton m_pSubmit;
public FlowLayoutPanel m_pPartnersType;
public CRadioButton m_pPartnersEveryone;
public CRadioButton m_pPartnersSpecific;
public CRadioButton m_pPartnersAllPartners;
public System.ValueType m_iPartner;
public CDataGridView m_pPartnersGrid;
public CTextBox m_pPartnerSearch;
public CButton m_pPartnerAdd;
public CButton m_pPartnerDelete;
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
public readonly Dictionary<int,Hashtable> m_pAmountActions;
public CButton m_pAllDays;

private void ReleaseResources()
{
string str__;
  try{

  }catch(Exception exception__){
      str__=exception__.Message+"("+exception__.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(str__);
      CDebug.Write(str__);
      CDebug.SendMail("Debug report",str__);
      CDebug.Show(str__,CDebug.Error);
  }
}
/// <summary>
/// Creates the window on first access. If construction throws, the error is reported and the getter
/// returns null on that call.
/// </summary>
public static CWndAddPriceAction Instance
{
    get
    {string str__;
      try{
            if(m_pInstance==null){
                m_pInstance=new CWndAddPriceAction();
            }
      }catch(Exception exception__){
          str__=exception__.Message+"("+exception__.StackTrace+
             ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(str__);
      CDebug.Write(str__);
      CDebug.SendMail("Debug report",str__);
      CDebug.Show(str__,CDebug.Error);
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
int iMaxRowsPanel__=22;
int iMaxRowsGrid__=44;
string str__;
  try{
      int iChecked__=0;
      if(m_pPartnersSpecific.Checked){
        iChecked__++;
      }
      if(m_pItemsSpecific.Checked){
        iChecked__++;
      }
      decimal iValue__;
      if(iChecked__==0){
        ((CPanel.Container)m_pLayout["pPartnersPanel"]).m_iHeight=iMaxRowsPanel__;
        ((CPanel.Container)m_pLayout["pPartnersPanel"]).m_iHeightUnit=CPanel.Unit.Pixel;
        ((CPanel.Container)m_pLayout["pItemsPanel"]).m_iHeight=iMaxRowsGrid__;
        ((CPanel.Container)m_pLayout["pItemsPanel"]).m_iHeightUnit=CPanel.Unit.Pixel;
      }else{
        int iMax__=0;
        if(iChecked__==1){
          iMax__=50;
        }
        if(iChecked__==2){
          iMax__=50;
        }
        if(iChecked__==3){
          iMax__=33;
        }
        if(m_pPartnersSpecific.Checked){
          iValue__=iMax__;
          ((CPanel.Container)m_pLayout["pPartnersPanel"]).m_iHeight=iValue__;
          ((CPanel.Container)m_pLayout["pPartnersPanel"]).m_iHeightUnit=CPanel.Unit.Percent;
        }else{
          iValue__=iMaxRowsPanel__;
          ((CPanel.Container)m_pLayout["pPartnersPanel"]).m_iHeight=iValue__;
          ((CPanel.Container)m_pLayout["pPartnersPanel"]).m_iHeightUnit=CPanel.Unit.Pixel;
        }
        if(m_pItemsSpecific.Checked){
          iValue__=iMax__;
          ((CPanel.Container)m_pLayout["pItemsPanel"]).m_iHeight=iValue__;
          ((CPanel.Container)m_pLayout["pItemsPanel"]).m_iHeightUnit=CPanel.Unit.Percent;
        }else{
          iValue__=iMaxRowsGrid__;
          ((CPanel.Container)m_pLayout["pItemsPanel"]).m_iHeight=iValue__;
          ((CPanel.Container)m_pLayout["pItemsPanel"]).m_iHeightUnit=CPanel.Unit.Pixel;
        }
      }

      // The heights set above take effect only when the layout is recomputed here.
      m_pLayout.PositionPanel();
  }catch(Exception exception__){
      str__=exception__.Message.ToString()+"("+exception__.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(str__);
      CDebug.Write(str__);
      CDebug.SendMail("Debug report",str__);
      CDebug.Show(str__,CDebug.Error);
  }
}
public void DeletePartner()
{string str__;
  try{
      // When no row is selected, nothing is removed and the user is told instead.
      if(m_pPartnersGrid.CurrentRow==null){
          CDebug.Show(CTranslator.Translate(
            "WndAddPriceAction"+"_"+"4BBF2EF1","Kupec ni izbran."),
            CDebug.Error);
          return;
      }
      m_pPartnersGrid.Rows.Remove(m_pPartnersGrid.CurrentRow);
  }catch(Exception exception__){
      str__=exception__.Message.ToString()+"("+exception__.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(str__);
      CDebug.Write(str__);
      CDebug.SendMail("Debug report",str__);
      CDebug.Show(str__,CDebug.Error);
  }
}
/// <summary>
/// Shows the title of the partner in m_iPartner in the search box. The box is cleared first, so it
/// stays empty when m_iPartner is null or the request throws.
/// </summary>
public void InitializePartner()
{
string str__;
  try{
      // Events are disabled around each programmatic write so the search box does not react as if
      // the user had typed.
      m_pPartnerSearch.m_bEventsDisabled=true;
      m_pPartnerSearch.m_pValue=null;
      m_pPartnerSearch.m_bEventsDisabled=false;
      if(m_iPartner!=null){
          CCommunicationDocument pReq__=new CCommunicationDocument();
          pReq__["Packet"].AppendChild(pReq__.CreateElement("GetPartners"));
          pReq__["Packet"]["GetPartners"].SetAttribute("iPartner",CXml.ObjToXml(m_iPartner));
          CCommunicationDocument pRes__=CManager.Send(CManager.m_pSession,pReq__,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false, true, false) as CCommunicationDocument;
          XmlElement pPartner__=pRes__["Packet"]["Partner"];
          string sTitle__=CXml.XmlToObj(typeof(string),pPartner__.Attributes["sTitle"].Value) as string;
          m_pPartnerSearch.m_bEventsDisabled=true;
          m_pPartnerSearch.m_pValue=sTitle__;
          m_pPartnerSearch.m_bEventsDisabled=false;
      }
  }catch(Exception exception__){
      str__=exception__.Message.ToString()+"("+exception__.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(str__);
      CDebug.Write(str__);
      CDebug.SendMail("Debug report",str__);
      CDebug.Show(str__,CDebug.Error);
  }
}
public void DeleteItem()
{string str__;
  try{
      if(m_pItemsGrid.CurrentRow==null){
          CDebug.Show(CTranslator.Translate(
            "WndAddPriceAction"+"_"+"ITEMNOTSELECTED","Artikel ni izbran."),
            CDebug.Error);
          return;
      }
      m_pItemsGrid.Rows.Remove(m_pItemsGrid.CurrentRow);
  }catch(Exception exception__){
      str__=exception__.Message.ToString()+"("+exception__.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(str__);
      CDebug.Write(str__);
      CDebug.SendMail("Debug report",str__);
      CDebug.Show(str__,CDebug.Error);
  }
}
/// <summary>
/// Works like InitializePartner for m_iItem, except that a missing item is reported to the user.
/// </summary>
public void InitializeItem()
{CCommunicationDocument pReq__;
string str__;
   try{m_pItemSearch.m_bEventsDisabled=true;
      m_pItemSearch.m_pValue=null;
      m_pItemSearch.m_bEventsDisabled=false;
      if(m_iItem!=null){
          pReq__=new CCommunicationDocument();
          pReq__["Packet"].AppendChild(pReq__.CreateElement("GetItems"));
          pReq__["Packet"]["GetItems"].SetAttribute("iRegion",CXml.ObjToXml(CManager.Region));
          pReq__["Packet"]["GetItems"].SetAttribute("bEmptyRegions",CXml.ObjToXml(true));
          pReq__["Packet"]["GetItems"].SetAttribute("bEmptyLanguages",CXml.ObjToXml(true));
          pReq__["Packet"]["GetItems"].SetAttribute("sLanguage",CXml.ObjToXml(CManager.RegistryLanguage));
          pReq__["Packet"]["GetItems"].SetAttribute("iItem",CXml.ObjToXml(m_iItem));
          CCommunicationDocument pRes__;
          pRes__=CManager.Send(CManager.m_pSession,pReq__,CManager.m_iTimeoutConnection,CManager.m_iTimeoutSendHeaderAndContent,CManager.m_iTimeoutReceiveOneBuffer,true,false,true,false) as CCommunicationDocument;
          XmlElement pItem__;
          pItem__=pRes__["Packet"]["Item"];
          if(pItem__!=null){
              m_pItemSearch.m_bEventsDisabled=true;
              m_pItemSearch.m_pValue=CXml.XmlToObj(typeof(string),pItem__.Attributes["sTitle"].Value) as string;
              m_pItemSearch.m_bEventsDisabled=false;
          }else{
              CDebug.Show(CTranslator.Translate(
                "WndAddPriceAction"+"_"+"4D90AC57","Artikel ne obstaja."),
                CDebug.Error);
                // The id is cleared so no item id remains set without a title shown for it.
                m_iItem=null;
          }
      }
  }catch(Exception exception__){
      str__=exception__.Message.ToString()+"("+exception__.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(str__);
      CDebug.Write(str__);
      CDebug.SendMail("Debug report",str__);
      CDebug.Show(str__,CDebug.Error);
  }
}
public void OnShown(object a,EventArgs b)
{string str__;
  try{
    Activate();
  }catch(Exception exception__){
      str__=exception__.Message+"("+exception__.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(str__);
      CDebug.Write(str__);
      CDebug.SendMail("Debug report",str__);
      CDebug.Show(str__,CDebug.Error);
  }
}
/// <summary>
/// Dispatches the window's buttons by sender. base.OnSubmit still runs for every sender, including
/// the ones handled here.
/// </summary>
public override void OnSubmit(object a,EventArgs b)
{string str__;
  try{
      if(a==m_pAllDays){
        // m_pDays holds the seven weekday check boxes keyed 0 to 6. This button only checks them
        // and never clears them.
        for(int i=0;i<=6;i++){
            CCheckBox pCheckBox__=m_pDays[i] as CCheckBox;
            pCheckBox__.Checked=true;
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
  }catch(Exception exception__){
      str__=exception__.Message.ToString()+"("+exception__.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(str__);
      CDebug.Write(str__);
      CDebug.SendMail("Debug report",str__);
      CDebug.Show(str__,CDebug.Error);
  }
}
public void OnCheckedChanged(object a,EventArgs b)
{string str__;
  try{
    IDictionaryEnumerator pEnum__;
     pEnum__=m_pAmountActions.GetEnumerator();
      while(pEnum__.MoveNext()){
          Hashtable pInfo__=pEnum__.Value as Hashtable;
          CheckBox pAmountEnabled__=
            pInfo__["pEnabled"] as CheckBox;
          // Amount actions behave as a radio group: checking one clears all the others. Unchecking
          // changes nothing else, so all of them may end up cleared.
          if(a==pAmountEnabled__){
              if(pAmountEnabled__.Checked){
                  IDictionaryEnumerator pEnum2__=m_pAmountActions.GetEnumerator();
                  while(pEnum2__.MoveNext()){
                      Hashtable pInfo2__=pEnum2__.Value as Hashtable;
                      CheckBox pAmountEnabled2__=
                        pInfo2__["pEnabled"] as CheckBox;
                      if(a!=pAmountEnabled2__){
                          pAmountEnabled2__.Checked=false;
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
              m_pLayout["pPartnersSpecificContainer"].m_bVisible=false;
          }
          // Visibility changes alter how much room each section needs, so the heights are
          // recomputed.
          PositionPanel();
      }
      if(a==m_pItemsAll||a==m_pItemsSpecific){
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
  }catch(Exception exception__){
      str__=exception__.Message+"("+exception__.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(str__);
      CDebug.Write(str__);
      CDebug.SendMail("Debug report",str__);
      CDebug.Show(str__,CDebug.Error);
  }
}
/// <summary>
/// Saves the window state on every resize. Width and height are stored only when the window is not
/// maximized, so the remembered normal size survives a maximized session.
/// </summary>
public void OnResize(object a,EventArgs b)
{string str__;
  try{
      bool bMaximized__=WindowState==FormWindowState.Maximized;
      COptions.m_pOptions["Options"]["WndAddPriceAction"].SetAttribute(
        "bMaximized",CXml.ObjToXml(bMaximized__));
      if(!bMaximized__){
          COptions.m_pOptions["Options"]["WndAddPriceAction"].SetAttribute(
            "iWidth",CXml.ObjToXml(Width));
          COptions.m_pOptions["Options"]["WndAddPriceAction"].SetAttribute(
            "iHeight",CXml.ObjToXml(Height));
      }
      COptions.SaveOptions();
  }catch(Exception exception__){
      str__=exception__.Message+"("+exception__.StackTrace+
     ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(str__);
      CDebug.Write(str__);
      CDebug.SendMail("Debug report",str__);
      CDebug.Show(str__,CDebug.Error);
  }
}
/// <summary>
/// When the user enters a non-price cell in the items grid, focus moves to a price cell in the same
/// row.
/// </summary>
public void OnCellEnter(object a,DataGridViewCellEventArgs b)
{
string str__;
  try{
      if(a==m_pItemsGrid){
        if(m_pItemsGrid.m_bEventsDisabled)
          return;
        // Header cells report negative indexes.
        if(b.ColumnIndex<0||b.RowIndex<0)
          return;
        DataGridViewRow pRow__=m_pItemsGrid.Rows[b.RowIndex];
        if(pRow__==null)
          return;
        DataGridViewCell pCell__=pRow__.Cells[b.ColumnIndex];
        if(pCell__==null)
          return;
         if(pCell__.ColumnIndex!=m_pItemsGrid.Columns["iOriginalValueNett"].Index&&
         pCell__.ColumnIndex!=m_pItemsGrid.Columns["iOriginalValue"].Index&&
            pCell__.ColumnIndex!=m_pItemsGrid.Columns["iValue"].Index&&
            pCell__.ColumnIndex!=m_pItemsGrid.Columns["iValueNett"].Index&&
            pCell__.ColumnIndex!=m_pItemsGrid.Columns["iDiscount"].Index){
            // Later checks override earlier ones. The first column holding a decimal, in the order
            // iValue, iValueNett, iOriginalValue, iOriginalValueNett, is chosen; when none holds
            // one, iDiscount is used.
            DataGridViewCell pCell2__=pRow__.Cells["iDiscount"];
            if(pRow__.Cells["iOriginalValueNett"].Value is decimal){
                pCell2__=pRow__.Cells["iOriginalValueNett"];
            }
            if(pRow__.Cells["iOriginalValue"].Value is decimal){
                pCell2__=pRow__.Cells["iOriginalValue"];
            }
            if(pRow__.Cells["iValueNett"].Value is decimal){
                pCell2__=pRow__.Cells["iValueNett"];
            }
            if(pRow__.Cells["iValue"].Value is decimal){
                pCell2__=pRow__.Cells["iValue"];
            }
            // Setting CurrentCell from inside a cell-enter handler is a reentrant call that
            // DataGridView rejects. The change is therefore queued to run after this event
            // finishes.
            m_pItemsGrid.BeginInvoke(new SetCurrentCellDelegate(SetCurrentCell),pCell2__);
        }
    }
  }catch(Exception exception__){
      str__=exception__.Message.ToString()+"("+exception__.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(str__);
      CDebug.Write(str__);
      CDebug.SendMail("Debug report",str__);
      CDebug.Show(str__,CDebug.Error);
  }
}
public delegate void SetCurrentCellDelegate(DataGridViewCell pCell);
/// <summary>
/// This runs later through BeginInvoke, when the row may already have been removed, so any failure
/// while setting the cell is ignored.
/// </summary>
public void SetCurrentCell(DataGridViewCell pCell)
{string str__;
  try{
      try{
      m_pItemsGrid.CurrentCell=pCell;
      }catch(Exception){}
  }catch(Exception exception__){
      str__=exception__.Message.ToString()+"("+exception__.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(str__);
      CDebug.Write(str__);
      CDebug.SendMail("Debug report",str__);
      CDebug.Show(str__,CDebug.Error);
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
      base.Dispose(false);
  }
}
}
