/*
 * A page for a tab control: the panel itself holds the page content, while a separate header panel
 * m_pTab holds the title label and close button. The header is not added to this panel's Controls
 * here, so the owning control in m_pParent has to place it. Clicks on the header or title ask
 * m_pParent to select this page, and a click on the close button asks it to remove the page.
 * Hovering swaps header and close images depending on whether m_pParent.SelectedPage is this page.
 * Raise methods let the owner fire PageSelected, PageBeforeUnselected and PageRemoved. m_pParent
 * must be set before the user clicks or hovers; until then those handlers throw, and the exception
 * is caught and reported.
 */
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System;
using System.Drawing.Drawing2D;
using System.Diagnostics;

// Tab page for central TabControl
class CTabPage : Panel
{ 
    public CTabPage()
    {
        bool bDone = false;

        try
        {
            string err;

            // Keeps the header label in step with the page's Text.
            TextChanged += new EventHandler(OnTextChanged);

            // The images come from base64 resources; any that load as null are covered below by
            // fixed fallback sizes.
            m_pTabBackground = CImage.FromStream(
                CResources.GetBase64Resource("tab_back.gif.b64", "RCDATA"));  
            m_pTabBackgroundMouseOver = CImage.FromStream(                            
                CResources.GetBase64Resource("tab_back_mo.gif.b64", "RCDATA"));  
            m_pTabBackgroundSelected = CImage.FromStream(                            
                CResources.GetBase64Resource("tab_back_selected.gif.b64", "RCDATA"));  

            m_pCloseImage = CImage.FromStream(                            
                CResources.GetBase64Resource("close.gif.b64", "RCDATA"));  
            m_pCloseImageMouseOver = CImage.FromStream(                            
                CResources.GetBase64Resource("close_mo.gif.b64", "RCDATA"));  

            m_pTab = new Panel();

            m_pTab.BackgroundImage = m_pTabBackground;
            // The tab is the image height plus 2 pixels, so a 17-pixel image gives 19, the same
            // height as the fallback.
            if (m_pTabBackground != null)
                m_pTab.Size = new Size(90, m_pTabBackground.Height + 2);            
            else
                m_pTab.Size = new Size(90, 19);
            m_pTab.BorderStyle = BorderStyle.FixedSingle;
            m_pTab.Click += new EventHandler(OnClick);
            m_pTab.MouseEnter += new EventHandler(OnMouseEnter);
            m_pTab.MouseLeave += new EventHandler(OnMouseLeave);   
            // Only right and bottom margins, leaving one pixel between neighbouring headers when
            // the owner lays them out.
            m_pTab.Margin = new System.Windows.Forms.Padding(
                0, 0, 1, 1);

            m_pClose = new PictureBox();

            m_pClose.Image = m_pCloseImage;
            m_pClose.Margin = new System.Windows.Forms.Padding(
                0, 0, 0, 0);
            // The title, the close button and the header share one click handler, which tells them
            // apart by Sender.
            m_pClose.Click += new EventHandler(OnClick);
            m_pClose.MouseEnter += new EventHandler(OnMouseEnter);
            m_pClose.MouseLeave += new EventHandler(OnMouseLeave);            
            if (m_pCloseImage != null)
                m_pClose.Size = m_pCloseImage.Size;
            else
                m_pClose.Size = new Size(14, 14);
            // Right-aligns the button against the 90-pixel header: with the 14-pixel fallback it
            // sits at x = 90 - 14 - 3 = 73, 2 pixels down.
            m_pClose.Location = new Point(m_pTab.Width - m_pClose.Width - 3, 2);
            m_pTab.Controls.Add(m_pClose);

            m_pTitle = new Label();

            m_pTitle.AutoSize = true;
            m_pTitle.Click += new EventHandler(OnClick);
            m_pTitle.MouseEnter += new EventHandler(OnMouseEnter);
            m_pTitle.MouseLeave += new EventHandler(OnMouseLeave);
            m_pTitle.Margin = new System.Windows.Forms.Padding(
                0, 0, 0, 0);
            // Transparent so the header's background image shows behind the title text.
            m_pTitle.BackColor = System.Drawing.Color.Transparent;
            m_pTitle.Location = new Point(5, 2);
            m_pTab.Controls.Add(m_pTitle);

            bDone = true;
        }
        catch (Exception ex)
        {
            string err;

            err = ex.Message + "(" + ex.StackTrace + ")" +
                "\n\nSTACK TRACE: \n" + 
                Environment.StackTrace;
            CDebug.Debug(err);
            CDebug.Write(err);              // write it always to file
            CDebug.SendMail("Debug report", err);
            CDebug.Show(err, CDebug.Error);
            bDone = true;
        }
        finally
        {
            if (!bDone)
                Dispose();
        }
    }

