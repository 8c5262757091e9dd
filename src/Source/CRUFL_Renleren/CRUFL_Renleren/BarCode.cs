/*
 * Renders numeric Interleaved 2 of 5 barcodes and QR codes as JPEG files under the temp folder,
 * and returns the file path to COM callers. Each public method first builds a cache path from a
 * SHA-1 hash of its inputs through GetPath, returns at once if that file exists, and otherwise
 * draws the image and writes it with SaveImage. For Int2of5, Encode turns the digits into a string
 * of bar and space symbols, CalculateBarCodeWidth sums their widths, and GenerateBarCode paints
 * them from left to right. QR images come from the ZXing library.
 */
namespace CRUFL_Renleren
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Security.Cryptography;

    /// <summary>
    /// BarCode class implementation as DLL for communication with COM interface compatible programming languages.
    /// </summary>
    [ComVisible(true)]
    [Guid("23EC518F-1E8C-4D09-BAA7-858498F3B6E0")]
    [ClassInterface(ClassInterfaceType.None)]
    public class BarCode : IBarCode
    {
        /// <summary>
        /// Barcode background color.
        /// </summary>
        private readonly Brush BarCodeBackColor = Brushes.White;

        /// <summary>
        /// Barcode "lines color".
        /// </summary>
        private readonly Brush BarCodeColor = Brushes.Black;

        /// <summary>
        /// Image quality.
        /// </summary>
        private readonly long Quality = 100;

        /// <summary>
        /// Gets the cache path.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="format">The format.</param>
        /// <param name="height">The height.</param>
        /// <param name="scale">The scale.</param>
        /// <returns></returns>
        private string GetPath(
            string data,
            string format,
            int height,
            int scale = 1)
        {
            // The null separators keep the fields apart, so height 12 with scale 3 and height 1
            // with scale 23 hash differently. The format is left out of the hash but still
            // separates the caches, because it names the directory.
            string fileName = ComputeHash(height.ToString() + "\0" + scale.ToString() + "\0" + data);

            // The first two of the 40 uppercase hex characters name a subfolder, which spreads the
            // cached files over up to 256 directories per format.
            string directory = Path.Combine(
                Path.GetTempPath(),
                @"RENLEREN\CRUFL\" + format + @"\" + fileName.Substring(0, 2));
            
            // The remaining 38 hex characters form the file name, so equal inputs always map to
            // the same file.
            string path = Path.Combine(directory, fileName.Substring(2) + ".jpg");

            // This returns quietly when the folder already exists, so calling it on every request
            // is harmless.
            Directory.CreateDirectory(directory);

            return path;
        }

        /// <summary>
        /// Generates the interleaved 2of5 barcode.
        /// </summary>
        /// <exception cref="System.Exception">Encoding process returned empty</exception>
        /// <param name="data">Barcode data</param>
        /// <param name="height">Barcode height</param>
        /// <param name="scale">Scale</param>
        /// <returns>Path of the barcode image file</returns>
        public string Int2of5(string data, int height, int scale)
        {
            // Zero padding means the image is exactly as wide as the bars and exactly as tall as
            // the height argument.
            int horizontalPadding = 0;
            int verticalPadding = 0;

            string path = GetPath(data, "Int2of5", height, scale);

            // A file that already exists is reused as it stands, so changes to the colors, quality
            // or drawing code do not reach inputs that were rendered earlier.
            if (File.Exists(path))
            {
                return path;
            }

            // Passing -1 as the width makes GenerateBarCode compute the width from the encoded
            // symbols and the scale.
            using (Bitmap image = GenerateBarCode(data, height, -1, scale, horizontalPadding, verticalPadding))
            {
                SaveImage(image, path);
            }

            return path;
        }

        /// <summary>
        /// Generates the qr code.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="size">Width and height of the code</param>
        /// <param name="margin">Margin around the code</param>
        /// <returns>Path of the barcode image file</returns>
        public string QRCode(string data, int size, int margin)
        {
            // The margin goes into the scale slot, so it becomes part of the cache key together
            // with the size and the data.
            string path = GetPath(data, "QRCode", size, margin);

            if (File.Exists(path))
            {
                return path;
            }

            ZXing.BarcodeWriter QRCodeWriter = new ZXing.BarcodeWriter();
            // A single size is used for both width and height, which gives a square image.
            QRCodeWriter.Options = new ZXing.Common.EncodingOptions { Width = size, Height = size, Margin = margin };
            QRCodeWriter.Format = ZXing.BarcodeFormat.QR_CODE;

            // The Bitmap is disposed once the JPEG has been written. Only the path leaves this
            // method.
            using (Bitmap image = new Bitmap(QRCodeWriter.Write(data)))
            {
                SaveImage(image, path);
            }

            return path;
        }

        /// <summary>
        /// Finds the code image.
        /// </summary>
        /// <param name="formatId">The format id.</param>
        /// <returns></returns>
        private ImageCodecInfo FindImageCode(Guid formatId)
        {
            // The first installed encoder whose format GUID matches is used. If none matches, null
            // is returned.
            foreach (ImageCodecInfo encoder in ImageCodecInfo.GetImageEncoders())
            {
                if (encoder.FormatID == formatId)
                {
                    return encoder;
                }
            }
            return null;
        }

        /// <summary>
        /// Saves the image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="path">The path.</param>
        private void SaveImage(Bitmap image, string path)
        {
            ImageCodecInfo encoder = FindImageCode(ImageFormat.Jpeg.Guid);

            EncoderParameters parameters = new EncoderParameters(1);

            // Quality 100 is the top of the JPEG quality scale, which keeps the edges of the bars
            // as sharp as JPEG allows.
            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, Quality);

            image.Save(path, encoder, parameters);
        }

        /// <summary>
        /// Computes the hash.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        private string ComputeHash(string input)
        {
            // SHA-1 serves here only to turn an input string into a fixed-length file name.
            using (var sha1 = new SHA1Managed())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(input));
                StringBuilder sb = new StringBuilder(hash.Length * 2);

                foreach (byte b in hash)
                {
                    // "X2" writes each byte as two uppercase hex digits, so the 20-byte hash
                    // becomes 40 characters.
                    sb.Append(b.ToString("X2"));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Generate bargode
        /// </summary>
        /// <param name="data">Numeric data to encode</param>
        /// <param name="height">Barcode height</param>
        /// <param name="width">Barcode width</param>
        /// <param name="scaleFactor">Linesize in pixel</param>
        /// <param name="horizontalPadding">Left and right padding</param>
        /// <param name="verticalPadding">Top and bottom padding</param>
        /// <returns>Generated barcode image</returns>
        private Bitmap GenerateBarCode(string data, int height = 20, int width = -1, int scaleFactor = 1, int horizontalPadding = 0, int verticalPadding = 0)
        {
            try
            {
                // Invalid input makes Encode throw before any drawing starts.
                var encoded = Encode(data);
                if (string.IsNullOrEmpty(encoded))
                {
                    throw new Exception("Encoding process returned empty");
                }

                if (encoded[0].ToString() == "#")
                {
                    throw new Exception(encoded);
                }

                // Because every digit pattern in Encode has exactly two wide elements, the width
                // comes to (9 + 18 × pairs) × scale. For example, "12" at scale 1 gives 27 pixels.
                if (width <= 0)
                {
                    width = CalculateBarCodeWidth(encoded, scaleFactor);
                }

                // Padding is added on both sides of each dimension, so a 27-pixel code with a
                // horizontal padding of 5 becomes 37 pixels wide.
                width += (horizontalPadding * 2);
                height += (verticalPadding * 2);

                var left = horizontalPadding;
                var narrowBarWidth = scaleFactor;
                // Wide elements are three times the width of narrow ones.
                var wideBarWidth = 3 * scaleFactor;

                var image = new Bitmap(width, height);
                using (var graphics = Graphics.FromImage(image))
                {
                    // The white background fill is what shows through where nothing else is drawn.
                    graphics.FillRectangle(Brushes.White, 0, 0, width, height);

                    for (int i = 0; i < encoded.Length; i++)
                    {
                        // A and B are narrow and wide spaces, painted in the background color. X
                        // and Y are narrow and wide bars, painted in the bar color. Each one moves
                        // the x position by its width.
                        switch (encoded[i].ToString())
                        {
                            case "A":
                                graphics.FillRectangle(BarCodeBackColor, left, verticalPadding, narrowBarWidth, height); left += narrowBarWidth;
                                break;

                            case "B":
                                graphics.FillRectangle(BarCodeBackColor, left, verticalPadding, wideBarWidth, height); left += wideBarWidth;
                                break;

                            case "X":
                                graphics.FillRectangle(BarCodeColor, left, verticalPadding, narrowBarWidth, height); left += narrowBarWidth;
                                break;

                            case "Y":
                                graphics.FillRectangle(BarCodeColor, left, verticalPadding, wideBarWidth, height); left += wideBarWidth;
                                break;
                        }
                    }

                    return image;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Calculates the barcode widht
        /// </summary>
        /// <param name="encodedData">The encoded data</param>
        /// <param name="scaleFactor">Line obscaling factor</param>
        /// <returns>Total barcode width in pixels</returns>
        private int CalculateBarCodeWidth(string encodedData, int scaleFactor)
        {
            // Narrow and wide widths are summed in the same way GenerateBarCode draws them, so the
            // image is exactly as wide as its bars.
            int width = 0;

            var narrowBarWidth = scaleFactor;
            var wideBarWidth = 3 * scaleFactor;

            for (int i = 0; i < encodedData.Length; i++)
            {
                switch (encodedData[i].ToString())
                {
                    case "A":
                        width += narrowBarWidth;
                        break;

                    case "B":
                        width += wideBarWidth;
                        break;

                    case "X":
                        width += narrowBarWidth;
                        break;

                    case "Y":
                        width += wideBarWidth;
                        break;
                }
            }

            return width;
        }

        /// <summary>
        /// Encodes the interleaved 2/5 data
        /// </summary>
        /// <param name="Data">Numeric data to encode</param>
        /// <returns>Data encoded</returns>
        private static string Encode(string Data)
        {
            // Each digit maps to five elements with exactly two 1s, where a 1 means wide and a 0
            // means narrow.
            IDictionary<int, string> EncodingSchemes = new Dictionary<int, string>()
                {
                    {0, "00110"},
                    {1, "10001"},
                    {2, "01001"},
                    {3, "11000"},
                    {4, "00101"},
                    {5, "10100"},
                    {6, "01100"},
                    {7, "00011"},
                    {8, "10010"},
                    {9, "01010"},
                };

            if (string.IsNullOrEmpty(Data))
            {
                throw new Exception("No data received");
            }

            // The input may contain only the ASCII digits 0 to 9, so signs, spaces and separators
            // are rejected.
            if (System.Text.RegularExpressions.Regex.IsMatch(Data, "[^0-9]"))
            {
                throw new Exception("Only numbers are accepted");
            }

            // Digits are interleaved in pairs, so an odd count cannot be encoded.
            if (Data.Length % 2 != 0)
            {
                throw new Exception("Number os digits have to be even");
            }

            var Pairs = new List<KeyValuePair<int, string>>();

            for (int i = 0; i < Data.Length; i++)
            {
                Pairs.Add(new KeyValuePair<int, string>(Convert.ToInt32(Data[i].ToString()), EncodingSchemes[Convert.ToInt32(Data[i].ToString())]));
            }

            var Encoded = string.Empty;

            // The first digit of each pair sets the bars (X or Y) and the second sets the spaces
            // between them (A or B). For "12", the patterns 10001 and 01001 give YAXBXAXAYB.
            for (int i = 0; i < Pairs.Count; i += 2)
            {
                var First = Pairs[i].Value;
                var Second = Pairs[i + 1].Value;

                for (int ix = 0; ix < 5; ix++)
                {
                    Encoded += (First[ix].ToString() == "0" ? "X" : "Y") + (Second[ix].ToString() == "0" ? "A" : "B");
                }
            }

            // The result is wrapped in the start pattern (narrow bar, narrow space, twice) and the
            // stop pattern (wide bar, narrow space, narrow bar).
            return "XAXA" + Encoded + "YAX";
        }
    }
}
