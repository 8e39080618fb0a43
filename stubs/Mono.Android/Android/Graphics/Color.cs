// Stand-in for the Android host (Mono.Android): Android.Graphics.Color, a 32-bit ARGB colour value.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Graphics
{
    public partial struct Color : IEquatable<Color>
    {
        private readonly int color;

        public Color(int argb)
        {
            color = argb;
        }

        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            color = (a << 24) | (r << 16) | (g << 8) | b;
        }

        public Color(int r, int g, int b) : this((byte)r, (byte)g, (byte)b, (byte)255)
        {
        }

        public Color(int r, int g, int b, int a) : this((byte)r, (byte)g, (byte)b, (byte)a)
        {
        }

        public byte A => (byte)((color >> 24) & 0xFF);
        public byte R => (byte)((color >> 16) & 0xFF);
        public byte G => (byte)((color >> 8) & 0xFF);
        public byte B => (byte)(color & 0xFF);

        public int ToArgb() => color;

        public static Color FromArgb(int argb) => new Color(argb);

        public static Color FromArgb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);

        public static Color FromArgb(int red, int green, int blue) => new Color(red, green, blue, 255);

        public static int Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha).color;

        public static int Rgb(int red, int green, int blue) => Argb(255, red, green, blue);

        public static int GetAlphaComponent(int color) => (color >> 24) & 0xFF;
        public static int GetRedComponent(int color) => (color >> 16) & 0xFF;
        public static int GetGreenComponent(int color) => (color >> 8) & 0xFF;
        public static int GetBlueComponent(int color) => color & 0xFF;

        private static readonly Dictionary<string, int> Names = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["black"] = unchecked((int)0xFF000000),
            ["darkgray"] = unchecked((int)0xFF444444),
            ["gray"] = unchecked((int)0xFF888888),
            ["lightgray"] = unchecked((int)0xFFCCCCCC),
            ["white"] = unchecked((int)0xFFFFFFFF),
            ["red"] = unchecked((int)0xFFFF0000),
            ["green"] = unchecked((int)0xFF00FF00),
            ["blue"] = unchecked((int)0xFF0000FF),
            ["yellow"] = unchecked((int)0xFFFFFF00),
            ["cyan"] = unchecked((int)0xFF00FFFF),
            ["magenta"] = unchecked((int)0xFFFF00FF),
            ["transparent"] = 0,
        };

        /// <summary>Parses "#RRGGBB", "#AARRGGBB", "#RGB", "#ARGB" or a colour name, as Android does.</summary>
        public static Color ParseColor(string colorString)
        {
            if (string.IsNullOrEmpty(colorString))
            {
                throw new ArgumentException("Unknown color");
            }

            if (colorString[0] == '#')
            {
                string hex = colorString.Substring(1);
                // Three- and four-digit forms are expanded by doubling each digit, so "#F80"
                // becomes FF8800 and then FFFF8800; Android's ParseColor accepts only six or eight
                // digits and throws for these.
                if (hex.Length == 3 || hex.Length == 4)
                {
                    // short forms as in resource XML
                    var expanded = new System.Text.StringBuilder();
                    foreach (char c in hex)
                    {
                        expanded.Append(c).Append(c);
                    }

                    hex = expanded.ToString();
                }

                if (!long.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long value) || (hex.Length != 6 && hex.Length != 8))
                {
                    throw new ArgumentException("Unknown color");
                }

                if (hex.Length == 6)
                {
                    value |= 0xFF000000;
                }

                return new Color(unchecked((int)value));
            }

            // Only these twelve names are known here; names that Android's table also accepts,
            // such as grey, aqua, lime, navy or silver, throw ArgumentException in this stub.
            if (Names.TryGetValue(colorString, out int named))
            {
                return new Color(named);
            }

            throw new ArgumentException("Unknown color");
        }

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Transparent => new Color(0);
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Green => new Color(unchecked((int)0xFF008000));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color Gray => new Color(unchecked((int)0xFF808080));
        public static Color DarkGray => new Color(unchecked((int)0xFFA9A9A9));
        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));
        public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));
        public static Color Orange => new Color(unchecked((int)0xFFFFA500));

        public static implicit operator int(Color c) => c.color;

        public static bool operator ==(Color left, Color right) => left.color == right.color;

        public static bool operator !=(Color left, Color right) => left.color != right.color;

        public bool Equals(Color other) => color == other.color;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => color;

        public override string ToString() => "#" + ((uint)color).ToString("X8", CultureInfo.InvariantCulture);
    }
}
