/*
 * Converts a bitmap to black and white with Atkinson error diffusion. Dither first reads every
 * pixel into a row-major Color array. It then walks that array once, left to right and top to
 * bottom. Each pixel is thresholded by TransformPixel and written back. Its per-channel error is
 * then spread by an IErrorDiffusion onto neighbours to the right and below that have not been
 * visited yet, so later thresholds see the accumulated error. Finally the array is copied into a
 * new 32bpp ARGB bitmap, with alpha passed through unchanged.
 */
using System;

using System.Drawing;
using System.Drawing.Imaging;

/*
 *  http://www.codeproject.com/Articles/1704/Raster-transformation-and-dithering-algorithms
 *  http://www.codeproject.com/Articles/1735/Raster-transformation-and-dithering-algorithms-Pa
 *  http://www.codeproject.com/Articles/1852/Raster-transformation-and-dithering-algorithms-Pa
 *  http://www.codeguru.com/cpp/g-m/bitmap/article.php/c14923/Converting-an-RGB-Image-to-a-Black-and-White-Image.htm
 */

class CDithering
{
    #region Dither
    /// <summary>
    /// Clamps to 0..255 so that adding diffused error cannot wrap a channel; for example 300
    /// becomes 255 and -12 becomes 0.
    /// </summary>
    public static byte ToByte(int value)
    {
        if (value < 0)
            value = 0;
        if (value > 255)
            value = 255;

        return (byte)value;
    }

    /// <summary>
    /// Reads pixels one by one with GetPixel into a flat array indexed row * width + column, the
    /// same layout Dither and Diffuse use to compute offsets.
    /// </summary>
    public static Color[] GetPixelsFrom32BitArgbImage(Bitmap bitmap)
    {
        var width = bitmap.Width;
        var height = bitmap.Height;

        var data = new Color[width * height];
        for (var row = 0; row < height; ++row)
        {
            for (var column = 0; column < width; ++column)
            {
                var pixel = bitmap.GetPixel(column, row);
                data[row * width + column] = pixel;
            }
        }

        return data;
    }

    /// <summary>
    /// Computes luminance with weights 0.299, 0.587 and 0.114, then maps it to pure white at 127 or
    /// above and to black otherwise, keeping alpha. Pure red (255,0,0) gives 76 and turns black;
    /// mid gray 128 turns white.
    /// </summary>
    public static Color TransformPixel(Color pixel)
    {
        Color c;
        var level = (byte)((uint)(0.299 * pixel.R + 0.587 * pixel.G + 0.114 * pixel.B) & 0xFF);

        if (level >= 127)
        {
            c = Color.FromArgb(pixel.A, 255, 255, 255);
        }
        else
        {
            c = Color.FromArgb(pixel.A, 0, 0, 0);
        }

        return c;
    }

    /// <summary>
    /// Returns null if anything throws, after passing the exception message to CDebug.Debug. The
    /// input bitmap is only read, never written.
    /// </summary>
    public static Bitmap Dither(Bitmap pBitmap)
    {
        try
        {
            int iWidth = pBitmap.Width;
            int iHeight = pBitmap.Height;

            Color[] pixels = CDithering.GetPixelsFrom32BitArgbImage(pBitmap);

            IErrorDiffusion pErrorDiffusion = new CDithering.AtkinsonDithering();
            for (int iRow = 0; iRow < iHeight; ++iRow)
            {
                for (int iColumn = 0; iColumn < iWidth; ++iColumn)
                {
                    Color pPixel = new Color();
                    Color pTransformedPixel = new Color();

                    int iOffset = iRow * iWidth + iColumn;
                    // pixels[iOffset] already includes error diffused from earlier pixels; that
                    // adjusted value is what gets thresholded and what this pixel's error is
                    // measured from.
                    pPixel = pixels[iOffset];
                    pTransformedPixel = CDithering.TransformPixel(pPixel);
                    
                    // The result is stored before Diffuse runs. The matrix gives the current
                    // position weight zero, so the stored value is not touched again.
                    pixels[iOffset] = pTransformedPixel;
                    if (pErrorDiffusion != null)
                    {
                        pErrorDiffusion.Diffuse(pixels, pPixel, pTransformedPixel, iColumn, iRow, iWidth, iHeight);
                    }
                }
            }

            Bitmap pImage = new Bitmap(iWidth, iHeight, PixelFormat.Format32bppArgb);
            for (int iRow = 0; iRow < iHeight; ++iRow)
            {
                for (int iColumn = 0; iColumn < iWidth; ++iColumn)
                {
                    int iOffset = iRow * iWidth + iColumn;
                    Color pPixel = pixels[iOffset];
                    pImage.SetPixel(iColumn, iRow, pPixel);
                }
            }

            return pImage;
        }
        catch(Exception e)
        {
            CDebug.Debug(e.Message);

            return null;
        }
    }

