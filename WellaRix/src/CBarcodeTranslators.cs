/*
 * Two CScanner translators turn a raw reader code into another form, and each returns null when
 * the input fails to parse, for example when it is null, too short or not hex. Elektrina reverses
 * the bit order of each of the last three bytes. Mifare reverses the order of the first four bytes
 * and writes the result in decimal.
 */
using System;

internal class CBarcodeTranslators
{
    public CBarcodeTranslators()
    {}

    public class Elektrina : CScanner.BarcodeTranslator
    {
        public virtual string Translate(string sBarcode)
        {
            int i, li_len;
            string ls_bin_byte;
            string ls_new_n;

            string ls_new = "";

            try
            {
                string ls_last = sBarcode.Substring(sBarcode.Length - 6);
                String[] numeri = { ls_last.Substring(0, 2), ls_last.Substring(2, 2), ls_last.Substring(4, 2) };

                foreach (string ls_n in numeri)
                {
                    // Each hex pair becomes 8 binary digits, which are read back in reverse: "A1"
                    // is 10100001, reversed to 10000101, giving "85", with lowercase hex digits.
                    ls_bin_byte = Convert.ToString(Convert.ToInt32(ls_n, 16), 2).PadLeft(8, '0');
                    ls_new_n = "";
                    li_len = ls_bin_byte.Length - 1;
                    for (i = li_len; i >= 0; i--)
                    {
                        ls_new_n = ls_new_n + ls_bin_byte[i];
                    }
                    ls_new = ls_new + Convert.ToString((Convert.ToInt32(ls_new_n, 2)), 16).PadLeft(2, '0');
                }
            }
            catch (Exception)
            {
                return null;
            }
            return ls_new;
        }
    }

    public class Mifare : CScanner.BarcodeTranslator
    {
        public virtual string Translate(string sBarcode)
        {
            string sNewBarcode = "";

            try
            {
                // The first four byte pairs are swapped end for end, so "01020304" becomes
                // "04030201" and parses to 67305985; input shorter than 8 characters throws, and
                // null is returned.
                string sTmp = sBarcode.Substring(6, 2) + sBarcode.Substring(4, 2) + sBarcode.Substring(2, 2) +
                              sBarcode.Substring(0, 2);
                sNewBarcode = (Convert.ToInt64(sTmp, 16)).ToString();
            }
            catch (Exception)
            {
                return null;
            }

            return sNewBarcode;
        }
    }
}
