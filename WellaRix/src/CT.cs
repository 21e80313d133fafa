using System;

/// <summary>
/// Marks a literal that is not to be translated (namespace prefixes of translation keys, layout
/// markup). T gives its argument back unchanged.
/// </summary>
internal class CT
{
	public static string T(string sText)
	{
		return sText;
	}
}
