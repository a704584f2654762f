// Stand-in for the Mono.Android views, graphics and Java types that the renderers call: bundles of values, views
// with ids (a layout inflated from a resource id makes each child view, of the type the caller asks for, the first
// time it is looked up), colours, permissions (always granted on this phone) and Java's StringBuffer.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    public partial class Bundle : IDisposable
    {
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public void PutInt(string key, int value) => m_values[key] = value;
        /// <summary>
        /// This stub keeps values in a plain dictionary, so nothing is parcelled. Dispose below
        /// releases nothing.
        /// </summary>
        public void PutString(string key, string value) => m_values[key] = value;
        public void PutDouble(string key, double value) => m_values[key] = value;
        public void PutBoolean(string key, bool value) => m_values[key] = value;
        public int GetInt(string key) => m_values.TryGetValue(key, out var v) && v is int i ? i : 0;
        public string GetString(string key) => m_values.TryGetValue(key, out var v) ? v as string : null;
        public double GetDouble(string key) => m_values.TryGetValue(key, out var v) && v is double d ? d : 0;
        public bool GetBoolean(string key) => m_values.TryGetValue(key, out var v) && v is bool b && b;

        public void Dispose()
        {
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        /// <summary>
        /// Always returns 0, so every name lookup acts as not found; on Android a defined resource
        /// gives its id.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            return 0;
        }
    }
}

namespace Android.Content
{
    public partial class Context
    {
        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        /// <summary>The application's context: the activity the launcher started.</summary>
        public static Android.Content.Context Context { get; internal set; }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int m_argb;

        Color(int argb)
        {
            m_argb = argb;
        }

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color((alpha << 24) | (red << 16) | (green << 8) | blue);
        }

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color OrangeRed => new Color(unchecked((int)0xFFFF4500));

        /// <summary>#RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string text)
        {
            var hex = text.TrimStart('#');
            int argb = Convert.ToInt32(hex, 16);
            return new Color(hex.Length == 6 ? unchecked((int)0xFF000000) | argb : argb);
        }

        public static implicit operator int(Color color) => color.m_argb;

        public override string ToString() => "#" + m_argb.ToString("X8");
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }
}

namespace Android.Views
{
    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1073741824,
        AtMost = -2147483648
    }

    public enum ScrollbarStyles
    {
        InsideOverlay = 0
    }

    public partial class View
    {
        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
        }

        readonly Dictionary<int, View> m_byId = new Dictionary<int, View>();
        IOnClickListener m_onClick;

        public View()
        {
        }

        public View(Android.Content.Context context)
        {
            Context = context;
        }

        public Android.Content.Context Context { get; protected set; }
        public int Id { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>A view made from a layout resource: its children are made when looked up by id.</summary>
        public static View Inflate(Android.Content.Context context, int resource, ViewGroup root)
        {
            return new ViewGroup(context) { Id = resource };
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)Find(typeof(T), id);
        }

        /// <summary>The child with that id, made (of the type the caller casts it to) the first time it is looked up.</summary>
        public dynamic FindViewById(int id)
        {
            return m_byId.TryGetValue(id, out var view) ? view : new ViewById(this, id);
        }

        /// <summary>
        /// An id that is not found makes a new view of the asked type, so the lookup never gives
        /// null for a new id. Android returns null for an id that is not in the tree.
        /// </summary>
        View Find(Type type, int id)
        {
            if (!m_byId.TryGetValue(id, out var view))
            {
                view = (View)Activator.CreateInstance(type, Context);
                view.Id = id;
                m_byId[id] = view;
            }
            return type.IsInstanceOfType(view) ? view : null;
        }

        sealed class ViewById : DynamicObject
        {
            readonly View m_parent;
            readonly int m_id;

            public ViewById(View parent, int id)
            {
                m_parent = parent;
                m_id = id;
            }

            public override bool TryConvert(ConvertBinder binder, out object result)
            {
                result = typeof(View).IsAssignableFrom(binder.Type) ? m_parent.Find(binder.Type, m_id) : null;
                return result != null;
            }
        }

        public void SetOnClickListener(IOnClickListener listener) => m_onClick = listener;

        public bool PerformClick()
        {
            m_onClick?.OnClick(this);
            return m_onClick != null;
        }

        /// <summary>The user taps the first of the views looked up in this one that listens for clicks.</summary>
        public bool PerformChildClick() => m_byId.Values.FirstOrDefault(v => v.m_onClick != null)?.PerformClick() == true;

        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool Enabled { get; set; } = true;
        public int BackgroundColor { get; private set; }
        public int ScrollBarSize { get; set; }
        public ScrollbarStyles ScrollBarStyle { get; set; }

        public void SetBackgroundColor(Android.Graphics.Color color) => BackgroundColor = color;

        public void Invalidate()
        {
        }

        /// <summary>
        /// Measure, Layout and Invalidate do nothing, so Width and Height stay 0. On Android they
        /// size, place and redraw the view.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        public void Layout(int l, int t, int r, int b)
        {
        }
    }

    public class ViewGroup : View
    {
        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        readonly List<View> m_children = new List<View>();

        public ViewGroup(Android.Content.Context context) : base(context)
        {
        }

        public IReadOnlyList<View> Children => m_children;

        /// <summary>
        /// A child that already has a parent is moved here; Android throws IllegalStateException
        /// instead and needs removeView first.
        /// </summary>
        public void AddView(View child)
        {
            child.Parent?.RemoveView(child);
            m_children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (m_children.Remove(child))
                child.Parent = null;
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }

    public class LayoutInflater
    {
        readonly Android.Content.Context m_context;

        LayoutInflater(Android.Content.Context context)
        {
            m_context = context;
        }

        public static LayoutInflater From(Android.Content.Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => View.Inflate(m_context, resource, root);
    }
}

namespace Android.Widget
{
    public class LinearLayout : Android.Views.ViewGroup
    {
        public new class LayoutParams : Android.Views.ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }

        public LinearLayout(Android.Content.Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : Android.Views.ViewGroup
    {
        public RelativeLayout(Android.Content.Context context) : base(context)
        {
        }
    }

    public class TextView : Android.Views.View
    {
        public enum BufferType
        {
            Normal
        }

        public TextView(Android.Content.Context context) : base(context)
        {
        }

        public string Text { get; set; }
        public int TextColor { get; private set; }

        public void SetText(string text, BufferType type) => Text = text;
        public void SetTextColor(Android.Graphics.Color color) => TextColor = color;
    }

    public class ImageView : Android.Views.View
    {
        public ImageView(Android.Content.Context context) : base(context)
        {
        }

        public int ImageResource { get; private set; }

        public void SetImageResource(int resId) => ImageResource = resId;
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// Always Granted, whatever the permission, so permission prompts in the calling code never
        /// run.
        /// </summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission)
        {
            return Android.Content.PM.Permission.Granted;
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// Shows no dialog, and no result callback follows; Android asks the user and reports back
        /// to the activity.
        /// </summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
        }
    }
}

namespace Java.Lang
{
    public class Object
    {
    }

    public class StringBuffer
    {
        readonly StringBuilder m_text;

        public StringBuffer(string text)
        {
            m_text = new StringBuilder(text);
        }

        /// <summary>
        /// Java's StringBuffer writes a double such as 1 as "1.0". .NET's invariant format gives
        /// "1".
        /// </summary>
        public StringBuffer Append(object value)
        {
            m_text.Append(value is double d ? d.ToString(System.Globalization.CultureInfo.InvariantCulture) : value);
            return this;
        }

        public override string ToString() => m_text.ToString();
    }
}
