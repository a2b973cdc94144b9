/*
 * Blends a color from a list of key colors, green to yellow to red by default.
 * QueryColorAtNormalizedParameter asks GetLocalBounds which neighbouring pair of keys brackets t.
 * Map then turns t into a 0..1 position within that pair, and each RGB channel is interpolated
 * linearly.
 */
using System.Collections.Generic;
using System.Drawing;


namespace SeltaDex.Utilities
{
    class ColorGradient
    {
        public List<Color> KeyColors { get; set; }
        public ColorGradient()
        {
            KeyColors = new List<Color>{ Color.Green, Color.Yellow, Color.Red };
        }

        public ColorGradient(List<Color> keyColors)
        {
            KeyColors = keyColors;
        }

        public Color QueryColorAtNormalizedParameter(double t)
        {
            Color highBound = Color.Empty;
            Color lowBound = Color.Empty;
            double localParam = double.NaN;

            GetLocalBounds(t, out lowBound, out highBound, out localParam);

            int newRed = (int)(lowBound.R + (highBound.R - lowBound.R) * localParam);
            int newGreen = (int)(lowBound.G + (highBound.G - lowBound.G) * localParam);
            int newBlue = (int)(lowBound.B + (highBound.B - lowBound.B) * localParam);

            // Example: t = 0.75 falls in the yellow (255,255,0) to red (255,0,0) segment at
            // localParam 0.5. Green becomes (int)127.5 = 127, so the result is (255,127,0).
            return Color.FromArgb(newRed, newGreen, newBlue);
        }

        void GetLocalBounds(double t, out Color lowBound, out Color highBound, out double localParam)
        {
            highBound = Color.Empty;
            lowBound = Color.Empty;
            // If no segment contains t, as for t outside 0..1, these defaults remain; Color.Empty
            // has zero channels, so the blended result is black.
            localParam = -1.0;

            double colorRange0 = 0.0;
            // Splits 0..1 into Count - 1 equal segments; three keys give two segments of width
            // 0.5.
            double colorRangeWidth = 1.0 / (KeyColors.Count - 1);

            for (int i = 0; i < KeyColors.Count - 1; i++)
            {
                // Because of <=, a boundary belongs to the lower segment, so t = 0.5 picks
                // green–yellow with localParam 1, which gives yellow.
                if (t >= colorRange0 && t <= colorRange0 + colorRangeWidth)
                {
                    lowBound = KeyColors[i];
                    highBound = KeyColors[i + 1];
                    localParam = Map(t, colorRange0, colorRange0 + colorRangeWidth, 0.0, 1.0);
                    return;
                }

                colorRange0 += colorRangeWidth;
            }
        }

        double Map(double t, double min, double max, double minTarget, double maxTarget)
        {
            // Linear remap; for example, t = 0.75 mapped from 0.5..1 onto 0..1 gives 0.5.
            return minTarget + (t - min) * (maxTarget - minTarget) / (max - min);
        }
    }
}
