/*
 * Tab control built from two docked panels: a FlowLayoutPanel of tab controls along the top and a
 * bordered container that fills the rest and holds the CTabPage objects. Each page supplies its
 * own tab (m_pTab), two tab backgrounds and a back-reference that is set while it belongs here.
 * Selecting shows one page, hides the others and swaps tab backgrounds, then raises events on the
 * page and on the control. Removal tells the selected page before it leaves, then notifies the
 * page and the control. Exceptions go to CDebug and are not rethrown.
 */
using System;
using System.Windows.Forms;

class CTabControl : Panel
{
    /// <summary>
    /// Strip of tab controls, one per page, kept in the order the pages were added.
    /// </summary>
    public FlowLayoutPanel m_pTabs;
    /// <summary>
    /// Parent of the page controls themselves. SelectPage walks its children.
    /// </summary>
    public Panel m_pPagesContainer;
    /// <summary>
    /// Page now shown, or null. In this class SelectPage sets it and RemovePage clears it.
    /// </summary>
    public CTabPage m_pSelectedPage;

    public CTabControl()
    {
        try
        {
            Dock = DockStyle.Fill;

            m_pPagesContainer = new Panel();
            m_pPagesContainer.Dock = DockStyle.Fill;
            m_pPagesContainer.BorderStyle = BorderStyle.FixedSingle;
            m_pPagesContainer.Padding = new Padding(1);
            // The container is added before the tab strip. Docking then lets the strip take the
            // top edge first, and the fill panel gets what is left.
            Controls.Add(m_pPagesContainer);

            m_pTabs = new FlowLayoutPanel();
            m_pTabs.Dock = DockStyle.Top;
            // AutoSize lets the strip grow taller when the FlowLayoutPanel wraps its tabs onto
            // more rows.
            m_pTabs.AutoSize = true;
            Controls.Add(m_pTabs);
        }
        catch (Exception e)
        {
            string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }

    /// <summary>
    /// The getter's try block is empty, so this just returns m_pSelectedPage.
    /// </summary>
    public CTabPage SelectedPage
    {
        get
        {
            try
            {
            }
            catch (Exception e)
            {
                string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
                CDebug.Debug(s);
                CDebug.Write(s);
                CDebug.SendMail("Debug report", s);
                CDebug.Show(s, CDebug.Error);
            }
            return m_pSelectedPage;
        }
    }

    public void AddPage(CTabPage pPage, bool bSelectPage)
    {
        try
        {
            // Adding a page that is already present does not add it twice. It can only be selected
            // again.
            if (!m_pPagesContainer.Controls.Contains(pPage))
            {
                pPage.Dock = DockStyle.Fill;
                // Back-reference to this control; RemovePage sets it to null.
                pPage.m_pParent = this;
                m_pPagesContainer.Controls.Add(pPage);
                m_pTabs.Controls.Add(pPage.m_pTab);
            }
            // Without selection, the new page keeps its current Visible value until the next
            // SelectPage call sets it.
            if (bSelectPage)
            {
                SelectPage(pPage);
            }
        }
        catch (Exception e)
        {
            string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public void AddPage(CTabPage pPage)
    {
        try
        {
            // The single-argument form always selects the page it adds.
            AddPage(pPage, true);
        }
        catch (Exception e)
        {
            string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public void RemovePage(CTabPage pPage)
    {
        try
        {
            // The before-unselected notice fires while the page is still attached, so its handlers
            // can still reach this control.
            if (m_pSelectedPage == pPage)
            {
                m_pSelectedPage.RaisePageBeforeUnselected();
            }
            m_pPagesContainer.Controls.Remove(pPage);
            m_pTabs.Controls.Remove(pPage.m_pTab);
            pPage.m_pParent = null;

            // Nothing else is selected in its place; SelectedPage stays null until SelectPage is
            // called.
            if (m_pSelectedPage == pPage)
            {
                m_pSelectedPage = null;
            }
            // The page is told first, then this control's listeners, with the removed page as
            // sender.
            pPage.RaisePageRemoved();
            raise_PageRemoved(pPage, new System.EventArgs());
        }
        catch (Exception e)
        {
            string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public void SelectPage(CTabPage pPage)
    {
        try
        {
            if (m_pSelectedPage != null)
            {
                // Selecting the page that is already selected raises no before-unselected notice,
                // but the selected events below still fire again.
                if (m_pSelectedPage != pPage)
                {
                    m_pSelectedPage.RaisePageBeforeUnselected();
                }
            }
            // Each child must be a CTabPage. Any other control casts to null, throws on Visible,
            // and the catch reports it.
            for (int i = 0; i < m_pPagesContainer.Controls.Count; i ++)
            {
                CTabPage pTabPage = m_pPagesContainer.Controls[i] as CTabPage;
                if (pTabPage == pPage)
                {
                    pTabPage.Visible = true;
                    pTabPage.m_pTab.BackgroundImage = pTabPage.m_pTabBackgroundSelected;
                    // The selection is recorded before the events run, so handlers that read
                    // SelectedPage see the new page.
                    m_pSelectedPage = pTabPage;
                    pPage.RaisePageSelected();
                    raise_PageSelected(pPage, new System.EventArgs());
                }
                else
                {
                    pTabPage.Visible = false;
                    // Every page that is not chosen is hidden and its tab gets the normal
                    // background, so at most one page stays visible.
                    pTabPage.m_pTab.BackgroundImage = pTabPage.m_pTabBackground;
                }
            }
        }
        catch (Exception e)
        {
            string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public void RemovePages()
    {
        try
        {
            int i;
            // A snapshot is taken because RemovePage shrinks Controls. Indexing the live
            // collection would skip pages: with three pages, removing index 0 shifts the second
            // page to 0 while the loop moves on to 1.
            System.Collections.ArrayList aPages = new System.Collections.ArrayList();
            for (i = 0; i < m_pPagesContainer.Controls.Count; i++)
            {
                aPages.Add(m_pPagesContainer.Controls[i]);
            }
            for (i = 0; i < aPages.Count; i++)
            {
                CTabPage pPage = aPages[i] as CTabPage;
                RemovePage(pPage);
            }
        }
        catch (Exception e)
        {
            string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
    public bool ContainsPage(CTabPage pPage)
    {
        try
        {
            // Membership is judged by the tab strip, not the page container. A null page throws,
            // is reported, and the method returns false.
            if (m_pTabs.Controls.Contains(pPage.m_pTab))
            {
                return true;
            }
        }
        catch (Exception e)
        {
            string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return false;
    }

    public event System.EventHandler PageSelected;
    /// <summary>
    /// Raised by SelectPage with the chosen page as sender.
    /// </summary>
    protected void raise_PageSelected(object o, System.EventArgs e)
    {
        System.EventHandler ev = PageSelected;
        if (ev != null)
        {
            ev(o, e);
        }
    }
    public event System.EventHandler PageRemoved;
    /// <summary>
    /// Raised by RemovePage after the page has left both panels.
    /// </summary>
    protected void raise_PageRemoved(object o, System.EventArgs e)
    {
        System.EventHandler ev = PageRemoved;
        if (ev != null)
        {
            ev(o, e);
        }
    }

    /// <summary>
    /// The same pattern as the other controls: an empty hook runs, and the finally still runs
    /// base.Dispose(true).
    /// </summary>
    protected override void Dispose(bool bItemDisposing)
    {
        if (bItemDisposing)
        {
            try
            {
                OnDispose();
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
    private void OnDispose()
    {
        try
        {
        }
        catch (Exception e)
        {
            string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }
}
