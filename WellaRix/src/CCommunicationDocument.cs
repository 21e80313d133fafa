/*
 * Builds an XML document that starts as an XML 1.0 utf-8 declaration followed by an empty Packet
 * root element, so callers add content under DocumentElement. If construction throws, the error
 * goes to CDebug and the document may be left with only part of that skeleton.
 */
using System;
using System.Reflection;

using System.Xml;


/// <summary>
/// This class represents a packet.
/// </summary>
[DefaultMember("Item")]
internal class CCommunicationDocument : XmlDocument, IDisposable
{
	public CCommunicationDocument() : base()
	{
		try
		{
			XmlDeclaration xmldecl;
			xmldecl = CreateXmlDeclaration("1.0","utf-8",null);
			// The declaration must be appended before the root element, because it has to come
			// first in the document.
			AppendChild(xmldecl);
			XmlElement pPacketElement = CreateElement("Packet");
			AppendChild(pPacketElement);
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

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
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
}
