/*
 * Builds random strings from a given character set using one shared Random, seeded from a new
 * GUID's hash. A static mutex serialises access to the Random.
 */
using System;
using System.Windows.Forms;
using System.Text;

internal class CRandom
{
    private static Random m_pRandom = new Random(Guid.NewGuid().GetHashCode());
    private static System.Threading.Mutex m_pMutex = new System.Threading.Mutex();

    public static String BigChars = "ABCDEFGHIJKLMNOPQRSTUVWZXY";
    public static String SmallChars = "abcdefghijklmnopqrstuvwzxy";
    public static String Numbers = "0123456789";

    public static String GetString(String sAllowedChars, int iLength)
    {
        StringBuilder pStringBuilder = new StringBuilder();

        try
        {
            m_pMutex.WaitOne();

            for (int iCount = 0; iCount < iLength; iCount++)
            {
                // The upper bound of Next is exclusive, so every index is valid. An empty set
                // throws on indexing; the mutex is released and the exception rethrown. A length
                // of zero or less gives an empty string.
                int iIndex = m_pRandom.Next(0, sAllowedChars.Length);
                pStringBuilder.Append(sAllowedChars[iIndex]);
            }
        }
        catch(Exception e)
        {
            m_pMutex.ReleaseMutex();
            throw e;
        }

        m_pMutex.ReleaseMutex();

        return pStringBuilder.ToString();
    }
}
