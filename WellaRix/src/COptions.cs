/*
 * Keeps the program's options as one static XML document that is read from and written to the path
 * in m_sOptionsFile, so that path must be set before either call. Loading falls back to a leftover
 * ".temp" copy when the main file is missing, and otherwise starts an empty document. Saving
 * writes a ".temp" copy first, reloads it to check it parses, and only then copies it over the
 * main file.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.IO;

using System.Text;


class COptions {
  
  static public  XmlDocument Options { get { return m_pOptions; } set { m_pOptions=value; }}


	/// <summary>
	/// Returns true whenever it returns at all. It throws only when the main file exists but cannot
	/// be loaded, and on return Options is never null.
	/// </summary>
	static public bool LoadOptions(){
	    m_pOptions=null;
        XmlNode _node;

        try
        {
            // Load xml file.
            if (File.Exists(m_sOptionsFile))
            {
                m_pOptions = new XmlDocument();
                m_pOptions.Load(m_sOptionsFile);
            }

        }
        catch (Exception x)
        {
            m_pOptions = null;

            throw new Exception("Error loading options file " + m_sOptionsFile + ". [" + x.Message + "]");
        }

        // Restore from temp file.
        try
        {
            // A temp file is used only when the main file is absent, as SaveOptions leaves it if
            // stopped before the copy. It is written back to the main path and then removed.
            if (m_pOptions == null && !File.Exists(m_sOptionsFile) && File.Exists(m_sOptionsFile + ".temp"))
            {
                m_pOptions = new XmlDocument();
                m_pOptions.Load(m_sOptionsFile + ".temp");

                m_pOptions.Save(m_sOptionsFile);
                File.Delete(m_sOptionsFile + ".temp");
            }
        }
        catch (Exception)
        {
            // An unreadable temp file is deleted, and the defaults below are used instead.
            m_pOptions = null;

            try
            {
                File.Delete(m_sOptionsFile + ".temp");
            }
            catch (Exception)
            {
            }
        }

        // The default document holds just an XML declaration and an empty Options root element.
        if (m_pOptions == null)
        {
            // Load initial setup
            m_pOptions = new XmlDocument();
            _node = m_pOptions.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            m_pOptions.AppendChild(_node);
            m_pOptions.AppendChild(m_pOptions.CreateElement("Options"));
        }

        return true;
	}

    /// <summary>
    /// Needs m_pOptions to be non-null, so LoadOptions must run first. Returns false only when
    /// writing the temp file or copying it fails.
    /// </summary>
    static public bool SaveOptions()
    {
        XmlDocument OldFile = null;

        // Check if options changed.
        try
        {
            OldFile = new XmlDocument();
            OldFile.Load(m_sOptionsFile);
        }
        catch (Exception)
        {
            OldFile = null;
        }
        // A missing or unparsable old file counts as changed, so the save goes ahead.
        if (OldFile != null && OldFile.InnerXml == m_pOptions.InnerXml)
        {
            return true;
        }

        try
        {
            // Save options to temp file.
            TextWriter tsw = new StreamWriter(m_sOptionsFile + ".temp", false, System.Text.Encoding.UTF8);
            m_pOptions.Save(tsw);
            tsw.Close();
        }
        catch (Exception x)
        {
            CDebug.Show("Error saving options." + " [" + x.Message + "]", CDebug.Error);
            return false;
        }


        // Check if temp file is corrupted.
        XmlDocument newFile;
        try
        {
            newFile = new XmlDocument();
            newFile.Load(m_sOptionsFile + ".temp");
        }
        catch (Exception)
        {
            newFile = null;
        }
        // If the temp file does not parse, the main file is left as it was and the method still
        // returns true.
        if (newFile != null)
        {
            if (OldFile == null || OldFile.InnerXml != newFile.InnerXml)
            {
                try
                {
                    System.IO.File.Copy(m_sOptionsFile + ".temp", m_sOptionsFile, true);
                }
                catch (Exception x)
                {
                    CDebug.Show("Error saving options. " + " [" + x.Message + "]", CDebug.Error);
                    return false;
                }
            }
        }

        try
        {
            System.IO.File.Delete(m_sOptionsFile + ".temp");
        }
        catch (Exception)
        {
        }
       
        return true;
    }

    /// <summary>
    /// How the cash drawer is opened (Options/CashDrawer@iType, set on the cash drawer page).
    /// </summary>
    public enum CashDrawerType
    {
        Disabled = 0,
        Cashier = 1,
        Specific = 2,
        External = 3
    }

    static public System.Xml.XmlDocument m_pOptions;
    /// <summary>
    /// The temp copy always lives at this path plus ".temp".
    /// </summary>
    static public string m_sOptionsFile;
}
