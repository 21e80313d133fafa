/*
 * Shows a set of images in a dialog, with a thumbnail strip on the right and the current image on
 * the left. A caller fills m_aImages and the size limits on the single instance got from Instance
 * before the window loads. OnLoad then builds one clickable thumbnail panel per image and shows
 * the first image, and OnMouseDown switches the shown image. Reset runs at construction and again
 * when the window closes, so the list and limits must be filled anew before each showing. Escape
 * sets DialogResult to Abort.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

partial class CWndImageViewer : CWindow
{
    private const string m_sTranslationPrefix = "WndImageViewer_";

    /// <summary>
    /// Pairs a full image with its thumbnail. m_pThumbnail may be left null; OnLoad then makes a
    /// scaled copy and stores it back here, so it is built once per TImage.
    /// </summary>
    public class TImage
    {
        public Image m_pImage;
        public Image m_pThumbnail;
    }

    /// <summary>
    /// Set by the constructor of the first object built; Instance returns it and creates it on
    /// first use.
    /// </summary>
    public static CWndImageViewer m_pInstance;
    /// <summary>
    /// Filled by the caller between Reset and loading. OnLoad reads it in order, so index 0 is the
    /// image shown first, and OnMouseDown steps through it in this same order.
    /// </summary>
    public readonly List<TImage> m_aImages = new List<TImage>();

    /// <summary>
    /// Image area size. OnLoad adds the 100px thumbnail column and the 30px status row to these to
    /// size the window. Images are drawn centered at their own size and are not scaled to these
    /// limits.
    /// </summary>
    public int m_iMaxImageWidth;
    public int m_iMaxImageHeight;
    /// <summary>
    /// Bounds for the thumbnails OnLoad makes; a thumbnail the caller supplies is used as it is.
    /// </summary>
    public int m_iMaxThumbnailWidth;
    public int m_iMaxThumbnailHeight;
    public string m_sTitle;

    public CPanel m_pLayout;
    /// <summary>
    /// The pImage cell. Its panel's BackgroundImage is the image being shown, and OnMouseDown finds
    /// the current position by comparing it by reference with the images in m_aImages.
    /// </summary>
    public CPanel.Element m_pTarget;
    public ArrayList m_aShortcuts;
    public FlowLayoutPanel m_pThumbnails;
    /// <summary>
    /// Maps each thumbnail Panel to its TImage. OnMouseDown uses a miss in this map to tell a click
    /// on the main image from a click on a thumbnail.
    /// </summary>
    public Hashtable m_pThumbnailsPanels;

    public CWndImageViewer()
    {
        bool bSuccess = false;

        try
        {
            // Only the first object built sets itself up; any later one returns here without
            // layout or handlers, so callers go through Instance.
            if (CWndImageViewer.m_pInstance != null)
            {
                bSuccess = true;
                return;
            }

            CWndImageViewer.m_pInstance = this;

            Load += OnLoad;
            Shown += OnShown;
            KeyDown += OnKeyDown;
            Closing += OnClosing;

            m_pLayout = new CPanel();
            // Two cells side by side: the image cell takes the remaining width and the thumbnail
            // cell is fixed at 100px. The 30px status row below holds the shortcut buttons. The
            // window size set in OnLoad relies on these 100px and 30px values.
            m_pLayout.Initialize
            (
                "<table cellpadding=\"0\" cellspacing=\"0\">" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\" style=\"padding: 0px\" id=\"pImage\"></td>" +
                        "<td width=\"100px\" style=\"padding: 0px; border-left: 1px solid #808080;\" bgcolor=\"#E0E0E0\" id=\"pThumbnails\"></td>" +
                    "</tr>" +
                    "<tr height=\"30px\" id=\"pStatus\">" +
                        "<td width=\"*\" bgcolor=\"#808080\" style=\"padding: 2px\">" +
                            "<table bgcolor=\"#808080\">" +
                                "<tr height=\"*\">" +
                                    "<td width=\"*\" style=\"padding-left: 5px; padding-right: 5px; font-size: 15px;\" id=\"pShortcuts\"></td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                    "</tr>" +
                "</table>"
            );
            Controls.Add(m_pLayout);

            // Thumbnails
            m_pThumbnails = new FlowLayoutPanel();
            m_pThumbnails.Dock = DockStyle.Fill;
            m_pLayout["pThumbnails"].Controls.Add(m_pThumbnails);
            m_pThumbnailsPanels = new Hashtable();

            // Image
            m_pTarget = m_pLayout["pImage"];
            m_pTarget.m_pPanel.BackgroundImageLayout = ImageLayout.Center;
            // The main image panel and every thumbnail panel share OnMouseDown.
            m_pTarget.m_pPanel.MouseDown += OnMouseDown;

            // Shortcuts
            CPanel pShortcuts = new CPanel();
            pShortcuts.Initialize
            (
                "<table bgcolor=\"#808080\">" +
                    "<tr height=\"*\">" +
                        "<td width=\"*\" id=\"pShortcutsLeft\"></td>" +
                        "<td width=\"200px\" id=\"pShortcutsRight\"></td>" +
                    "</tr>" +
                "</table>"
            );
            m_pLayout["pShortcuts"].Controls.Add(pShortcuts);

            // Define all shortcuts
            {
                m_aShortcuts = new ArrayList();

                {
                    // Left
                    FlowLayoutPanel pDesign = new FlowLayoutPanel();
                    pDesign.Dock = DockStyle.Fill;
                    pShortcuts["pShortcutsLeft"].Controls.Add(pDesign);

                    // The Escape key itself is handled in OnKeyDown, which sets DialogResult.
                    m_aShortcuts.Add(AddShortcutButton(pDesign, Keys.Escape, CTranslator.Translate(m_sTranslationPrefix + "5297601B", "zapri")));
                }

                {
                    // Right
                    FlowLayoutPanel pDesign = new FlowLayoutPanel();
                    pDesign.Dock = DockStyle.Fill;
                    pDesign.FlowDirection = FlowDirection.RightToLeft;
                    pShortcuts["pShortcutsRight"].Controls.Add(pDesign);
                }
            }

            // Sets the default limits and title and empties the list before any caller fills them.
            Reset();
            bSuccess = true;
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);

            bSuccess = true;
        }
        finally
        {
            if (!bSuccess)
                Dispose(true);
        }
    }
    private void Cleanup()
    {
        try
        {
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public static CWndImageViewer Instance
    {
        get
        {
            try
            {
                if (m_pInstance == null)
                    m_pInstance = new CWndImageViewer();
            }
            catch (Exception pException)
            {
                string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

                CDebug.Debug(sException);
                CDebug.Write(sException);
                CDebug.SendMail("Debug report", sException);
                CDebug.Show(sException, CDebug.Error);
            }

            return m_pInstance;
        }
    }

    /// <summary>
    /// Puts back the defaults (a 600x400 image area, 100x100 thumbnails, the translated title) and
    /// empties m_aImages. It is called from the constructor and from OnClosing, so settings made
    /// for one showing never carry over to the next.
    /// </summary>
    public void Reset()
    {
        try
        {
            m_iMaxImageWidth = 600;
            m_iMaxImageHeight = 400;

            m_iMaxThumbnailWidth = 100;
            m_iMaxThumbnailHeight = 100;

            m_sTitle = CTranslator.Translate(m_sTranslationPrefix + "52975F1D", "Slike");

            m_aImages.Clear();
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void OnKeyDown(object pSender, KeyEventArgs pArgs)
    {
        try
        {
            switch (pArgs.KeyCode)
            {
                case Keys.Escape:
                    // On a window shown modally, setting DialogResult closes it, which runs
                    // OnClosing and so Reset.
                    DialogResult = DialogResult.Abort;
                    pArgs.Handled = true;
                    break;
            }
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    /// <summary>
    /// Shows the images: the title, one thumbnail panel per image (made from the image where the
    /// caller gave none), the image area at the size limits, and the first image.
    /// </summary>
    public void OnLoad(object pSender, EventArgs pArgs)
    {
        try
        {
            Text = m_sTitle;

            // Clearing both the controls and the map first lets OnLoad run again for each showing
            // without stacking old thumbnails.
            m_pThumbnails.Controls.Clear();
            m_pThumbnailsPanels.Clear();

            foreach (TImage pImage in m_aImages)
            {
                if (pImage.m_pThumbnail == null)
                {
                    // Scales to fit both limits without enlarging. A 400x200 image with 100x100
                    // limits gives min(0.25, 0.5) = 0.25, so 100x50. A 50x40 image gives ratios 2
                    // and 2.5, which are capped at 1, so it stays 50x40.
                    double dScale = Math.Min(1.0, Math.Min((double)m_iMaxThumbnailWidth / pImage.m_pImage.Width, (double)m_iMaxThumbnailHeight / pImage.m_pImage.Height));
                    // Math.Max keeps each side at least 1 pixel: a 1000x2 image scales by 0.1 to
                    // 100x0.2, whose height would otherwise truncate to 0.
                    pImage.m_pThumbnail = new Bitmap(pImage.m_pImage, Math.Max(1, (int)(pImage.m_pImage.Width * dScale)), Math.Max(1, (int)(pImage.m_pImage.Height * dScale)));
                }

                Panel pPanel = new Panel();
                pPanel.Size = pImage.m_pThumbnail.Size;
                pPanel.BackgroundImage = pImage.m_pThumbnail;
                pPanel.BackgroundImageLayout = ImageLayout.Center;
                pPanel.Cursor = Cursors.Hand;
                pPanel.MouseDown += OnMouseDown;
                m_pThumbnails.Controls.Add(pPanel);
                // The panel itself is the key, because OnMouseDown receives it as pSender.
                m_pThumbnailsPanels[pPanel] = pImage;
            }

            // Adds the fixed 100px thumbnail column and the 30px status row, so the defaults give
            // a 700x430 client area.
            ClientSize = new Size(m_iMaxImageWidth + 100, m_iMaxImageHeight + 30);

            // An empty list leaves the image area blank.
            m_pTarget.m_pPanel.BackgroundImage = m_aImages.Count > 0 ? m_aImages[0].m_pImage : null;
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    /// <summary>
    /// A thumbnail shows its image; on the image itself the left button shows the next image and
    /// the right button the previous one.
    /// </summary>
    public void OnMouseDown(object pSender, MouseEventArgs pArgs)
    {
        try
        {
            // A click on the main image's panel finds no entry here and falls through to stepping.
            TImage pImage = m_pThumbnailsPanels[pSender] as TImage;

            // The Count check keeps the modulo below from dividing by zero.
            if (pImage == null && m_aImages.Count > 0)
            {
                // FindIndex matches by reference. It gives -1 when the shown image is not in the
                // list, for example when none is shown, so a left click then moves to index 0.
                int iIndex = m_aImages.FindIndex(delegate(TImage pOther) { return pOther.m_pImage == m_pTarget.m_pPanel.BackgroundImage; });

                iIndex += pArgs.Button == MouseButtons.Right ? -1 : 1;
                // Adding Count before the modulo wraps both ways. With 3 images, a right click on
                // index 0 gives -1 and (-1 + 3) % 3 = 2, the last image; a left click on index 2
                // gives 3 % 3 = 0.
                pImage = m_aImages[(iIndex + m_aImages.Count) % m_aImages.Count];
            }

            if (pImage != null)
                m_pTarget.m_pPanel.BackgroundImage = pImage.m_pImage;
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    public void OnShown(object pSender, EventArgs pArgs)
    {
        try
        {
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }
    public void OnClosing(object pSender, CancelEventArgs pArgs)
    {
        try
        {
            // Empties the list and restores the defaults as the window closes, so the next caller
            // starts from the defaults.
            Reset();
        }
        catch (Exception pException)
        {
            string sException = pException.Message + "(" + pException.StackTrace + ")\n\nSTACK TRACE: \n" + Environment.StackTrace;

            CDebug.Debug(sException);
            CDebug.Write(sException);
            CDebug.SendMail("Debug report", sException);
            CDebug.Show(sException, CDebug.Error);
        }
    }

    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
    {
        if (bDisposing)
        {
            try
            {
                Cleanup();
            }
            finally
            {
                // base.Dispose sits in finally so the base class is released even if Cleanup
                // throws.
                base.Dispose(true);
            }
        }
        else
        {
            base.Dispose(false);
        }
    }
}
