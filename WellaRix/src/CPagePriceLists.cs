/*
 * Builds a settings page that edits the names of five price lists and, for indices 2 to 5, two
 * value titles each, and keeps them in the shared options document. The constructor builds a table
 * layout in a CPanel, puts a text box into each named cell and records the boxes in two
 * hashtables. Each hashtable key is also the attribute name under the options node. InitializePage
 * copies the stored attributes into the boxes. OnValueChanged writes an edited box back and saves
 * the options at once. The single page is reached through Instance, and every failure is passed to
 * CDebug instead of being thrown.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Collections;

internal class CPagePriceLists:CPage
{
/// <summary>
/// Holds the one page. The constructor sets it before building anything, so Instance also hands out
/// a page whose construction failed partway.
/// </summary>
public static CPagePriceLists m_pInstance;

public CPanel m_pLayout;
/// <summary>
/// Maps "sPriceListTitle1" to "sPriceListTitle5" to their text boxes. Each key is written back
/// unchanged as an attribute of the PriceListsTitles node.
/// </summary>
public Hashtable m_pPriceListsTitles;
/// <summary>
/// Maps "sValueNettTitle2" to "sValueNettTitle5" and "sValueTitle2" to "sValueTitle5", which makes
/// eight boxes. Each key is stored as an attribute of the ValuesTitles node.
/// </summary>
public Hashtable m_pValuesTitles;
public CPagePriceLists()
{
// globalBreak is set before every return, including the one in the catch block. base.Dispose(true)
// in the finally block therefore runs only when something throws out of the catch block itself.
bool globalBreak=false;
 try{
      int i;
      string sError;
      try{

      // If a second instance is constructed, it returns here with its layout and both hashtables
      // left null.
      if(m_pInstance!=null){
          globalBreak=true;
          return;
      }
      m_pInstance=this;
      BackColor=System.Drawing.Color.White;
      ((Panel)this).Text=CTranslator.Translate(
        "PagePriceLists"+"_"+"53B54116","Posebni ceniki");
      m_pLayout=new CPanel();
      StringBuilder pBuilder=new StringBuilder();
      pBuilder.Append((
             "<table>"+
             @"<tr height=""22px""><td width=""*"" style=""font-weight: bold"">"+
             CTranslator.Translate(
        "PagePriceLists"+"_"+"53B5498A","Nazivi posebnih cenikov")+@"</td></tr>"));
      // Each row gets a cell id such as "pPriceListTitle[3]". The loop at 71 must build the same
      // string to find that cell.
      for(i=1;i<=5;i++){
          pBuilder.Append(
             @"<tr height=""22px""><td width=""130px"">"+
             String.Format(CTranslator.Translate(
        "PagePriceLists"+"_"+"53B549B2","Cenik {0}"),
             i)+
             @"</td><td width=""200px"" id=""pPriceListTitle["+
             i+
             @"]""></td></tr>");
      }
      pBuilder.Append(@"<tr height=""10px""></tr><tr height=""22px""><td width=""*"" style=""font-weight: bold"">"+
            CTranslator.Translate(
        "PagePriceLists"+"_"+"53B5470D","Nazivi posebnih cen")+@"</td></tr>");
      // Each index adds two rows. For i=2 this gives the cells pValueNettTitle[2] and
      // pValueTitle[2], so the loop makes eight rows in all.
      for(i=2;i<=5;i++){
          pBuilder.Append(
          @"<tr height=""22px""><td width=""130px"">"+
            String.Format(CTranslator.Translate(
        "PagePriceLists"+"_"+"53B54222","Cena {0} brez DDV"),i)+
            @"</td><td width=""200px"" id=""pValueNettTitle["+
            i+
            @"]""></td></tr>"+
            @"<tr height=""22px""><td width=""130px"">"+
            String.Format(CTranslator.Translate(
        "PagePriceLists"+"_"+"53B54240","Cena {0}"),i)+
            @"</td><td width=""200px"" id=""pValueTitle["+
            i+
            @"]""></td></tr>");
      }
      pBuilder.Append("</table>");
      // The layout must be initialized from the markup before the loop at 71 looks up cells by id.
      m_pLayout.Initialize(pBuilder.ToString());

      Controls.Add(m_pLayout);

      m_pPriceListsTitles=new Hashtable();
      for(i=1;i<=5;i++){
          CTextBox pPriceListTitle=new CTextBox(typeof(string));
          pPriceListTitle.m_bCapsLock=false;
          // Every box shares one handler, and OnValueChanged tells them apart by comparing the
          // sender with the stored boxes.
          pPriceListTitle.ValueChanged+=new EventHandler(OnValueChanged);
          m_pLayout["pPriceListTitle["+i+"]"].Controls.Add(
            pPriceListTitle);

          m_pPriceListsTitles["sPriceListTitle"+i]=pPriceListTitle;
      }
      m_pValuesTitles=new Hashtable();
      for(i=2;i<=5;i++){
          CTextBox pValueNettTitle=new CTextBox(typeof(string));
          pValueNettTitle.m_bCapsLock=false;
          pValueNettTitle.ValueChanged+=new EventHandler(OnValueChanged);
          m_pLayout["pValueNettTitle["+i+"]"].Controls.Add(
            pValueNettTitle);
          m_pValuesTitles["sValueNettTitle"+i]=pValueNettTitle;

          CTextBox pValueTitle=new CTextBox(typeof(string));
          pValueTitle.m_bCapsLock=false;
          pValueTitle.ValueChanged+=new EventHandler(OnValueChanged);
          m_pLayout["pValueTitle["+i+"]"].Controls.Add(pValueTitle);
          m_pValuesTitles["sValueTitle"+i]=pValueTitle;
      }
        globalBreak=true;
        return;
      }catch(Exception pException){
          sError=pException.Message+"("+pException.StackTrace+
             ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
          CDebug.Debug(sError);
          CDebug.Write(sError);
          CDebug.SendMail("Debug report",sError);
          CDebug.Show(sError,CDebug.Error);
          globalBreak=true;
          return;
      }
 }finally{
  if(!globalBreak){
      base.Dispose(true);
  }
 }
}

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
public static CPagePriceLists Instance
{
    get
    {string sError;
      try{
            // The constructor stores itself in m_pInstance, so the value returned here is whatever
            // the constructor left there.
            if(m_pInstance==null){
                m_pInstance=new CPagePriceLists();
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

public override void InitializePage()
{
int i;
string sError;
  try{

      for(i=1;i<=5;i++){
          CTextBox pPriceListTitle=m_pPriceListsTitles[
            "sPriceListTitle"+i] as CTextBox;

          // The events flag is raised only for the load of the stored value and is cleared right
          // after. Edits made later still go through the box's ValueChanged path.
          pPriceListTitle.m_bEventsDisabled=true;
          // If the converted value is not a string, the "as" cast makes it null, and the box gets
          // null.
          pPriceListTitle.m_pValue=CXml.XmlToObj(typeof(string),
            COptions.m_pOptions["Options"]["PriceLists"]["PriceListsTitles"].
            GetAttribute("sPriceListTitle"+i))
            as string;
          pPriceListTitle.m_bEventsDisabled=false;
      }
      // Loads the net and plain value titles for the same index together, using the same keys as
      // the constructor's second loop.
      for(i=2;i<=5;i++){
          CTextBox pValueNettTitle=m_pValuesTitles[
            "sValueNettTitle"+i] as CTextBox;
          pValueNettTitle.m_bEventsDisabled=true;
          pValueNettTitle.m_pValue=CXml.XmlToObj(typeof(string),
            COptions.m_pOptions["Options"]["PriceLists"]["ValuesTitles"].
            GetAttribute("sValueNettTitle"+i))
            as string;
          pValueNettTitle.m_bEventsDisabled=false;

          CTextBox pValueTitle=m_pValuesTitles[
            "sValueTitle"+i] as CTextBox;
          pValueTitle.m_bEventsDisabled=true;
          pValueTitle.m_pValue=CXml.XmlToObj(typeof(string),
            COptions.m_pOptions["Options"]["PriceLists"]["ValuesTitles"].
            GetAttribute("sValueTitle"+i))
            as string;
          pValueTitle.m_bEventsDisabled=false;
      }
      InitializeScreen();
  }catch(Exception pException){
      sError=pException.Message+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
public void InitializeScreen()
{string sError;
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

public void OnValueChanged(object a,EventArgs b)
{
string sError;
string sKey;
  try{
      // The sender is matched by reference. A box sits in only one table under one key, so at most
      // one attribute is written for each event.
      foreach(DictionaryEntry pDictionaryEntry in m_pPriceListsTitles){
          sKey=pDictionaryEntry.Key as string;
          CTextBox pValue=pDictionaryEntry.Value as CTextBox;
          if(a==pValue){
              COptions.m_pOptions["Options"]["PriceLists"]["PriceListsTitles"].
                SetAttribute(sKey,
                CXml.ObjToXml(pValue.m_pValue));

              // The options are saved on every single edit, so nothing is left to write on submit.
              COptions.SaveOptions();
          }
      }
      // The value-title table is searched as well, because price-list and value boxes share this
      // handler.
      foreach(DictionaryEntry pDictionaryEntry in m_pValuesTitles){
          sKey=pDictionaryEntry.Key as string;
          CTextBox pValue=pDictionaryEntry.Value as CTextBox;
          if(a==pValue){
              COptions.m_pOptions["Options"]["PriceLists"]["ValuesTitles"].
                SetAttribute(sKey,
                CXml.ObjToXml(pValue.m_pValue));

              COptions.SaveOptions();
          }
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

public override void OnSubmit(object a,EventArgs b)
{
string sError;
  try{

  }catch(Exception pException){
      sError=pException.Message.ToString()+"("+pException.StackTrace+
         ")\n\nSTACK TRACE: \n"+Environment.StackTrace;
      CDebug.Debug(sError);
      CDebug.Write(sError);
      CDebug.SendMail("Debug report",sError);
      CDebug.Show(sError,CDebug.Error);
  }
}
protected override void Dispose(bool a)
{
  // When disposing managed resources, the finally block makes sure base.Dispose(true) runs even if
  // ReleaseResources throws.
  if(a){
    try{
      ReleaseResources();
    }finally{
       base.Dispose(true);
    }
  }else{
      // When a is false, the page's own cleanup is skipped and only the base class disposes.
      base.Dispose(false);
  }
}
}
