/*
 * CComboBoxItem pairs an arbitrary value with the text a combo box shows for it, since ToString
 * returns that text. CComboBox is a fill-docked, pick-only combo box whose m_pValue property reads
 * and selects items by that paired value rather than by index, and falls back to a null-valued
 * item when no value matches. Selection changes raise ValueChanged unless m_bEventsDisabled is
 * set. Wheel scrolling on the closed box can be blocked per instance or for all instances, and the
 * open list widens to fit its longest item text. Most members catch every exception and hand a
 * built trace text to CDebug instead of rethrowing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal class CComboBoxItem : IDisposable
{
	/// <summary>
	/// Both arguments go through the properties, so they end up in the public fields p_pValue and
	/// p_sValue.
	/// </summary>
	public CComboBoxItem(
		object pValue,
		string sValue
		)
	{
		try
		{
			m_pValue = pValue;
			m_sValue = sValue;
		}
		catch (Exception exc)
		{
			string trace;

			// The trace joins the exception message, its own stack trace in parentheses, a blank
			// line, and then the current call stack; every catch block in these files builds the
			// same text.
			trace =	exc.Message +
				"(" + exc.StackTrace + ")" +
				"\n\n" +
				"STACK TRACE: \n" + Environment.StackTrace
				;
			CDebug.Debug(trace);
			CDebug.Write(trace);
			CDebug.SendMail("Debug report", trace);
			CDebug.Show(trace, CDebug.Error);
		}
	}

	/// <summary>
	/// Backed by the public field p_pValue, so code that writes the field directly bypasses this
	/// setter.
	/// </summary>
	public object m_pValue
	{
		set
		{
			try
			{
				p_pValue = value;
			}
			catch (Exception exc)
			{
				string trace;

				trace =	exc.Message +
					"(" + exc.StackTrace + ")" +
					"\n\n" +
					"STACK TRACE: \n" + Environment.StackTrace
					;
				CDebug.Debug(trace);
				CDebug.Write(trace);
				CDebug.SendMail("Debug report", trace);
				CDebug.Show(trace, CDebug.Error);
			}
		}

		get
		{
			object value;

			try
			{
			}
			catch (Exception exc)
			{
				string trace;

				trace =	exc.Message +
					"(" + exc.StackTrace + ")" +
					"\n\n" +
					"STACK TRACE: \n" + Environment.StackTrace
					;
				CDebug.Debug(trace);
				CDebug.Write(trace);
				CDebug.SendMail("Debug report", trace);
				CDebug.Show(trace, CDebug.Error);
			}
			value =  p_pValue;

			return value;
		}
	}

	public string m_sValue
	{
		set
		{
			try
			{
				p_sValue = value;
			}
			catch (Exception exc)
			{
				string trace;

				trace =	exc.Message +
					"(" + exc.StackTrace + ")" +
					"\n\n" +
					"STACK TRACE: \n" + Environment.StackTrace
					;
				CDebug.Debug(trace);
				CDebug.Write(trace);
				CDebug.SendMail("Debug report", trace);
				CDebug.Show(trace, CDebug.Error);
			}
		}

		get
		{
			string value;

			try
			{
			}
			catch (Exception exc)
			{
				string trace;

				trace =	exc.Message +
					"(" + exc.StackTrace + ")" +
					"\n\n" +
					"STACK TRACE: \n" + Environment.StackTrace
					;
				CDebug.Debug(trace);
				CDebug.Write(trace);
				CDebug.SendMail("Debug report", trace);
				CDebug.Show(trace, CDebug.Error);
			}
			value =  p_sValue;

			return value;
		}
	}

	/// <summary>
	/// A ComboBox shows each item's ToString, so this text is what the user sees in the list.
	/// </summary>
	public override String ToString()
	{
		string value;

		try
		{
		}
		catch (Exception exc)
		{
			string trace;

			trace =	exc.Message +
				"(" + exc.StackTrace + ")" +
				"\n\n" +
				"STACK TRACE: \n" + Environment.StackTrace
				;
			CDebug.Debug(trace);
			CDebug.Write(trace);
			CDebug.SendMail("Debug report", trace);
			CDebug.Show(trace, CDebug.Error);
		}
		value = m_sValue;

		return value;
	}

	/// <summary>
	/// Only the true branch does anything; with no finalizer in this class, the false path is a
	/// no-op.
	/// </summary>
	protected virtual void Dispose(bool bDisposing)
	{
		if (bDisposing)
		{
			ReleaseResources();
		}
	}

	private void ReleaseResources()
	{
		try
		{
		}
		catch (Exception exc)
		{
			string trace;

			trace =	exc.Message +
				"(" + exc.StackTrace + ")" +
				"\n\n" +
				"STACK TRACE: \n" + Environment.StackTrace
				;
			CDebug.Debug(trace);
			CDebug.Write(trace);
			CDebug.SendMail("Debug report", trace);
			CDebug.Show(trace, CDebug.Error);
		}
	}
		
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	// ACCESSORS

	public object m_pData = null;
	/// <summary>
	/// Public backing fields for m_pValue and m_sValue; p_sValue starts as null.
	/// </summary>
	public object p_pValue = null;
	public string p_sValue;
}

internal class CComboBox : ComboBox
{
	/// <summary>
	/// When true, OnSelectedIndexChanged returns before raising ValueChanged, so code can change
	/// the selection without notifying subscribers.
	/// </summary>
	public bool m_bEventsDisabled = false;
	public bool m_bDisableMouseWheel = false;
	/// <summary>
	/// Static, so setting it blocks the wheel on every CComboBox; either this flag or the
	/// per-instance one is enough.
	/// </summary>
	public static bool m_bGlobalDisableMouseWheel = false;

	public object m_pData = null;
	
	public CComboBox()
	{
		// done is set on both the normal path and the caught path, so the finally block disposes
		// only if the constructor is left without reaching either assignment.
		bool done = false;

		try
		{
			Dock = DockStyle.Fill;
			// DropDownList lets the user only pick existing items and not type free text.
			DropDownStyle = ComboBoxStyle.DropDownList;
	
			MouseWheel += 
				new MouseEventHandler(OnMouseWheel);
			
			DropDown += 
				new System.EventHandler(OnDropDown);
			
			SelectedIndexChanged += 
				new System.EventHandler(OnSelectedIndexChanged);

			done = true;
		}
		catch (Exception exc)
		{
			string trace;

			trace =	exc.Message +
				"(" + exc.StackTrace + ")" +
				"\n\n" +
				"STACK TRACE: \n" + Environment.StackTrace
				;
			CDebug.Debug(trace);
			CDebug.Write(trace);
			CDebug.SendMail("Debug report", trace);
			CDebug.Show(trace, CDebug.Error);

			done = true;
		}
		finally
		{
			if (!done)
			{
				Dispose(true);
			}
		}
	}

	protected override void Dispose(bool disposing)
	{
		// ReleaseResources runs inside try so base.Dispose(true) still runs if it throws.
		if (disposing)
		{
			try
			{
				ReleaseResources();
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			base.Dispose(false);
		}
	}

	private void ReleaseResources()
	{
		try
		{
		}
		catch (Exception exc)
		{
			string trace;

			trace =	exc.Message +
				"(" + exc.StackTrace + ")" +
				"\n\n" +
				"STACK TRACE: \n" + Environment.StackTrace
				;
			CDebug.Debug(trace);
			CDebug.Write(trace);
			CDebug.SendMail("Debug report", trace);
			CDebug.Show(trace, CDebug.Error);
		}
	}
	
	/// <summary>
	/// The CComboBox' value.
	///
	/// The value that each CComboBoxItem represents.
	///
	/// When setting returned value:
	///	If there is no value passed that matches any of
	///	CComboBoxItem's.m_pValue values, then the last item
	///	with m_pValue == null will be selected. If no such item
	///	is found, then no item will be selected.
	///
	/// This feature allows one to insert a default field in CComboBox, i.e.
	///
	///		// SETUP
	///		m_pAppTypes.Items.Add(
	///			new CComboBoxItem(null, "")
	///			);
	///		m_pAppTypes.Items.Add(
	///			new CComboBoxItem(APPTYPE_XYZ, "XYZ")
	///			);
	///
	///		// GET
	///		if (m_pAppTypes.m_pValue == null)
	///		{
	///			App Type field is to be blank.
	///			NOTE: m_pValue == null may indicate an
	///			unknown value was returned.
	///		}
	///
	///		// SET
	///		if (sType == "XYZ")
	///		{
	///			Selected app type is "Auditing".
	///		}
	///		else if (sType == null || sType.Length == 0)
	///		{
	///			m_pAppTypes.m_pValue = null;
	///
	///			The item set will be (null, "") since no
	///			(object, string) pair with it as the object
	///			matches any of the CComboBoxItem's, so the
	///			last item with m_pValue == null will be selected,
	///			which is (null, ""); see SETUP above.
	///		}
	///	END SET
	///
	/// </summary>
	public virtual object m_pValue
	{
		get
		{
			object value = null;
			
			try
			{
				// Returns null both when nothing is selected and when the selected item's value is
				// null; callers cannot tell these apart.
				if (SelectedItem != null)
				{
					CComboBoxItem pItem =
						SelectedItem as CComboBoxItem;
		
					value = pItem.m_pValue;
				}
			}
			catch (Exception exc)
			{
				string trace;

				trace =	exc.Message +
					"(" + exc.StackTrace + ")" +
					"\n\n" +
					"STACK TRACE: \n" + Environment.StackTrace
					;
				CDebug.Debug(trace);
				CDebug.Write(trace);
				CDebug.SendMail("Debug report", trace);
				CDebug.Show(trace, CDebug.Error);
			}
			
			return value;
		}

		set
		{
			try
			{
				CComboBoxItem pItem = null;

				CComboBoxItem pNullItem = null;

				bool bDone = false;

				// Worked case with items (null,""), (A,"XYZ"), (null,"none"): setting B finds no
				// match, and pNullItem ends on the last null item, (null,"none"). Setting null
				// stops at the first null item, (null,""). If nothing matches and there is no null
				// item, the current selection is left as it was.
				for (int i = 0; i < Items.Count; i++)
				{
					pItem = Items[i] as CComboBoxItem;
					
					if (pItem.m_pValue == null)
					{
						pNullItem = pItem;
					}
		
					if (value == null)
					{
						if (pItem.m_pValue == null)
						{
							SelectedItem = pItem;
							bDone = true;
							break;
						}
					}
					else if (value.Equals(pItem.m_pValue))
					{
						SelectedItem = pItem;
						bDone = true;
						break;
					}
				}
		
				if (!bDone && pNullItem != null)
				{
					SelectedItem = pNullItem;
				}
			}
			catch (Exception exc)
			{
				string trace;

				trace =	exc.Message +
					"(" + exc.StackTrace + ")" +
					"\n\n" +
					"STACK TRACE: \n" + Environment.StackTrace
					;
				CDebug.Debug(trace);
				CDebug.Write(trace);
				CDebug.SendMail("Debug report", trace);
				CDebug.Show(trace, CDebug.Error);
			}
		}
	}

	public event EventHandler ValueChanged;

	protected void raise_ValueChanged(object value0, System.EventArgs value1)
	{
	    // Copying the delegate to a local keeps a handler that unsubscribes between the null check
	    // and the call from causing a null invocation.
	    EventHandler tempDel = ValueChanged;
	
	    if (tempDel != null)
		tempDel(value0, value1);
	}

	public void OnSelectedIndexChanged(
		object objSender,
		EventArgs objArgs
		)
	{
		try
		{
			if (m_bEventsDisabled)
			{
				return;
			}
		
			// Subscribers receive this combo box as sender and can read m_pValue to get the new
			// value.
			raise_ValueChanged(this, new EventArgs());
		}
		catch (Exception exc)
		{
			string trace;

			trace =	exc.Message +
				"(" + exc.StackTrace + ")" +
				"\n\n" +
				"STACK TRACE: \n" + Environment.StackTrace
				;
			CDebug.Debug(trace);
			CDebug.Write(trace);
			CDebug.SendMail("Debug report", trace);
			CDebug.Show(trace, CDebug.Error);
		}
	}

	public void OnMouseWheel(
		object objSender,
		MouseEventArgs objArgs
		)
	{
		try
		{
			// While the list is open, the wheel is left alone so it scrolls the list normally.
			if (DroppedDown)
			{
				return;
			}

			if (m_bGlobalDisableMouseWheel || m_bDisableMouseWheel)
			{
				// Marking the HandledMouseEventArgs as handled stops the closed box from changing
				// its selection on the wheel; the empty catch ignores arguments of any other type.
				try
				{
					(objArgs as HandledMouseEventArgs).Handled = true;
				}
				catch (Exception)
				{
				}
			}
		}
		catch (Exception exc)
		{
			string trace;

			trace =	exc.Message +
				"(" + exc.StackTrace + ")" +
				"\n\n" +
				"STACK TRACE: \n" + Environment.StackTrace
				;
			CDebug.Debug(trace);
			CDebug.Write(trace);
			CDebug.SendMail("Debug report", trace);
			CDebug.Show(trace, CDebug.Error);
		}
	}

	static CComboBox()
	{
	}

	public void OnDropDown(
		object objSender,
		EventArgs objArgs
		)
	{
		try
		{
			try
			{
				// Starting from the current DropDownWidth means the list only ever grows wider,
				// never narrower.
				int iWidth = DropDownWidth;

				Graphics pGraphics = CreateGraphics();

				Font pFont = Font;
				// A vertical scroll bar appears only when the items outnumber MaxDropDownItems,
				// for example 10 items with a limit of 8, so only then is its width added to each
				// text width.
				int iVerticalScrollBarWidth = Items.Count > MaxDropDownItems ? SystemInformation.VerticalScrollBarWidth : 0;
	
				foreach (object pObject in Items)
				{
					string sText = pObject.ToString();
		
					// MeasureString uses the control's font and its float width is truncated to
					// int.
					int iTextWidth = (int)pGraphics.MeasureString(sText, pFont).Width + iVerticalScrollBarWidth;
		
					if (iWidth < iTextWidth)
					{
						iWidth = iTextWidth;
					}
				}
	
				// The DropDown event fires before the list is shown, so the new width applies to
				// this opening.
				DropDownWidth = iWidth;
			}
			catch (Exception exc)
			{
			// We continue to drop down the list even on error.
				CDebug.Debug("CComboBox::OnDropDown: " + exc.Message);
			}
		}
		catch (Exception exc)
		{
			string trace;

			trace =	exc.Message +
				"(" + exc.StackTrace + ")" +
				"\n\n" +
				"STACK TRACE: \n" + Environment.StackTrace
				;
			CDebug.Debug(trace);
			CDebug.Write(trace);
			CDebug.SendMail("Debug report", trace);
			CDebug.Show(trace, CDebug.Error);
		}
	}	
}
