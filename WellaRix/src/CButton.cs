/*
 * Owner-drawn Windows Forms button that paints itself in one of two looks, raises Submit on click
 * or on Return/Space, and raises LongClick when the mouse is held down for half a second. Most
 * appearance settings are properties whose setters store the value and call Invalidate only when
 * it changes, so OnPaint redraws everything from stored fields; the eight TBorder objects do the
 * same through their parent reference. OnPaint builds the picture in layers: the style's fill, an
 * optional background image placed by position rules, borders and text, a shortcut label, then a
 * counter on top. Mouse handlers share the pressed, shaded and handled flags with OnPaint and
 * OnClick, and a timer started on MouseDown carries the long click. Most overrides and setters
 * catch their exceptions and pass a message with both stack traces to four CDebug calls instead of
 * letting it propagate.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Diagnostics;
using System.Threading;
using System.Management;
using Microsoft.Win32;

internal class CButton:Control
{
	/// <summary>
	/// Selects which OnPaint branch runs; Default is 0, so it is also the value of an unset field.
	/// </summary>
	public enum Style
	{
		Round=1,
		Default=0
	}
	
	/// <summary>
	/// The setter stores the style without calling Invalidate, so a button already on screen shows
	/// the new look only after its next repaint.
	/// </summary>
	public CButton.Style m_iStyle
	{
		get
		{
			CButton.Style rt;
			
			rt=p_iStyle;
			return rt;
		}
		set { p_iStyle=value; }
	}

	private CButton.Style p_iStyle;
	
	/// <summary>
	/// Read once in the constructor, so changing it later affects only buttons created afterwards.
	/// </summary>
	public static CButton.Style m_iDefaultStyle=CButton.Style.Default;

	/// <summary>
	/// TopLeft, the 0 value and the initial setting, draws the shortcut at the offset point;
	/// BottomRight aligns it to the lower right corner. Round style always uses the lower right
	/// placement whatever this says.
	/// </summary>
	public enum ShortcutPosition
	{	
		BottomRight=1,
		TopLeft=0
	}
	
	public object m_pData;
	
	/// <summary>
	/// The keyboard key that does the same as this button in its window, recorded with the button.
	/// </summary>
	public Keys m_pKey=Keys.None;
	
	private string p_sToolTip;
	private System.Windows.Forms.ToolTip p_pToolTip;
	
	/// <summary>
	/// Hint shown while the mouse rests on the button. The text may carry the markup of the
	/// translations ("<b><#FF0000>F12</></> text"); the tags are dropped for the plain tooltip.
	/// null or "" removes the hint.
	/// </summary>
	public string ToolTip
	{
		get
		{
			return p_sToolTip;
		}
		set
		{
			try{
				p_sToolTip=value;
				if(value==null || value.Equals(""))
				{
					if(p_pToolTip!=null)
						p_pToolTip.SetToolTip(this,null);
					return;
				}
				// The ToolTip component is created on the first non-empty text and reused
				// afterwards; clearing only removes this control's entry from it.
				if(p_pToolTip==null)
					p_pToolTip=new System.Windows.Forms.ToolTip();
				// Removes every run from '<' to the next '>', so "<b>F12</b> Save" becomes "F12
				// Save"; a '<' with no later '>' stays in the text.
				string sText=System.Text.RegularExpressions.Regex.Replace(value,"<[^>]*>","");
				p_pToolTip.SetToolTip(this,sText);
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}
	
	/// <summary>
	/// Only stops the Submit raised by a click; Return, Space and RaiseSubmit still raise it.
	/// </summary>
	public bool m_bEventsDisabled=false;
	
	private EventHandler _Submit;
	private EventHandler _LongClick;
	
	/// <summary>
	/// True while the pointer is over the button, but only toggled while gradients are enabled;
	/// Default style uses it to choose the lighter alpha pair and to let a press show.
	/// </summary>
	private bool m_bShade;
	
	/// <summary>
	/// Writing this field directly skips the repaint that the m_sShortcut setter triggers.
	/// </summary>
	public string p_sShortcut;

	/// <summary>
	/// null hides the shortcut label; any other string, including an empty one, is drawn.
	/// </summary>
	public string m_sShortcut
	{	
		get
		{
			string rt;
			
			rt=p_sShortcut;
			return rt;
		}
		set
		{
			try{
				if(p_sShortcut!=value)
				{
					p_sShortcut=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}
	
	/// <summary>
	/// Writing this field directly skips the repaint that the m_sCounter setter triggers.
	/// </summary>
	public string p_sCounter;

	/// <summary>
	/// null hides the counter; otherwise it is drawn centred over the whole button in the counter
	/// font and colour, after every other layer.
	/// </summary>
	public string m_sCounter
	{	
		get
		{
			string rt;
			
			rt=p_sCounter;
			return rt;
		}
		set
		{
			try{
				if(p_sCounter!=value)
				{
					p_sCounter=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}
	
	/// <summary>
	/// Set by OnMouseDown and cleared by OnMouseUp; OnPaint darkens the fill while it is true.
	/// </summary>
	private bool m_bMouseDown=false;
	/// <summary>
	/// Cleared at each MouseDown; if a MouseDown handler sets it through SetMouseEventsHandled, the
	/// base MouseUp and Click events and Submit are skipped for that press.
	/// </summary>
	private bool m_bHandled=false;

	private StringAlignment p_pHorizontalAlignment;

	public StringAlignment m_pHorizontalAlignment
	{
		get
		{
			StringAlignment rt;
			
			rt=p_pHorizontalAlignment;
			return rt;
		}
		set
		{
			try{
				if(p_pHorizontalAlignment!=value)
				{
					p_pHorizontalAlignment=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}
	
	private StringAlignment p_pVerticalAlignment;
	
	public StringAlignment m_pVerticalAlignment
	{
		get
		{
			StringAlignment rt;
			
			rt=p_pVerticalAlignment;
			return rt;
		}
		set
		{
			try{
				if(p_pVerticalAlignment!=value)
				{
					p_pVerticalAlignment=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}

	public Color m_pCounterForeColor;
	public Font m_pCounterFont;

	public Color m_pShortcutForeColor;
	
	/// <summary>
	/// Write-only; gives all four outer borders one colour. Each TBorder invalidates on change, and
	/// Windows Forms merges pending invalidations into a single later paint.
	/// </summary>
	public Color m_pBorderColor
	{
		set
		{
			m_pBorderTop.m_pColor=value;
			m_pBorderBottom.m_pColor=value;
			m_pBorderLeft.m_pColor=value;
			m_pBorderRight.m_pColor=value;
		}
	}
	
	/// <summary>
	/// Write-only; sets the thickness of all four outer borders. Default style fills a strip this
	/// many pixels wide on each edge, and image and text layout subtract these sizes in both
	/// styles.
	/// </summary>
	public int m_iBorderSize
	{
		set
		{
			m_pBorderTop.m_iSize=value;
			m_pBorderBottom.m_iSize=value;
			m_pBorderLeft.m_iSize=value;
			m_pBorderRight.m_iSize=value;
		}
	}

	public bool m_bShortcutBackground;
	public Color m_pShortcutBackColor;
	public Font m_pShortcutFont;
	public ShortcutPosition m_iShortcutPosition=ShortcutPosition.TopLeft;
	public int m_iShortcutPositionOffsetX=0;
	public int m_iShortcutPositionOffsetY=0;

	public bool m_bDisableGradient;

	/// <summary>
	/// Outer borders are drawn only in Default style, but both styles subtract their sizes from the
	/// text and image area.
	/// </summary>
	public readonly TBorder m_pBorderTop=new TBorder();
	public readonly TBorder m_pBorderBottom=new TBorder();
	public readonly TBorder m_pBorderLeft=new TBorder();
	public readonly TBorder m_pBorderRight=new TBorder();
	/// <summary>
	/// Inside borders are drawn only when m_bInsideBorder is true and the style is Default; each
	/// draws m_iSize one-pixel lines in the shared dash style.
	/// </summary>
	public readonly TBorder m_pInsideBorderTop=new TBorder();
	public readonly TBorder m_pInsideBorderBottom=new TBorder();
	public readonly TBorder m_pInsideBorderLeft=new TBorder();
	public readonly TBorder m_pInsideBorderRight=new TBorder();

	public bool m_bInsideBorder
	{
		get
		{
			bool rt;
			
			rt=p_bInsideBorder;
			return rt;
		}
		set
		{
			try{
				if(p_bInsideBorder!=value)
				{
					p_bInsideBorder=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}

	/// <summary>
	/// Public field read by OnPaint; writing it directly skips the Invalidate done by
	/// m_bInsideBorder.
	/// </summary>
	public bool p_bInsideBorder;

	public Color m_pInsideBorderColor
	{
		set
		{
			m_pInsideBorderTop.m_pColor=value;
			m_pInsideBorderBottom.m_pColor=value;
			m_pInsideBorderLeft.m_pColor=value;
			m_pInsideBorderRight.m_pColor=value;
		}
	}
	
	public int m_iInsideBorderSize
	{
		set
		{
			m_pInsideBorderTop.m_iSize=value;
			m_pInsideBorderBottom.m_iSize=value;
			m_pInsideBorderLeft.m_iSize=value;
			m_pInsideBorderRight.m_iSize=value;
		}
	}
	
	/// <summary>
	/// Keeps the shaded look without the pointer: Default style uses the shade alpha pair, and
	/// Round style darkens its lower gradient colour as if pressed.
	/// </summary>
	public bool m_bForceShade
	{
		get
		{
			bool rt;
			
			rt=p_bForceShade;
			return rt;
		}
		set
		{
			try{
				if(p_bForceShade!=value)
				{
					p_bForceShade=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}

	public bool p_bForceShade=false;

	/// <summary>
	/// Gap in pixels between an outer border and the first inside-border line on each edge.
	/// </summary>
	public int m_iInsideBorderPadding
	{
		get
		{
			int rt;
			
			rt=p_iInsideBorderPadding;
			return rt;
		}
		set
		{
			try{
				if(p_iInsideBorderPadding!=value)
				{
					p_iInsideBorderPadding=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}
	public int p_iInsideBorderPadding;
	
	public System.Drawing.Drawing2D.DashStyle m_pInsideBorderDashStyle
	{
		get
		{
			System.Drawing.Drawing2D.DashStyle rt;
			
			rt=p_pInsideBorderDashStyle;
			return rt;
		}
		set
		{
			try{
				if(p_pInsideBorderDashStyle!=value)
				{
					p_pInsideBorderDashStyle=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}

	public System.Drawing.Drawing2D.DashStyle p_pInsideBorderDashStyle;

        /// <summary>
        /// Values for m_iBackgroundImagePosition. PositionAuto resolves at paint time to Center, or
        /// to Left when the text fits beside the image; PositionNoImage, or any unlisted value,
        /// leaves the image undrawn.
        /// </summary>
        public static int PositionNoImage=0;
        public static int PositionLeft=1;
        public static int PositionCenter=2;
        public static int PositionAuto=3;
        public static int PositionRight=4;

	public int m_iBackgroundImagePosition
	{
		get
		{
			int rt;
			
			rt=p_iBackgroundImagePosition;
			return rt;
		}
		set
		{
			try{
				if(p_iBackgroundImagePosition!=value)
				{
					p_iBackgroundImagePosition=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}
	public int p_iBackgroundImagePosition;

	/// <summary>
	/// Only compared with 0: any positive value draws a one-pixel frame around the image.
	/// </summary>
	public int m_iBackgroundImageBorderSize
	{
		get
		{
			int rt;
			
			rt=p_iBackgroundImageBorderSize;
			return rt;
		}
		set
		{
			try{
				if(p_iBackgroundImageBorderSize!=value)
				{
					p_iBackgroundImageBorderSize=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}
	public int p_iBackgroundImageBorderSize;

	/// <summary>
	/// The image is drawn only when its fitted width or height exceeds this; with the default 10,
	/// an image fitted to 10×8 is skipped.
	/// </summary>
	public int m_iBackgroundImageMinimumSize
	{
		get
		{
			int rt;
			
			rt=p_iBackgroundImageMinimumSize;
			return rt;
		}
		set
		{
			try{
				if(p_iBackgroundImageMinimumSize!=value)
				{
					p_iBackgroundImageMinimumSize=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}
	public int p_iBackgroundImageMinimumSize;

	/// <summary>
	/// Only the Right position uses these limits; 0 means the inner width or height of the button.
	/// </summary>
	public int m_iBackgroundImageMaxWidth
	{
		get
		{
			int rt;
			
			rt=p_iBackgroundImageMaxWidth;
			return rt;
		}
		set
		{
			try{
				if(p_iBackgroundImageMaxWidth!=value)
				{
					p_iBackgroundImageMaxWidth=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}
	public int p_iBackgroundImageMaxWidth;

	public int m_iBackgroundImageMaxHeight
	{
		get
		{
			int rt;
			
			rt=p_iBackgroundImageMaxHeight;
			return rt;
		}
		set
		{
			try{
				if(p_iBackgroundImageMaxHeight!=value)
				{
					p_iBackgroundImageMaxHeight=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}
	public int p_iBackgroundImageMaxHeight;

	/// <summary>
	/// Added to the computed image position after placement, in every position; without it the
	/// image's top sits on the top border.
	/// </summary>
	public int m_iBackgroundImageOffsetTop
	{
		get
		{
			int rt;
			
			rt=p_iBackgroundImageOffsetTop;
			return rt;
		}
		set
		{
			try{
				if(p_iBackgroundImageOffsetTop!=value)
				{
					p_iBackgroundImageOffsetTop=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}
	public int p_iBackgroundImageOffsetTop;

	public int m_iBackgroundImageOffsetLeft
	{
		get
		{
			int rt;
			
			rt=p_iBackgroundImageOffsetLeft;
			return rt;
		}
		set
		{
			try{
				if(p_iBackgroundImageOffsetLeft!=value)
				{
					p_iBackgroundImageOffsetLeft=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}
	public int p_iBackgroundImageOffsetLeft;

	private bool p_bSelectable;
        
	/// <summary>
	/// Sets the Selectable control style, which CanSelect in OnMouseUp depends on, and the flag
	/// that OnClick and OnKeyDown check before taking focus. Does not repaint.
	/// </summary>
	public bool m_bSelectable
	{
		get
		{
			bool rt;
			
			rt=p_bSelectable;
			return rt;
		}
		set
		{
			try{
				this.SetStyle(ControlStyles.Selectable,value);
				p_bSelectable=value;
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}
	
	/// <summary>
	/// The Text, Font, BackColor and ForeColor overrides add a repaint on change, since OnPaint
	/// reads them directly.
	/// </summary>
	public override string Text
	{
		get
		{
			string rt;
			
			rt=base.Text;
			return rt;
		}
		set
		{
			try{
				if(base.Text!=value)
				{
					base.Text=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}

	public override Font Font
	{
		get
		{
			Font rt;
			
			rt=base.Font;
			return rt;
		}
		set
		{
			try{
				if(base.Font!=value)
				{
					base.Font=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}
	
	public override Color BackColor
	{
		get
		{
			Color rt;
			
			rt=base.BackColor;
			return rt;
		}
		set
		{
			try{
				if(base.BackColor!=value)
				{
					base.BackColor=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}
	
	public override Color ForeColor
	{
		get
		{
			Color rt;
			
			rt=base.ForeColor;
			return rt;
		}
		set
		{
			try{
				if(base.ForeColor!=value)
				{
					base.ForeColor=value;
					Invalidate();
				}
			}catch(Exception ex)
			{
				string sErrorMessage;

				sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
				CDebug.Debug(sErrorMessage);
				CDebug.Write(sErrorMessage);
				CDebug.SendMail("Debug report",sErrorMessage);
				CDebug.Show(sErrorMessage,CDebug.Error);
			}
		}
	}
	
	/// <summary>
	/// Raises Submit without a click and regardless of m_bEventsDisabled.
	/// </summary>
	public void RaiseSubmit()
	{
		try{
			raise_Submit(this,GetDummyEventArgs());
		}catch(Exception ex)
		{
			string sErrorMessage;

			sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
			CDebug.SendMail("Debug report",sErrorMessage);
			CDebug.Show(sErrorMessage,CDebug.Error);
		}
	}
	
	/// <summary>
	/// Runs the full press logic: clears the handled flag, raises MouseDown, shows the pressed look
	/// and starts the long-click timer. These stay on until OnMouseUp runs.
	/// </summary>
	public void RaiseMouseDown(MouseEventArgs pEventArgs)
	{
		try{
			OnMouseDown(pEventArgs);
		}catch(Exception ex)
		{
			string sErrorMessage;

			sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
			CDebug.SendMail("Debug report",sErrorMessage);
			CDebug.Show(sErrorMessage,CDebug.Error);
		}
	}
	
	/// <summary>
	/// Meant to be called from a MouseDown handler; the flag lasts until the next OnMouseDown
	/// clears it.
	/// </summary>
	public void SetMouseEventsHandled(bool bHandled)
	{
		try{
			m_bHandled=bHandled;
		}catch(Exception ex)
		{
			string sErrorMessage;

			sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
			CDebug.SendMail("Debug report",sErrorMessage);
			CDebug.Show(sErrorMessage,CDebug.Error);
		}
	}
	
	/// <summary>
	/// Explicit accessors keep the handlers in the _Submit delegate, which raise_Submit invokes.
	/// </summary>
	public event EventHandler Submit
	{
		add { _Submit=(EventHandler)System.Delegate.Combine(_Submit,value); }
		remove { _Submit=(EventHandler)System.Delegate.Remove(_Submit,value); }
	}
	
	/// <summary>
	/// Invokes the Submit handlers in the order they were added; with none attached nothing
	/// happens.
	/// </summary>
	protected void raise_Submit(object value0, EventArgs value1)
	{
		if(_Submit!=null)
			_Submit(value0,value1);
	}
	
	public event EventHandler LongClick
	{
		add { _LongClick=(EventHandler)System.Delegate.Combine(_LongClick,value); }
		remove { _LongClick=(EventHandler)System.Delegate.Remove(_LongClick,value); }
	}
	
	protected void raise_LongClick(object value0, EventArgs value1)
	{
		if(_LongClick!=null)
			_LongClick(value0,value1);
	}	
		
	/// <summary>
	/// Border and inside-border parents are set before any colour or size, so those later
	/// assignments already invalidate this control.
	/// </summary>
	public CButton() : base()
	{
	try{
		this.DoubleBuffered=true;
		// Takes the static default current at construction time.
		this.m_iStyle=m_iDefaultStyle;
		
		m_pBorderTop.m_pParent=this;
		m_pBorderBottom.m_pParent=this;
		m_pBorderLeft.m_pParent=this;
		m_pBorderRight.m_pParent=this;
		m_pInsideBorderTop.m_pParent=this;
		m_pInsideBorderBottom.m_pParent=this;
		m_pInsideBorderLeft.m_pParent=this;
		m_pInsideBorderRight.m_pParent=this;
		
		// Set through the field, so no repaint is queued for it during construction.
		p_bInsideBorder=false;
		m_iInsideBorderPadding=1;
		m_pInsideBorderDashStyle=System.Drawing.Drawing2D.DashStyle.Dot;
		m_iBackgroundImagePosition=PositionAuto;
		m_iBackgroundImageBorderSize=1;
		m_iBackgroundImageMinimumSize=10;
		m_iBackgroundImageMaxWidth=0;
		m_iBackgroundImageMaxHeight=0;
		m_iBackgroundImageOffsetLeft=0;
		m_iBackgroundImageOffsetTop=0;
		
		// The button fills its parent container unless the caller changes Dock afterwards.
		Dock=DockStyle.Fill;

		Color cBackColor=System.Drawing.ColorTranslator.FromHtml("#EDEDED");
		this.BackColor=cBackColor;
		Color cBorderColor=System.Drawing.ColorTranslator.FromHtml("#565656");
		m_pBorderColor=cBorderColor;
		
		// A 500 ms Windows Forms timer, started on MouseDown and stopped on MouseUp or on its
		// first tick, so a press held at least half a second raises LongClick once.
		m_pLongClickTimer=new System.Windows.Forms.Timer();
		m_pLongClickTimer.Interval=500;
		m_pLongClickTimer.Tick+=new EventHandler(OnTick);

		m_sCounter=null;
		// Sizes are in pixels rather than points, so the counter text height does not follow the
		// font's point scaling.
		m_pCounterFont=new Font("Arial",20,FontStyle.Bold,GraphicsUnit.Pixel);
		// Alpha 100 of 255 draws the counter as translucent black over the button.
		Color cCounterForeColor=Color.FromArgb(100,0,0,0);
		m_pCounterForeColor=cCounterForeColor;

		m_sShortcut=null;
		Color cShortcutForeColor=Color.Black;
		m_pShortcutForeColor=cShortcutForeColor;
		
		m_iBorderSize=1;
		m_pShortcutFont=new Font("Arial",12,FontStyle.Bold,GraphicsUnit.Pixel);
		Color cShortcutBackColor=Color.Black;
		m_pShortcutBackColor=cShortcutBackColor;
		m_bShortcutBackground=false;
		
		m_pHorizontalAlignment=StringAlignment.Center;
		m_pVerticalAlignment=StringAlignment.Center;
		m_bSelectable=true;
        }catch(Exception ex)
        {
			string sErrorMessage;

			sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
			CDebug.SendMail("Debug report",sErrorMessage);
			CDebug.Show(sErrorMessage,CDebug.Error);
        }
	} /* CButton */
	
	/// <summary>
	/// Called by Dispose(true) before the base class disposes.
	/// </summary>
	private void ReleaseResources()
	{
		try{
		}catch(Exception ex)
		{
			string sErrorMessage;

			sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
			CDebug.SendMail("Debug report",sErrorMessage);
			CDebug.Show(sErrorMessage,CDebug.Error);
		}
	} /* ReleaseResources */
	
	/// <summary>
	/// Holds one edge's size and colour; setters invalidate m_pParent only when the value actually
	/// changes, and change nothing on screen while m_pParent is null. Size 0 means the edge is not
	/// drawn.
	/// </summary>
	public class TBorder
	{
		public Control m_pParent;
		private int p_iSize;
		
		private Color p_pColor;

		public int m_iSize
		{
			get
			{
				int rt;
				
				rt=p_iSize;
				return rt;
			}
			set
			{
				if(p_iSize!=value)
				{
					p_iSize=value;
					if(m_pParent!=null)
						m_pParent.Invalidate();
				}
			}
		}

		public Color m_pColor
		{
			get
			{
				Color rt;
				
				rt=p_pColor;
				return rt;
			}
			set
			{
				if(p_pColor!=value)
				{
					p_pColor=value;
					if(m_pParent!=null)
						m_pParent.Invalidate();
				}
			}
		}
	} /* TBorder */
	
	private System.Windows.Forms.Timer m_pLongClickTimer;

	private StringFormat m_pStringFormat;
	private StringFormat m_pCounterStringFormat;
	private StringFormat m_pShortcutStringFormat;

	private SolidBrush p_pSolidBrush;
  	
  	/// <summary>
  	/// Reuses a single brush and recolours it on each call, so a returned brush is only valid until
  	/// the next call and must not be kept or disposed by the caller.
  	/// </summary>
  	private SolidBrush GetSolidBrush(Color pColor)
  	{
  		SolidBrush rt;
  		
  		if(p_pSolidBrush==null)
  			p_pSolidBrush=new SolidBrush(pColor);
  		else
  			p_pSolidBrush.Color=pColor;
  		
  		rt=p_pSolidBrush;
  		return rt;
  	} /* GetSolidBrush */

 	/// <summary>
 	/// These colour and channel fields are scratch values OnPaint recomputes on each paint; they
 	/// carry no meaning between paints.
 	/// </summary>
 	private Color p_pFirstColor;
	private Color p_pSecondColor;
	/// <summary>
	/// Left text offset set in the Default branch when the image is on the left; the Round branch
	/// also reads it and gets the value left by the last Default paint, 0 at first.
	/// </summary>
	private int m_iMarginLeft;
	int m_iR1;
	int m_iG1;
	int m_iB1;
	
	int m_iR2;
	int m_iG2;
	int m_iB2;

	private Color m_pFirstColor
	{
		get { return p_pFirstColor; }
		set { p_pFirstColor=value; }
	}

	private Color m_pSecondColor
	{
		get { return p_pSecondColor; }
		set { p_pSecondColor=value; }
	}

	private static EventArgs p_pDummyEventArgs;

	/// <summary>
	/// Creates one EventArgs on first use and returns that same instance for every Submit and
	/// LongClick.
	/// </summary>
	private static EventArgs GetDummyEventArgs()
	{
		EventArgs rt;
		
		if(p_pDummyEventArgs==null)
			p_pDummyEventArgs=new EventArgs();
		
		rt=p_pDummyEventArgs;
		return rt;
	} /* GetDummyEventArgs */
	
	/// <summary>
	/// Return or Space raises Submit whenever the control gets the key, ignoring m_bEventsDisabled
	/// and the handled flag; any key also focuses a selectable button.
	/// </summary>
	protected override void OnKeyDown(KeyEventArgs a)
	{
		try{
			base.OnKeyDown(a);
			
			if(p_bSelectable)
				this.Focus();
			
			if(a.KeyCode==Keys.Return || a.KeyCode==Keys.Space)
				this.raise_Submit(this,GetDummyEventArgs());
        }catch(Exception ex)
		{
			string sErrorMessage;

			sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
			CDebug.SendMail("Debug report",sErrorMessage);
			CDebug.Show(sErrorMessage,CDebug.Error);
		}
	} /* OnKeyDown */

	protected override void OnPaint(PaintEventArgs a)
	{
		try{
			
			#region CButton Style
			// Round style: a vertical gradient from a lightened to a darkened back colour. Decimal
			// maths truncates toward zero: with channel 237 the top is 237/100*110=260.7, so 260,
			// clamped to 255, or 260*80/100=208 when pressed; the bottom is 213, or 149 when
			// pressed or forced.
			if(this.m_iStyle==CButton.Style.Round)
			{
				m_iR1=(int)((decimal)this.BackColor.R/(decimal)100*(decimal)110);
				m_iG1=(int)((decimal)this.BackColor.G/(decimal)100*(decimal)110);
				m_iB1=(int)((decimal)this.BackColor.B/(decimal)100*(decimal)110);
				
				if(m_bMouseDown)
				{
					m_iR1=(int)((decimal)m_iR1/(decimal)100*(decimal)80);
					m_iG1=(int)((decimal)m_iG1/(decimal)100*(decimal)80);
					m_iB1=(int)((decimal)m_iB1/(decimal)100*(decimal)80);
				}
				
				// Clamping comes after the press factor, so the pressed value derives from the
				// unclamped 260, not from 255.
				if(m_iR1>255)
					m_iR1=255;
				if(m_iG1>255)
					m_iG1=255;
				if(m_iB1>255)
					m_iB1=255;
				
				m_iR2=(int)((decimal)this.BackColor.R/(decimal)100*(decimal)90);
				m_iG2=(int)((decimal)this.BackColor.G/(decimal)100*(decimal)90);
				m_iB2=(int)((decimal)this.BackColor.B/(decimal)100*(decimal)90);
				
				if(m_bMouseDown || m_bForceShade)
				{
					m_iR2=(int)((decimal)m_iR2/(decimal)100*(decimal)70);
					m_iG2=(int)((decimal)m_iG2/(decimal)100*(decimal)70);
					m_iB2=(int)((decimal)m_iB2/(decimal)100*(decimal)70);
				}
				
				if(m_iR2>255)
					m_iR2=255;
				if(m_iG2>255)
					m_iG2=255;
				if(m_iB2>255)
					m_iB2=255;

				// Paints the parent's back colour first, so anything the rounded fill leaves
				// uncovered matches the parent; with no parent that area is not painted here.
				if(this.Parent!=null)
				{
					a.Graphics.FillRectangle(new SolidBrush(this.Parent.BackColor),0,0,this.Width,this.Height);
				}
				
				Color pColor2=Color.FromArgb(m_iR2,m_iG2,m_iB2);
				Color pColor1=Color.FromArgb(m_iR1,m_iG1,m_iB1);
				
				Rectangle pBackRectangle=new Rectangle(0,0,this.Width,this.Height);
				Brush pBackBrush=new LinearGradientBrush(pBackRectangle,pColor1,pColor2,LinearGradientMode.Vertical);
				// The shape is inset one pixel from each edge, while the gradient brush spans the
				// full control rectangle.
				CRoundRectangle.FillRoundedRectangle(a.Graphics,pBackBrush,1,1,this.Width-2,this.Height-2,5,CRoundRectangle.RectangleEdgeFilter.All);
				
				if(m_pStringFormat==null)
					m_pStringFormat=new StringFormat();
				
				// Alignment is reset from the properties on each paint because the Default branch
				// may have switched LineAlignment to Far on an earlier paint.
				m_pStringFormat.Alignment=this.m_pHorizontalAlignment;
				m_pStringFormat.LineAlignment=this.m_pVerticalAlignment;
				m_pStringFormat.FormatFlags=StringFormatFlags.NoClip;
				
				// With 1-pixel borders and margin 0, a 100×40 button gives a text box at (4,3)
				// sized 90×35.
				Rectangle pTextRect=new Rectangle(m_pBorderLeft.m_iSize+3+m_iMarginLeft,m_pBorderTop.m_iSize+2,this.Width-8-m_pBorderLeft.m_iSize-m_pBorderRight.m_iSize-m_iMarginLeft,this.Height-m_pBorderTop.m_iSize-m_pBorderBottom.m_iSize-3);
				RectangleF pTextRectF=(RectangleF)pTextRect;
				
				Color cTextColor=this.ForeColor;
				a.Graphics.DrawString(Text,Font,GetSolidBrush(cTextColor),pTextRectF,m_pStringFormat);

				#region Shortcut
				if(m_sShortcut!=null)
				{
					if(m_pShortcutStringFormat==null)
						m_pShortcutStringFormat=new StringFormat();
					
					m_pShortcutStringFormat.Alignment=StringAlignment.Far;
					m_pShortcutStringFormat.LineAlignment=StringAlignment.Far;

					// For a 100×40 button with zero offsets the shortcut box is (1,0) sized 97×38,
					// aligned Far in both directions; positive offsets push the label right and
					// down.
					Rectangle pShortcutTextRect=new Rectangle(1,0,this.Width-3+m_iShortcutPositionOffsetX,this.Height-2+m_iShortcutPositionOffsetY);
					RectangleF pShortcutTextRectF=(RectangleF)pShortcutTextRect;
					a.Graphics.DrawString(m_sShortcut,m_pShortcutFont,GetSolidBrush(m_pShortcutForeColor),pShortcutTextRectF,m_pShortcutStringFormat);
				}
				#endregion
			}
			#endregion
			
			#region CButton Style
			if(this.m_iStyle==CButton.Style.Default)
			{
				if(m_pStringFormat==null)
					m_pStringFormat=new StringFormat();
				
				m_pStringFormat.Alignment=this.m_pHorizontalAlignment;
				m_pStringFormat.LineAlignment=this.m_pVerticalAlignment;
				m_pStringFormat.FormatFlags=StringFormatFlags.NoClip;
			
				// Default style first paints a two-tone underlay, lighter top half and darker
				// bottom half, which shows through the translucent gradient drawn next.
				if(!m_bGlobalDisableGradient && !m_bDisableGradient)
				{
					Color cColor3=System.Drawing.ColorTranslator.FromHtml("#898989");
					a.Graphics.FillRectangle(GetSolidBrush(cColor3),0,0,this.Width,this.Height/2);
					Color cColor4=System.Drawing.ColorTranslator.FromHtml("#4C4C4C");
					a.Graphics.FillRectangle(GetSolidBrush(cColor4),0,this.Height/2,this.Width,this.Height/2);
				}
				
				// The alpha pair picks the look: idle 255 to 190, hovered or forced 220 to 130,
				// pressed while shaded 180 to 90. A press shows only when shade is on, which
				// OnMouseEnter sets only while gradients are enabled.
				m_pFirstColor=this.BackColor;
				m_pSecondColor=this.BackColor;
			
				if(m_bShade || m_bForceShade)
				{
					if(m_bMouseDown)
					{
						m_pFirstColor=Color.FromArgb(180,m_pFirstColor);
						m_pSecondColor=Color.FromArgb(90,m_pSecondColor);
					}
					else
					{
						m_pFirstColor=Color.FromArgb(220,m_pFirstColor);
						m_pSecondColor=Color.FromArgb(130,m_pSecondColor);
					}
				}
				else
				{
					m_pFirstColor=Color.FromArgb(255,m_pFirstColor);
					m_pSecondColor=Color.FromArgb(190,m_pSecondColor);
				}
			
				if(!m_bGlobalDisableGradient && !m_bDisableGradient)
				{
					// A gradient brush cannot be built from an empty rectangle, so the fill is
					// skipped at zero width or height.
					if(this.Width!=0 && this.Height!=0)
					{
						Rectangle rect=new Rectangle(0,0,this.Width,this.Height);
						a.Graphics.FillRectangle(new LinearGradientBrush(rect,m_pFirstColor,m_pSecondColor,LinearGradientMode.Vertical),0,0,this.Width,this.Height);
					}
				}
				else
					a.Graphics.FillRectangle(GetSolidBrush(m_pFirstColor),0,0,this.Width,this.Height);
			}
			#endregion
			
			#region BackgroundImage
			// iBackgroundImagePosition is the resolved position and oImageSize its fitted size;
			// both stay at no image and 0×0 when there is no BackgroundImage, which also leaves
			// the text margin at 0.
			int iBackgroundImagePosition=PositionNoImage;
			CImage.TSize oImageSize=new CImage.TSize();
			oImageSize.m_iWidth=0;
			oImageSize.m_iHeight=0;
			if(this.BackgroundImage!=null)
			{
				if(this.m_iBackgroundImagePosition==PositionAuto)
					iBackgroundImagePosition=PositionCenter;
				else
					iBackgroundImagePosition=this.m_iBackgroundImagePosition;

				// Auto with text tries the left layout: fit the image into the inner box, give the
				// text the remaining width and measure it there. Example: 200×50 with 1-pixel
				// borders and an image fitted 48 wide leaves 149 pixels; text measuring 120×16 on
				// one line passes every test (16<50, 120>40, 1≤3, 34<70) and goes Left.
				if(this.m_iBackgroundImagePosition==PositionAuto && this.Text!=null && !this.Text.Equals(""))
				{
					CImage.TSize oSize=CImage.CalculateResize(this.BackgroundImage.Width,this.BackgroundImage.Height,this.Width-m_pBorderLeft.m_iSize-m_pBorderRight.m_iSize,this.Height-m_pBorderTop.m_iSize-m_pBorderBottom.m_iSize,true);
					
					// When the fitted image takes all the width this stays 0 or below and the
					// Center result is kept.
					int iWidthForText=this.Width-1-m_pBorderLeft.m_iSize-m_pBorderRight.m_iSize-oSize.m_iWidth;
					if(iWidthForText>0)
					{
						SizeF cMaxText=new SizeF(this.Width-1-m_pBorderLeft.m_iSize-m_pBorderRight.m_iSize-oSize.m_iWidth,this.Height-m_pBorderTop.m_iSize-m_pBorderBottom.m_iSize);
						int iLinesCount, iLinesFilled;
						// Uses m_pStringFormat as set by the style branch above, so alignment
						// affects the measurement.
						SizeF cTextSize=a.Graphics.MeasureString(this.Text,Font,cMaxText,m_pStringFormat,out iLinesCount,out iLinesFilled);
						if((cTextSize.Height<this.Height) && cTextSize.Width>40 && iLinesFilled<=3 && ((float)this.Height-cTextSize.Height)<70)
							iBackgroundImagePosition=PositionLeft;
					}
				}

				int iBackgroundImageX=0;
				int iBackgroundImageY=0;
					
				// Center: measure the text at the inner width, fit the image into the height left
				// above it and centre it horizontally. For inner width 98 and an image fitted 40
				// wide, x is 49-20=29 from the left border.
				if(iBackgroundImagePosition==PositionCenter)
				{
					SizeF iTextSize=a.Graphics.MeasureString(Text,Font,this.Width-1-m_pBorderLeft.m_iSize-m_pBorderRight.m_iSize,m_pStringFormat);
					oImageSize=CImage.CalculateResize(this.BackgroundImage.Width,this.BackgroundImage.Height,this.Width-m_pBorderLeft.m_iSize-m_pBorderRight.m_iSize,this.Height-m_pBorderTop.m_iSize-m_pBorderBottom.m_iSize-(int)iTextSize.Height,true);
					iBackgroundImageX=((this.Width-m_pBorderLeft.m_iSize-m_pBorderRight.m_iSize)/2)-(oImageSize.m_iWidth/2);
				}
				
				// Left: the image is fitted to the whole inner box at the left border; the Default
				// branch then starts the text after it.
				if(iBackgroundImagePosition==PositionLeft)
				{
					oImageSize=CImage.CalculateResize(this.BackgroundImage.Width,this.BackgroundImage.Height,this.Width-m_pBorderLeft.m_iSize-m_pBorderRight.m_iSize,this.Height-m_pBorderTop.m_iSize-m_pBorderBottom.m_iSize,true);
					iBackgroundImageX=0;
				}
				
				// Right: fit within the max limits, or the inner size where a limit is 0, and
				// align the image's right edge with the inner right edge.
				if(iBackgroundImagePosition==PositionRight)
				{
					int iMaxW, iMaxH;
					
					if(m_iBackgroundImageMaxWidth!=0)
						iMaxW=m_iBackgroundImageMaxWidth;
					else
						iMaxW=this.Width-m_pBorderLeft.m_iSize-m_pBorderRight.m_iSize;
					
					if(m_iBackgroundImageMaxHeight!=0)
						iMaxH=m_iBackgroundImageMaxHeight;
					else
						iMaxH=this.Height-m_pBorderTop.m_iSize-m_pBorderBottom.m_iSize;

					oImageSize=CImage.CalculateResize(this.BackgroundImage.Width,this.BackgroundImage.Height,iMaxW,iMaxH,true);
					iBackgroundImageX=this.Width-m_pBorderLeft.m_iSize-m_pBorderRight.m_iSize-oImageSize.m_iWidth;
				}
					
				iBackgroundImageX+=this.m_iBackgroundImageOffsetLeft;
				iBackgroundImageY+=this.m_iBackgroundImageOffsetTop;
				
				// A 0×0 size, from no image or an unlisted position, fails this test, so nothing
				// is drawn.
				if(oImageSize.m_iWidth>this.m_iBackgroundImageMinimumSize || oImageSize.m_iHeight>this.m_iBackgroundImageMinimumSize)
				{
					// The source is the whole image in pixels; the destination is the fitted size
					// shifted by the left and top border sizes.
					Rectangle from_rectangle=new Rectangle(0,0,this.BackgroundImage.Width,this.BackgroundImage.Height);
					Rectangle to_rectangle=new Rectangle(m_pBorderLeft.m_iSize+iBackgroundImageX,m_pBorderTop.m_iSize+iBackgroundImageY,oImageSize.m_iWidth,oImageSize.m_iHeight);
						
					a.Graphics.DrawImage(this.BackgroundImage,to_rectangle,from_rectangle,GraphicsUnit.Pixel);
					
					if(this.m_iBackgroundImageBorderSize>0)
					{
						// Frame one pixel outside the image: black first, then the same rectangle
						// in the back colour at alpha 190, which tints the black toward the button
						// colour.
						Rectangle rect=new Rectangle(m_pBorderLeft.m_iSize+iBackgroundImageX-1,m_pBorderTop.m_iSize+iBackgroundImageY-1,oImageSize.m_iWidth+1,oImageSize.m_iHeight+1);
						Color cColor=Color.Black;
						a.Graphics.DrawRectangle(new Pen(cColor),rect);
						
						rect=new Rectangle(m_pBorderLeft.m_iSize+iBackgroundImageX-1,m_pBorderTop.m_iSize+iBackgroundImageY-1,oImageSize.m_iWidth+1,oImageSize.m_iHeight+1);
						Color cColor2=BackColor;
						Color cColor3=Color.FromArgb(190,cColor2);
						a.Graphics.DrawRectangle(new Pen(cColor3),rect);
					}
				}
			}
			
			#endregion
			
			#region Borders
			// Borders, text and the positioned shortcut only for Default style; they come after
			// the image, so outer borders cover image pixels on the edges. In Round style the text
			// was drawn before the image, so the image lands on top of it.
			if(this.m_iStyle==CButton.Style.Default)
			{
				if(m_pBorderLeft.m_iSize>0)
				{
					Color cColor=m_pBorderLeft.m_pColor;
					a.Graphics.FillRectangle(GetSolidBrush(cColor),0,0,m_pBorderLeft.m_iSize,this.Height);
				}

				if(m_pBorderTop.m_iSize>0)
				{
					Color cColor=m_pBorderTop.m_pColor;
					a.Graphics.FillRectangle(GetSolidBrush(cColor),0,0,this.Width,m_pBorderTop.m_iSize);
				}

				if(m_pBorderRight.m_iSize>0)
				{
					Color cColor=m_pBorderRight.m_pColor;
					a.Graphics.FillRectangle(GetSolidBrush(cColor),this.Width-m_pBorderRight.m_iSize,0,m_pBorderRight.m_iSize,this.Height);
				}

				if(m_pBorderBottom.m_iSize>0)
				{
					Color cColor=m_pBorderBottom.m_pColor;
					a.Graphics.FillRectangle(GetSolidBrush(cColor),0,this.Height-m_pBorderBottom.m_iSize,this.Width,m_pBorderBottom.m_iSize);
				}
				
				// Draw inside borders
				if(p_bInsideBorder)
				{
					Pen pInsideBorderLeftPen=new Pen(m_pInsideBorderLeft.m_pColor);
					pInsideBorderLeftPen.DashStyle=this.m_pInsideBorderDashStyle;
					// Lines step inward one pixel each: with border 1, padding 1 and size 2, the
					// left lines are at x=2 and x=3 and the right ones at Width-3 and Width-4.
					for (int i=0;i<m_pInsideBorderLeft.m_iSize;i++)
						a.Graphics.DrawLine(pInsideBorderLeftPen,m_pBorderLeft.m_iSize+m_iInsideBorderPadding+i,this.Height-1-m_pBorderBottom.m_iSize-m_iInsideBorderPadding,m_pBorderLeft.m_iSize+m_iInsideBorderPadding+i,m_pBorderTop.m_iSize+m_iInsideBorderPadding);

					Pen pInsideBorderTopPen=new Pen(m_pInsideBorderTop.m_pColor);
					pInsideBorderTopPen.DashStyle=this.m_pInsideBorderDashStyle;
					for (int i=0; i<m_pInsideBorderTop.m_iSize; i++)
						a.Graphics.DrawLine(pInsideBorderTopPen,m_pBorderLeft.m_iSize+m_iInsideBorderPadding,m_pBorderTop.m_iSize+m_iInsideBorderPadding+i,this.Width-1-m_pBorderRight.m_iSize-m_iInsideBorderPadding,m_pBorderTop.m_iSize+m_iInsideBorderPadding+i);

					Pen pInsideBorderRightPen=new Pen(m_pInsideBorderRight.m_pColor);
					pInsideBorderRightPen.DashStyle=this.m_pInsideBorderDashStyle;
					for (int i=0;i<m_pInsideBorderRight.m_iSize;i++)
						a.Graphics.DrawLine(pInsideBorderRightPen,this.Width-1-m_pBorderRight.m_iSize-m_iInsideBorderPadding-i,m_pBorderTop.m_iSize+m_iInsideBorderPadding,this.Width-1-m_pBorderRight.m_iSize-m_iInsideBorderPadding-i,this.Height-1-m_pBorderBottom.m_iSize-m_iInsideBorderPadding);

					Pen pInsideBorderBottomPen=new Pen(m_pInsideBorderBottom.m_pColor);
					pInsideBorderBottomPen.DashStyle=this.m_pInsideBorderDashStyle;
					for (int i=0;i<m_pInsideBorderBottom.m_iSize;i++)
						a.Graphics.DrawLine(pInsideBorderBottomPen,this.Width-1-m_pBorderRight.m_iSize-m_iInsideBorderPadding,this.Height-1-m_pBorderBottom.m_iSize-m_iInsideBorderPadding-i,m_pBorderLeft.m_iSize+m_iInsideBorderPadding,this.Height-1-m_pBorderBottom.m_iSize-m_iInsideBorderPadding-i);
				}
				
				// Draw text
				m_iMarginLeft=0;
				// Left puts the text after the image: margin is left border plus image width, so
				// 1+30 gives a text box starting at x=33 and 66 wide in a 100-wide button. Center
				// moves the text to the bottom so it sits under the image.
				if(iBackgroundImagePosition==PositionLeft)
					m_iMarginLeft=m_pBorderLeft.m_iSize+oImageSize.m_iWidth;
				else if(iBackgroundImagePosition==PositionCenter)
						m_pStringFormat.LineAlignment=StringAlignment.Far;
							
				Rectangle pTextRect=new Rectangle(m_pBorderLeft.m_iSize+1+m_iMarginLeft,m_pBorderTop.m_iSize,this.Width-1-m_pBorderLeft.m_iSize-m_pBorderRight.m_iSize-m_iMarginLeft,this.Height-m_pBorderTop.m_iSize-m_pBorderBottom.m_iSize);
				RectangleF pTextRectF=(RectangleF)pTextRect;
				
				Color cTextColor=this.ForeColor;
				a.Graphics.DrawString(Text,Font,GetSolidBrush(cTextColor),pTextRectF,m_pStringFormat);
            
				#region Shortcut
				if(m_sShortcut!=null)
				{
					// The background strip spans the top of the button, font height plus two
					// pixels tall, whichever corner the label uses.
					if(m_bShortcutBackground)
					{
						Rectangle rect=new Rectangle(0,0,this.Width-1,m_pShortcutFont.Height+2);
						a.Graphics.FillRectangle(GetSolidBrush(m_pShortcutBackColor),rect);
					}
					
					// TopLeft draws at the offset point itself, (0,0) by default, with no layout
					// box or wrapping.
					if(m_iShortcutPosition==ShortcutPosition.TopLeft)
						a.Graphics.DrawString(m_sShortcut,m_pShortcutFont,GetSolidBrush(m_pShortcutForeColor),m_iShortcutPositionOffsetX,m_iShortcutPositionOffsetY);
					else if(m_iShortcutPosition==ShortcutPosition.BottomRight)
					{
						if(m_pShortcutStringFormat==null)
							m_pShortcutStringFormat=new StringFormat();
							
						m_pShortcutStringFormat.Alignment=StringAlignment.Far;
						m_pShortcutStringFormat.LineAlignment=StringAlignment.Far;

						Rectangle pShortcutTextRect=new Rectangle(1,0,this.Width-3+m_iShortcutPositionOffsetX,this.Height-2+m_iShortcutPositionOffsetY);
						RectangleF pShortcutTextRectF=(RectangleF)pShortcutTextRect;
						a.Graphics.DrawString(m_sShortcut,m_pShortcutFont,GetSolidBrush(m_pShortcutForeColor),pShortcutTextRectF,m_pShortcutStringFormat);
					}
				}
				#endregion
			}
			#endregion
			
			#region Counter
			// Drawn last in both styles, centred in the box (1,0,Width-3,Height-2), so it lies
			// over text and image.
			if(m_sCounter!=null)
			{
				if(m_pCounterStringFormat==null)
					m_pCounterStringFormat=new StringFormat();
				
				m_pCounterStringFormat.Alignment=StringAlignment.Center;
				m_pCounterStringFormat.LineAlignment=StringAlignment.Center;
				
				Rectangle pCounterTextRect=new Rectangle(1,0,this.Width-3,this.Height-2);
				RectangleF pCounterTextRectF=(RectangleF)pCounterTextRect;
				a.Graphics.DrawString(m_sCounter,m_pCounterFont,GetSolidBrush(m_pCounterForeColor),pCounterTextRectF,m_pCounterStringFormat);
			}
			#endregion

		}catch(Exception ex)
		{
			string sErrorMessage;

			sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
			CDebug.SendMail("Debug report",sErrorMessage);
			CDebug.Show(sErrorMessage,CDebug.Error);
		}
	} /* OnPaint */

	/// <summary>
	/// Layout depends on Width and Height, so every resize repaints.
	/// </summary>
	protected override void OnResize(System.EventArgs a)
	{
		try{
			base.OnResize(a);
			this.Invalidate();
		}catch(Exception ex)
		{
			string sErrorMessage;

			sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
			CDebug.SendMail("Debug report",sErrorMessage);
			CDebug.Show(sErrorMessage,CDebug.Error);
		}
	} /* OnResize */
	
	/// <summary>
	/// Paints nothing, so the base class does not clear the area first and OnPaint supplies the
	/// whole background itself.
	/// </summary>
	protected override void OnPaintBackground(PaintEventArgs a)
	{
		try{
		}catch(Exception ex)
		{
			string sErrorMessage;

			sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
			CDebug.SendMail("Debug report",sErrorMessage);
			CDebug.Show(sErrorMessage,CDebug.Error);
		}
	} /* OnPaintBackground */
	
	/// <summary>
	/// Hover shading only toggles while gradients are on; the flag check avoids a repaint when
	/// already shaded.
	/// </summary>
	protected override void OnMouseEnter(System.EventArgs a)
	{
		try{
			base.OnMouseEnter(a);
			
			if(!m_bGlobalDisableGradient && !m_bDisableGradient && !m_bShade)
			{
				m_bShade=true;
				this.Invalidate();
			}
        }catch(Exception ex)
		{
			string sErrorMessage;

			sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
			CDebug.SendMail("Debug report",sErrorMessage);
			CDebug.Show(sErrorMessage,CDebug.Error);
		}
	} /* OnMouseEnter */
	
	/// <summary>
	/// Clears the hover shade under the same gradient conditions, so a shade set before gradients
	/// were disabled stays until they are enabled again.
	/// </summary>
	protected override void OnMouseLeave(System.EventArgs a)
	{
		try{
			base.OnMouseLeave(a);
			
			if(!m_bGlobalDisableGradient && !m_bDisableGradient && m_bShade)
			{
				m_bShade=false;
				this.Invalidate();
			}
        }catch(Exception ex)
		{
			string sErrorMessage;

			sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
			CDebug.SendMail("Debug report",sErrorMessage);
			CDebug.Show(sErrorMessage,CDebug.Error);
		}
	} /* OnMouseLeave */
	
	protected override void OnMouseUp(MouseEventArgs a)
	{
		try{
			// Stopping the timer first means a release before 500 ms never raises LongClick.
			m_pLongClickTimer.Enabled=false;

			// The base MouseUp event is skipped when a MouseDown handler marked the press handled.
			if(!m_bHandled)
				base.OnMouseUp(a);
			
			m_bMouseDown=false;
			
			// Selects the button when the Selectable style is on and the control is visible and
			// enabled.
			if(CanSelect)
				Select();
			
			this.Invalidate();
        }catch(Exception ex)
		{
			string sErrorMessage;

			sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
			CDebug.SendMail("Debug report",sErrorMessage);
			CDebug.Show(sErrorMessage,CDebug.Error);
		}
	} /* OnMouseUp */

	protected override void OnMouseDown(MouseEventArgs a)
	{
		try{
			// Cleared before raising MouseDown so handlers see a fresh press and may set it again.
			m_bHandled=false;

			base.OnMouseDown(a);

			m_bMouseDown=true;
			
			Invalidate();
			
			// Starts the long-click countdown; OnTick fires after 500 ms unless OnMouseUp stops it
			// first.
			m_pLongClickTimer.Enabled=true;
        }catch(Exception ex)
		{
			string sErrorMessage;

			sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
			CDebug.SendMail("Debug report",sErrorMessage);
			CDebug.Show(sErrorMessage,CDebug.Error);
		}
	} /* OnMouseDown */

	/// <summary>
	/// Click raises Submit unless events are disabled or the press was handled; the handled flag
	/// also hides the base Click event from subscribers.
	/// </summary>
	protected override void OnClick(System.EventArgs a)
	{
		try{
			if(m_bSelectable)
				this.Focus();
			
			if(!m_bHandled)
				base.OnClick(a);
			
			if(!m_bEventsDisabled && !m_bHandled)
			{
				this.raise_Submit(this,GetDummyEventArgs());
			}
        }catch(Exception ex)
		{
			string sErrorMessage;

			sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
			CDebug.SendMail("Debug report",sErrorMessage);
			CDebug.Show(sErrorMessage,CDebug.Error);
		}
	} /* OnClick */
	 
	/// <summary>
	/// Stops the timer so LongClick fires once per press. Raising LongClick does not mark the press
	/// handled, so the release still raises Submit unless a handler calls
	/// SetMouseEventsHandled(true).
	/// </summary>
	private void OnTick(object sender,EventArgs a)
	{
		try
		{
			if(sender==m_pLongClickTimer)
			{
				m_pLongClickTimer.Enabled=false;
				
				this.raise_LongClick(this,GetDummyEventArgs());
			}
        }catch(Exception ex)
		{
			string sErrorMessage;

			sErrorMessage=ex.Message+"("+ex.StackTrace+")\n"+"\nSTACK TRACE: \n"+Environment.StackTrace;
			CDebug.Debug(sErrorMessage);
			CDebug.Write(sErrorMessage);
			CDebug.SendMail("Debug report",sErrorMessage);
			CDebug.Show(sErrorMessage,CDebug.Error);
		}
	} /* OnTick */

	/// <summary>
	/// The disposing path calls ReleaseResources and reaches base.Dispose(true) through finally
	/// even if it throws; the finalizer path goes straight to base.Dispose(false).
	/// </summary>
	protected override void Dispose(bool disposing)
	{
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
	} /* Dispose */
	
	/// <summary>
	/// Static switch shared by every button: when true, Default style uses solid fills instead of
	/// the underlay and gradient, and hover shading stops toggling.
	/// </summary>
	public static bool m_bGlobalDisableGradient=false;
} /* CButton */
