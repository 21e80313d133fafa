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
} // class CTimeFormatProvider
