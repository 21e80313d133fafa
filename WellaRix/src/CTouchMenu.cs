using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

/// <summary>
/// Touch menu (touch keyboard) as the register shows it: a CTouchScreen whose keys are CKey, each
/// an empty key, an article key or a key that opens a sub-menu.
/// </summary>
partial class CTouchMenu
{
  /// <summary>
  /// Kinds of key; an empty key has no type (null).
  /// </summary>
  public static class KeyType
  {
    public const int Item = 1;
    public const int SubMenu = 2;
  }

  /// <summary>
  /// A key of a touch menu with what it sells (article, amount, discounts) or opens (sub-menu), and
  /// how it is drawn (image, title hidden).
  /// </summary>
  public class CKey : CTouchScreen.CKey
  {
    public ValueType m_iKeyType;
    public ValueType m_iItem;
    public ValueType m_iTouchMenu;
    public ValueType m_iAmount;
    public ValueType m_iDiscount;
    public ValueType m_iExtraDiscount;
    public bool m_bImage;
    public bool m_bHideTitle;

    /// <summary>
    /// A cleared key is an empty key again: besides the look (base), its type and contents go.
    /// </summary>
    public override void Clear()
    {
      try
      {
        base.Clear();

        m_iKeyType = null;
        m_iItem = null;
        m_iTouchMenu = null;
        m_iAmount = null;
        m_iDiscount = null;
        m_iExtraDiscount = null;
        m_bImage = false;
        m_bHideTitle = false;
      }
      catch (Exception pError)
      {
        string error = String.Concat(String.Concat(String.Concat(pError.Message + "(", pError.StackTrace), ")\n\nSTACK TRACE: \n"), System.Environment.StackTrace);

        CDebug.Debug(error);
        CDebug.Write(error);
        CDebug.SendMail("Debug report", error);
        CDebug.Show(error, CDebug.Error);
      }
    }
  }

  /// <summary>
  /// Shows the keys of a touch keyboard (TouchKeyboard{iRows, iColumns} with Key{iRow, iColumn,
  /// iKeyType, iItem, iTouchKeyboard, iAmount, sTitle} children, as GetTouchKeyboards gives it) on
  /// a touch menu; each key keeps its keyboard in Tag.
  /// </summary>
  public static void Show(CTouchScreen pTouchMenu, XmlElement pXmlTouchKeyboard)
  {
    pTouchMenu.Clear();
    int iRows = pXmlTouchKeyboard.GetAttribute("iRows") == "" ? 0 : (int)CXml.XmlToObj(typeof(int), pXmlTouchKeyboard.GetAttribute("iRows"));
    int iColumns = pXmlTouchKeyboard.GetAttribute("iColumns") == "" ? 0 : (int)CXml.XmlToObj(typeof(int), pXmlTouchKeyboard.GetAttribute("iColumns"));
    pTouchMenu.AllocateKeys(iRows, iColumns);
    pTouchMenu.m_iRows = iRows;
    pTouchMenu.m_iColumns = iColumns;
    foreach (XmlNode pNode in pXmlTouchKeyboard.ChildNodes)
    {
      XmlElement pXmlKey = pNode as XmlElement;
      if (pXmlKey == null || pXmlKey.Name != "Key")
      {
        continue;
      }
      CTouchMenu.CKey pKey = pTouchMenu.Keys((int)CXml.XmlToObj(typeof(int), pXmlKey.GetAttribute("iRow")), (int)CXml.XmlToObj(typeof(int), pXmlKey.GetAttribute("iColumn"))) as CTouchMenu.CKey;
      pKey.m_iKeyType = CXml.XmlToObj(typeof(int), pXmlKey.GetAttribute("iKeyType")) as ValueType;
      pKey.m_iItem = CXml.XmlToObj(typeof(int), pXmlKey.GetAttribute("iItem")) as ValueType;
      pKey.m_iTouchMenu = CXml.XmlToObj(typeof(int), pXmlKey.GetAttribute("iTouchKeyboard")) as ValueType;
      pKey.m_iAmount = CXml.XmlToObj(typeof(decimal), pXmlKey.GetAttribute("iAmount")) as ValueType;
      pKey.Text = CXml.XmlToObj(typeof(string), pXmlKey.GetAttribute("sTitle")) as string;
      pKey.Tag = pXmlTouchKeyboard;
    }
    pTouchMenu.ReDraw();
  }
}
