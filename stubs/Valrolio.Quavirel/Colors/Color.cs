// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): Color and ColorMethod, entity and layer colours by index (ACI), by layer/block, or true colour.
using System;

namespace Valrolio.Quavirel.Colors
{
    /// <summary>
    /// How a colour is given.
    /// </summary>
    public enum ColorMethod
    {
        ByLayer = 0xC0,
        ByBlock = 0xC1,
        None = 0xC8,
    }

    /// <summary>
    /// A colour: by layer (index 256), by block (index 0), a palette index (1-255), or a true colour (RGB).
    /// A new colour is by layer.
    /// </summary>
    public sealed class Color
    {
        private enum Kind
        {
            ByLayer,
            ByBlock,
            Index,
            TrueColor,
            None,
        }

        private static readonly string[] BasicNames = { null, "red", "yellow", "green", "cyan", "blue", "magenta", "white" };

        private Kind _kind;
        private short _index;
        private byte _r, _g, _b;

        public Color()
        {
            _kind = Kind.ByLayer;
            _index = 256;
        }

        /// <summary>
        /// A colour from a palette index. The method decides by layer (256) or by block (0); otherwise the
        /// index itself picks the colour (0 = by block, 256 = by layer, 257 = none).
        /// </summary>
        public static Color FromColorIndex(ColorMethod method, short index)
        {
            Color c = new Color();
            if (method == ColorMethod.ByLayer || index == 256)
            {
                c._kind = Kind.ByLayer;
                c._index = 256;
            }
            else if (method == ColorMethod.ByBlock || index == 0)
            {
                c._kind = Kind.ByBlock;
                c._index = 0;
            }
            else if (index < 0 || index > 256)
            {
                c._kind = Kind.None;
                c._index = 257;
            }
            else
            {
                c._kind = Kind.Index;
                c._index = index;
            }
            return c;
        }

        public static Color FromRgb(byte r, byte g, byte b)
        {
            Color c = new Color();
            c._kind = Kind.TrueColor;
            c._r = r;
            c._g = g;
            c._b = b;
            c._index = NearestIndex(r, g, b);
            return c;
        }

        public static Color FromColor(System.Drawing.Color c)
        {
            return FromRgb(c.R, c.G, c.B);
        }

        /// <summary>The palette index: 0 by block, 256 by layer, the nearest index for a true colour.</summary>
        public short ColorIndex
        {
            get { return _index; }
        }

        /// <summary>The displayed colour. By layer and by block show as index 7 (white).</summary>
        public System.Drawing.Color ColorValue
        {
            get
            {
                switch (_kind)
                {
                    case Kind.TrueColor:
                        return System.Drawing.Color.FromArgb(_r, _g, _b);
                    case Kind.Index:
                        return IndexToColor(_index);
                    default:
                        return IndexToColor(7);
                }
            }
        }

        /// <summary>The name shown to the user: ByLayer, ByBlock, a basic colour name, the index, or "R,G,B".</summary>
        public string ColorNameForDisplay
        {
            get
            {
                switch (_kind)
                {
                    case Kind.ByLayer:
                        return "ByLayer";
                    case Kind.ByBlock:
                        return "ByBlock";
                    case Kind.None:
                        return "None";
                    case Kind.TrueColor:
                        return string.Format("{0},{1},{2}", _r, _g, _b);
                    default:
                        return _index < BasicNames.Length ? BasicNames[_index] : _index.ToString();
                }
            }
        }

        /// <summary>True for an RGB colour, false for by layer, by block and palette indices.</summary>
        internal bool IsTrueColor
        {
            get { return _kind == Kind.TrueColor; }
        }

        public override string ToString()
        {
            return ColorNameForDisplay;
        }

        public override bool Equals(object obj)
        {
            Color o = obj as Color;
            return o != null && o._kind == _kind && o._index == _index && o._r == _r && o._g == _g && o._b == _b;
        }

        public override int GetHashCode()
        {
            return ((int)_kind << 24) ^ (_index << 16) ^ (_r << 8) ^ _g ^ (_b << 4);
        }

        /// <summary>
        /// The colour of a palette index: 1-7 the basic colours, 8/9 and 250-255 greys, 10-249 a hue
        /// wheel in steps of 15 degrees with five shades each.
        /// </summary>
        internal static System.Drawing.Color IndexToColor(int index)
        {
            switch (index)
            {
                case 1: return System.Drawing.Color.FromArgb(255, 0, 0);
                case 2: return System.Drawing.Color.FromArgb(255, 255, 0);
                case 3: return System.Drawing.Color.FromArgb(0, 255, 0);
                case 4: return System.Drawing.Color.FromArgb(0, 255, 255);
                case 5: return System.Drawing.Color.FromArgb(0, 0, 255);
                case 6: return System.Drawing.Color.FromArgb(255, 0, 255);
                case 7: return System.Drawing.Color.FromArgb(255, 255, 255);
                case 8: return System.Drawing.Color.FromArgb(128, 128, 128);
                case 9: return System.Drawing.Color.FromArgb(192, 192, 192);
            }
            if (index >= 250 && index <= 255)
            {
                int v = Math.Min(255, 51 + (index - 250) * 41);
                return System.Drawing.Color.FromArgb(v, v, v);
            }
            if (index < 10 || index > 249) return System.Drawing.Color.FromArgb(255, 255, 255);

            double hue = (index / 10 - 1) * 15.0;
            int shade = index % 10;
            double value = new[] { 1.0, 1.0, 0.65, 0.65, 0.5, 0.5, 0.3, 0.3, 0.15, 0.15 }[shade];
            double saturation = shade % 2 == 0 ? 1.0 : 0.5;
            return FromHsv(hue, saturation, value);
        }

        private static System.Drawing.Color FromHsv(double hue, double saturation, double value)
        {
            double c = value * saturation;
            double x = c * (1 - Math.Abs((hue / 60.0) % 2 - 1));
            double m = value - c;
            double r, g, b;
            if (hue < 60) { r = c; g = x; b = 0; }
            else if (hue < 120) { r = x; g = c; b = 0; }
            else if (hue < 180) { r = 0; g = c; b = x; }
            else if (hue < 240) { r = 0; g = x; b = c; }
            else if (hue < 300) { r = x; g = 0; b = c; }
            else { r = c; g = 0; b = x; }
            return System.Drawing.Color.FromArgb((int)Math.Round((r + m) * 255), (int)Math.Round((g + m) * 255), (int)Math.Round((b + m) * 255));
        }

        private static short NearestIndex(byte r, byte g, byte b)
        {
            short best = 7;
            int bestDist = int.MaxValue;
            for (short i = 1; i <= 255; i++)
            {
                System.Drawing.Color c = IndexToColor(i);
                int dr = c.R - r, dg = c.G - g, db = c.B - b;
                int dist = dr * dr + dg * dg + db * db;
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = i;
                }
            }
            return best;
        }
    }
}
