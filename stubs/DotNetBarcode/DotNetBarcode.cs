// Stand-in for the third-party DotNetBarcode library, which NuGet does not serve: only the
// members that MainForm calls. The QR code itself comes from the program's own QRGenerator class.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using QRCoder.Exceptions;

public class DotNetBarcode
{
    public enum Types { QRCode }
    public enum SaveFileTypes { bmp, gif, jpg, png }

    // QRGenerator.GenerateQRCode draws 20 pixels a module.
    private const int PixelsPerModule = 20;

    public Types Type { get; set; }
    public SaveFileTypes SaveFileType { get; set; }

    // Draws nothing where no QR code holds the text or where it has more modules than pixels.
    public void WriteBar(string text, int x, int y, int width, int height, Graphics graphics)
    {
        string base64;
        try
        {
            base64 = new QRGenerator.QRGenerator().GenerateQRCode(text);
        }
        catch (DataTooLongException)
        {
            return;
        }
        using (Bitmap code = new Bitmap(new MemoryStream(Convert.FromBase64String(base64))))
        {
            int modules = code.Width / PixelsPerModule;
            if (modules > width || modules > height)
                return;
            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            graphics.PixelOffsetMode = PixelOffsetMode.Half;
            graphics.DrawImage(code, x, y, width, height);
        }
    }

    public void Save(string text, string filename, int width, int height)
    {
        ImageFormat[] formats = { ImageFormat.Bmp, ImageFormat.Gif, ImageFormat.Jpeg, ImageFormat.Png };
        using (Bitmap bitmap = new Bitmap(width, height))
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                WriteBar(text, 0, 0, width, height, graphics);
            }
            bitmap.Save(filename, formats[(int)SaveFileType]);
        }
    }
}
