/*
 * Converts between colors and "#rrggbb" strings and also recognises eight color names; anything it
 * cannot read becomes black.
 */
using System;
using System.Drawing;

internal class CColorTranslator
{
  public static Color FromHtml( String sColor )
  {
    Color pResult = Color.Black;

    // This runs outside the try, so a null string throws to the caller instead of returning black.
    sColor = sColor.Trim().ToLower();
    try
    {
      if( sColor.StartsWith( "#" ) == true )
      {
        sColor = sColor.Remove( 0, 1 );

        int r = 0, g = 0, b = 0;

        // Only the first six characters after "#" are read. "#FF8000" gives 255, 128, 0, and any
        // extra characters are ignored. The short form "#f80" fails on the second Substring and
        // yields black.
        r = Int32.Parse( sColor.Substring( 0, 2 ), System.Globalization.NumberStyles.HexNumber );
        g = Int32.Parse( sColor.Substring( 2, 2 ), System.Globalization.NumberStyles.HexNumber );
        b = Int32.Parse( sColor.Substring( 4, 2 ), System.Globalization.NumberStyles.HexNumber );

        pResult = Color.FromArgb( r, g, b );
      } else
      {
        sColor = sColor.ToLower();
        if( sColor == "red" )
        {
          pResult = Color.Red;
        } else
        if( sColor == "green" )
        {
          pResult = Color.Green;
        } else
        if( sColor == "black" )
        {
          pResult = Color.Black;
        } else
        if( sColor == "white" )
        {
          pResult = Color.White;
        } else
        if( sColor == "yellow" )
        {
          pResult = Color.Yellow;
        } else
        if( sColor == "blue" )
        {
          pResult = Color.Blue;
        } else
        if( sColor == "silver" )
        {
          pResult = Color.Silver;
        } else
        if( sColor == "lime" )
        {
          pResult = Color.Lime;
        }
      }
    } catch( Exception ex )
    {
    }
    return pResult;
  }

  public static String ToHtml( Color pColor )
  {
    // Alpha is dropped, so a translucent color comes back opaque through FromHtml.
    String sResult = String.Format( "#{0:x2}{1:x2}{2:x2}", pColor.R, pColor.G, pColor.B );

    return sResult;
  }
}
