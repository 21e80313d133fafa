using System;

/**
 * @brief datotum formatiranje string
 */
partial class CTimeFormatProvider : IFormatProvider, ICustomFormatter
{
	/**
	 * @brief Vrni formatirani string
	 */
	public virtual object GetFormat(Type pFormatType)
	{
		// Only custom-formatter requests get this instance; other types get null.
		if (pFormatType == typeof(ICustomFormatter))
		{
			return this;
		}

		return null;
	} // object GetFormat()

	/**
	 * @brief Vrni formatirani string
	 */
	public virtual string Format(string sFormat, object pArgument, IFormatProvider pFormatProvider)
	{
		// A missing value formats as an empty string.
		if (pArgument == null)
		{
			return "";
		}

		// Dates and times (and any other formattable value) take the format string in the
		// current culture; without a format string they give their default text.
		IFormattable pFormattable = pArgument as IFormattable;

		if (pFormattable != null)
		{
			return pFormattable.ToString(sFormat, System.Globalization.CultureInfo.CurrentCulture);
		}

		return pArgument.ToString();
	} // string Format()
} // class CTimeFormatProvider
