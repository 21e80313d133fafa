/*
 * Shows a stored time span, counted in seconds, as the caption of a button, and lets the user
 * change it through the shared CWndPaymentTerm dialog. Every change of the span ends in
 * InitializePaymentTerm, whether it comes through the m_iPaymentTerm setter, Reset or an accepted
 * dialog. InitializePaymentTerm formats the span with the single-argument GetPaymentTerm and
 * writes the text to Text. m_bAllowNull decides, on both read and write, whether a null span is
 * kept or replaced by the default 691200. The four-argument GetPaymentTerm does the reverse of the
 * formatting and adds separate day, hour, minute and second counts into one total.
 */
using System;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Windows.Forms;

/// <summary>
/// Derives from CButton; the Submit event wired in the constructor comes from that base class.
/// </summary>
internal class CPaymentTerm : CButton
{
  /// <summary>
  /// Prefix of every translation key below; each key is this prefix, an underscore and a fixed
  /// code.
  /// </summary>
  private const string __WINDOW__ = "WndPaymentTerm";

  /// <summary>
  /// Result of splitting a total. The four parts are stored boxed, and for a null total they stay
  /// null while only m_sPaymentTerm is set.
  /// </summary>
  public class TPaymentTerm
  {
    public ValueType m_iDays;

    public ValueType m_iHours;

    public ValueType m_iMinutes;

    public ValueType m_iSeconds;

    /// <summary>
    /// Space-separated text of the non-zero parts, or the fixed text used for a null or a zero
    /// total.
    /// </summary>
    public string m_sPaymentTerm;
  }


  /** payment term */
  private ValueType					          p_iPaymentTerm;

  /// <summary>
  /// Only handed over to the dialog in OnSubmit; nothing else here reads it.
  /// </summary>
  public ValueType m_pCreated;

  /// <summary>
  /// When false, a null span is replaced by 691200 in the getter, the setter and Reset; when true,
  /// null is kept and shown as the not-set text.
  /// </summary>
  public bool m_bAllowNull;


  public CPaymentTerm()
    : base()
	{
    bool bDispose = false;

    try
    {
      // Clicking the button raises Submit, which opens the editor dialog through OnSubmit.
      Submit                    += new EventHandler(OnSubmit);
      bDispose = true;
    }
    catch(Exception eException)
    {
      // Builds one report from the message, the exception's own stack trace and the current call
      // stack, then hands it to the CDebug routines; the same pattern repeats in every catch block
      // below and keeps exceptions from leaving the method.
      string sException = eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
      bDispose = true;
    }
    finally
    {
      if(!bDispose)
        Dispose(true);
    }
  }


