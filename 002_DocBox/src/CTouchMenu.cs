using System;
using System.Drawing;
using System.Windows.Forms;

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
}
