// Stand-in for Xamarin.Forms: value types, enums, image/web sources and type converters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    // ---------------------------------------------------------------- type converters

    public abstract class TypeConverter
    {
        public virtual bool CanConvertFrom(Type sourceType) => sourceType == typeof(string);
        [Obsolete] public virtual object ConvertFrom(object o) => ConvertFromInvariantString(o?.ToString());
        [Obsolete] public virtual object ConvertFrom(CultureInfo culture, object o) => ConvertFromInvariantString(o?.ToString());
        public virtual object ConvertFromInvariantString(string value) => throw new NotSupportedException();
        public virtual string ConvertToInvariantString(object value) => value?.ToString();
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class TypeConverterAttribute : Attribute
    {
        public TypeConverterAttribute(Type type) { ConverterTypeName = type.AssemblyQualifiedName; ConverterType = type; }
        public TypeConverterAttribute(string typeName) { ConverterTypeName = typeName; ConverterType = Type.GetType(typeName); }
        public string ConverterTypeName { get; }
        internal Type ConverterType { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class ColorTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => Color.Parse(value);
    }

    public class ThicknessTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var p = TypeConversion.Numbers(value);
            switch (p.Length)
            {
                case 1: return new Thickness(p[0]);
                case 2: return new Thickness(p[0], p[1]);
                case 4: return new Thickness(p[0], p[1], p[2], p[3]);
            }
            throw new InvalidOperationException($"Cannot convert \"{value}\" into Thickness");
        }
    }

    public class CornerRadiusTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var p = TypeConversion.Numbers(value);
            if (p.Length == 1) return new CornerRadius(p[0]);
            if (p.Length == 4) return new CornerRadius(p[0], p[1], p[2], p[3]);
            throw new InvalidOperationException($"Cannot convert \"{value}\" into CornerRadius");
        }
    }

    public class LayoutOptionsConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = value.Trim();
            if (v.StartsWith("LayoutOptions.")) v = v.Substring(14);
            var f = typeof(LayoutOptions).GetField(v, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f == null) throw new InvalidOperationException($"Cannot convert \"{value}\" into LayoutOptions");
            return f.GetValue(null);
        }
    }

    public class GridLengthTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = value.Trim();
            if (v.Equals("auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
            if (v == "*") return GridLength.Star;
            if (v.EndsWith("*")) return new GridLength(double.Parse(v.Substring(0, v.Length - 1), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(v, CultureInfo.InvariantCulture));
        }
    }

    public class RowDefinitionCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var c = new RowDefinitionCollection();
            var conv = new GridLengthTypeConverter();
            foreach (var s in value.Split(',')) c.Add(new RowDefinition { Height = (GridLength)conv.ConvertFromInvariantString(s) });
            return c;
        }
    }

    public class ColumnDefinitionCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var c = new ColumnDefinitionCollection();
            var conv = new GridLengthTypeConverter();
            foreach (var s in value.Split(',')) c.Add(new ColumnDefinition { Width = (GridLength)conv.ConvertFromInvariantString(s) });
            return c;
        }
    }

    public class RectangleTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var parts = value.Split(',').Select(s => s.Trim()).ToArray();
            if (parts.Length != 4) throw new InvalidOperationException($"Cannot convert \"{value}\" into Rectangle");
            double P(string s) => s.Equals("AutoSize", StringComparison.OrdinalIgnoreCase) ? AbsoluteLayout.AutoSize : double.Parse(s, CultureInfo.InvariantCulture);
            return new Rectangle(P(parts[0]), P(parts[1]), P(parts[2]), P(parts[3]));
        }
    }

    public class BoundsTypeConverter : RectangleTypeConverter { }

    public class PointTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var p = TypeConversion.Numbers(value);
            return new Point(p[0], p[1]);
        }
    }

    public class SizeTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var p = TypeConversion.Numbers(value);
            return new Size(p[0], p[1]);
        }
    }

    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value == null) return null;
            return Uri.TryCreate(value, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https")
                ? ImageSource.FromUri(uri) : ImageSource.FromFile(value);
        }
    }

    public class WebViewSourceTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => new UrlWebViewSource { Url = value };
    }

    public class KeyboardTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = value.Trim();
            if (v.StartsWith("Keyboard.")) v = v.Substring(9);
            var p = typeof(Keyboard).GetProperty(v, BindingFlags.Public | BindingFlags.Static);
            if (p == null) throw new InvalidOperationException($"Cannot convert \"{value}\" into Keyboard");
            return p.GetValue(null);
        }
    }

    public class FontSizeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var d)) return d;
            // Named sizes come from the fixed table in Device.GetNamedSize, not from the platform
            // as in Xamarin.Forms.
            if (Enum.TryParse<NamedSize>(value.Trim(), true, out var ns)) return Device.GetNamedSize(ns, typeof(Label));
            throw new InvalidOperationException($"Cannot convert \"{value}\" into font size");
        }
    }

    public class FontAttributesConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => TypeConversion.ParseEnum(typeof(FontAttributes), value);
    }

    public class TextAlignmentConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = value.Trim();
            if (v.Equals("Left", StringComparison.OrdinalIgnoreCase)) return TextAlignment.Start;
            if (v.Equals("Right", StringComparison.OrdinalIgnoreCase)) return TextAlignment.End;
            if (v.Equals("Middle", StringComparison.OrdinalIgnoreCase)) return TextAlignment.Center;
            return TypeConversion.ParseEnum(typeof(TextAlignment), v);
        }
    }

    public class TextDecorationConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => TypeConversion.ParseEnum(typeof(TextDecorations), value);
    }

    public class TypeTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => Type.GetType(value);
    }

    public class ItemsLayoutTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var parts = value.Split(',').Select(s => s.Trim()).ToArray();
            int span = parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 1;
            switch (parts[0])
            {
                case "VerticalList": return LinearItemsLayout.Vertical;
                case "HorizontalList": return LinearItemsLayout.Horizontal;
                case "VerticalGrid": return new GridItemsLayout(span, ItemsLayoutOrientation.Vertical);
                case "HorizontalGrid": return new GridItemsLayout(span, ItemsLayoutOrientation.Horizontal);
            }
            throw new InvalidOperationException($"Cannot convert \"{value}\" into IItemsLayout");
        }
    }

    /// <summary>Converts values between types the way XAML and bindings do.</summary>
    public static class TypeConversion
    {
        static readonly Dictionary<Type, TypeConverter> Known = new Dictionary<Type, TypeConverter>
        {
            { typeof(Color), new ColorTypeConverter() },
            { typeof(Thickness), new ThicknessTypeConverter() },
            { typeof(CornerRadius), new CornerRadiusTypeConverter() },
            { typeof(LayoutOptions), new LayoutOptionsConverter() },
            { typeof(GridLength), new GridLengthTypeConverter() },
            { typeof(Rectangle), new RectangleTypeConverter() },
            { typeof(Point), new PointTypeConverter() },
            { typeof(Size), new SizeTypeConverter() },
            { typeof(ImageSource), new ImageSourceConverter() },
            { typeof(WebViewSource), new WebViewSourceTypeConverter() },
            { typeof(Keyboard), new KeyboardTypeConverter() },
            { typeof(Type), new TypeTypeConverter() },
            { typeof(IItemsLayout), new ItemsLayoutTypeConverter() },
            { typeof(ItemsLayout), new ItemsLayoutTypeConverter() },
            { typeof(RowDefinitionCollection), new RowDefinitionCollectionTypeConverter() },
            { typeof(ColumnDefinitionCollection), new ColumnDefinitionCollectionTypeConverter() },
        };

        internal static double[] Numbers(string value)
            => value.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();

        public static object ParseEnum(Type enumType, string value)
        {
            var v = value.Trim();
            var prefix = enumType.Name + ".";
            var parts = v.Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries);
            long acc = 0;
            foreach (var raw in parts)
            {
                var p = raw.Trim();
                if (p.StartsWith(prefix)) p = p.Substring(prefix.Length);
                acc |= Convert.ToInt64(Enum.Parse(enumType, p, true), CultureInfo.InvariantCulture);
            }
            return Enum.ToObject(enumType, acc);
        }

        public static TypeConverter GetConverter(Type t)
        {
            if (t == null) return null;
            if (Known.TryGetValue(t, out var c)) return c;
            var attr = t.GetCustomAttribute<TypeConverterAttribute>();
            if (attr?.ConverterType != null && typeof(TypeConverter).IsAssignableFrom(attr.ConverterType))
                return (TypeConverter)Activator.CreateInstance(attr.ConverterType);
            return null;
        }

        /// <summary>Converts a XAML string to a target type (also honouring a converter declared on the member).</summary>
        public static object FromString(string value, Type target, MemberInfo member = null)
        {
            if (member != null)
            {
                var ma = member.GetCustomAttribute<TypeConverterAttribute>();
                if (ma?.ConverterType != null && typeof(TypeConverter).IsAssignableFrom(ma.ConverterType))
                    return ((TypeConverter)Activator.CreateInstance(ma.ConverterType)).ConvertFromInvariantString(value);
                var sa = member.GetCustomAttribute<System.ComponentModel.TypeConverterAttribute>();
                if (sa != null)
                {
                    var ct = Type.GetType(sa.ConverterTypeName);
                    if (ct != null && typeof(System.ComponentModel.TypeConverter).IsAssignableFrom(ct))
                        return ((System.ComponentModel.TypeConverter)Activator.CreateInstance(ct)).ConvertFromInvariantString(value);
                }
            }
            if (TryConvert(value, target, out var r)) return r;
            throw new InvalidOperationException($"Cannot convert \"{value}\" into {target}");
        }

        public static bool TryConvert(object value, Type target, out object result)
        {
            result = null;
            if (target == null) return false;
            if (value == null) { result = null; return !target.IsValueType || Nullable.GetUnderlyingType(target) != null; }
            if (target.IsInstanceOfType(value)) { result = value; return true; }
            var under = Nullable.GetUnderlyingType(target);
            if (under != null) target = under;
            if (target.IsInstanceOfType(value)) { result = value; return true; }
            try
            {
                if (target == typeof(string)) { result = value.ToString(); return true; }
                if (value is string s)
                {
                    if (target == typeof(object)) { result = s; return true; }
                    if (target.IsEnum) { result = ParseEnum(target, s); return true; }
                    if (target == typeof(bool)) { result = bool.Parse(s.Trim()); return true; }
                    if (target == typeof(double) || target == typeof(float) || target == typeof(decimal))
                    {
                        var st = s.Trim();
                        if (!double.TryParse(st, NumberStyles.Float, CultureInfo.InvariantCulture, out _) && Enum.TryParse<NamedSize>(st, true, out var ns))
                        { result = Convert.ChangeType(Device.GetNamedSize(ns, typeof(Label)), target, CultureInfo.InvariantCulture); return true; }
                    }
                    if (target == typeof(TimeSpan)) { result = TimeSpan.Parse(s, CultureInfo.InvariantCulture); return true; }
                    if (target == typeof(DateTime)) { result = DateTime.Parse(s, CultureInfo.InvariantCulture); return true; }
                    if (target == typeof(Uri)) { result = new Uri(s, UriKind.RelativeOrAbsolute); return true; }
                    if (target == typeof(Font)) { result = Font.SystemFontOfSize((double)new FontSizeConverter().ConvertFromInvariantString(s)); return true; }
                    var conv = GetConverter(target);
                    if (conv != null) { result = conv.ConvertFromInvariantString(s); return true; }
                    if (typeof(IConvertible).IsAssignableFrom(target) && target.IsPrimitive)
                    { result = Convert.ChangeType(s.Trim(), target, CultureInfo.InvariantCulture); return true; }
                    var sc = System.ComponentModel.TypeDescriptor.GetConverter(target);
                    if (sc != null && sc.CanConvertFrom(typeof(string)) && sc.GetType() != typeof(System.ComponentModel.TypeConverter))
                    { result = sc.ConvertFromInvariantString(s); return true; }
                }
                if (target.IsEnum && value is IConvertible)
                { result = Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture)); return true; }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target) && !target.IsEnum && target != typeof(DateTime))
                { result = Convert.ChangeType(value, target, CultureInfo.InvariantCulture); return true; }
                var op = FindImplicit(value.GetType(), target);
                if (op != null) { result = op.Invoke(null, new[] { value }); return true; }
                if (target == typeof(ImageSource) && value is Uri u) { result = ImageSource.FromUri(u); return true; }
            }
            catch (Exception) { return false; }
            return false;
        }

        static MethodInfo FindImplicit(Type from, Type to)
        {
            foreach (var t in new[] { to, from })
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if (m.Name != "op_Implicit" || m.ReturnType != to) continue;
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(from)) return m;
                }
            return null;
        }
    }

    // ---------------------------------------------------------------- Color

    [TypeConverter(typeof(ColorTypeConverter))]
    public struct Color : IEquatable<Color>
    {
        readonly bool _set;
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public Color(double r, double g, double b, double a)
        {
            _set = true;
            R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a);
        }
        public Color(double r, double g, double b) : this(r, g, b, 1) { }
        public Color(double value) : this(value, value, value, 1) { }
        Color(bool dflt) { _set = false; R = G = B = A = -1; }
        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public bool IsDefault => !_set;
        public static Color Default => new Color(false);
        public static Color Accent { get; set; } = FromHex("#FF3498DB");

        public double Hue { get { ToHsl(out var h, out _, out _); return h; } }
        public double Saturation { get { ToHsl(out _, out var s, out _); return s; } }
        public double Luminosity { get { ToHsl(out _, out _, out var l); return l; } }

        void ToHsl(out double h, out double s, out double l)
        {
            double max = Math.Max(R, Math.Max(G, B)), min = Math.Min(R, Math.Min(G, B));
            l = (max + min) / 2; h = s = 0;
            if (max == min) return;
            double d = max - min;
            s = l > 0.5 ? d / (2 - max - min) : d / (max + min);
            if (max == R) h = (G - B) / d + (G < B ? 6 : 0);
            else if (max == G) h = (B - R) / d + 2;
            else h = (R - G) / d + 4;
            h /= 6;
        }

        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b);
        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0);
        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromUint(uint argb) => FromRgba((int)((argb >> 16) & 0xff), (int)((argb >> 8) & 0xff), (int)(argb & 0xff), (int)(argb >> 24));

        public static Color FromHsla(double h, double s, double l, double a = 1.0)
        {
            if (s == 0) return new Color(l, l, l, a);
            double q = l < 0.5 ? l * (1 + s) : l + s - l * s, p = 2 * l - q;
            double Hue(double t) { if (t < 0) t += 1; if (t > 1) t -= 1; if (t < 1.0 / 6) return p + (q - p) * 6 * t; if (t < 0.5) return q; if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6; return p; }
            return new Color(Hue(h + 1.0 / 3), Hue(h), Hue(h - 1.0 / 3), a);
        }

        public static Color FromHex(string hex)
        {
            if (string.IsNullOrEmpty(hex)) return Default;
            var h = hex.Trim();
            if (h.StartsWith("#")) h = h.Substring(1);
            int X(int i) => int.Parse(h.Substring(i, 1) + h.Substring(i, 1), NumberStyles.HexNumber);
            int XX(int i) => int.Parse(h.Substring(i, 2), NumberStyles.HexNumber);
            switch (h.Length)
            {
                case 3: return FromRgb(X(0), X(1), X(2));
                case 4: return FromRgba(X(1), X(2), X(3), X(0));
                case 6: return FromRgb(XX(0), XX(2), XX(4));
                case 8: return FromRgba(XX(2), XX(4), XX(6), XX(0));
            }
            return Default;
        }

        internal static Color Parse(string value)
        {
            var v = value.Trim();
            if (v.StartsWith("#")) return FromHex(v);
            if (v.StartsWith("Color.")) v = v.Substring(6);
            if (v.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
            {
                var inner = v.Substring(v.IndexOf('(') + 1).TrimEnd(')');
                var n = inner.Split(',').Select(x => double.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();
                return n.Length == 4 ? FromRgba(n[0] / 255, n[1] / 255, n[2] / 255, n[3]) : FromRgb((int)n[0], (int)n[1], (int)n[2]);
            }
            var f = typeof(Color).GetField(v, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f != null && f.FieldType == typeof(Color)) return (Color)f.GetValue(null);
            var p = typeof(Color).GetProperty(v, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p != null && p.PropertyType == typeof(Color)) return (Color)p.GetValue(null);
            var sd = System.Drawing.Color.FromName(v);
            if (sd.IsKnownColor) return FromRgba((int)sd.R, (int)sd.G, (int)sd.B, (int)sd.A);
            throw new InvalidOperationException($"Cannot convert \"{value}\" into Color");
        }

        public Color WithAlpha(double alpha) => new Color(R, G, B, alpha);
        public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);
        public Color AddLuminosity(double delta) { ToHsl(out var h, out var s, out var l); return FromHsla(h, s, Clamp(l + delta), A); }
        public Color WithLuminosity(double l) { ToHsl(out var h, out var s, out _); return FromHsla(h, s, l, A); }
        public Color WithHue(double hue) { ToHsl(out _, out var s, out var l); return FromHsla(hue, s, l, A); }
        public Color WithSaturation(double sat) { ToHsl(out var h, out _, out var l); return FromHsla(h, sat, l, A); }

        /// <summary>
        /// Drops the alpha byte when the colour is fully opaque and rounds each channel;
        /// Xamarin.Forms' ToHex always writes the #AARRGGBB form.
        /// </summary>
        public string ToHex()
        {
            if (IsDefault) return "Default";
            int C(double v) => (int)Math.Round(v * 255);
            return A >= 1 ? $"#{C(R):X2}{C(G):X2}{C(B):X2}" : $"#{C(A):X2}{C(R):X2}{C(G):X2}{C(B):X2}";
        }

        public bool Equals(Color o) => _set == o._set && R == o.R && G == o.G && B == o.B && A == o.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(_set, R, G, B, A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        /// <summary>
        /// Returns the hex form here, whereas Xamarin.Forms' Color.ToString gives a bracketed list
        /// of alpha, red, green, blue, hue, saturation and luminosity.
        /// </summary>
        public override string ToString() => ToHex();

        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color DarkGray = FromRgb(169, 169, 169);
        public static readonly Color DimGray = FromRgb(105, 105, 105);
        public static readonly Color Silver = FromRgb(192, 192, 192);
        public static readonly Color WhiteSmoke = FromRgb(245, 245, 245);
        public static readonly Color Gainsboro = FromRgb(220, 220, 220);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color DarkRed = FromRgb(139, 0, 0);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color LightGreen = FromRgb(144, 238, 144);
        public static readonly Color DarkGreen = FromRgb(0, 100, 0);
        public static readonly Color Lime = FromRgb(0, 255, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color LightBlue = FromRgb(173, 216, 230);
        public static readonly Color DarkBlue = FromRgb(0, 0, 139);
        public static readonly Color DodgerBlue = FromRgb(30, 144, 255);
        public static readonly Color SkyBlue = FromRgb(135, 206, 235);
        public static readonly Color LightSkyBlue = FromRgb(135, 206, 250);
        public static readonly Color Navy = FromRgb(0, 0, 128);
        public static readonly Color Yellow = FromRgb(255, 255, 0);
        public static readonly Color Orange = FromRgb(255, 165, 0);
        public static readonly Color OrangeRed = FromRgb(255, 69, 0);
        public static readonly Color Purple = FromRgb(128, 0, 128);
        public static readonly Color Pink = FromRgb(255, 192, 203);
        public static readonly Color Brown = FromRgb(165, 42, 42);
        public static readonly Color Aqua = FromRgb(0, 255, 255);
        public static readonly Color Cyan = FromRgb(0, 255, 255);
        public static readonly Color Fuchsia = FromRgb(255, 0, 255);
        public static readonly Color Magenta = FromRgb(255, 0, 255);
        public static readonly Color Maroon = FromRgb(128, 0, 0);
        public static readonly Color Olive = FromRgb(128, 128, 0);
        public static readonly Color Teal = FromRgb(0, 128, 128);
        public static readonly Color Gold = FromRgb(255, 215, 0);
        public static readonly Color AliceBlue = FromRgb(240, 248, 255);
        public static readonly Color Beige = FromRgb(245, 245, 220);
        public static readonly Color Ivory = FromRgb(255, 255, 240);
        public static readonly Color SteelBlue = FromRgb(70, 130, 180);
        public static readonly Color Tomato = FromRgb(255, 99, 71);
        public static readonly Color SeaGreen = FromRgb(46, 139, 87);
        public static readonly Color LimeGreen = FromRgb(50, 205, 50);
        public static readonly Color CornflowerBlue = FromRgb(100, 149, 237);
    }

    // ---------------------------------------------------------------- geometry

    [TypeConverter(typeof(ThicknessTypeConverter))]
    public struct Thickness : IEquatable<Thickness>
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;
        public bool IsDefault => Left == 0 && Top == 0 && Right == 0 && Bottom == 0;
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public static implicit operator Thickness(Size size) => new Thickness(size.Width, size.Height);
        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
        public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);
        public override string ToString() => FormattableString.Invariant($"{Left},{Top},{Right},{Bottom}");
    }

    [TypeConverter(typeof(CornerRadiusTypeConverter))]
    public struct CornerRadius : IEquatable<CornerRadius>
    {
        public double TopLeft { get; }
        public double TopRight { get; }
        public double BottomLeft { get; }
        public double BottomRight { get; }
        public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
        public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight) { TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight; }
        public static implicit operator CornerRadius(double uniformRadius) => new CornerRadius(uniformRadius);
        public bool Equals(CornerRadius o) => TopLeft == o.TopLeft && TopRight == o.TopRight && BottomLeft == o.BottomLeft && BottomRight == o.BottomRight;
        public override bool Equals(object obj) => obj is CornerRadius c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(TopLeft, TopRight, BottomLeft, BottomRight);
        public static bool operator ==(CornerRadius a, CornerRadius b) => a.Equals(b);
        public static bool operator !=(CornerRadius a, CornerRadius b) => !a.Equals(b);
    }

    [TypeConverter(typeof(PointTypeConverter))]
    public struct Point : IEquatable<Point>
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Point(double x, double y) { X = x; Y = y; }
        public static Point Zero => new Point();
        public double Distance(Point o) => Math.Sqrt((X - o.X) * (X - o.X) + (Y - o.Y) * (Y - o.Y));
        public bool Equals(Point o) => X == o.X && Y == o.Y;
        public override bool Equals(object obj) => obj is Point p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public static bool operator ==(Point a, Point b) => a.Equals(b);
        public static bool operator !=(Point a, Point b) => !a.Equals(b);
        public override string ToString() => FormattableString.Invariant($"{{X={X} Y={Y}}}");
    }

    [TypeConverter(typeof(SizeTypeConverter))]
    public struct Size : IEquatable<Size>
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public Size(double width, double height) { Width = width; Height = height; }
        public static readonly Size Zero = default(Size);
        public bool IsZero => Width == 0 && Height == 0;
        public bool Equals(Size o) => Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is Size s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(Width, Height);
        public static bool operator ==(Size a, Size b) => a.Equals(b);
        public static bool operator !=(Size a, Size b) => !a.Equals(b);
        public override string ToString() => FormattableString.Invariant($"{{Width={Width} Height={Height}}}");
    }

    [TypeConverter(typeof(RectangleTypeConverter))]
    public struct Rectangle : IEquatable<Rectangle>
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public Rectangle(Point loc, Size sz) : this(loc.X, loc.Y, sz.Width, sz.Height) { }
        public static Rectangle Zero => new Rectangle();
        public double Left => X;
        public double Top => Y;
        public double Right => X + Width;
        public double Bottom => Y + Height;
        public Point Location => new Point(X, Y);
        public Size Size => new Size(Width, Height);
        public Point Center => new Point(X + Width / 2, Y + Height / 2);
        public bool Contains(Point p) => p.X >= X && p.X < Right && p.Y >= Y && p.Y < Bottom;
        public bool Equals(Rectangle o) => X == o.X && Y == o.Y && Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is Rectangle r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
        public static bool operator ==(Rectangle a, Rectangle b) => a.Equals(b);
        public static bool operator !=(Rectangle a, Rectangle b) => !a.Equals(b);
        public override string ToString() => FormattableString.Invariant($"{{X={X} Y={Y} Width={Width} Height={Height}}}");
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    [TypeConverter(typeof(LayoutOptionsConverter))]
    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
        public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions l && Equals(l);
        public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
        public override string ToString() => Alignment + (Expands ? "AndExpand" : "");
    }

    public enum GridUnitType { Absolute, Star, Auto }

    [TypeConverter(typeof(GridLengthTypeConverter))]
    public struct GridLength : IEquatable<GridLength>
    {
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type)
        {
            if (value < 0 || double.IsNaN(value)) throw new ArgumentException("value is less than 0 or is not a number", nameof(value));
            Value = value; GridUnitType = type;
        }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
        public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
        public override string ToString() => IsAuto ? "Auto" : IsStar ? FormattableString.Invariant($"{Value}*") : FormattableString.Invariant($"{Value}");
    }

    // ---------------------------------------------------------------- enums

    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    [Flags] public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
    public enum TextTransform { None, Default, Lowercase, Uppercase }
    public enum TextType { Text, Html }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum Aspect { AspectFit, AspectFill, Fill }
    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8,
        PositionProportional = 3, SizeProportional = 12, All = ~0
    }
    public enum SeparatorVisibility { Default, None }
    public enum ListViewCachingStrategy { RetainElement = 0, RecycleElement = 1, RecycleElementAndDataTemplate = 3 }
    public enum ListViewSelectionMode { None, Single }
    public enum SelectionMode { None, Single, Multiple }
    public enum ItemSizingStrategy { MeasureAllItems, MeasureFirstItem }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum ItemsUpdatingScrollMode { KeepItemsInView, KeepScrollOffset, KeepLastItemInView }
    public enum SnapPointsType { None, Mandatory, MandatoryDouble }
    public enum SnapPointsAlignment { Start, Center, End }
    public enum ReturnType { Default, Done, Go, Next, Search, Send }
    public enum ClearButtonVisibility { Never, WhileEditing }
    public enum EditorAutoSizeOption { Disabled, TextChanges }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum FlexJustify { Start = 1, Center = 2, End = 3, SpaceBetween = 4, SpaceAround = 5, SpaceEvenly = 6 }
    public enum FlexWrap { NoWrap, Wrap, Reverse }
    public enum FlexAlignContent { Stretch = 1, Center = 2, Start = 3, End = 4, SpaceBetween = 5, SpaceAround = 6, SpaceEvenly = 7 }
    public enum FlexAlignItems { Stretch = 1, Center = 2, Start = 3, End = 4 }
    public enum FlexAlignSelf { Auto = 0, Stretch = 1, Center = 2, Start = 3, End = 4 }
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }
    public enum ToolbarItemOrder { Default, Primary, Secondary }
    [Flags] public enum SwipeDirection { Right = 1, Left = 2, Up = 4, Down = 8 }
    public enum GestureStatus { Started = 0, Running = 1, Completed = 2, Canceled = 3 }
    public enum DependencyFetchTarget { GlobalInstance, NewInstance }
    public enum KeyboardFlags { None = 0, CapitalizeSentence = 1, Spellcheck = 2, Suggestions = 4, CapitalizeWord = 8, CapitalizeCharacter = 16, CapitalizeNone = 32, All = -1 }

    // ---------------------------------------------------------------- fonts, keyboard

    public struct Font
    {
        public string FontFamily { get; private set; }
        public double FontSize { get; private set; }
        public NamedSize NamedSize { get; private set; }
        public FontAttributes FontAttributes { get; private set; }
        public bool IsDefault => FontSize == 0 && FontFamily == null && FontAttributes == FontAttributes.None;
        public static Font Default => default(Font);
        public static Font SystemFontOfSize(double size, FontAttributes attributes = FontAttributes.None) => new Font { FontSize = size, FontAttributes = attributes };
        public static Font SystemFontOfSize(NamedSize size, FontAttributes attributes = FontAttributes.None) => new Font { NamedSize = size, FontSize = Device.GetNamedSize(size, typeof(Label)), FontAttributes = attributes };
        public static Font OfSize(string name, double size) => new Font { FontFamily = name, FontSize = size };
        public Font WithSize(double size) => new Font { FontFamily = FontFamily, FontSize = size, FontAttributes = FontAttributes };
        public Font WithAttributes(FontAttributes a) => new Font { FontFamily = FontFamily, FontSize = FontSize, FontAttributes = a };
    }

    [TypeConverter(typeof(KeyboardTypeConverter))]
    public class Keyboard
    {
        readonly string _name;
        internal Keyboard(string name) { _name = name; }
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Plain { get; } = new Keyboard("Plain");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Chat { get; } = new Keyboard("Chat");
        public static Keyboard Url { get; } = new Keyboard("Url");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        /// <summary>
        /// The flags survive only inside the keyboard's name; Xamarin.Forms returns a keyboard
        /// object that carries the flags themselves.
        /// </summary>
        public static Keyboard Create(KeyboardFlags flags) => new Keyboard("Custom(" + flags + ")");
        public override string ToString() => _name;
    }

    // ---------------------------------------------------------------- images and web sources

    [TypeConverter(typeof(ImageSourceConverter))]
    public abstract class ImageSource : Element
    {
        public virtual bool IsEmpty => false;
        public static FileImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri) => uri == null ? null : new UriImageSource { Uri = uri };
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = ct => Task.FromResult(stream()) };
        public static ImageSource FromStream(Func<CancellationToken, Task<Stream>> stream) => new StreamImageSource { Stream = stream };
        public static ImageSource FromResource(string resource, Assembly sourceAssembly = null) => new StreamImageSource { Stream = ct => Task.FromResult((sourceAssembly ?? Assembly.GetCallingAssembly()).GetManifestResourceStream(resource)), ResourceName = resource };
        public static ImageSource FromResource(string resource, Type resolvingType) => FromResource(resource, resolvingType.Assembly);
        public static implicit operator ImageSource(string source) => source == null ? null : (ImageSource)new ImageSourceConverter().ConvertFromInvariantString(source);
        public static implicit operator ImageSource(Uri uri) => FromUri(uri);
        public virtual Task<bool> Cancel() => Task.FromResult(false);
    }

    [TypeConverter(typeof(FileImageSourceConverter))]
    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), null);
        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }
        public override bool IsEmpty => string.IsNullOrEmpty(File);
        public static implicit operator FileImageSource(string file) => (FileImageSource)FromFile(file);
        public static implicit operator string(FileImageSource file) => file?.File;
        public override string ToString() => File;
    }

    public class FileImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => value == null ? null : ImageSource.FromFile(value);
    }

    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource), null);
        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }
        /// <summary>
        /// The caching settings are only stored, and no image is ever fetched; Xamarin.Forms'
        /// UriImageSource downloads the image and keeps it in a cache for CacheValidity.
        /// </summary>
        public bool CachingEnabled { get; set; } = true;
        public TimeSpan CacheValidity { get; set; } = TimeSpan.FromDays(1);
        public override bool IsEmpty => Uri == null;
        public override string ToString() => Uri?.ToString();
    }

    public class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }
        internal string ResourceName { get; set; }
        public override bool IsEmpty => Stream == null;
        public override string ToString() => ResourceName ?? "[stream]";
    }

    public sealed class FontImageSource : ImageSource
    {
        /// <summary>
        /// Glyph, FontFamily, Size and Color are plain properties in this stub, so they cannot be
        /// bound or styled, whereas Xamarin.Forms backs them with bindable properties.
        /// </summary>
        public string Glyph { get; set; }
        public string FontFamily { get; set; }
        public double Size { get; set; } = 30;
        public Color Color { get; set; } = Color.Default;
        public override string ToString() => Glyph;
    }

    [TypeConverter(typeof(WebViewSourceTypeConverter))]
    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
        public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.AbsoluteUri };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(UrlWebViewSource), null);
        public string Url { get => (string)GetValue(UrlProperty); set => SetValue(UrlProperty, value); }
        public override string ToString() => Url;
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty HtmlProperty = BindableProperty.Create(nameof(Html), typeof(string), typeof(HtmlWebViewSource), null);
        public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create(nameof(BaseUrl), typeof(string), typeof(HtmlWebViewSource), null);
        public string Html { get => (string)GetValue(HtmlProperty); set => SetValue(HtmlProperty, value); }
        public string BaseUrl { get => (string)GetValue(BaseUrlProperty); set => SetValue(BaseUrlProperty, value); }
        public override string ToString() => Html;
    }
}
