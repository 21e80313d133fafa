/*
 * Extracts the integer written inside a $CUSTOMTEXT[...] placeholder of a label template value. It
 * also defines a nested LabelData holder for per-label values such as copies, dates, prices,
 * barcode and custom texts.
 */
using System;
using System.Windows.Forms;


class CLabels
{
    // finds the text between $CUSTOMTEXT[ and the following ]
    // = X;     - returns X
    // = -1;    - if bracket is invalid
    public static int GetCustomTextPartNumber( string sTemplateValue )
    {
        int iStart, iEnd, iTextPart;
        string sEx;

        try
        {
            int iCustomText = sTemplateValue.IndexOf( "$CUSTOMTEXT[" );
            iStart = -1; iEnd = -1;
            if( iCustomText != -1 )
            {
                // This is the index of '[' itself, since the marker is 12 characters long; e.g.
                // "$CUSTOMTEXT[3]" gives iStart 11 and iEnd 13, so Substring(12, 1) yields "3".
                iStart = iCustomText + 11;
                iEnd = sTemplateValue.IndexOf( ']', iStart + 1 );
            }

            iTextPart = -1;
            if( iStart != -1 && iEnd != -1 )
            {
                try
                {
                    string sTextPart = sTemplateValue.Substring( iStart + 1, iEnd - iStart - 1 );
                    // Empty brackets or non-numeric text make Parse throw, and the inner catch
                    // turns that into -1.
                    iTextPart = int.Parse( sTextPart );
                }
                catch( Exception ) 
                {
                    iTextPart = -1;
                }
            }

            return iTextPart;
        }
        catch( Exception ex )
        {
            // Reached for example when sTemplateValue is null; the message and both stack traces
            // go to each CDebug call before -1 is returned.
            sEx = ex.Message + "(" + ex.StackTrace +")\n\nSTACK TRACE: \n" + Environment.StackTrace;
            CDebug.Debug( sEx );
            CDebug.Write( sEx );
            CDebug.SendMail( "Debug report", sEx );
            CDebug.Show( sEx, CDebug.Error );
        }


        return -1;
    }

public class LabelData
{
    public int m_iNumCopies = 0;
    /// <summary>
    /// Fields typed as ValueType hold boxed values and stay null until assigned.
    /// </summary>
    public ValueType m_pDate = null;
    public ValueType m_pExpirityDate = null;            // valid-to
    public string m_sCipher = null;
    public string m_sTitle = null;
    public string m_sIdentifier = null;
    public ValueType m_iPrice = null;
    public ValueType m_iTaxPercent = null;
    public ValueType m_iPriceNett = null;
    public ValueType m_iTaxValue = null;
    public string m_sBarcode = null;
    public string m_sImageKey = null;
    public string[] m_aCustomTexts = null;
    public string m_sRelaxPrestigeCustomerCipher = null;
    public string m_sRelaxPrestigeCustomerTitle = null;
}

}