  public ValueType m_iPaymentTerm
  {
    get
    {
      try
      {
        // A null field is reported as 691200 when nulls are not allowed, but the default is not
        // stored, so the field itself can still be null while readers see the default.
        if(p_iPaymentTerm == null)
        {
          if(!m_bAllowNull)
            return (ValueType) 691200;
        }
      }
      catch(Exception eException)
      {
        string sException = eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sException);
        CDebug.Write(sException);
        CDebug.SendMail("Debug report", sException);
        CDebug.Show(sException, CDebug.Error);
      }

			return p_iPaymentTerm;
    }
    set
    {
      try
      {
        // Replaces null with the default before storing when nulls are not allowed, then refreshes
        // the caption, so Text always follows the stored value.
        if(value == null)
        {
          if(!m_bAllowNull)
            value = (ValueType) 691200;
        }

        p_iPaymentTerm = value;
        InitializePaymentTerm();
      }
      catch(Exception eException)
      {
        string sException = eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug(sException);
        CDebug.Write(sException);
        CDebug.SendMail("Debug report", sException);
        CDebug.Show(sException, CDebug.Error);
      }
    }
  }


  public void Reset()
  {
    try
    {
      // Returns the span to its starting state, either the default 691200 or null when nulls are
      // allowed, and redraws the caption.
      if(!m_bAllowNull)
        p_iPaymentTerm = (ValueType) 691200;
      else
        p_iPaymentTerm = null;
      InitializePaymentTerm();
    }
    catch(Exception eException)
    {
      string sException = eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }


  /// <summary>
  /// Adds up whichever parts are given, in seconds: days times 86400, hours times 3600, minutes
  /// times 60. A null part is skipped, and if all four are null the result stays null rather than
  /// 0. Example: 1 day, 2 hours, null minutes and 4 seconds give 86400 + 7200 + 4 = 93604.
  /// </summary>
  public static ValueType GetPaymentTerm(ValueType iDays, ValueType iHours, ValueType iMinutes, ValueType iSeconds)
  {
    ValueType iPaymentTerm = null;

    try
    {
      if(iDays != null)
        iPaymentTerm = ((int?)iPaymentTerm ?? 0) + (int) iDays * 24 * 60 * 60;
      if(iHours != null)
        iPaymentTerm = ((int?) iPaymentTerm ?? 0) + (int) iHours * 60 * 60;
      if(iMinutes != null)
        iPaymentTerm = ((int?) iPaymentTerm ?? 0) + (int) iMinutes * 60;
      if(iSeconds != null)
        iPaymentTerm = ((int?) iPaymentTerm ?? 0) + (int) iSeconds;
    }
    catch(Exception eException)
    {
      string sException = eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }

		return iPaymentTerm;
  }


  public static TPaymentTerm GetPaymentTerm(ValueType iPaymentTerm)
  {
    TPaymentTerm pPaymentTerm = null;

    try
    {
      pPaymentTerm					= new TPaymentTerm();

      string sPaymentTerm			= null;
      // A null total gets the not-set text and leaves the four part fields null.
      if(iPaymentTerm == null)
      {
        sPaymentTerm				= CTranslator.Translate(__WINDOW__ + "_" + "4F1EACB2", "Ni določen");
      }
      else
      {
        int iTotalSeconds			= (int) iPaymentTerm;
        // Each step takes the whole units and subtracts them, so hours end in 0 to 23 and minutes
        // and seconds in 0 to 59. Example: 93784 gives 1 day leaving 7384, then 2 hours leaving
        // 184, then 3 minutes leaving 4 seconds.
        int iDays					  = iTotalSeconds / (60*60*24); iTotalSeconds-=iDays *(60*60*24);
        int iHours					= iTotalSeconds / (60*60);    iTotalSeconds-=iHours*(60*60);
        int iMinutes				  = iTotalSeconds / (60);       iTotalSeconds-=iMinutes*(60);
        int iSeconds				  = iTotalSeconds;
        // A total of exactly zero gets its own text instead of an empty caption.
        if(iDays == 0 && iHours == 0 && iMinutes == 0 && iSeconds == 0)
        {
          sPaymentTerm				= CTranslator.Translate(__WINDOW__ + "_" + "4F10150C", "PLAČANO");
        }
        else
        {
          // Each non-zero part appends its count and a word, and a separator space is added only
          // once text exists, so 93784 becomes "1 dan 2 uri 3 minute 4 sekunde" with the default
          // texts. A negative total leaves every part at or below zero, so nothing is appended and
          // the text stays null.
          if(iDays > 0)
          {
            String sTense = null;
		    	  // Days choose between two forms: one for 1, one for 2 or more.
		    	  if(iDays == 1) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F10145A", "dan");
		    	  else if(iDays >= 2) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F10145E", "dni");
            if(sPaymentTerm != null) sPaymentTerm += " ";
            sPaymentTerm += iDays + " " + sTense;
          }
          if(iHours > 0)
          {
            String sTense = null;
		      	// Hours, minutes and seconds choose among five keys: one each for 1 and 2,
		      	// separate keys for 3 and 4 that share the same default text, and one for 5 or
		      	// more.
		      	if(iHours == 1) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F101461", "ura");
		      	else if(iHours == 2) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F101464", "uri");
		      	else if(iHours == 3) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F101466", "ure");
		      	else if(iHours == 4) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F101469", "ure");
		      	else if(iHours >= 5) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F10146B", "ur");
            if(sPaymentTerm != null) sPaymentTerm += " ";
            sPaymentTerm += iHours + " " + sTense;
          }
          if(iMinutes > 0)
          {
            String sTense = null;
		      	if(iMinutes == 1) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F10146F", "minuta");
		      	else if(iMinutes == 2) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F101472", "minuti");
		      	else if(iMinutes == 3) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F101475", "minute");
		      	else if(iMinutes == 4) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F101477", "minute");
		      	else if(iMinutes >= 5) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F10147A", "minut");
            if(sPaymentTerm != null) sPaymentTerm += " ";
            sPaymentTerm += iMinutes + " " + sTense;
          }
          if(iSeconds > 0)
          {
            String sTense = null;
		    	  if(iSeconds == 1) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F10147D", "sekunda");
		    	  else if(iSeconds == 2) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F101481", "sekundi");
		    	  else if(iSeconds == 3) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F101483", "sekunde");
		    	  else if(iSeconds == 4) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F101486", "sekunde");
		    	  else if(iSeconds >= 5) sTense = CTranslator.Translate(__WINDOW__ + "_" + "4F101489", "sekund");
            if(sPaymentTerm != null) sPaymentTerm += " ";
            sPaymentTerm += iSeconds + " " + sTense;
          }
        }

        // Parts are stored only for a non-null total, including the zero case.
        pPaymentTerm.m_iDays		    = (ValueType) iDays;
        pPaymentTerm.m_iHours		    = (ValueType) iHours;
        pPaymentTerm.m_iMinutes		  = (ValueType) iMinutes;
        pPaymentTerm.m_iSeconds		  = (ValueType) iSeconds;
      }
      pPaymentTerm.m_sPaymentTerm	= sPaymentTerm;
    }
    catch(Exception eException)
    {
      string sException = eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }

		return pPaymentTerm;
  }


  private void OnSubmit(object oSender, EventArgs eEvent)
  {
    string sException;

    try
    {
      // Reacts only when this button raised the event. The values are copied onto the single
      // shared CWndPaymentTerm instance, so whatever a previous use left there is overwritten
      // before it opens.
      if(oSender == this)
      {
        CWndPaymentTerm.Instance.m_pCreated			= m_pCreated;
        // Read through the property, so the dialog receives 691200 rather than null when nulls are
        // not allowed.
        CWndPaymentTerm.Instance.m_iPaymentTerm		= m_iPaymentTerm;
        CWndPaymentTerm.Instance.m_bAllowNull		= m_bAllowNull;
        if(CWndPaymentTerm.Instance.ShowDialog() == DialogResult.OK)
        {
			    // Only an OK result changes anything; on cancel the span and caption stay as they
			    // were. The field is written directly, skipping the setter's null substitution,
			    // but the getter still applies the default on read.
			    p_iPaymentTerm						= CWndPaymentTerm.Instance.m_iPaymentTerm;
          InitializePaymentTerm();
        }
      }
    }
    catch(Exception eException)
    {
      sException			= eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }


  private void InitializePaymentTerm()
  {
    string sException;

    try
    {
      // Reads through m_iPaymentTerm so the default replaces null when nulls are not allowed, then
      // puts the formatted text on the button.
      TPaymentTerm pPaymentTerm	            = GetPaymentTerm(m_iPaymentTerm);
      Text						= pPaymentTerm.m_sPaymentTerm;
    }
    catch(Exception eException)
    {
      sException		= eException.Message + "(" + eException.StackTrace + ")" + "\n\n" + "STACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug(sException);
      CDebug.Write(sException);
      CDebug.SendMail("Debug report", sException);
      CDebug.Show(sException, CDebug.Error);
    }
  }
}
