/*
 * Tests BasecolorSeparator's private palette builder, reached through reflection, on generated
 * bitmaps, and tests its public sRGB-to-XYZ-to-Lab conversions against known values. Each palette
 * is an ArrayList: hex colors first, then percentages, then one more int per color, then Lab
 * triples as bracketed strings.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace dDo.Tests
{
    public class BasecolorSeparatorTests
    {
        private static ArrayList PaletteFromImage(Bitmap image, string outputPath)
        {
            // The method is found only by its name and the NonPublic and Static flags, so renaming
            // it or making it an instance method leaves this null and fails every palette test.
            MethodInfo method = typeof(BasecolorSeparator).GetMethod("PaletteFromImage", BindingFlags.NonPublic | BindingFlags.Static);
            return (ArrayList)method.Invoke(null, new object[] { image, outputPath });
        }

        // 24 bits a pixel, as a BMP base color map is, so the traverser has to convert to ARGB.
        private static Bitmap Flat(int width, int height, Color color)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(color);
            }
            return bitmap;
        }

        private static void Fill(Bitmap bitmap, Color color, int x, int y, int width, int height)
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Brush brush = new SolidBrush(color))
            {
                graphics.FillRectangle(brush, x, y, width, height);
            }
        }

        [Fact]
        public void PaletteOfTwoFlatColorsIsOrderedByCoverage()
        {
            // Red over 28 of 40 columns gives six sampled columns, blue gives two.
            Bitmap image = Flat(40, 40, Color.FromArgb(200, 100, 50));
            Fill(image, Color.FromArgb(50, 100, 200), 28, 0, 12, 40);
            // A fresh random folder keeps the written PNG apart from other runs, and it is removed
            // once the file has been checked.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string outputPath = Path.Combine(folder, "wall_dDo.png");

            ArrayList palette = PaletteFromImage(image, outputPath);

            Assert.Equal(new[] { "C86432", "3264C8" }, (string[])palette[0]);
            // Six of the eight sampled columns are red, so red holds 75 percent and comes first.
            Assert.Equal(new[] { 75, 25 }, (int[])palette[1]);
            Assert.Equal(new[] { 100, 100 }, (int[])palette[2]);
            // The Lab entry is a bracketed comma list, and parsing it with the invariant culture
            // keeps the decimal point readable under any system locale.
            double[] lab = ((string[])palette[3])[0].Trim('[', ']').Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(53.63, lab[0], 2);
            Assert.Equal(36.31, lab[1], 2);
            Assert.Equal(45.38, lab[2], 2);
            // The using block releases the written file before Directory.Delete, which could fail
            // while the Bitmap still holds it.
            using (Bitmap written = new Bitmap(outputPath))
            {
                // Pixel (39, 39) lies inside the blue strip over columns 28 to 39.
                Assert.Equal(Color.FromArgb(50, 100, 200).ToArgb(), written.GetPixel(39, 39).ToArgb());
            }
            Directory.Delete(folder, true);

            // A transparent map: the alpha byte is zero, and the hex still has six digits.
            Assert.Equal(new[] { "000000" }, (string[])PaletteFromImage(new Bitmap(8, 8, PixelFormat.Format32bppArgb), "")[0]);
        }

        [Fact]
        public void NearColorsMergeAndRareSimilarColorsAreDropped()
        {
            Bitmap image = Flat(200, 200, Color.FromArgb(200, 100, 50));
            // Under delta E 1.5 from the main color: merged into its entry.
            Fill(image, Color.FromArgb(201, 100, 50), 100, 0, 100, 200);
            // Similar in hue, saturation and brightness but farther in Lab, with one sample
            // against thousands: dropped as an error.
            Fill(image, Color.FromArgb(190, 95, 48), 64, 64, 5, 5);

            ArrayList palette = PaletteFromImage(image, "");

            Assert.Equal(new[] { "C86432" }, (string[])palette[0]);
            Assert.Equal(new[] { 100 }, (int[])palette[1]);
            Assert.Equal(new[] { 999 }, (int[])palette[2]);
        }

        [Fact]
        public void WhiteMapsToTheReferenceWhiteAndDarkColorsTakeTheLinearBranch()
        {
            // Pure white must land on the sRGB D65 reference white, and from there on L 100 with a
            // and b at zero.
            double[] xyz = BasecolorSeparator.RGBToXYZ(255, 255, 255);
            Assert.Equal(95.05, xyz[0], 2);
            Assert.Equal(100.0, xyz[1], 2);
            Assert.Equal(108.88, xyz[2], 1);
            double[] lab = BasecolorSeparator.XYZToLAB(xyz[0], xyz[1], xyz[2]);
            Assert.Equal(100.0, lab[0], 1);
            Assert.Equal(0.0, lab[1], 1);
            Assert.Equal(0.0, lab[2], 1);

            // A channel value of 1 is 1/255, about 0.0039, which is below the sRGB threshold, so Y
            // is 100/255/12.92, about 0.0304. Lab then takes its linear branch: 903.3 times
            // 0.000304 gives L near 0.274.
            double[] dark = BasecolorSeparator.RGBToXYZ(1, 1, 1);
            Assert.Equal(100.0 / 255 / 12.92, dark[1], 4);
            Assert.Equal(0.274, BasecolorSeparator.XYZToLAB(dark[0], dark[1], dark[2])[0], 3);
        }
    }
}