    private void Finalize()
    {
        string err;

        try
        {
        }
        catch (Exception ex)
        {
            err = ex.Message + "(" + ex.StackTrace + ")" +
                "\n\nSTACK TRACE: \n" + 
                Environment.StackTrace;
            CDebug.Debug(err);
            CDebug.Write(err);              // write it always to file
            CDebug.SendMail("Debug report", err);
            CDebug.Show(err, CDebug.Error);
        }
    }

    /// <summary>
    /// The setter shows or hides the close button and records the choice; the getter returns only
    /// the recorded field. Writing p_bAllowClose directly leaves the button's visibility unchanged.
    /// </summary>
    public bool m_bAllowClose
    {
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            string err;

            try
            {
                if (value)
                    m_pClose.Visible = true;
                else
                    m_pClose.Visible = false;

                p_bAllowClose = value;
            }
            catch (Exception ex)
            {
                err = ex.Message + "(" + ex.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" + 
                    Environment.StackTrace;
                CDebug.Debug(err);
                CDebug.Write(err);              // write it always to file
                CDebug.SendMail("Debug report", err);
                CDebug.Show(err, CDebug.Error);
            }
        }

        [return: MarshalAs (UnmanagedType.U1)] get
        {
            string err;
            bool iReturnValue;

            try
            {
            }
            catch (Exception ex)
            {
                err = ex.Message + "(" + ex.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" + 
                    Environment.StackTrace;
                CDebug.Debug(err);
                CDebug.Write(err);              // write it always to file
                CDebug.SendMail("Debug report", err);
                CDebug.Show(err, CDebug.Error);
            }
            iReturnValue = p_bAllowClose;
            return iReturnValue;
        }
    }    

    /// <summary>
    /// Hides or shows both the header and the page content together. The getter reads only the
    /// header's visibility, which still reports false while this page's container is hidden.
    /// </summary>
    public bool m_bVisible
    {
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            string err;

            try
            {
                m_pTab.Visible = value;
                Visible = value;
            }
            catch (Exception ex)
            {
                err = ex.Message + "(" + ex.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" + 
                    Environment.StackTrace;
                CDebug.Debug(err);
                CDebug.Write(err);              // write it always to file
                CDebug.SendMail("Debug report", err);
                CDebug.Show(err, CDebug.Error);
            }
        }

        [return: MarshalAs (UnmanagedType.U1)] get
        {
            string err;
            bool iReturnValue;

            try
            {
            }
            catch (Exception ex)
            {
                err = ex.Message + "(" + ex.StackTrace + ")" +
                    "\n\nSTACK TRACE: \n" + 
                    Environment.StackTrace;
                CDebug.Debug(err);
                CDebug.Write(err);              // write it always to file
                CDebug.SendMail("Debug report", err);
                CDebug.Show(err, CDebug.Error);
            }

            iReturnValue = m_pTab.Visible;
            return iReturnValue;
        }
    }    

    /// <summary>
    /// Public so the owning control can announce selection; exceptions from subscribers are caught
    /// and reported here rather than passed back to it.
    /// </summary>
    public void RaisePageSelected()
    {        
        string err;

        try
        {
            raise_PageSelected(this, new System.EventArgs());
        }
        catch (Exception ex)
        {
            err = ex.Message + "(" + ex.StackTrace + ")" +
                "\n\nSTACK TRACE: \n" + 
                Environment.StackTrace;
            CDebug.Debug(err);
            CDebug.Write(err);              // write it always to file
            CDebug.SendMail("Debug report", err);
            CDebug.Show(err, CDebug.Error);
        }
    }

    /// <summary>
    /// The owner calls this when it removes the page, so subscribers can release what they hold.
    /// </summary>
    public void RaisePageRemoved()
    {
        string err;

        try
        {
            raise_PageRemoved(this, new System.EventArgs());
        }
        catch (Exception ex)
        {
            err = ex.Message + "(" + ex.StackTrace + ")" +
                "\n\nSTACK TRACE: \n" + 
                Environment.StackTrace;
            CDebug.Debug(err);
            CDebug.Write(err);              // write it always to file
            CDebug.SendMail("Debug report", err);
            CDebug.Show(err, CDebug.Error);
        }
    }

    /// <summary>
    /// Meant to be called by the owner before it switches away from this page, giving subscribers a
    /// chance to save state first.
    /// </summary>
    public void RaisePageBeforeUnselected()
    {
        string err;

        try
        {
            raise_PageBeforeUnselected(this, new System.EventArgs());
        }
        catch (Exception ex)
        {
            err = ex.Message + "(" + ex.StackTrace + ")" +
                "\n\nSTACK TRACE: \n" + 
                Environment.StackTrace;
            CDebug.Debug(err);
            CDebug.Write(err);              // write it always to file
            CDebug.SendMail("Debug report", err);
            CDebug.Show(err, CDebug.Error);
        }
    }

    public event EventHandler PageBeforeUnselected;           // so we can raise our own event
    protected void raise_PageBeforeUnselected(object value0,System.EventArgs value1)
    {
        EventHandler handler;
        handler = PageBeforeUnselected;
        if (handler != null)
            handler(value0,value1);
    }

    public event EventHandler PageSelected;           // so we can raise our own event
    protected void raise_PageSelected(object value0,System.EventArgs value1)
    {
        EventHandler handler;
        handler = PageSelected;
        if (handler != null)
            handler(value0,value1);
    }

    public event EventHandler PageRemoved;           // so we can raise our own event
    protected void raise_PageRemoved(object value0,System.EventArgs value1)
    {
        EventHandler handler;
        handler = PageRemoved;
        if (handler != null)
            handler(value0,value1);
    }
    
    /// <summary>
    /// A click on the close button, a child of the header, does not also raise the header's Click
    /// in WinForms, so closing never selects the page first.
    /// </summary>
    public void OnClick(object Sender, System.EventArgs e)
    { 
        string err;

        try
        {
            if (Sender == m_pTab || Sender == m_pTitle)
            {
                // Selection is left to the owner, which is expected to update SelectedPage and the
                // header images.
                m_pParent.SelectPage(this);
            }
            if (Sender == m_pClose)
            {
                m_pParent.RemovePage(this);                
            }
        }
        catch (Exception ex)
        {
            err = ex.Message + "(" + ex.StackTrace + ")" +
                "\n\nSTACK TRACE: \n" + 
                Environment.StackTrace;
            CDebug.Debug(err);
            CDebug.Write(err);              // write it always to file
            CDebug.SendMail("Debug report", err);
            CDebug.Show(err, CDebug.Error);
        }
    }
    
    /// <summary>
    /// The selected page keeps its selected background on hover, so only unselected headers show
    /// the hover image.
    /// </summary>
    public void OnMouseEnter(object Sender, System.EventArgs e)
    { 
        string err;

        try
        {
            // Moving from the header onto the title raises Leave on one and Enter on the other;
            // both branches pick the same image, so the header does not flicker.
            if (Sender == m_pTab || Sender == m_pTitle)
            {
                if (m_pParent.SelectedPage == this)
                    m_pTab.BackgroundImage = m_pTabBackgroundSelected;
                else
                    m_pTab.BackgroundImage = m_pTabBackgroundMouseOver;
            }
            if (Sender == m_pClose)
            {
                m_pClose.Image = m_pCloseImageMouseOver;
            }
        }
        catch (Exception ex)
        {
            err = ex.Message + "(" + ex.StackTrace + ")" +
                "\n\nSTACK TRACE: \n" + 
                Environment.StackTrace;
            CDebug.Debug(err);
            CDebug.Write(err);              // write it always to file
            CDebug.SendMail("Debug report", err);
            CDebug.Show(err, CDebug.Error);
        }
    }

    /// <summary>
    /// Restores the image for the current selection state instead of a stored previous image, so it
    /// stays right even if the selection changed while hovering.
    /// </summary>
    public void OnMouseLeave(object Sender, System.EventArgs e)
    { 
        string err;

        try
        {
            if (Sender == m_pTab || Sender == m_pTitle)
            {
                if (m_pParent.SelectedPage == this)
                    m_pTab.BackgroundImage = m_pTabBackgroundSelected;
                else
                    m_pTab.BackgroundImage = m_pTabBackground;
            }
            // Only the close button's image reverts here; the header background is handled
            // separately by the first branch.
            if (Sender == m_pClose)
            {
                m_pClose.Image = m_pCloseImage;
            }
        }
        catch (Exception ex)
        {
            err = ex.Message + "(" + ex.StackTrace + ")" +
                "\n\nSTACK TRACE: \n" + 
                Environment.StackTrace;
            CDebug.Debug(err);
            CDebug.Write(err);              // write it always to file
            CDebug.SendMail("Debug report", err);
            CDebug.Show(err, CDebug.Error);
        }
    }

    /// <summary>
    /// Owned by this page but hosted by the owner control, which adds it to its own header area.
    /// </summary>
    public Panel m_pTab;                            // Drawing area for Page's tab (with close button and title)
    public Label m_pTitle;                          // Page Title
    public PictureBox m_pClose;                     // Close button
    /// <summary>
    /// Not set in this class; the owner assigns it when it adds the page.
    /// </summary>
    public CTabControl m_pParent;                   // Central TabControl
    public Image m_pTabBackground;                  // Tab background
    public Image m_pTabBackgroundMouseOver;         // Tab background while mouse is over tab TAB
    public Image m_pTabBackgroundSelected;          // Tab background while tab is selected
    public Image m_pCloseImage;                     // Close button background
    public Image m_pCloseImageMouseOver;            // Close button background when mouse over it
    /// <summary>
    /// The backing value returned by m_bAllowClose.
    /// </summary>
    public bool p_bAllowClose;                      // Set to true if user can close the TAB    

    /// <summary>
    /// The parameter is the disposing flag. The try/finally makes base disposal run even if the
    /// private hook throws. m_pTab sits outside this panel's Controls, so the base disposal here
    /// does not dispose it.
    /// </summary>
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool Finalize)
    {
        if (Finalize)
        {
            try
            {
                this.Finalize();
            }
            finally
            {
                base.Dispose(true);
            }
        }
        else
            base.Dispose(false);
    }    

    /// <summary>
    /// Copies the page Text into the auto-sized label, so the title grows with its text inside the
    /// 90-pixel header.
    /// </summary>
    public void OnTextChanged(object Sender, System.EventArgs e)
    { 
        string err;

        try
        {
            if (Sender == this)
                m_pTitle.Text = Text;
        }
        catch (Exception ex)
        {
            err = ex.Message + "(" + ex.StackTrace + ")" +
                "\n\nSTACK TRACE: \n" + 
                Environment.StackTrace;
            CDebug.Debug(err);
            CDebug.Write(err);              // write it always to file
            CDebug.SendMail("Debug report", err);
            CDebug.Show(err, CDebug.Error);
        }
    }
}
