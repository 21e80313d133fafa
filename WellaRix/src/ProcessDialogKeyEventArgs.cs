/*
 * Event data carrying a key combination, which is set in m_pKeyData after construction.
 */
using System;
using System.Windows.Forms;

class ProcessDialogKeyEventArgs : EventArgs
{
  public Keys m_pKeyData;
  
  public ProcessDialogKeyEventArgs()
  {
  }
}
