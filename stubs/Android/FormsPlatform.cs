// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, the activity that hosts the Forms application, and the
// renderers: when a page appears, each of its elements whose type has an [assembly: ExportRenderer] gets its renderer.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>Registers every [assembly: Dependency] and [assembly: ExportRenderer] type of the loaded assemblies.</summary>
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            global::Android.App.Application.Context = activity;
            var entry = Assembly.GetEntryAssembly();
            foreach (var name in entry?.GetReferencedAssemblies() ?? new AssemblyName[0])
            {
                try { Assembly.Load(name); } catch { }
            }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var attr in asm.GetCustomAttributes<DependencyAttribute>())
                {
                    DependencyService.Register(attr.Implementor);
                }
                foreach (var attr in asm.GetCustomAttributes<ExportRendererAttribute>())
                {
                    Platform.Android.Platform.Renderers[attr.HandlerType] = attr.TargetType;
                }
            }
        }
    }
}

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            HandlerType = handler;
            TargetType = target;
        }

        public Type HandlerType { get; }
        public Type TargetType { get; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        /// <summary>Forms element type -> exported renderer type.</summary>
        internal static readonly Dictionary<Type, Type> Renderers = new Dictionary<Type, Type>();
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> s_renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return element != null && s_renderers.TryGetValue(element, out var r) ? r : null;
        }

        /// <summary>Gives each element of the shown page that has an exported renderer its renderer (once).</summary>
        internal static void CreateRenderers(Element element, global::Android.Content.Context context)
        {
            // Only an element whose type or a base type has an exported renderer gets a renderer
            // in this stub, and it is built when a page appears; Xamarin.Forms also gives other
            // elements its built-in renderers.
            if (element is VisualElement v && GetRenderer(v) == null)
            {
                for (var t = v.GetType(); t != null; t = t.BaseType)
                {
                    if (Renderers.TryGetValue(t, out var type))
                    {
                        var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
                        s_renderers.Add(v, renderer);
                        renderer.SetElement(v);
                        break;
                    }
                }
            }
            foreach (var child in element.LogicalChildren.ToList())
            {
                if (!(child is Page))
                    CreateRenderers(child, context);
            }
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        global::Android.Views.View IVisualElementRenderer.View => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TView)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public static class ContextExtensions
    {
        public static global::Android.App.Activity GetActivity(this global::Android.Content.Context context)
        {
            // This stub only casts the context, so a wrapped context gives null, unlike
            // Xamarin.Forms, which unwraps ContextWrapper base contexts until it finds the
            // activity.
            return context as global::Android.App.Activity;
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public Application Application { get; private set; }

        protected void LoadApplication(Application application)
        {
            Application = application;
            application.PageAppearing += (sender, page) => Platform.CreateRenderers(page, this);
            application.SendStart();
        }
    }
}
