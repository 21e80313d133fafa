/*
 * Rounds decimal amounts to a set number of places by one of three rules. Round removes the part
 * of the value below the last kept place and then, for Up and Math, may add one unit of that
 * place. It finds that part by scaling the fractional part by ten to the power of the places.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services;
using System.Web.Services.Protocols;

internal class CMath
{

	#region CMath

	/// <summary>
	/// Constructor.
	/// </summary>

	public CMath()
	{

	}

	/// <summary>
	/// Zero as a value that an amount is compared with.
	/// </summary>

	public static readonly object m_pZero = 0m;

	#endregion

	#region Round

	/// <summary>
	/// Seznam nacinov zaokrozevanja.
	/// </summary>

	public enum RoundType
	{
		Down = 3,
		Up = 2,
		Math = 1
	}

	/// <summary>
	/// The int casts truncate toward zero. For a negative input the leftover part is negative, so
	/// neither Up nor Math adds a unit: -2.341 gives -2.34 under Up. A RoundType outside the three
	/// cases returns iValue unchanged. The casts throw OverflowException when the whole part is
	/// outside int range, and the scaled fraction can overflow once iDecimals is 10 or more.
	/// </summary>
	public static decimal
	Round(decimal iValue, int iDecimals, RoundType iType)
	{
		int i0 = 0;
		int i1 = 1;

		switch (iType)
		{
			case RoundType.Up:
				decimal nValue0 = iValue;
				decimal nInt0 = (decimal)(int)nValue0;
				nValue0 = decimal.Subtract(nValue0, nInt0);

				decimal n10 = (decimal)(System.Math.Pow(10, iDecimals));
				nValue0 = decimal.Multiply(nValue0, n10);

				decimal nInt1 = (decimal)(int)nValue0;
				nValue0 = decimal.Subtract(nValue0, nInt1);

				decimal n11 = (decimal)(System.Math.Pow(10, iDecimals));
				nValue0 = decimal.Divide(nValue0, n11);

				// Example for Up with 2.341 and two places: the fraction is 0.341, scaled to 34.1,
				// leaving 0.1. Divided back that is 0.001, so iValue becomes 2.34, and the
				// positive leftover adds 0.01 for 2.35.
				iValue = decimal.Subtract(iValue, nValue0);

				if (nValue0 > i0)
				{
					decimal n12 = (decimal)(System.Math.Pow(10, iDecimals));
					decimal n13 = decimal.Divide(i1, n12);
					iValue = decimal.Add(iValue, n13);
				}

				break;

			case RoundType.Down:
				decimal nValue1 = iValue;
				decimal nInt2 = (decimal)(int)nValue1;
				nValue1 = decimal.Subtract(nValue1, nInt2);

				decimal n20 = (decimal)(System.Math.Pow(10, iDecimals));
				nValue1 = decimal.Multiply(nValue1, n20);

				decimal nInt3 = (decimal)(int)nValue1;
				nValue1 = decimal.Subtract(nValue1, nInt3);

				decimal n21 = (decimal)(System.Math.Pow(10, iDecimals));
				nValue1 = decimal.Divide(nValue1, n21);

				iValue = decimal.Subtract(iValue, nValue1);

				break;

			case RoundType.Math:
				decimal nValue2 = iValue;
				decimal nInt4 = (decimal)(int)nValue2;
				nValue2 = decimal.Subtract(nValue2, nInt4);

				decimal n30 = (decimal)(System.Math.Pow(10, iDecimals));
				nValue2 = decimal.Multiply(nValue2, n30);

				decimal nInt5 = (decimal)(int)nValue2;
				nValue2 = decimal.Subtract(nValue2, nInt5);

				bool bRound = false;
				decimal n0 = new decimal(0.5);
				// The half test uses the scaled leftover before it is divided back. With two
				// places, 2.345 leaves 0.5 and becomes 2.35, while 2.344 leaves 0.4 and stays
				// 2.34.
				if (nValue2 >= n0)
				{
					bRound = true;
				}

				decimal n31 = (decimal)(System.Math.Pow(10, iDecimals));
				nValue2 = decimal.Divide(nValue2, n31);

				iValue = decimal.Subtract(iValue, nValue2);

				if (bRound)
				{
					decimal n32 = (decimal)(System.Math.Pow(10, iDecimals));
					decimal n33 = decimal.Divide(i1, n32);
					iValue = decimal.Add(iValue, n33);
				}

				break;
		}

		return iValue;
	}

	#endregion
}
