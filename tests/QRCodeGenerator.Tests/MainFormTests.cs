/*
 * Exercises MainForm and HelpDialog without showing them. Private fields and methods are reached
 * by reflection through Field and Call. Rendered QR codes are checked by decoding them with
 * ZXing's BarcodeReader. Test parallelization is disabled for the whole assembly, and one test
 * writes user settings that a later MainForm constructor reads back.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZXing;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QRCodeGenerator.Tests
{
    // The form is never shown: its Load shows the trial prompt, a modal message box.
    public class MainFormTests
    {
        /// <summary>
        /// Only non-public instance members match these flags. A static or public name makes
        /// GetField or GetMethod return null, so the following GetValue or Invoke throws.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, Private).GetValue(target);
        }

        static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, Private).Invoke(target, args);
        }

        static string Decode(Bitmap bitmap)
        {
            Result result = new BarcodeReader().Decode(bitmap);
            // BarcodeReader.Decode returns null when it finds no barcode, so an unreadable image
            // gives null and fails the caller's equality assertion instead of throwing.
            return result == null ? null : result.Text;
        }

        [Fact]
        public void TypingDrawsThePreview()
        {
            using (var form = new MainForm())
            {
                // Setting Text alone is expected to redraw the preview, with no explicit redraw
                // call.
                Field<TextBox>(form, "m_TextBox").Text = "Hello QR";
                Assert.Equal("Hello QR", Decode((Bitmap)Field<PictureBox>(form, "m_PictureBox").Image));
            }
        }

        [Fact]
        public void LongTextFitsTheLargestSizeOnly()
        {
            string text = new string('x', 100);
            using (var form = new MainForm())
            {
                // The same 100-character text is expected to pass the preview check when drawn at
                // 300 pixels but fail it at 50.
                Call(form, "PictureBox_ReDraw", text, 300);
                Assert.True((bool)Call(form, "QRCodePreviewCheck", 300));
                Call(form, "PictureBox_ReDraw", text, 50);
                Assert.False((bool)Call(form, "QRCodePreviewCheck", 50));
            }
        }

        [Fact]
        public void SavingWritesTheChosenFormatAndSize()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            using (var form = new MainForm())
            {
                Field<TextBox>(form, "m_TextBox").Text = "https://example.com/";
                foreach (var format in new[] { ".png", ".gif" })
                {
                    string path = Path.Combine(folder, "QRCode" + format);
                    Field<SaveFileDialog>(form, "m_SaveFileDialog").FileName = path;
                    // The save handler is called directly with FileName preset, as if Save had
                    // been pressed in the dialog. Each pass writes a different extension.
                    Call(form, "SaveFileDialog_SaveButtonClick", form, new CancelEventArgs());
                    using (var saved = new Bitmap(path))
                    {
                        // Whatever the format, a 300 by 300 pixel image is expected.
                        Assert.Equal(new Size(300, 300), saved.Size);
                        Assert.Equal("https://example.com/", Decode(saved));
                    }
                }
            }
            // This runs only when every assertion passes, so a failing run leaves the folder in
            // the temp directory.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SettingsAreKeptBetweenStarts()
        {
            DateTime date = DateTime.Today.AddDays(-3);
            using (var form = new MainForm())
            {
                // A date three days back is planted before closing so that the closing handler
                // stores a known value, which a new form must then load.
                form.GetType().GetField("FirstAccessDate", Private).SetValue(form, date);
                Call(form, "Form_Closing", form, new FormClosingEventArgs(CloseReason.UserClosing, false));
            }
            var settings = (System.Configuration.ApplicationSettingsBase)typeof(MainForm).Assembly
                .GetType("QRCodeGenerator.Properties.Settings").GetProperty("Default").GetValue(null);
            // Reload rereads the stored values, so the checks see what closing saved and not
            // values held in memory by the Default instance.
            settings.Reload();
            Assert.Equal(true, settings["Initialized"]);
            using (var form = new MainForm())
                Assert.Equal(date, Field<DateTime>(form, "FirstAccessDate"));
        }

        [Fact]
        public void HelpDialogShowsTheVersionAndOpensTheShownHomepage()
        {
            // Mono opens no URL here, so the homepage is a script that leaves a file behind.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string homepage = Path.Combine(folder, "homepage"), opened = Path.Combine(folder, "opened");
            File.WriteAllText(homepage, "#!/bin/sh\ntouch '" + opened + "'\n");
            // The script must be executable before it can be started as a process.
            Process.Start("chmod", "+x " + homepage).WaitForExit();
            using (var dialog = new HelpDialog(homepage, Path.Combine(folder, "support")))
            {
                Assert.Equal("QRCodeGenerator Ver 1.0.0", Field<Label>(dialog, "labelSoftware").Text);
                Assert.Equal(homepage, Field<LinkLabel>(dialog, "linkLabelText").Text);
                // The click handler is invoked with null event args, and it is expected to start
                // whatever the link shows.
                Call(dialog, "linkLabelText_Clicked", dialog, null);
            }
            // The script runs in another process, so the marker file is polled every 100 ms for up
            // to 50 tries, about five seconds.
            for (int i = 0; i < 50 && !File.Exists(opened); i++)
                System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(opened));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void GeneratedBase64IsAReadablePng()
        {
            // Japanese text checks that non-ASCII content survives generation and decoding.
            byte[] png = Convert.FromBase64String(new QRGenerator.QRGenerator().GenerateQRCode("QR 日本語"));
            // A PNG file begins with byte 0x89 followed by the ASCII letters P, N, G.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { png[0], png[1], png[2], png[3] });
            using (var bitmap = new Bitmap(new MemoryStream(png)))
                Assert.Equal("QR 日本語", Decode(bitmap));
        }
    }
}
