using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace dDo
{
    class BasecolorSeparator
    {
        public static void Test(MainWindow mw)
        {
            PaletteFromImage(new Bitmap("C:/Users/jdoe/Downloads/tileset/styletest/wall_color.bmp"), "");

        }

        /// <summary>
        /// Converts by encoding into an in-memory BMP and loading that into a GDI+ Bitmap. A copy
        /// is returned, as a bitmap loaded from a stream needs that stream open while it lives.
        /// </summary>
        public static Bitmap BitmapFromSource(BitmapSource bitmapsource)
        {
            Bitmap bitmap;
            using (var outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                using (Bitmap streamBitmap = new Bitmap(outStream))
                {
                    bitmap = new Bitmap(streamBitmap);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Returns a list of ['hex', coverage percent, bleed, [L, a, b]] entries ordered by
        /// coverage, descending. It returns [] when the clipboard image can't be read, and a single
        /// gray entry when no colors are found.
        /// </summary>
        public static string GetPaletteJSXString(string baseColorPath)
        {
            double minIslandSizeMultiplier = 0.5;

            // Copy image to clipboard
            string extension = Path.GetExtension(baseColorPath);
            // The script copies the whole image to the clipboard, trying a merged copy first and
            // falling back to a plain one, then closes without saving. Backslashes become forward
            // slashes in the script path, and an apostrophe is escaped so it stays in the string.
            string command = "open(File('" + baseColorPath.Replace(@"\", "/").Replace("'", @"\'") + "')); var aD = activeDocument; aD.selection.selectAll(); try { aD.selection.copy(true); } catch(e) { aD.selection.copy(false); } aD.close(SaveOptions.DONOTSAVECHANGES);";
            CommonFunctions.RunJSXInstruction("", command, true);

            Bitmap baseColorBitmap;
            try
            {
                // Any failure reading or converting the clipboard image yields an empty list.
                baseColorBitmap = BitmapFromSource(Clipboard.GetImage());
            } catch (Exception)
            {
                return "[]";
            }

            // Only the extension at the end is replaced, so wall.png becomes wall_dDo.png, and
            // wall becomes wall_dDo.png.
            string palettePath = baseColorPath.Substring(0, baseColorPath.Length - extension.Length) + "_dDo.png";

            ArrayList organizedPalette = PaletteFromImage(baseColorBitmap, palettePath);
            baseColorBitmap.Dispose();
            string[] hexValues = (string[])organizedPalette[0];
            int[] pixelValues = (int[])organizedPalette[1];
            int[] bleedValues = (int[])organizedPalette[2];
            string[] labValues = (string[])organizedPalette[3];

            string jsonString = "[";
            for (int i = 0; i < hexValues.Length; i++)
            {
                // Bleed is halved and rounded to even: 7 gives 3.5, which becomes 4, and 5 gives
                // 2.5, which becomes 2.
                jsonString += "['" + hexValues[i] + "', " + pixelValues[i] + ", " + Math.Round(bleedValues[i] * minIslandSizeMultiplier) + ", " + labValues[i] + "], ";
            }
            // The string is "[" (length 1) when no entries were added. Otherwise this strips the
            // trailing ", ".
            if (jsonString.Length >= 2)
            {
                jsonString = jsonString.Substring(0, jsonString.Length - 2);
            } else
            {
                CommonFunctions.Alert("Warning", "Could not find any color islands. Make sure you have hooked up a flat base color map into the color slot (and not, say, a diffuse map) and try again!");
                jsonString += "['808080', 100, 100, [54,0,0]]";
            }
            jsonString += "]";

            return jsonString;
        }

        /// <summary>
        /// Euclidean distance between the two colors in Lab (CIE76).
        /// </summary>
        static double deltaE(Color color1, Color color2)
        {
            double[] labValue1 = RGBToLAB(color1);
            double[] labValue2 = RGBToLAB(color2);

            double subValue1 = labValue1[0] - labValue2[0];
            double subValue2 = labValue1[1] - labValue2[1];
            double subValue3 = labValue1[2] - labValue2[2];

            double deltaValue = Math.Sqrt(Math.Pow(subValue1, 2) + Math.Pow(subValue2, 2) + Math.Pow(subValue3, 2));

            return deltaValue;
        }

        static double[] RGBToLAB(Color color)
        {
            double[] xyzValues = RGBToXYZ(color.R, color.G, color.B);
            double[] labValues = XYZToLAB(xyzValues[0], xyzValues[1], xyzValues[2]);
            return labValues;
        }

        static ArrayList PaletteFromImage(Bitmap image, string outputPath)
        {
            /*
             VALUES TO CHANGE FOR COLOR INFLUENCE ON FLOOD FILL AND PALETTE
             */
            ImageTraverser traverser = new ImageTraverser(image);
            SortedDictionary<int, ArrayList> uniqueColors = new SortedDictionary<int, ArrayList>(); //basecolor hex: [count:int, floodfillcoords: list]

            int height = traverser.ImageHeight;
            int width = traverser.ImageWidth;

            int HorizontalScanDistance = 4; //default 4
            int VerticalScanDistance = HorizontalScanDistance; //default 4
            bool bindHV = false; //default false
            bool bindD = false; //default false
            double colorDistance = 1.5; //default 1.5

            int vertScan = 0;
            for (; vertScan < height - VerticalScanDistance;)
            {
                // Both loops step by four, and the bounds keep the +4 lookups inside the image.
                for (int horScan = 0; horScan < width - HorizontalScanDistance; horScan += HorizontalScanDistance)
                {
                    //look 4 pixels down diagonally, then 4 pixels straight down and across from the first one to look for other pixels with a similar color
                    if (traverser[horScan, vertScan].Equals(traverser[horScan + HorizontalScanDistance, vertScan + VerticalScanDistance]))
                    {
                        bindHV = false; // the down check is skipped when the right pixel matches
                        if (!(bindD = traverser[horScan, vertScan].Equals(traverser[horScan + HorizontalScanDistance, vertScan])))
                        {
                            if (!(bindHV = traverser[horScan, vertScan].Equals(traverser[horScan, vertScan + VerticalScanDistance])))
                            {
                                continue;
                            }
                        }

                        int imageColor = traverser[horScan, vertScan];
                        bool uniqueColorExists = false;

                        // A color with no exact key is merged into the first existing key within
                        // colorDistance in Lab. Only when none is that close does it get its own
                        // entry.
                        if (!uniqueColors.Keys.Contains(imageColor)) //if the unique colors dictionary DOESNT have the current color
                        {
                            Color unknownColor = Color.FromArgb(imageColor);
                            for (int i = 0; i < uniqueColors.Count; i++)
                            {
                                var current = uniqueColors.ElementAt(i);
                                Color targetColor = Color.FromArgb(current.Key);

                                double colorDelta = deltaE(targetColor, unknownColor);
                                
                                if (colorDelta < colorDistance) {
                                    uniqueColors[current.Key][0] = (int) uniqueColors[current.Key][0] + 1; //increment color count
                                    (uniqueColors[current.Key][1] as ArrayList).Add(new int[] { horScan, vertScan });
                                    uniqueColorExists = true;
                                    break;
                                }
                            }
                            if (!uniqueColorExists)
                            {
                                uniqueColors.Add(imageColor, new ArrayList() { 1, new ArrayList() { new int[] { horScan, vertScan } } });
                            }
                        }
                        else
                        {
                            uniqueColors[imageColor][0] = (int) uniqueColors[imageColor][0] + 1; //increment color count
                            (uniqueColors[imageColor][1] as ArrayList).Add(new int[] { horScan, vertScan });
                        }

                        // Neighbor points are added only when the color is kept under its own key.
                        // A sample merged into a near color adds just itself, so a new or
                        // exact-match sample counts three, and a merged one counts one.
                        if (!uniqueColorExists)
                        {
                            //add the dimensions of the two pixels that exist at the same place as the main one we just found so that flood fill has reference points to start at
                            uniqueColors[imageColor][0] = (int) uniqueColors[imageColor][0] + 1;
                            (uniqueColors[imageColor][1] as ArrayList).Add(new int[] { horScan + HorizontalScanDistance, vertScan + VerticalScanDistance });
                            if (bindD)
                            {
                                uniqueColors[imageColor][0] = (int) uniqueColors[imageColor][0] + 1;
                                (uniqueColors[imageColor][1] as ArrayList).Add(new int[] { horScan + HorizontalScanDistance, vertScan });
                            }
                            if (bindHV)
                            {
                                uniqueColors[imageColor][0] = (int) uniqueColors[imageColor][0] + 1;
                                (uniqueColors[imageColor][1] as ArrayList).Add(new int[] { horScan, vertScan + VerticalScanDistance });
                            }
                        }
                    }
                }
                vertScan += VerticalScanDistance;
            }

            //How important the hue (first value), saturation (2nd value), and brightness (3rd value) should be in deciding if two colors are considered the same or not
            // Similar colors with a pixel count far below that of the main color are considered errors and removed
            double colorFreqTolerance = 0.001d;
            double deltaHueTolerance = 36d; //(36/360) * 100 = 10%
            double satTolerance = 0.2d;
            double brightTolerance = 0.2d;
            // Removing entries shifts positions inside the loops, so the whole comparison runs
            // eight times over the shrinking set.
            for (int k = 0; k < 8; k++)
            {
                for (int j = 0; j < uniqueColors.Count; j++)
                {
                    var current = uniqueColors.ElementAt(j);
                    Color currentColor = Color.FromArgb(current.Key);
                    float currentHue = currentColor.GetHue();
                    float currentSaturation = currentColor.GetSaturation();
                    float currentBrightness = currentColor.GetBrightness();
                    // Hues just under 360 are mirrored, so 355 compares as 5 and sits close to
                    // reds near 0.
                    if (currentHue > 350)
                    { //fix offset for reds
                        currentHue = 360 - currentHue;
                    }

                    for (int l = 0; l < uniqueColors.Count; l++)
                    {
                        if (l != j)
                        {
                            var nextColor = uniqueColors.ElementAt(l);
                            Color nextColorActual = Color.FromArgb(nextColor.Key);
                            float nextColorHue = nextColorActual.GetHue();
                            float nextSaturation = nextColorActual.GetSaturation();
                            float nextBrightness = nextColorActual.GetBrightness();
                            if (nextColorHue > 350)
                            { //fix offset for reds
                                nextColorHue = 360 - nextColorHue;
                            }

                            // Hue is in degrees, and saturation and brightness run from 0 to 1, so
                            // the limits are 36 degrees and 0.2 on each of the other two.
                            if (Math.Abs(nextColorHue - currentHue) <= deltaHueTolerance && Math.Abs(nextSaturation - currentSaturation) <= satTolerance && Math.Abs(nextBrightness - currentBrightness) <= brightTolerance)
                            {
                                int mainColorFreq = (int) uniqueColors[current.Key][0];
                                int nextColorFreq = (int) uniqueColors[nextColor.Key][0];
                                double colorFreqOffset = (double)nextColorFreq / mainColorFreq;
                                // With 5000 counts for the current color, a similar color with 4
                                // (ratio 0.0008) is dropped, and its count is discarded rather than
                                // added to the current one.
                                if (colorFreqOffset < colorFreqTolerance) //if there is an error, remove it
                                {
                                    uniqueColors.Remove(nextColor.Key);
                                }
                            }
                        }
                    }
                }
            }

            //If outputPath was given, output a png image of the scanned image
            if (outputPath.Length != 0)
            {
                traverser.Image.Save(outputPath, ImageFormat.Png);
            }

            string[] outHexValues = new string[uniqueColors.Count];
            int[] outPixelValues = new int[uniqueColors.Count];
            int[] outBleedValues = new int[uniqueColors.Count];
            string[] outLabValues = new string[uniqueColors.Count];
            int[] baseColorKeys = new int[uniqueColors.Count];

            // Keys are copied before the draining loop, so each bleed compares against every
            // surviving color, including ones already written out.
            uniqueColors.Keys.CopyTo(baseColorKeys, 0);
            int totalPixelCount = 0;
            int paletteIndex = 0;

            while (uniqueColors.Count != 0)
            {
                // On equal counts the later key wins. Each pick is removed at the end of the loop,
                // so the output is ordered by descending count.
                var mostFrequentUC = uniqueColors.Aggregate((left, right) => (int) left.Value[0] > (int) right.Value[0] ? left : right);

                int hexColor = mostFrequentUC.Key;
                // The key is an ARGB int, written as eight digits. Taking six from index 2 drops
                // the alpha pair, so FF336699 becomes 336699 and 08336699 becomes 336699.
                outHexValues[paletteIndex] = hexColor.ToString("X8").Substring(2, 6);
                int pixelCount = (int)uniqueColors[hexColor][0];
                outPixelValues[paletteIndex] = pixelCount;
                totalPixelCount += pixelCount;
                // 999 exceeds the largest possible mean difference of 255, so any other color
                // replaces it. With a single color it stays 999.
                outBleedValues[paletteIndex] = 999;

                Color mostFrequentRGB = Color.FromArgb(hexColor);
                double[] outXYZValues = RGBToXYZ(mostFrequentRGB.R, mostFrequentRGB.G, mostFrequentRGB.B);
                double[] outLABValues = XYZToLAB(outXYZValues[0], outXYZValues[1], outXYZValues[2]);
                // Culture-dependent ToString may use a comma as the decimal separator. It is
                // replaced so the numbers read with dots in the script.
                outLabValues[paletteIndex] = "[" + outLABValues[0].ToString().Replace(",", ".") + ", " + outLABValues[1].ToString().Replace(",", ".") + ", " + outLABValues[2].ToString().Replace(",", ".") + "]";

                for (int i = 0; i < baseColorKeys.Length; i++)
                {
                    Color targetColor = Color.FromArgb(baseColorKeys[i]);
                    if (targetColor != mostFrequentRGB)
                    {
                        // Bleed is the mean absolute channel difference to the closest other
                        // palette color. For example, (200,100,50) against (190,110,50) gives
                        // (10+10+0)/3 = 6.67, stored as 7.
                        int subtractedColorsNormalized = (int)Math.Round((Math.Abs(mostFrequentRGB.R - targetColor.R) + Math.Abs(mostFrequentRGB.G - targetColor.G) + Math.Abs(mostFrequentRGB.B - targetColor.B)) / 3.0d);
                        if (subtractedColorsNormalized < outBleedValues[paletteIndex])
                        {
                            outBleedValues[paletteIndex] = subtractedColorsNormalized;
                        }
                    }
                }
                uniqueColors.Remove(hexColor);
                paletteIndex++;
            }

            for (int i = 0; i < outPixelValues.Length; i++)
            {
                // Each share is rounded on its own, so the percentages may not sum to exactly 100.
                // totalPixelCount is nonzero whenever this loop runs, since every entry holds at
                // least one count.
                outPixelValues[i] = (int)Math.Round(((float)outPixelValues[i] / totalPixelCount) * 100f);
            }

            traverser.Dispose();
            // GetPaletteJSXString reads these by index in the order hex, coverage, bleed, Lab.
            ArrayList returnPalette = new ArrayList(3) { outHexValues, outPixelValues, outBleedValues, outLabValues };
            return returnPalette;
        }

        /// <summary>
        /// Applies sRGB companding and the D65 matrix. White (255,255,255) maps to about (95.05,
        /// 100, 108.88).
        /// </summary>
        public static double[] RGBToXYZ(int r, int g, int b) //from RGB values (0-255, 0-255, 0-255) to CIE-XYZ color space equivalent
        {
            //https://stackoverflow.com/questions/10568852/rgb-to-cie-lab

            double rSRGB = r / 255f;
            double gSRGB = g / 255f; //normalize from (0 - 1) division
            double bSRGB = b / 255f;
            if (rSRGB > 0.04045)
            {
                rSRGB = Math.Pow(((rSRGB + 0.055) / 1.055), 2.4); //convert to linear RGB
            }
            else
            {
                rSRGB /= 12.92;
            }
            if (gSRGB > 0.04045)
            {
                gSRGB = Math.Pow(((gSRGB + 0.055) / 1.055), 2.4);
            }
            else
            {
                gSRGB /= 12.92;
            }
            if (bSRGB > 0.04045)
            {
                bSRGB = Math.Pow(((bSRGB + 0.055) / 1.055), 2.4);
            }
            else
            {
                bSRGB /= 12.92;
            }

            rSRGB *= 100.0d; //scale to 0 - 100
            gSRGB *= 100.0d;
            bSRGB *= 100.0d;

            return new double[] { rSRGB * 0.4124 + gSRGB * 0.3576 + bSRGB * 0.1805, rSRGB * 0.2126 + gSRGB * 0.7152 + bSRGB * 0.0722, rSRGB * 0.0193 + gSRGB * 0.1192 + bSRGB * 0.9505 };
        }

        /// <summary>
        /// The reference white matches the white point of RGBToXYZ, so white gives L 100 with a and
        /// b near 0. At or below 0.008856 a linear segment replaces the cube root.
        /// </summary>
        public static double[] XYZToLAB(double x, double y, double z)
        {
            double Xr = 95.047;
            double Yr = 100.00;
            double Zr = 108.883;

            double xr = x / Xr;
            double yr = y / Yr;
            double zr = z / Zr;

            double one_third = 1d / 3d;
            double scaleFactor = 16d / 116d;

            if (xr > 0.008856)
            {
                xr = Math.Pow(xr, one_third);
            }
            else
            {
                xr = ((7.787* xr) + scaleFactor);
            }
            if (yr > 0.008856)
            {
                yr = Math.Pow(yr, one_third);
            }
            else
            {
                yr = ((7.787 * yr) + scaleFactor);
            }
            if (zr > 0.008856)
            {
                zr = Math.Pow(zr, one_third);
            }
            else
            {
                zr = ((7.787 * zr) + scaleFactor);
            }

            return new double[] { (116.0 * yr) - 16.0, 500.0 * (xr - yr), 200.0 * (yr - zr) };
        }
    }
}
