/*
 * Builds a 400 by 300 PNG bar chart from the "value" children of an XML document's root element.
 * Each bar is scaled against the largest value and drawn over its label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Rentador.Chart
{
    /// <summary>
    /// Draws the gd:value children of a gd:chart node, each a number with a label attribute, as a
    /// bar chart scaled to the largest value, and gives it as PNG.
    /// </summary>
    public class RentadorChart
    {
        private const int Width = 400;
        private const int Height = 300;
        private const int LabelHeight = 20;

        public byte[] ProcessChart(XmlDocument chart)
        {
            var labels = new List<string>();
            var values = new List<double>();
            foreach (XmlNode node in chart.DocumentElement.ChildNodes)
            {
                if (node.LocalName == "value")
                {
                    labels.Add(node.Attributes["label"] == null ? string.Empty : node.Attributes["label"].Value);
                    // Commas become dots and the text is parsed with the invariant culture, so
                    // "3,5" reads as 3.5.
                    values.Add(double.Parse(node.InnerText.Replace(',', '.'), CultureInfo.InvariantCulture));
                }
            }

            // Max starts at 0, so when no value is above 0 every bar has zero height.
            double max = 0;
            values.ForEach(v => max = Math.Max(max, v));
            using (var bitmap = new Bitmap(Width, Height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new System.Drawing.Font(FontFamily.GenericSansSerif, 9))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                // Each value gets an equal slot, with at least one slot to avoid dividing by zero.
                // Four values give 100-pixel slots with bars 50 wide starting 25 in.
                float slot = (float)Width / Math.Max(values.Count, 1);
                for (int i = 0; i < values.Count; i++)
                {
                    // Bars use up to 270 pixels (300 - 20 - 10) and stand on the label band at y =
                    // 280; a value half the maximum gets 135.
                    float barHeight = max > 0 ? (float)(values[i] / max * (Height - LabelHeight - 10)) : 0;
                    graphics.FillRectangle(Brushes.SteelBlue, i * slot + slot / 4, Height - LabelHeight - barHeight, slot / 2, barHeight);
                    graphics.DrawString(labels[i], font, Brushes.Black, new RectangleF(i * slot, Height - LabelHeight, slot, LabelHeight),
                                        new StringFormat { Alignment = StringAlignment.Center });
                }
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
