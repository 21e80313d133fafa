using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

/// <summary>
/// Translation of the user interface. The source texts in the code are Slovenian and are passed
/// as the default of every Translate call; they are shown as they are unless a translation for
/// the current language is loaded.
///
/// Translations file (m_pTranslations):
///   &lt;Translations&gt;
///     &lt;WellaRix&gt;                                   one element per namespace (m_sNamespace)
///       &lt;WndLogin_4A2F6184 EN="Login" DE="Anmeldung"/&gt;  element name = key, attribute name = language
///     &lt;/WellaRix&gt;
///   &lt;/Translations&gt;
/// Language codes are compared without regard to case (the readers upper-case them).
/// </summary>
internal class CTranslator
{
	/// <summary>
	/// The translations document; an empty &lt;Translations/&gt; until Load is called.
	/// </summary>
	public static XmlDocument m_pTranslations = CreateEmpty();

	/// <summary>
	/// Namespace element of this program in m_pTranslations.
	/// </summary>
	public static string m_sNamespace = "WellaRix";

	/// <summary>
	/// Current language code, upper case (e.g. "SL", "EN"); null means the source texts.
	/// </summary>
	public static string m_sLanguage = null;

	/// <summary>
	/// Language of the source texts in the code.
	/// </summary>
	public static string m_sSourceLanguage = "SL";

	/// <summary>
	/// Accept-Language value for HTTP requests: the current language, then the source language.
	/// </summary>
	public static string m_aLanguages = "sl";

	/// <summary>
	/// Font family used by Font(); the system default font unless set.
	/// </summary>
	public static string m_sFontFamily = null;

	// key -> translation in m_sLanguage; rebuilt by Load and SetLanguage.
	private static Dictionary<string, string> m_pCache = new Dictionary<string, string>();

	private static object m_pLock = new object();

	#region Initialize

	/// <summary>
	/// Loads the translations file (when it exists) and sets the current language.
	/// </summary>
	public static bool Initialize(string sFile, string sLanguage)
	{
		bool bResult = Load(sFile);

		SetLanguage(sLanguage);

		return bResult;
	}

	private static XmlDocument CreateEmpty()
	{
		XmlDocument pDocument = new XmlDocument();
		pDocument.AppendChild(pDocument.CreateElement("Translations"));
		return pDocument;
	}

	/// <summary>
	/// Loads a translations file into m_pTranslations. A missing file leaves an empty
	/// &lt;Translations/&gt; and returns true; a file that cannot be read or has another root
	/// leaves an empty document and returns false.
	/// </summary>
	public static bool Load(string sFile)
	{
		try
		{
			if (sFile == null || sFile.Equals("") || !File.Exists(sFile))
			{
				lock (m_pLock)
				{
					m_pTranslations = CreateEmpty();
					Rebuild();
				}
				return true;
			}

			XmlDocument pDocument = new XmlDocument();
			pDocument.XmlResolver = null;
			pDocument.Load(sFile);

			return Load(pDocument);
		}
		catch (Exception e)
		{
			string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
		}

		lock (m_pLock)
		{
			m_pTranslations = CreateEmpty();
			Rebuild();
		}
		return false;
	}

	/// <summary>
	/// Uses pDocument (root Translations) as m_pTranslations.
	/// </summary>
	public static bool Load(XmlDocument pDocument)
	{
		try
		{
			if (pDocument == null || pDocument["Translations"] == null)
			{
				CDebug.Debug("CTranslator::Load: the document has no Translations element.");
				return false;
			}

			lock (m_pLock)
			{
				m_pTranslations = pDocument;
				Rebuild();
			}
			return true;
		}
		catch (Exception e)
		{
			string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
		}
		return false;
	}

	/// <summary>
	/// Sets the current language (any case; null or "" means the source texts) and the
	/// Accept-Language value.
	/// </summary>
	public static void SetLanguage(string sLanguage)
	{
		try
		{
			lock (m_pLock)
			{
				m_sLanguage = (sLanguage == null || sLanguage.Trim().Equals("")) ? null : sLanguage.Trim().ToUpper();

				string sSource = m_sSourceLanguage.ToLower();

				if (m_sLanguage == null || m_sLanguage.ToLower().Equals(sSource))
					m_aLanguages = sSource;
				else
					m_aLanguages = m_sLanguage.ToLower() + ", " + sSource + ";q=0.5";

				Rebuild();
			}
		}
		catch (Exception e)
		{
			string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
		}
	}

