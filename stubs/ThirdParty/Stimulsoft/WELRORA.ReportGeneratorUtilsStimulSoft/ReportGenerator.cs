// Stand-in for the maker's Stimulsoft-based report generator: writes a plain one-page PDF itself.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace WELRORA.ReportGeneratorUtilsStimulSoft
{
    /// <summary>
    /// Makes the program's PDF documents.
    /// </summary>
    [Export(typeof(IReportGenerator))]
    public class ReportGenerator : IReportGenerator
    {
        private const double PageWidth = 595;   // A4 in points
        private const double PageHeight = 842;
        private const double Margin = 40;
        private const double TitleHeight = 30;

        /// <inheritdoc />
        public void ExportImageAsPdf(string title, string imageFile, string pdfFile)
        {
            int width, height;
            byte[] pixels = ReadRgbPixels(imageFile, out width, out height);

            // The image fills the page below the title, keeping its aspect ratio.
            double scale = Math.Min((PageWidth - 2 * Margin) / width, (PageHeight - 2 * Margin - TitleHeight) / height);
            double shownWidth = width * scale, shownHeight = height * scale;
            double top = PageHeight - Margin - TitleHeight;

            string text = Escape(title ?? string.Empty);
            string content = string.Format(CultureInfo.InvariantCulture,
                "BT /F1 16 Tf {0} {1} Td ({2}) Tj ET\nq {3:0.###} 0 0 {4:0.###} {0} {5:0.###} cm /Im1 Do Q\n",
                Margin, PageHeight - Margin - 16, text, shownWidth, shownHeight, top - shownHeight);

            var objects = new List<byte[]>
            {
                Ascii("<< /Type /Catalog /Pages 2 0 R >>"),
                Ascii("<< /Type /Pages /Kids [3 0 R] /Count 1 >>"),
                Ascii(string.Format(CultureInfo.InvariantCulture,
                    "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Resources << /XObject << /Im1 4 0 R >> /Font << /F1 6 0 R >> >> /Contents 5 0 R >>",
                    PageWidth, PageHeight)),
                StreamObject(string.Format(CultureInfo.InvariantCulture,
                    "<< /Type /XObject /Subtype /Image /Width {0} /Height {1} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /FlateDecode",
                    width, height), ZlibCompress(pixels)),
                StreamObject("<<", Ascii(content)),
                Ascii("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"),
                Ascii("<< /Title (" + text + ") /Producer (WELRORA report generator) >>")
            };

            using (var file = File.Create(pdfFile))
            {
                var offsets = new List<long>();
                Write(file, Ascii("%PDF-1.4\n"));
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(file.Position);
                    Write(file, Ascii((i + 1) + " 0 obj\n"));
                    Write(file, objects[i]);
                    Write(file, Ascii("\nendobj\n"));
                }

                long xref = file.Position;
                var trailer = new StringBuilder();
                trailer.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
                foreach (var offset in offsets)
                {
                    trailer.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
                }
                trailer.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R /Info 7 0 R >>\n");
                trailer.Append("startxref\n").Append(xref).Append("\n%%EOF\n");
                Write(file, Ascii(trailer.ToString()));
            }
        }

        /// <summary>
        /// The image's pixels as rows of R, G, B bytes, top row first.
        /// </summary>
        private static byte[] ReadRgbPixels(string imageFile, out int width, out int height)
        {
            using (var bitmap = new Bitmap(imageFile))
            {
                width = bitmap.Width;
                height = bitmap.Height;
                var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                try
                {
                    var row = new byte[Math.Abs(data.Stride)];
                    var pixels = new byte[width * height * 3];
                    for (int y = 0; y < height; y++)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                        for (int x = 0; x < width; x++)
                        {
                            // The bitmap holds blue, green, red.
                            int target = (y * width + x) * 3;
                            pixels[target] = row[x * 3 + 2];
                            pixels[target + 1] = row[x * 3 + 1];
                            pixels[target + 2] = row[x * 3];
                        }
                    }
                    return pixels;
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
            }
        }

        /// <summary>
        /// The zlib format (RFC 1950) that PDF's FlateDecode reads.
        /// </summary>
        private static byte[] ZlibCompress(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                output.WriteByte(0x78);
                output.WriteByte(0x9C);
                using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
                {
                    deflate.Write(data, 0, data.Length);
                }

                uint a = 1, b = 0;
                foreach (byte value in data)
                {
                    a = (a + value) % 65521;
                    b = (b + a) % 65521;
                }
                uint adler = (b << 16) | a;
                output.WriteByte((byte)(adler >> 24));
                output.WriteByte((byte)(adler >> 16));
                output.WriteByte((byte)(adler >> 8));
                output.WriteByte((byte)adler);
                return output.ToArray();
            }
        }

        /// <summary>
        /// A stream object: <paramref name="dictionaryStart"/> is the dictionary without its end; /Length is added.
        /// </summary>
        private static byte[] StreamObject(string dictionaryStart, byte[] data)
        {
            using (var output = new MemoryStream())
            {
                Write(output, Ascii(dictionaryStart + " /Length " + data.Length + " >>\nstream\n"));
                Write(output, data);
                Write(output, Ascii("\nendstream"));
                return output.ToArray();
            }
        }

        /// <summary>
        /// A PDF string's text: backslash and parentheses escaped, characters outside Latin-1 as '?'.
        /// </summary>
        private static string Escape(string text)
        {
            var result = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '\\' || c == '(' || c == ')')
                {
                    result.Append('\\');
                }
                result.Append(c < 32 || c > 255 ? '?' : c);
            }
            return result.ToString();
        }

        private static byte[] Ascii(string text)
        {
            return Encoding.GetEncoding(28591).GetBytes(text);
        }

        private static void Write(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }
    }
}
