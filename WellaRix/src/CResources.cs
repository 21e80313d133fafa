using System;
using System.IO;
using System.Reflection;
using System.Text;

/// <summary>
/// Program art (icons, images, sounds) stored in the executable. Each resource is a base64 text
/// named "&lt;file&gt;.b64" (e.g. "app.ico.b64"), embedded in m_sResourcesFile as a managed
/// resource of that name (all resources are of type RCDATA). GetBase64Resource returns the
/// decoded bytes as a stream.
/// </summary>
internal class CResources
{
	/// <summary>
	/// Executable that holds the resources (WellaRix.exe or --execfile).
	/// </summary>
	public static string m_sResourcesFile;

	private static string m_sLoadedFile;

	private static Assembly m_pAssembly;

	private static object m_pLock = new object();

	#region GetBase64Resource

	/// <summary>
	/// The resource sName of type sType ("RCDATA"), base64-decoded, as a stream positioned at 0.
	/// null when the file or the resource is missing or cannot be decoded.
	/// </summary>
	public static Stream GetBase64Resource(string sName, string sType)
	{
		try
		{
			if (sName == null || sName.Equals(""))
				return null;

			if (sType != null && !sType.Equals("") && !sType.Equals("RCDATA", StringComparison.OrdinalIgnoreCase))
			{
				CDebug.Debug("CResources::GetBase64Resource: Unsupported resource type " + sType + " (" + sName + ").");
				return null;
			}

			Assembly pAssembly = GetAssembly();

			if (pAssembly == null)
				return null;

			string sText;

			using (Stream pStream = pAssembly.GetManifestResourceStream(sName))
			{
				if (pStream == null)
				{
					CDebug.Debug("CResources::GetBase64Resource: Resource " + sName + " not found in " + m_sLoadedFile + ".");
					return null;
				}

				using (StreamReader pReader = new StreamReader(pStream, Encoding.ASCII))
				{
					sText = pReader.ReadToEnd();
				}
			}

			// Line breaks and blanks in the text are not part of the data.
			StringBuilder pData = new StringBuilder(sText.Length);

			foreach (char c in sText)
			{
				if (!char.IsWhiteSpace(c))
					pData.Append(c);
			}

			byte[] aData = Convert.FromBase64String(pData.ToString());

			return new MemoryStream(aData, 0, aData.Length, false, true);
		}
		catch (Exception e)
		{
			string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
		}
		return null;
	}

	#endregion

	#region Assembly

	/// <summary>
	/// The assembly of m_sResourcesFile: the running program when it is that file (or when no file
	/// is set), otherwise the file loaded once.
	/// </summary>
	private static Assembly GetAssembly()
	{
		lock (m_pLock)
		{
			string sFile = m_sResourcesFile;

			if (m_pAssembly != null && String.Equals(m_sLoadedFile, sFile))
				return m_pAssembly;

			Assembly pAssembly = Assembly.GetExecutingAssembly();

			if (sFile != null && !sFile.Equals(""))
			{
				string sPath = Path.GetFullPath(sFile);

				if (!File.Exists(sPath))
				{
					CDebug.Debug("CResources::GetAssembly: Resources file " + sPath + " does not exist.");
					return null;
				}

				string sOwn = pAssembly.Location;

				if (sOwn == null || sOwn.Equals("") || !String.Equals(Path.GetFullPath(sOwn), sPath, (Path.DirectorySeparatorChar == '\\') ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
					pAssembly = Assembly.LoadFile(sPath);
			}

			m_pAssembly = pAssembly;
			m_sLoadedFile = sFile;

			return m_pAssembly;
		}
	}

	#endregion
}
