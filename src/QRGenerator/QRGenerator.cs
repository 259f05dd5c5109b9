/*
 * Encodes text as a QR code with QRCoder at error-correction level Q, renders it to a bitmap,
 * saves that as PNG bytes and returns them Base64-encoded.
 */
using System;
using System.IO;
namespace QRGenerator
{
	public class QRGenerator
	{
		public string GenerateQRCode(string qrText){
			using (QRCoder.QRCodeGenerator QrGenerator = new QRCoder.QRCodeGenerator())
			using (QRCoder.QRCodeData QrCodeInfo = QrGenerator.CreateQrCode(qrText, QRCoder.QRCodeGenerator.ECCLevel.Q))
			using (QRCoder.QRCode QrCode = new QRCoder.QRCode(QrCodeInfo))
			using (System.Drawing.Bitmap QrCodeImage = QrCode.GetGraphic(20))
			{
				return Convert.ToBase64String(BitmapToBytes(QrCodeImage));
			}
		}
		public static byte[] BitmapToBytes(System.Drawing.Bitmap img)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				// ToArray below returns the whole PNG written here, whatever the stream's
				// position.
				img.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				return stream.ToArray();
			}
		}
	}
}
