/*
 * Compresses and decompresses whole byte arrays with GZip in memory, and returns null instead of
 * throwing when anything fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

internal class CCompress
{
    public static byte[] Compress(byte[] aBuffer)
    {
        MemoryStream pMemoryStream = null;

        byte[] aByteArray = null;

        GZipStream pGZipStream;
        try
        {      
            pMemoryStream = new MemoryStream();
            
            // leaveOpen is true, so closing the GZip stream writes its trailer while the memory
            // stream stays usable for ToArray.
            pGZipStream = new GZipStream(pMemoryStream, CompressionMode.Compress, true);
            pGZipStream.Write(aBuffer, 0, aBuffer.Length);
            pGZipStream.Close();

            byte[] aBytes = pMemoryStream.ToArray();
            pMemoryStream.Close();

            aByteArray = aBytes;
        }
        catch (Exception)
        {
            aByteArray = null;
        }

        return aByteArray;
    }
    public static byte[] DeCompress(byte[] aGzBuffer)
    {
        byte[] aByteArray = null;

        try
        {
            MemoryStream pMemoryStream = new MemoryStream(aGzBuffer);

            GZipStream pGZipStream = new GZipStream(pMemoryStream, CompressionMode.Decompress);

            List<byte> aList = new List<byte>();

            // The stream is read in 1024-byte chunks until Read returns 0, which marks the end of
            // the decompressed data.
            byte[] aChunk = new byte[1024];
            while (true)
            {
                int iRead = pGZipStream.Read(aChunk, 0, aChunk.Length);
                if (iRead == 0)
                {
                    break;
                }
                for (int I = 0; I < iRead; I++)
                {
                    aList.Add(aChunk[I]);
                }
            }
            pGZipStream.Close();
            pMemoryStream.Close();

            aByteArray = aList.ToArray();
        }
        catch (Exception)
        {
            aByteArray = null;
        }



        return aByteArray;
    }
}
