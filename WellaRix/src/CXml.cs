using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Globalization;

/// <summary>
/// Encoding of values in XML attributes (packets, options, layouts). One value is always one
/// attribute string:
///   null / DBNull        ""
///   string               the string as it is (so ObjToXml(ObjToXml(s)) == ObjToXml(s))
///   bool                 "true" / "false"
///   integers, decimal    invariant culture, e.g. "-12", "1234.50"
///   float, double        invariant culture, round-trip form ("R")
///   DateTime             "yyyy-MM-ddTHH:mm:ss"
///   byte[]               base64
///   enum                 its integer value
///   Guid                 "D" form
///   anything else        Convert.ToString in the invariant culture
/// XmlToObj reads the same forms back. An empty value of a non-string type, or a value that does
/// not parse, gives null (never an exception), so callers can test with "is".
/// </summary>
internal class CXml
{
	public const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";

	#region ObjToXml

	public static string ObjToXml(object pObject)
	{
		try
		{
			if (pObject == null || pObject is DBNull)
				return "";

			if (pObject is string)
				return pObject as string;

			if (pObject is bool)
				return ((bool)pObject) ? "true" : "false";

			if (pObject is DateTime)
				return ((DateTime)pObject).ToString(DateTimeFormat, CultureInfo.InvariantCulture);

			if (pObject is byte[])
				return Convert.ToBase64String(pObject as byte[]);

			if (pObject is Enum)
				return Convert.ToInt64(pObject, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

			if (pObject is double)
				return ((double)pObject).ToString("R", CultureInfo.InvariantCulture);

			if (pObject is float)
				return ((float)pObject).ToString("R", CultureInfo.InvariantCulture);

			if (pObject is Guid)
				return ((Guid)pObject).ToString("D");

			if (pObject is IFormattable)
				return (pObject as IFormattable).ToString(null, CultureInfo.InvariantCulture);

			return Convert.ToString(pObject, CultureInfo.InvariantCulture);
		}
		catch (Exception e)
		{
			string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
		}
		return "";
	}

	#endregion

	#region XmlToObj

	/// <summary>
	/// Reads a value written by ObjToXml back as pType. A string stays as it is ("" stays "",
	/// null stays null). For every other type "" or null gives null, and so does a value that
	/// does not parse as pType. Nullable types are read as their underlying type.
	/// </summary>
	public static object XmlToObj(Type pType, string sValue)
	{
		try
		{
			if (sValue == null)
				return null;

			if (pType == null || pType == typeof(string) || pType == typeof(object))
				return sValue;

			Type pUnderlying = Nullable.GetUnderlyingType(pType);
			if (pUnderlying != null)
				pType = pUnderlying;

			if (sValue.Equals(""))
				return null;

			if (pType == typeof(byte[]))
			{
				try
				{
					return Convert.FromBase64String(sValue);
				}
				catch (FormatException)
				{
					return null;
				}
			}

			if (pType == typeof(bool))
			{
				string sBool = sValue.Trim();
				if (sBool.Equals("true", StringComparison.OrdinalIgnoreCase) || sBool.Equals("1"))
					return true;
				if (sBool.Equals("false", StringComparison.OrdinalIgnoreCase) || sBool.Equals("0"))
					return false;
				return null;
			}

			if (pType == typeof(DateTime))
			{
				DateTime pDateTime;
				if (DateTime.TryParseExact(sValue.Trim(), DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out pDateTime))
					return pDateTime;
				// Values with fractions of a second, a time zone or a date only.
				if (DateTime.TryParse(sValue.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out pDateTime))
					return pDateTime;
				return null;
			}

			if (pType == typeof(Guid))
			{
				Guid pGuid;
				if (Guid.TryParse(sValue.Trim(), out pGuid))
					return pGuid;
				return null;
			}

			if (pType.IsEnum)
			{
				long iEnum;
				if (long.TryParse(sValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out iEnum))
					return Enum.ToObject(pType, iEnum);
				try
				{
					return Enum.Parse(pType, sValue.Trim(), true);
				}
				catch (ArgumentException)
				{
					return null;
				}
			}

			if (pType == typeof(decimal))
			{
				decimal iDecimal;
				if (decimal.TryParse(sValue.Trim(), NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out iDecimal))
					return iDecimal;
				return null;
			}

			if (pType == typeof(double))
			{
				double iDouble;
				if (double.TryParse(sValue.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out iDouble))
					return iDouble;
				return null;
			}

			if (pType == typeof(float))
			{
				float iFloat;
				if (float.TryParse(sValue.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out iFloat))
					return iFloat;
				return null;
			}

			if (pType == typeof(int) || pType == typeof(long) || pType == typeof(short) || pType == typeof(byte) ||
				pType == typeof(sbyte) || pType == typeof(uint) || pType == typeof(ulong) || pType == typeof(ushort))
			{
				decimal iNumber;
				if (!decimal.TryParse(sValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out iNumber))
					return null;
				try
				{
					return Convert.ChangeType(iNumber, pType, CultureInfo.InvariantCulture);
				}
				catch (OverflowException)
				{
					return null;
				}
			}

			if (pType == typeof(char))
				return sValue[0];

			try
			{
				return Convert.ChangeType(sValue, pType, CultureInfo.InvariantCulture);
			}
			catch (InvalidCastException)
			{
				return null;
			}
			catch (FormatException)
			{
				return null;
			}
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

	#region Escape

	/// <summary>
	/// Escapes text for an XML attribute value or element content: &amp; &lt; &gt; &quot; &apos;.
	/// null gives "".
	/// </summary>
	public static string Escape(string sValue)
	{
		if (sValue == null)
			return "";

		StringBuilder pResult = new StringBuilder(sValue.Length + 16);

		for (int i = 0; i < sValue.Length; i++)
		{
			char c = sValue[i];

			switch (c)
			{
				case '&':	pResult.Append("&amp;");	break;
				case '<':	pResult.Append("&lt;");		break;
				case '>':	pResult.Append("&gt;");		break;
				case '"':	pResult.Append("&quot;");	break;
				case '\'':	pResult.Append("&apos;");	break;
				default:	pResult.Append(c);			break;
			}
		}

		return pResult.ToString();
	}

	#endregion

	#region GetAttribute

	/// <summary>
	/// The attribute value as it is, or null when the node or the attribute is missing.
	/// </summary>
	public static string GetAttribute(XmlNode pNode, string sName)
	{
		if (pNode == null || pNode.Attributes == null)
			return null;

		XmlAttribute pAttribute = pNode.Attributes[sName];

		return (pAttribute != null) ? pAttribute.Value : null;
	}

	/// <summary>
	/// The attribute read as the type of pDefault (XmlToObj). pDefault is returned when the node or
	/// the attribute is missing, or its value is empty or does not parse as that type.
	/// </summary>
	public static T GetAttribute<T>(XmlNode pNode, string sName, T pDefault)
	{
		try
		{
			string sValue = GetAttribute(pNode, sName);

			if (sValue == null)
				return pDefault;

			object pValue = XmlToObj(typeof(T), sValue);

			if (pValue is T)
				return (T)pValue;
		}
		catch (Exception e)
		{
			string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
		}
		return pDefault;
	}

	#endregion

	#region Beauty

	/// <summary>
	/// The node (a whole document or one element) as indented XML text, for logs. null gives "".
	/// </summary>
	public static string Beauty(XmlNode pNode)
	{
		try
		{
			if (pNode == null)
				return "";

			StringBuilder pResult = new StringBuilder();

			XmlWriterSettings pSettings = new XmlWriterSettings();
			pSettings.Indent = true;
			pSettings.IndentChars = "  ";
			pSettings.NewLineChars = "\r\n";
			pSettings.NewLineHandling = NewLineHandling.Replace;
			// A document keeps its own declaration node, if it has one.
			pSettings.OmitXmlDeclaration = true;
			pSettings.ConformanceLevel = (pNode is XmlDocument) ? ConformanceLevel.Document : ConformanceLevel.Fragment;

			using (XmlWriter pWriter = XmlWriter.Create(pResult, pSettings))
			{
				pNode.WriteTo(pWriter);
			}

			return pResult.ToString();
		}
		catch (Exception e)
		{
			string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
		}
		return (pNode != null) ? pNode.OuterXml : "";
	}

	#endregion
}