	/// <summary>
	/// Fills the cache with the translations of m_sLanguage: first from the m_sNamespace element,
	/// then from the other namespaces for keys not found there (libraries keep their own).
	/// </summary>
	private static void Rebuild()
	{
		Dictionary<string, string> pCache = new Dictionary<string, string>();

		if (m_sLanguage != null && m_pTranslations != null && m_pTranslations["Translations"] != null)
		{
			XmlElement pRoot = m_pTranslations["Translations"];

			for (int iPass = 0; iPass < 2; iPass++)
			{
				for (XmlElement pNamespace = pRoot.FirstChild as XmlElement; pNamespace != null; pNamespace = NextElement(pNamespace))
				{
					bool bOwn = pNamespace.Name == m_sNamespace;

					if ((iPass == 0) != bOwn)
						continue;

					for (XmlElement pEntry = pNamespace.FirstChild as XmlElement; pEntry != null; pEntry = NextElement(pEntry))
					{
						if (pCache.ContainsKey(pEntry.Name))
							continue;

						for (int i = 0; i < pEntry.Attributes.Count; i++)
						{
							if (pEntry.Attributes[i].Name.ToUpper() == m_sLanguage)
							{
								if (!pEntry.Attributes[i].Value.Equals(""))
									pCache[pEntry.Name] = pEntry.Attributes[i].Value;
								break;
							}
						}
					}
				}
			}
		}

		m_pCache = pCache;
	}

	private static XmlElement NextElement(XmlNode pNode)
	{
		XmlNode pNext = pNode.NextSibling;

		while (pNext != null && !(pNext is XmlElement))
			pNext = pNext.NextSibling;

		return pNext as XmlElement;
	}

	#endregion

	#region Translate

	/// <summary>
	/// The translation of sKey in the current language, or sDefault when there is none.
	/// </summary>
	public static string Translate(string sKey, string sDefault)
	{
		try
		{
			if (sKey == null)
				return sDefault;

			string sValue;

			if (m_pCache.TryGetValue(sKey, out sValue))
				return sValue;
		}
		catch (Exception e)
		{
			string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
		}
		return sDefault;
	}

	/// <summary>
	/// Gives a menu item (and its drop-down items) the font of the current language.
	/// </summary>
	public static void Translate(ToolStripItem pItem)
	{
		try
		{
			if (pItem == null)
				return;

			pItem.Font = Font(pItem.Font != null ? pItem.Font.SizeInPoints : DefaultFontSize());

			ToolStripDropDownItem pDropDown = pItem as ToolStripDropDownItem;

			if (pDropDown != null && pDropDown.HasDropDownItems)
			{
				foreach (ToolStripItem pChild in pDropDown.DropDownItems)
					Translate(pChild);
			}
		}
		catch (Exception e)
		{
			string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
		}
	}

	#endregion

	#region Font

	/// <summary>
	/// Default font size of the user interface, in points.
	/// </summary>
	public static float DefaultFontSize()
	{
		try
		{
			return Control.DefaultFont.SizeInPoints;
		}
		catch (Exception e)
		{
			string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
		}
		return 8.25f;
	}

	/// <summary>
	/// The user-interface font (m_sFontFamily or the system default) at iSize points.
	/// </summary>
	public static Font Font(float iSize)
	{
		try
		{
			if (iSize <= 0)
				iSize = DefaultFontSize();

			if (m_sFontFamily != null && !m_sFontFamily.Equals(""))
				return new Font(m_sFontFamily, iSize, FontStyle.Regular, GraphicsUnit.Point);

			return new Font(Control.DefaultFont.FontFamily, iSize, FontStyle.Regular, GraphicsUnit.Point);
		}
		catch (Exception e)
		{
			string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
		}
		return Control.DefaultFont;
	}

	#endregion
}
