// Stand-in for the CAD host's colors: a true color, an index color or a color-book color, and the
// converter that reads "r,g,b" and an index back.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Autodesk.AutoCAD.Colors
{
    /// <summary>
    /// This enum has only ByColor and ByAci, unlike the host's ColorMethod, which also has ByLayer,
    /// ByBlock, ByPen, Foreground and None.
    /// </summary>
    public enum ColorMethod { ByColor, ByAci }

    [Serializable]
    public sealed class Color
    {
        ColorMethod m_method;
        byte m_red, m_green, m_blue;
        short m_index;
        string m_bookName, m_colorName;

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color { m_method = ColorMethod.ByColor, m_red = red, m_green = green, m_blue = blue };
        }

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            return new Color { m_method = colorMethod, m_index = colorIndex };
        }

        public static Color FromNames(string colorName, string bookName)
        {
            return new Color { m_method = ColorMethod.ByColor, m_colorName = colorName, m_bookName = bookName };
        }

        public ColorMethod ColorMethod { get { return m_method; } }
        public byte Red { get { return m_red; } }
        public byte Green { get { return m_green; } }
        public byte Blue { get { return m_blue; } }
        public short ColorIndex { get { return m_index; } }
        public string BookName { get { return m_bookName; } }
        public string ColorName { get { return m_colorName; } }
        public bool HasColorName { get { return !string.IsNullOrEmpty(m_colorName); } }
    }

    public sealed class ColorConverter : TypeConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string[] parts = Convert.ToString(value, CultureInfo.InvariantCulture).Split(',');
            if (parts.Length == 3)
                return Color.FromRgb(byte.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
                    byte.Parse(parts[1].Trim(), CultureInfo.InvariantCulture), byte.Parse(parts[2].Trim(), CultureInfo.InvariantCulture));
            short index = short.Parse(parts[0].Trim(), CultureInfo.InvariantCulture);
            if (parts.Length != 1 || index < 0 || index > 256)
                throw new FormatException("Not a color: " + value);
            return Color.FromColorIndex(ColorMethod.ByAci, index);
        }
    }
}
