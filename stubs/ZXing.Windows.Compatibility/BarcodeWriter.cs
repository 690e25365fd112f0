// Stand-in for ZXing.Net.Bindings.Windows.Compatibility's BarcodeWriter (not served by any registry here):
// encodes with ZXing.Net and draws the bit matrix into a System.Drawing.Bitmap.
using System.Drawing;

namespace ZXing.Windows.Compatibility;

public class BarcodeWriter : BarcodeWriter<Bitmap>
{
    public BarcodeWriter()
    {
        Renderer = new BitmapRenderer();
    }
}

public class BitmapRenderer : ZXing.Rendering.IBarcodeRenderer<Bitmap>
{
    public Bitmap Render(ZXing.Common.BitMatrix matrix, BarcodeFormat format, string content) =>
        Render(matrix, format, content, null);

    public Bitmap Render(ZXing.Common.BitMatrix matrix, BarcodeFormat format, string content, ZXing.Common.EncodingOptions options)
    {
        var bitmap = new Bitmap(matrix.Width, matrix.Height);
        for (var y = 0; y < matrix.Height; y++)
        {
            for (var x = 0; x < matrix.Width; x++)
            {
                bitmap.SetPixel(x, y, matrix[x, y] ? Color.Black : Color.White);
            }
        }
        return bitmap;
    }
}
