using System;
using System.Text;

/// <summary>
/// Fixed-width text for raw printers and device protocols.
/// </summary>
internal class CFormat
{
	/// <summary>
	/// Alignments for Format.
	/// </summary>
	public const int Left = 1;
	public const int Right = 2;
	public const int Center = 3;

	#region Format

	/// <summary>
	/// sText in a field of exactly iWidth characters, filled with sFill: Left pads on the right,
	/// Right pads on the left ("7", Right, "0", 3 gives "007"), Center splits the padding and puts
	/// the odd character on the right. Text longer than iWidth is cut to its first iWidth
	/// characters. null text counts as "", a null or empty fill as " ".
	/// </summary>
	public static string Format(string sText, int iAlignment, string sFill, int iWidth)
	{
		try
		{
			if (sText == null)
				sText = "";

			if (sFill == null || sFill.Equals(""))
				sFill = " ";

			if (iWidth <= 0)
				return "";

			if (sText.Length >= iWidth)
				return sText.Substring(0, iWidth);

			int iPadding = iWidth - sText.Length;
			int iLeft;

			switch (iAlignment)
			{
				case Right:
					iLeft = iPadding;
					break;
				case Center:
					iLeft = iPadding / 2;
					break;
				default:
					iLeft = 0;
					break;
			}

			return Fill(sFill, iLeft) + sText + Fill(sFill, iPadding - iLeft);
		}
		catch (Exception e)
		{
			string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
		}
		return sText;
	}

	private static string Fill(string sFill, int iLength)
	{
		StringBuilder pResult = new StringBuilder(iLength + sFill.Length);

		while (pResult.Length < iLength)
			pResult.Append(sFill);

		pResult.Length = iLength;

		return pResult.ToString();
	}

	#endregion

	#region MultiLine

	/// <summary>
	/// Word-wraps sText into lines of at most iWidth characters joined by sSeparator. Lines break
	/// at spaces (the breaking spaces are dropped); a word longer than iWidth is cut. Line breaks
	/// already in the text ("\n", "\r\n") are kept as they are and start a new line.
	/// </summary>
	public static string MultiLine(string sText, int iWidth, string sSeparator)
	{
		try
		{
			if (sText == null)
				return "";

			if (sSeparator == null)
				sSeparator = "";

			if (iWidth <= 0)
				return sText;

			StringBuilder pResult = new StringBuilder();

			string[] aParagraphs = sText.Split('\n');

			for (int iParagraph = 0; iParagraph < aParagraphs.Length; iParagraph++)
			{
				string sParagraph = aParagraphs[iParagraph];
				string sEnd = "";

				if (sParagraph.EndsWith("\r"))
				{
					sParagraph = sParagraph.Substring(0, sParagraph.Length - 1);
					sEnd = "\r";
				}

				if (iParagraph > 0)
					pResult.Append("\n");

				pResult.Append(WrapParagraph(sParagraph, iWidth, sSeparator));
				pResult.Append(sEnd);
			}

			return pResult.ToString();
		}
		catch (Exception e)
		{
			string sMessage = e.Message + "(" + e.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
			CDebug.Debug(sMessage);
			CDebug.Write(sMessage);
		}
		return sText;
	}

	private static string WrapParagraph(string sText, int iWidth, string sSeparator)
	{
		if (sText.Length <= iWidth)
			return sText;

		StringBuilder pResult = new StringBuilder();
		StringBuilder pLine = new StringBuilder();
		bool bFirstLine = true;

		string[] aWords = sText.Split(' ');

		for (int i = 0; i < aWords.Length; i++)
		{
			string sWord = aWords[i];

			// A word that does not fit on a line of its own starts a new line and is cut into
			// pieces of iWidth; the last piece is placed like a normal word.
			if (sWord.Length > iWidth)
			{
				if (pLine.Length > 0)
					AppendLine(pResult, pLine, sSeparator, ref bFirstLine);

				while (sWord.Length > iWidth)
				{
					pLine.Append(sWord.Substring(0, iWidth));
					sWord = sWord.Substring(iWidth);

					AppendLine(pResult, pLine, sSeparator, ref bFirstLine);
				}
			}

			if (pLine.Length == 0)
			{
				pLine.Append(sWord);
			}
			else if (pLine.Length + 1 + sWord.Length <= iWidth)
			{
				pLine.Append(' ');
				pLine.Append(sWord);
			}
			else
			{
				AppendLine(pResult, pLine, sSeparator, ref bFirstLine);
				pLine.Append(sWord);
			}
		}

		if (pLine.Length > 0 || bFirstLine)
			AppendLine(pResult, pLine, sSeparator, ref bFirstLine);

		return pResult.ToString();
	}

	private static void AppendLine(StringBuilder pResult, StringBuilder pLine, string sSeparator, ref bool bFirstLine)
	{
		if (!bFirstLine)
			pResult.Append(sSeparator);

		pResult.Append(pLine.ToString());
		pLine.Length = 0;
		bFirstLine = false;
	}

	#endregion
}
