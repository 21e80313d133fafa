/*
 * A check box that fills its parent and exposes its state as a loosely typed m_pValue. It forwards
 * each change of its checked state to its own ValueChanged event unless m_bEventsDisabled is set.
 * Each member catches its exceptions and passes the message, the exception stack and the current
 * call stack to each CDebug reporting call instead of throwing.
 */
using System;
using System.Windows.Forms;

internal class CCheckBox : CheckBox
{
  /// <summary>
  /// Read each time CheckedChanged arrives; set it to true around code that changes Checked so that
  /// ValueChanged stays silent.
  /// </summary>
  public Boolean m_bEventsDisabled = false;
  public Object m_pData = null;

  #region Constructor/Destructor

  public CCheckBox()
  {
    Boolean bDispose = false;

    try
    {
      Dock = DockStyle.Fill;
      // Wired in the constructor so every later change of Checked, including one made through
      // m_pValue, goes through OnCheckedChanged.
      CheckedChanged += new System.EventHandler( this.OnCheckedChanged );

      Checked = false;

      bDispose = true;
    } catch( Exception ex )
    {
      String sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug( sErrorMessage );
      CDebug.Write( sErrorMessage );
      CDebug.SendMail( "Debug report", sErrorMessage );
      CDebug.Show( sErrorMessage, CDebug.Error );
      bDispose = true;
    }
    finally
    {
      if( bDispose == false )
      {
        base.Dispose( true );
      }
    }
  }

  private void Destroy()
  {
    try
    {
    } catch( Exception ex )
    {
      String sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug( sErrorMessage );
      CDebug.Write( sErrorMessage );
      CDebug.SendMail( "Debug report", sErrorMessage );
      CDebug.Show( sErrorMessage, CDebug.Error );
    }
  }
  #endregion //Constructor/Destructor

  public virtual Object m_pValue
  {
    get
    {
      Object pResult = null;
      try
      {
        // Returns a boxed Boolean, or null only when reading Checked throws.
        pResult = Checked;
      } catch( Exception ex )
      {
        String sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug( sErrorMessage );
        CDebug.Write( sErrorMessage );
        CDebug.SendMail( "Debug report", sErrorMessage );
        CDebug.Show( sErrorMessage, CDebug.Error );
      }
      return pResult;
    }
    set
    {
      try
      {
        // null, and anything that does not convert to a bool, clears the box.
        Boolean bChecked = false;
        if( value is Boolean )
        {
          bChecked = (Boolean)value;
        }
        else if( value is IConvertible && !( value is String ) )
        {
          // Numbers convert so that zero is false and anything else is true: 0 clears the box,
          // while 5 or 0.5 checks it. An IConvertible without a Boolean conversion, such as DBNull
          // or DateTime, throws InvalidCastException and leaves the box unchanged.
          bChecked = Convert.ToBoolean( value );
        }
        else if( value is String )
        {
          // Only "true" or "false" parse, in any letter case and with surrounding spaces. Values
          // such as "1" or "yes" fail and leave bChecked false.
          Boolean.TryParse( (String)value, out bChecked );
        }
        Checked = bChecked;
      } catch( Exception ex )
      {
        String sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug( sErrorMessage );
        CDebug.Write( sErrorMessage );
        CDebug.SendMail( "Debug report", sErrorMessage );
        CDebug.Show( sErrorMessage, CDebug.Error );
      }
    }
  }

  #region Events

  public void OnCheckedChanged( object sender, System.EventArgs e )
  {
    try
    {
      if( m_bEventsDisabled == true )
      {
        return;
      }

      // Copied to a local first, so a handler removed between the null check and the call cannot
      // leave a null delegate to invoke.
      System.EventHandler pHandler = ValueChanged;
      if( pHandler != null )
      {
        pHandler( this, new System.EventArgs() );
      }
    } catch( Exception ex )
    {
      String sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
      CDebug.Debug( sErrorMessage );
      CDebug.Write( sErrorMessage );
      CDebug.SendMail( "Debug report", sErrorMessage );
      CDebug.Show( sErrorMessage, CDebug.Error );
    }
  }
  public event System.EventHandler ValueChanged;

  #endregion //Events

  #region Dispose

  protected override void Dispose( Boolean bDisposing )
  {
    if( bDisposing == true )
    {
      try
      {
        // Destroy runs before the base class releases the control, and the finally block makes
        // sure base disposal happens even if Destroy throws.
        Destroy();
      }
      finally
      {
        base.Dispose( true ); // Dispose it
      }
    }
    else
    {
      base.Dispose( false );
    }
  }

  #endregion //Dispose
}