    #region Error diffusion dithering
    /// <summary>
    /// Diffusion driven by a weight matrix. Matrix row 0 is the current image row, and each nonzero
    /// entry names a neighbour offset that receives error * weight / divisor.
    /// </summary>
    public class ErrorDiffusionDithering : IErrorDiffusion
    {
        public byte _divisor;
        public byte[,] _matrix;
        public byte _matrixHeight;
        public byte _matrixWidth;
        public byte _startingOffset;
        public bool _useShifting;
        public ErrorDiffusionDithering(byte[,] matrix, byte divisor, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool useShifting)
        {
            if (matrix == null)
            {
                throw new ArgumentNullException("matrix");
            }
            if (matrix.Length == 0)
            {
                throw new ArgumentException("Matrix is empty.", "matrix");
            }
            this._matrix = matrix;
            // Dimension 1 is the column count and dimension 0 the row count, so Atkinson's 3x4
            // matrix gives width 4 and height 3.
            this._matrixWidth = (byte)(matrix.GetUpperBound(1) + 1);
            this._matrixHeight = (byte)(matrix.GetUpperBound(0) + 1);
            this._divisor = divisor;
            this._useShifting = useShifting;
            // The column just before the first nonzero weight in row 0 is taken to be the current
            // pixel. For Atkinson the first nonzero weight is at index 2, so the offset is 1 and
            // columns 0..3 map to x-1..x+2. If row 0 is all zeros, the offset stays 0.
            for (int i = 0; i < this._matrixWidth; i++)
            {
                if (matrix[0, i] != 0)
                {
                    this._startingOffset = (byte)(i - 1);
                    return;
                }
            }
        }

        public virtual void Diffuse(Color[] data, Color original, Color transformed, int x, int y, int width, int height)
        {
            int col;
            int row;
            // Error is the original minus the thresholded value, per channel. Gray 100 turned
            // black gives +100; gray 200 turned white gives -55.
            int blueError = original.B - transformed.B;
            int greenError = original.G - transformed.G;
            int redError = original.R - transformed.R;
            for (row = 0; row < this._matrixHeight; row++)
            {
                int verticalOffset = y + row;
                for (col = 0; col < this._matrixWidth; col++)
                {
                    int weight = this._matrix[row, col];
                    int horizontalOffset = x + (col - this._startingOffset);
                    // Neighbours outside the image are skipped, so error at the edges is dropped
                    // rather than wrapped into the next row.
                    if ((weight != 0) && ((horizontalOffset >= 0) && (horizontalOffset < width)) && ((verticalOffset >= 0) && (verticalOffset < height)))
                    {
                        Color pixel = new Color();

                        int offset = verticalOffset * width + horizontalOffset;
                        pixel = data[offset];

                        int rError;
                        int gError;
                        int bError;
                        if (this._useShifting)
                        {
                            // With shifting, the divisor is a shift count, so Atkinson's 3 divides
                            // by 8. A shift on a negative int rounds down: -55 >> 3 is -7, while
                            // -55 / 8 is -6.
                            rError = redError * weight >> this._divisor;
                            gError = greenError * weight >> this._divisor;
                            bError = blueError * weight >> this._divisor;
                        }
                        else
                        {
                            rError = (redError * weight) / this._divisor;
                            gError = (greenError * weight) / this._divisor;
                            bError = (blueError * weight) / this._divisor;
                        }
                        byte r = CDithering.ToByte(pixel.R + rError);
                        byte g = CDithering.ToByte(pixel.G + gError);
                        byte b = CDithering.ToByte(pixel.B + bError);

                        Color c = Color.FromArgb(pixel.A, r, g, b);

                        data[offset] = c;
                    }
                }
            }
        }
    }
    #endregion

    #region Atkinson dithering
    /// <summary>
    /// Six neighbours each get 1/8 of the error: x+1 and x+2 on the current row, x-1, x and x+1 on
    /// the next row, and x two rows down. Only 6/8 of the error is passed on.
    /// </summary>
    public class AtkinsonDithering : ErrorDiffusionDithering
    {
        public static byte[,] CreateMatrix()
        {
            return new byte[,] {
			{0, 0, 1, 1},
			{1, 1, 1, 0},
			{0, 1, 0, 0}
		};
        }

        public AtkinsonDithering()
            : base(CreateMatrix(), 3, true)
        {
        }
    }
    #endregion

    #region IErrorDiffusion
    public interface IErrorDiffusion
    {
        void Diffuse(Color[] data, Color original, Color transformed, int x, int y, int width, int height);
    }
    #endregion
    #endregion
}
