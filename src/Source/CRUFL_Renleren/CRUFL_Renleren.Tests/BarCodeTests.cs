/*
 * Tests the barcode class's two drawing functions. Each drawing test passes its call to Redraw,
 * which deletes the file from the first call so the second call must draw it again and return the
 * same path. The test then opens that image, checks its size and decodes it with ZXing. A theory
 * checks the messages Int2of5 throws for bad data.
 */
namespace CRUFL_Renleren.Tests
{
    using System;
    using System.Drawing;
    using System.IO;
    using Xunit;

    public class BarCodeTests
    {
        /// <summary>
        /// xUnit creates a new test class instance for each test, so each test gets its own
        /// BarCode.
        /// </summary>
        private readonly IBarCode barCode = new BarCode();

        /// <summary>
        /// Deletes the cached file of the first call, so that the second call draws it again.
        /// </summary>
        private static string Redraw(Func<string> call)
        {
            string path = call();
            File.Delete(path);
            Assert.Equal(path, call());
            return path;
        }

        /// <summary>
        /// Reads the barcode in the image, drawn in the middle of a wider white bitmap for a quiet zone.
        /// </summary>
        private static string Read(Bitmap image, ZXing.BarcodeFormat format)
        {
            // The 100 extra pixels give a 50-pixel white border on every side.
            using (Bitmap page = new Bitmap(image.Width + 100, image.Height + 100))
            using (Graphics graphics = Graphics.FromImage(page))
            {
                graphics.Clear(Color.White);
                graphics.DrawImage(image, 50, 50, image.Width, image.Height);

                ZXing.BarcodeReader reader = new ZXing.BarcodeReader();
                reader.Options.PossibleFormats = new[] { format };
                // Returns null when ZXing finds no barcode of the given format, so the equality
                // assert fails.
                return reader.Decode(page)?.Text;
            }
        }

        [Fact]
        public void Int2of5DrawsTheDigitsAtTheGivenHeight()
        {
            string path = Redraw(() => barCode.Int2of5("1234567890", 50, 2));

            using (Bitmap image = new Bitmap(path))
            {
                Assert.Equal(50, image.Height);
                Assert.Equal("1234567890", Read(image, ZXing.BarcodeFormat.ITF));
            }
        }

        [Theory]
        [InlineData("", "No data received")]
        [InlineData("12a4", "Only numbers are accepted")]
        [InlineData("123", "Number os digits have to be even")]
        public void Int2of5RefusesBadData(string data, string message)
        {
            // Assert.Throws matches the exact type, so a subclass such as ArgumentException would
            // fail the test.
            Exception e = Assert.Throws<Exception>(() => barCode.Int2of5(data, 50, 2));
            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void QRCodeDrawsTheDataAtTheGivenSize()
        {
            string path = Redraw(() => barCode.QRCode("hello world", 200, 2));

            using (Bitmap image = new Bitmap(path))
            {
                Assert.Equal(new Size(200, 200), image.Size);
                Assert.Equal("hello world", Read(image, ZXing.BarcodeFormat.QR_CODE));
            }

            // A margin of 20 instead of 2 must give a different path, so the margin is part of the
            // file's identity.
            Assert.NotEqual(path, barCode.QRCode("hello world", 200, 20));
        }
    }
}
