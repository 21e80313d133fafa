/*
 * Scales, encodes, loads and dithers GDI+ bitmaps. CalculateResize only computes a target size.
 * Resize uses that size: it returns the source untouched when the size does not change and
 * otherwise draws into a new 32-bit ARGB bitmap. ImageToByteArray picks an installed encoder by
 * its format description and saves with a single quality parameter. Apart from CalculateResize,
 * the methods return null on failure, mostly after passing the error to CDebug.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

internal class CImage
{
    /// <summary>
    /// ImageToByteArray maps each value to one encoder description; any other integer cast to this
    /// type makes that method return null.
    /// </summary>
    public enum ImageType
    {
        Jpeg = 1,
        Gif  = 2,
        Bmp  = 3,
        Tiff = 4,
        Png  = 5
    }

    public struct TSize
    {
        public int m_iWidth;
        public int m_iHeight;
    }

    /// <summary>
    /// When either side exceeds its limit, the width is fitted first and then the height, keeping
    /// the aspect ratio with truncating division. For example, 1000x500 into 400x400 gives 400x200,
    /// and 300x900 gives 133x400. With bAllowStretch and both sides below their limits, the image
    /// grows until one side reaches its limit, so 100x50 becomes 400x200 and 50x100 becomes
    /// 200x400. In every other case, including a side exactly at its limit, the size is returned
    /// unchanged.
    /// </summary>
    public static TSize CalculateResize( int iWidth,
                                         int iHeight,
                                         int iMaxWidth,
                                         int iMaxHeight,
                                         bool bAllowStretch )
    {      
      int iNewHeight;
      int iNewWidth;
      TSize pSize = new TSize();
      pSize.m_iWidth  = 0;
      pSize.m_iHeight = 0;

      // Check if image exceeds limits
      // if so, resize it
      if( ( iWidth > iMaxWidth ) ||
          ( iHeight > iMaxHeight ) )
      {
        // Scale sizes
        if( iWidth > iMaxWidth )
        {
          iHeight = (int)( ( ( decimal ) iHeight * ( decimal ) iMaxWidth ) / ( decimal ) iWidth );
          iWidth = iMaxWidth;
        }
        if( iHeight > iMaxHeight )
        {
          // Uses the height already reduced by the width step, so a size fitting both limits comes
          // out in one pass: 1000x2000 into 400x400 becomes 400x800 and then 200x400.
          iWidth = (int)( ( ( decimal ) iWidth * ( decimal ) iMaxHeight ) / ( decimal ) iHeight );
          iHeight = iMaxHeight;
        }
        pSize.m_iWidth  = iWidth;
        pSize.m_iHeight = iHeight;
      } else
      // If image is smaller than limits, scale it if requested
      if( ( iWidth < iMaxWidth ) &&
          ( iHeight < iMaxHeight ) &&
          ( bAllowStretch != false ) )
      {
        // A zero width divides by zero here and throws; Resize catches that and returns null.
        iNewHeight = (int)( ( ( decimal ) iMaxWidth * ( decimal ) ( iHeight ) ) / ( decimal ) ( iWidth ) );

        if( iNewHeight < iMaxHeight )
        {
          pSize.m_iWidth  = iMaxWidth;
          pSize.m_iHeight = iNewHeight;
        } else
        {
          iNewWidth = (int)( ( ( decimal ) iMaxHeight * ( decimal ) ( iWidth ) ) / ( decimal ) ( iHeight ) );

          if( iNewWidth <= iMaxWidth )
          {
            pSize.m_iWidth  = iNewWidth;
            pSize.m_iHeight = iMaxHeight;
          }
        }
      } else
      {
        pSize.m_iWidth = iWidth;
        pSize.m_iHeight = iHeight;
      }

      return( pSize );
    }

    public static Bitmap Resize( Bitmap pSourceImage,
                                 int iMaxWidth,
                                 int iMaxHeight,
                                 bool bAllowStretch,
                                 bool bBlur )
    {
      try
      {
        if( pSourceImage == null )
        {
          return( null );
        }

        TSize pSize = CalculateResize( pSourceImage.Width, pSourceImage.Height, iMaxWidth, iMaxHeight, bAllowStretch );

        if( ( pSize.m_iWidth == pSourceImage.Width ) &&
            ( pSize.m_iHeight == pSourceImage.Height ) )
        {
          // The caller gets back the same Bitmap instance, so disposing the result also disposes
          // the source.
          return( pSourceImage );
        }
        
        Bitmap pResultImage = new Bitmap( pSize.m_iWidth, pSize.m_iHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb );

        ImageAttributes pImageAttributes = new ImageAttributes();
        // Mirroring the source past its edges lets interpolation at the borders sample image
        // pixels instead of transparent ones, which avoids a faint edge.
        pImageAttributes.SetWrapMode( WrapMode.TileFlipXY );

        Graphics g = Graphics.FromImage( pResultImage );

        g.CompositingQuality  = CompositingQuality.HighQuality;
        g.PixelOffsetMode     = PixelOffsetMode.HighQuality;
        // With bBlur true, bicubic interpolation smooths the result; with false, nearest neighbour
        // repeats source pixels and keeps hard edges.
        if( bBlur == true )
        {
          g.SmoothingMode     = SmoothingMode.HighQuality;
          g.InterpolationMode = InterpolationMode.HighQualityBicubic;
        } else
        {
          g.SmoothingMode     = SmoothingMode.None;
          g.InterpolationMode = InterpolationMode.NearestNeighbor;
        }

        Rectangle pRectangle = new Rectangle( 0, 0, pSize.m_iWidth, pSize.m_iHeight );
        g.DrawImage( pSourceImage, pRectangle, 0, 0, pSourceImage.Width, pSourceImage.Height, GraphicsUnit.Pixel, pImageAttributes );

        g.Flush( FlushIntention.Flush );

        return( pResultImage );
      }
      catch( Exception ex )
      {
        CDebug.Debug( ex.Message );
      }
      return( null );
    }

    public static Bitmap Resize( Bitmap pSourceImage,
                                 int iMaxWidth,
                                 int iMaxHeight,
                                 bool bAllowStretch )
    {
      try
      {
      } catch( Exception ex )
      {
        String sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug( sErrorMessage );
        CDebug.Write( sErrorMessage );
        CDebug.SendMail( "Debug report", sErrorMessage );
        CDebug.Show( sErrorMessage, CDebug.Error );
      }
      // Always asks for the smoothed, bicubic result.
      return Resize( pSourceImage, iMaxWidth, iMaxHeight, bAllowStretch, true );
    }

    public static byte[] ImageToByteArray( Bitmap pImage,
                                           ImageType iImageType,
                                           int iQuality )
    {
      try
      {
        if( pImage == null )
        {
          return( null );
        }

        String sImageType = null;

        if( iImageType == ImageType.Jpeg )
        {
          sImageType = "JPEG";
        } else
        if( iImageType == ImageType.Gif )
        {
          sImageType = "GIF";
        } else
        if( iImageType == ImageType.Bmp )
        {
          sImageType = "BMP";
        } else
        if( iImageType == ImageType.Tiff )
        {
          sImageType = "TIFF";
        } else
        if( iImageType == ImageType.Png )
        {
          sImageType = "PNG";
        } else
        {
          return( null );
        }

        ImageCodecInfo pEncoderInfo = null;

        ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
        for( int i = 0; i < encoders.Length; ++i )
        {
          // The match is exact against the encoder's FormatDescription. The first encoder found
          // wins, and if none is found the method returns null.
          if( encoders[i].FormatDescription == sImageType)
          {
            pEncoderInfo = encoders[i];
            break;
          }
        } // for( int i = 0; i < encoders.Length; ++i )

        if( pEncoderInfo == null )
        {
          return( null );
        }

        // Create an Encoder object based on the GUID
        // for the Quality parameter category.
        System.Drawing.Imaging.Encoder encoder = System.Drawing.Imaging.Encoder.Quality;

        // Create an EncoderParameters object.
        // An EncoderParameters object has an array of EncoderParameter
        // objects. In this case, there is only one
        // EncoderParameter object in the array.
        EncoderParameters encoderParameters = new EncoderParameters( 1 );

        // Passed unchanged as a long; for JPEG this is the compression quality from 0 to 100.
        encoderParameters.Param[0] = new EncoderParameter( encoder, ( long ) iQuality );

        MemoryStream pByteStream = new MemoryStream();

        pImage.Save( pByteStream, pEncoderInfo, encoderParameters );

        pByteStream.Position = 0;

        byte[] pResult = pByteStream.ToArray();

        return( pResult );
      } catch( Exception ex )
      {
        CDebug.Debug( ex.Message );
      }
      return( null );
    }

    public static Bitmap FromStream( Stream pStream )
    {
      try
      {
        if( pStream != null )
        {
          // GDI+ keeps reading from the stream for the bitmap's lifetime, so the caller must leave
          // the stream open while the bitmap is in use.
          return new Bitmap( pStream );
        }
      } catch( Exception ex )
      {
        String sErrorMessage = ex.Message + "(" + ex.StackTrace + ")" + "\n\nSTACK TRACE: \n" + Environment.StackTrace;
        CDebug.Debug( sErrorMessage );
        CDebug.Write( sErrorMessage );
        CDebug.SendMail( "Debug report", sErrorMessage );
        CDebug.Show( sErrorMessage, CDebug.Error );
      }
      return null;
    }

    public static Bitmap Dither( Bitmap pBimtap )
    {
      try
      {
        // Exceptions from CDithering are logged by message only and turn into a null result.
        return CDithering.Dither( pBimtap );
      } catch( Exception ex )
      {
        CDebug.Debug( ex.Message );
      }
      return null;
    }
}
