global using Module = Module1;
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Xml;
using System.Diagnostics;

/// <summary>
/// Customer display of the client, configured by one Options/Displays/Display element:
///   serial port (sPortName "COMn", or a device path): written directly through a serial port with the node's iBaudRate,
///   iDataBits, iParity, iHandshake and iStopBits (System.IO.Ports enum numbers);
///   USB (sPortName "USB"): through TSDisplay.exe (sTSDisplay), started with --portname, --type
///   (iType 1 PosiflexPD, 2 PartnerCD7220) and --driver (sDriver); the content goes into the file
///   TSDisplay.send beside it (first byte 0 = show, 1 = stop).
/// Display composes iHeight lines of iWidth characters: left text, right text aligned right.
/// </summary>
internal partial class CDisplay
{
	/// <summary>
	/// Clears the screen and homes the cursor (CLR) before each content.
	/// </summary>
	public const byte CLEAR = 0x0C;

	public string m_sPortName = null;
	public int m_iWidth = 20;
	public int m_iHeight = 2;

	private string m_sTSDisplay = null;
	private string m_sExchangeFile = null;
	private Process m_pProcess = null;
	private Encoding m_pEncoding = null;

	/// <summary>
	/// Opens the display of pNode; false with m_sLastError when it cannot be opened.
	/// </summary>
	public bool Initialize(XmlElement pNode)
	{
		try
		{
			m_sPortName = CXml.XmlToObj(typeof(string), pNode.GetAttribute("sPortName")) as string;
			object pWidth = CXml.XmlToObj(typeof(int), pNode.GetAttribute("iWidth"));
			object pHeight = CXml.XmlToObj(typeof(int), pNode.GetAttribute("iHeight"));
			if (pWidth is int && (int)pWidth >= 10 && (int)pWidth <= 100)
				m_iWidth = (int)pWidth;
			if (pHeight is int && (int)pHeight >= 1 && (int)pHeight <= 4)
				m_iHeight = (int)pHeight;
			try
			{
				m_pEncoding = Encoding.GetEncoding(1250);
			}
			catch (Exception)
			{
				m_pEncoding = Encoding.ASCII;
			}

			if (m_sPortName == null || m_sPortName.Equals(""))
			{
				m_sLastError = "CDisplay::Initialize: No port.";
				return false;
			}

			if (m_sPortName.StartsWith("USB"))
			{
				m_sTSDisplay = CXml.XmlToObj(typeof(string), pNode.GetAttribute("sTSDisplay")) as string;
				if (m_sTSDisplay == null || m_sTSDisplay.Equals(""))
				{
					m_sLastError = "CDisplay::Initialize: A USB display is driven through TSDisplay.exe, which is not enabled for " + m_sPortName + ".";
					return false;
				}
				if (!File.Exists(m_sTSDisplay))
				{
					m_sLastError = "CDisplay::Initialize: " + m_sTSDisplay + " does not exist.";
					return false;
				}
				object pType = CXml.XmlToObj(typeof(int), pNode.GetAttribute("iType"));
				Type eType = pType is int ? (Type)(int)pType : Type.Unknown;
				if (eType != Type.PosiflexPD && eType != Type.PartnerCD7220)
				{
					m_sLastError = "CDisplay::Initialize: Unknown display type.";
					return false;
				}
				string sDriver = CXml.XmlToObj(typeof(string), pNode.GetAttribute("sDriver")) as string;

				m_sExchangeFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(m_sTSDisplay)), "TSDisplay.send");
				try
				{
					if (File.Exists(m_sExchangeFile))
						File.Delete(m_sExchangeFile);
				}
				catch (Exception)
				{
				}

				string sArguments = "--portname=" + m_sPortName + " --type=" + eType.ToString();
				if (sDriver != null && !sDriver.Equals(""))
					sArguments += " --driver=\"" + sDriver + "\"";
				ProcessStartInfo pStartInfo = new ProcessStartInfo();
				pStartInfo.UseShellExecute = false;
				pStartInfo.CreateNoWindow = true;
				pStartInfo.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(m_sTSDisplay));
				if (CSystem.Target == CSystem.OS.Mono || Environment.OSVersion.Platform == PlatformID.Unix)
				{
					pStartInfo.FileName = "mono";
					pStartInfo.Arguments = "\"" + m_sTSDisplay + "\" " + sArguments;
				}
				else
				{
					pStartInfo.FileName = m_sTSDisplay;
					pStartInfo.Arguments = sArguments;
				}
				m_pProcess = Process.Start(pStartInfo);
				return true;
			}

			// Any other port (COMn, or a device path under Mono) is a serial port //
			{
				if (!Initialize(m_sPortName, Type.PartnerCD7220, null, m_iWidth, m_iHeight))
					return false;
				object pValue = CXml.XmlToObj(typeof(int), pNode.GetAttribute("iBaudRate"));
				m_pSerialPort.BaudRate = pValue is int && (int)pValue > 0 ? (int)pValue : 9600;
				pValue = CXml.XmlToObj(typeof(int), pNode.GetAttribute("iDataBits"));
				m_pSerialPort.DataBits = pValue is int && (int)pValue >= 5 && (int)pValue <= 8 ? (int)pValue : 8;
				pValue = CXml.XmlToObj(typeof(int), pNode.GetAttribute("iParity"));
				m_pSerialPort.Parity = pValue is int ? (Parity)(int)pValue : Parity.None;
				pValue = CXml.XmlToObj(typeof(int), pNode.GetAttribute("iHandshake"));
				m_pSerialPort.Handshake = pValue is int ? (Handshake)(int)pValue : Handshake.None;
				pValue = CXml.XmlToObj(typeof(int), pNode.GetAttribute("iStopBits"));
				m_pSerialPort.StopBits = pValue is int && (int)pValue > 0 ? (StopBits)(int)pValue : StopBits.One;
				return true;
			}

		}
		catch (Exception e)
		{
			m_sLastError = "CDisplay::Initialize: Unable to open display on " + m_sPortName + ". [" + e.Message + "]";
			CDebug.Debug(m_sLastError);
			Die();
		}
		return false;
	}

	/// <summary>
	/// Shows the four texts: top line left and right, bottom line left and right (null = none).
	/// </summary>
	public bool Display(string sTopLeft, string sTopRight, string sBottomLeft, string sBottomRight)
	{
		try
		{
			StringBuilder pContent = new StringBuilder();
			for (int iLine = 0; iLine < m_iHeight; iLine++)
			{
				if (iLine == 0)
					pContent.Append(ComposeLine(sTopLeft, sTopRight));
				else if (iLine == m_iHeight - 1)
					pContent.Append(ComposeLine(sBottomLeft, sBottomRight));
				else
					pContent.Append(new string(' ', m_iWidth));
			}
			byte[] aText = m_pEncoding.GetBytes(pContent.ToString());
			byte[] aContent = new byte[aText.Length + 1];
			aContent[0] = CLEAR;
			Array.Copy(aText, 0, aContent, 1, aText.Length);
			return Send(aContent);
		}
		catch (Exception e)
		{
			m_sLastError = "CDisplay::Display: " + e.Message;
			CDebug.Debug(m_sLastError);
		}
		return false;
	}

	/// <summary>
	/// Sends aContent to the display as it is (its character codes and escape sequences): on the
	/// port, or through TSDisplay.exe for USB.
	/// </summary>
	public bool Send(byte[] aContent)
	{
		try
		{
			if (m_sExchangeFile == null)
				return Display(aContent);
			if (m_pProcess != null && m_pProcess.HasExited)
			{
				m_sLastError = "CDisplay::Display: TSDisplay.exe has ended (exit code " + m_pProcess.ExitCode + ").";
				return false;
			}
			byte[] aFile = new byte[aContent.Length + 1];
			aFile[0] = 0;
			Array.Copy(aContent, 0, aFile, 1, aContent.Length);
			WriteExchangeFile(aFile);
			return true;
		}
		catch (Exception e)
		{
			m_sLastError = "CDisplay::Display: " + e.Message;
			CDebug.Debug(m_sLastError);
		}
		return false;
	}

	/// <summary>
	/// One line of m_iWidth characters: the right text wins the space it needs, the left text is
	/// cut to what remains.
	/// </summary>
	private string ComposeLine(string sLeft, string sRight)
	{
		if (sLeft == null)
			sLeft = "";
		if (sRight == null)
			sRight = "";
		sLeft = sLeft.Replace("\r", " ").Replace("\n", " ");
		sRight = sRight.Replace("\r", " ").Replace("\n", " ");
		if (sRight.Length > m_iWidth)
			sRight = sRight.Substring(0, m_iWidth);
		int iLeftWidth = m_iWidth - sRight.Length;
		if (sLeft.Length > iLeftWidth)
			sLeft = sLeft.Substring(0, iLeftWidth);
		return sLeft.PadRight(iLeftWidth) + sRight;
	}

	/// <summary>
	/// Written to a temporary file and renamed, so TSDisplay never reads a half-written file.
	/// </summary>
	private void WriteExchangeFile(byte[] aFile)
	{
		string sTemp = m_sExchangeFile + ".tmp";
		File.WriteAllBytes(sTemp, aFile);
		if (File.Exists(m_sExchangeFile))
			File.Delete(m_sExchangeFile);
		File.Move(sTemp, m_sExchangeFile);
	}

	partial void OnDie()
	{
		if (m_sExchangeFile != null)
		{
			if (m_pProcess != null && !m_pProcess.HasExited)
			{
				WriteExchangeFile(new byte[] { 1 });
				if (!m_pProcess.WaitForExit(3000))
					m_pProcess.Kill();
			}
			m_pProcess = null;
			m_sExchangeFile = null;
		}
	}
}
