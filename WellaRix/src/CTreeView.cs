/*
 * Tree view with check boxes where checking cascades. By default, checking a node checks its
 * parent and expands it, and unchecking a node clears its direct children. Optionally, a node's
 * state is copied down to its children. Because each change made by the cascade raises AfterCheck
 * again, it spreads up to the root or down the whole subtree; m_bEventsDisabled stops it, and
 * CheckAll sets that flag while it changes the entire tree. Helpers collect nodes by their checked
 * state and save or restore the vertical scroll position through Module1 calls and a WM_VSCROLL
 * message. Double-clicks are swallowed while check boxes are shown.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

class CTreeView : TreeView
{
    /// <summary>
    /// When true, a check moves up to the ancestors and an uncheck moves down to the descendants.
    /// </summary>
    public bool m_bCheckParents;
    /// <summary>
    /// When true, a node's state, checked or not, is copied down through its whole subtree.
    /// </summary>
    public bool m_bCheckChilds;
    /// <summary>
    /// While true, OnAfterCheck returns at once and nothing cascades.
    /// </summary>
    public bool m_bEventsDisabled;
    /// <summary>
    /// Written by SaveScrollBarPosition. LoadScrollBarPosition restores it only when it is zero or
    /// more, and it starts at 0, the top.
    /// </summary>
    public int m_iSavedScrollBarPosition;
    /// <summary>
    /// Standard Win32 values: the vertical scroll message, and the scroll code that carries a thumb
    /// position in the high word of wParam.
    /// </summary>
    private const int WM_VSCROLL = 0x0115;
    private const int SB_THUMBPOSITION = 4;

    public CTreeView()
    {
        try
        {
            Dock = DockStyle.Fill;

            AfterCheck += new TreeViewEventHandler(OnAfterCheck);

            m_bCheckParents = true;
            m_bCheckChilds = false;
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
    private void CheckAll(bool bCheck, Dictionary<TreeNode, bool> pExceptions, TreeNode pTreeNode)
    {
        try
        {
            // Only the keys of pExceptions are used; their bool values are ignored. An excepted
            // node keeps its state, but its children are still visited.
            if (pExceptions == null || !pExceptions.ContainsKey(pTreeNode))
            {
                pTreeNode.Checked = bCheck;
            }
            for (int i = 0; i < pTreeNode.Nodes.Count; i++)
            {
                CheckAll(bCheck, pExceptions, pTreeNode.Nodes[i]);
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

    public void CheckAll(bool bCheck, Dictionary<TreeNode, bool> pExceptions)
    {
        try
        {
            int i;
            bool bSavedEventsDisabled = m_bEventsDisabled;
            // Without this flag, each assignment would fire OnAfterCheck and cascade across the
            // nodes the loop is also setting. The previous value is restored afterwards, so a
            // caller that had events off keeps them off.
            m_bEventsDisabled = true;
            for (i = 0; i < this.Nodes.Count; i++)
            {
                CheckAll(bCheck, pExceptions, this.Nodes[i]);
            }
            m_bEventsDisabled = bSavedEventsDisabled;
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
    private void CheckedNodes(bool bChecked, List<TreeNode> aCheckedNodes, TreeNode pTreeNode)
    {
        try
        {
            // Nodes are collected depth-first, each parent before its children.
            if (pTreeNode.Checked == bChecked)
            {
                aCheckedNodes.Add(pTreeNode);
            }
            for (int i = 0; i < pTreeNode.Nodes.Count; i++)
            {
                CheckedNodes(bChecked, aCheckedNodes, pTreeNode.Nodes[i]);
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
    public List<TreeNode> CheckedNodes(bool bChecked)
    {
        try
        {
            List<TreeNode> aCheckedNodes = new List<TreeNode>();
            for (int i = 0; i < this.Nodes.Count; i++)
            {
                CheckedNodes(bChecked, aCheckedNodes, this.Nodes[i]);
            }
            // The list may be empty. The method returns null only when an exception was reported.
            return aCheckedNodes;
        }
        catch (Exception e)
        {
            string s = e.Message + "(" + e.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
        return null;
    }
    public void SaveScrollBarPosition()
    {
        try
        {
            try
            {
                // BeginUpdate holds redrawing while the position is read. EndUpdate is outside the
                // inner try, so it runs even if GetScrollPos throws.
                BeginUpdate();
                m_iSavedScrollBarPosition = Module1.GetScrollPos((int)this.Handle, Module1.SB_VERT);
            }
            catch (Exception e)
            {
                // Only the message is logged here, so a failed read is not reported by mail or
                // dialog.
                CDebug.Debug(e.Message);
            }
            // Also where user32 is missing (Mono): an update left open keeps the tree from drawing.
            EndUpdate();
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
    public void LoadScrollBarPosition()
    {
        try
        {
            // A negative saved value means no restore is done.
            if (m_iSavedScrollBarPosition >= 0)
            {
                try
                {
                    BeginUpdate();
                    // SetScrollPos moves only the scroll bar. The WM_VSCROLL message makes the
                    // tree scroll its content to match.
                    Module1.SetScrollPos(this.Handle, Module1.SB_VERT, m_iSavedScrollBarPosition, true);
                    // The position goes in the high word and the code in the low word. For
                    // position 12, wParam is 4 | (12 << 16) = 786436.
                    Message pScrollMessage = Message.Create(this.Handle, WM_VSCROLL, (IntPtr)(SB_THUMBPOSITION | (m_iSavedScrollBarPosition << 16)), IntPtr.Zero);
                    // DefWndProc sends the message to the default window procedure and not through
                    // this class's WndProc override.
                    DefWndProc(ref pScrollMessage);
                }
                catch (Exception e)
                {
                    CDebug.Debug(e.Message);
                }
                // This is paired with the BeginUpdate above, even when the inner block failed.
                EndUpdate();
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

    public void OnAfterCheck(object sender, TreeViewEventArgs e)
    {
        try
        {
            if (m_bEventsDisabled)
            {
                return;
            }
            if (m_bCheckParents)
            {
                TreeNode pNode = e.Node;
                // Setting the parent raises AfterCheck for it, which checks its own parent, so one
                // check climbs all the way to the root.
                if (pNode.Checked)
                {
                    if (pNode.Parent != null)
                    {
                        if (pNode.Parent.Checked != pNode.Checked)
                        {
                            pNode.Parent.Checked = pNode.Checked;
                        }
                    }
                    // A checked node is expanded so its children can be seen.
                    pNode.Expand();
                }
                else
                {
                    // Clearing each checked child raises AfterCheck for it, which clears its
                    // children, so one uncheck empties the whole subtree.
                    for (int i = 0; i < pNode.Nodes.Count; i ++)
                    {
                        if (pNode.Nodes[i].Checked)
                        {
                            pNode.Nodes[i].Checked = false;
                        }
                    }
                }
            }
            // This can act together with m_bCheckParents on the same event. Each child it changes
            // raises AfterCheck, so the state spreads through all descendants.
            if (m_bCheckChilds)
            {
                TreeNode pNode = e.Node;
                for (int i = 0; i < pNode.Nodes.Count; i ++)
                {
                    if (pNode.Nodes[i].Checked != pNode.Checked)
                    {
                        pNode.Nodes[i].Checked = pNode.Checked;
                    }
                }
                pNode.Expand();
            }
        }
        catch (Exception ex)
        {
            string s = ex.Message + "(" + ex.StackTrace + ")\n\nSTACK TRACE: \n" + System.Environment.StackTrace;
            CDebug.Debug(s);
            CDebug.Write(s);
            CDebug.SendMail("Debug report", s);
            CDebug.Show(s, CDebug.Error);
        }
    }

    protected override void WndProc(ref Message m)
    {
        try
        {
		    // With check boxes on, a double-click is swallowed: the result is zero and the base
		    // TreeView never receives it. Other messages pass through unchanged.
		    if (m.Msg == Module1.WM_LBUTTONDBLCLK && CheckBoxes)
		    {
			    m.Result = System.IntPtr.Zero;
		    }
		    else
		    {
			    base.WndProc(ref m);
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
}
