// Stand-in for Xamarin.Forms: the XAML runtime loader (Xamarin.Forms.Xaml).
//
// Contract: InitializeComponent() of a XAML-backed class calls
//     global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, xamlText)      (the generator embeds the XAML text)
// or  global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(Cls))   (finds the .xaml EmbeddedResource whose x:Class is Cls)
// The root element's attributes and children are applied to `this`; x:Names are registered in a NameScope set on `this`
// (read them with this.FindByName<T>("name")); event attributes bind to methods of `this`; DataTemplates are kept as
// XML and instantiated afresh (own NameScope) by each CreateContent().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions { Skip = 1 << 0, Compile = 1 << 1 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        /// <summary>
        /// This constructor's parameter has no [CallerFilePath], so FilePath stays empty unless a
        /// path is passed explicitly. In Xamarin.Forms the compiler fills in the source file's
        /// path.
        /// </summary>
        public XamlFilePathAttribute(string filePath = "") { FilePath = filePath; }
        public string FilePath { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
    public sealed class XamlResourceIdAttribute : Attribute
    {
        public XamlResourceIdAttribute(string resourceId, string path, Type type) { ResourceId = resourceId; Path = path; Type = type; }
        public string ResourceId { get; set; }
        public string Path { get; set; }
        public Type Type { get; set; }
    }

    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }
        object TargetProperty { get; }
    }

    public interface IRootObjectProvider
    {
        object RootObject { get; }
    }

    public interface IXamlTypeResolver
    {
        Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null);
        bool TryResolve(string qualifiedTypeName, out Type type);
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception inner) : base(message, inner) { }
    }

    public static class Extensions
    {
        static readonly Dictionary<Assembly, Dictionary<string, string>> ByClass = new Dictionary<Assembly, Dictionary<string, string>>();

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var xaml = FindXaml(callingType ?? view.GetType());
            if (xaml == null) throw new XamlParseException($"No embeddedresource found for {callingType}");
            XamlLoader.Load(view, xaml);
            return view;
        }

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            XamlLoader.Load(view, xaml);
            return view;
        }

        static string FindXaml(Type type)
        {
            var asm = type.Assembly;
            Dictionary<string, string> map;
            lock (ByClass)
            {
                if (!ByClass.TryGetValue(asm, out map))
                {
                    map = new Dictionary<string, string>();
                    foreach (var res in asm.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                    {
                        try
                        {
                            using (var s = asm.GetManifestResourceStream(res))
                            using (var r = new StreamReader(s))
                            {
                                var text = r.ReadToEnd();
                                var cls = XamlLoader.ClassOf(text);
                                if (cls != null && !map.ContainsKey(cls)) map[cls] = text;
                            }
                        }
                        catch (Exception) { }
                    }
                    ByClass[asm] = map;
                }
            }
            return map.TryGetValue(type.FullName, out var x) ? x : null;
        }
    }

    internal sealed class XamlLoader
    {
        internal const string FormsUri = "http://xamarin.com/schemas/2014/forms";
        internal const string XUri = "http://schemas.microsoft.com/winfx/2009/xaml";
        internal const string X2006Uri = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly HashSet<string> IgnoredUris = new HashSet<string>
        {
            "http://xamarin.com/schemas/2014/forms/design",
            "http://schemas.openxmlformats.org/markup-compatibility/2006",
            "http://schemas.microsoft.com/expression/blend/2008",
        };

        sealed class Ctx
        {
            public object Root;
            public INameScope Scope;
            public List<object> Parents = new List<object>();
            public Ctx ForTemplate(INameScope scope) => new Ctx { Root = Root, Scope = scope, Parents = new List<object>(Parents) };
        }

        static readonly HashSet<string> Warned = new HashSet<string>();
        /// <summary>
        /// Each distinct problem is written to standard error once, and loading then carries on.
        /// The Xamarin.Forms loader instead throws XamlParseException out of LoadFromXaml for
        /// errors such as an unknown type, an unassignable property or a missing resource.
        /// </summary>
        static void Warn(string msg)
        {
            lock (Warned) if (!Warned.Add(msg)) return;
            Console.Error.WriteLine("[Xaml] " + msg);
        }

        internal static string ClassOf(string xaml)
        {
            try
            {
                var doc = XDocument.Parse(xaml);
                return doc.Root?.Attribute(XName.Get("Class", XUri))?.Value;
            }
            catch (XmlException) { return null; }
        }

        public static void Load(object root, string xaml)
        {
            XDocument doc;
            try { doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo); }
            catch (XmlException e) { throw new XamlParseException("Invalid XAML: " + e.Message, e); }
            var scope = root is BindableObject rb ? NameScope.GetNameScope(rb) : null;
            if (scope == null)
            {
                scope = new NameScope();
                if (root is BindableObject b) NameScope.SetNameScope(b, scope);
            }
            var ctx = new Ctx { Root = root, Scope = scope };
            ForceLoadAssemblies(root.GetType().Assembly);
            new XamlLoader().Populate(root, doc.Root, ctx, true);
            if (root is Element re) StyleSupport.ApplyImplicitStylesInSubtree(re);
        }

        // ------------------------------------------------------------ type resolution

        static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();
        static readonly HashSet<Assembly> Forced = new HashSet<Assembly>();

        static void ForceLoadAssemblies(Assembly start)
        {
            var todo = new List<Assembly> { start };
            var entry = Assembly.GetEntryAssembly();
            if (entry != null) todo.Add(entry);
            foreach (var a in todo)
            {
                lock (Forced) if (!Forced.Add(a)) continue;
                foreach (var rn in a.GetReferencedAssemblies())
                {
                    try { Assembly.Load(rn); } catch { }
                }
            }
        }

        static Type FindTypeAnywhere(string fullName)
        {
            lock (TypeCache) if (TypeCache.TryGetValue(fullName, out var c)) return c;
            Type found = typeof(Element).Assembly.GetType(fullName);
            if (found == null)
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (a.IsDynamic) continue;
                    try { found = a.GetType(fullName); } catch { }
                    if (found != null) break;
                }
            if (found != null) lock (TypeCache) TypeCache[fullName] = found;
            return found;
        }

        static string NamespaceOf(string uri)
        {
            if (uri == FormsUri) return "Xamarin.Forms";
            if (uri.StartsWith("clr-namespace:")) { var s = uri.Substring(14); int i = s.IndexOf(';'); return (i >= 0 ? s.Substring(0, i) : s).Trim(); }
            if (uri.StartsWith("using:")) return uri.Substring(6).Trim();
            return null;
        }

        static Type XType(string name)
        {
            switch (name)
            {
                case "String": return typeof(string);
                case "Double": return typeof(double);
                case "Single": return typeof(float);
                case "Int32": return typeof(int);
                case "Int64": return typeof(long);
                case "Int16": return typeof(short);
                case "Byte": return typeof(byte);
                case "Boolean": return typeof(bool);
                case "Char": return typeof(char);
                case "Decimal": return typeof(decimal);
                case "Object": return typeof(object);
                case "TimeSpan": return typeof(TimeSpan);
                case "DateTime": return typeof(DateTime);
                case "Uri": return typeof(Uri);
                case "Type": return typeof(Type);
            }
            return null;
        }

        Type ResolveType(string uri, string name, IList<Type> typeArgs = null)
        {
            if (uri == XUri || uri == X2006Uri) return XType(name);
            var ns = NamespaceOf(uri);
            if (ns == null) return null;
            var n = name;
            if (typeArgs != null && typeArgs.Count > 0) n += "`" + typeArgs.Count;
            Type t = FindTypeAnywhere(ns + "." + n);
            if (t == null && uri == FormsUri) t = FindTypeAnywhere("Xamarin.Forms.Xaml." + n);
            if (t == null)
            {
                ForceLoadAssemblies(Assembly.GetEntryAssembly() ?? typeof(XamlLoader).Assembly);
                t = FindTypeAnywhere(ns + "." + n);
            }
            if (t != null && typeArgs != null && typeArgs.Count > 0) t = t.MakeGenericType(typeArgs.ToArray());
            return t;
        }

        /// <summary>"prefix:Name" or "Name" (default namespace) as a type.</summary>
        Type ResolveTypeName(string qname, XElement scope, bool markupExtension = false)
        {
            qname = qname.Trim();
            string prefix = null, name = qname;
            int c = qname.IndexOf(':');
            if (c >= 0) { prefix = qname.Substring(0, c); name = qname.Substring(c + 1); }
            var ns = prefix == null ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(prefix);
            if (ns == null) return null;
            if (markupExtension)
                return ResolveType(ns.NamespaceName, name + "Extension") ?? ResolveType(ns.NamespaceName, name);
            return ResolveType(ns.NamespaceName, name);
        }

        List<Type> TypeArguments(XElement el)
        {
            var ta = el.Attribute(XName.Get("TypeArguments", XUri));
            if (ta == null) return null;
            return ta.Value.Split(',').Select(s => ResolveTypeName(s, el) ?? throw new XamlParseException($"Type {s} not found")).ToList();
        }

        // ------------------------------------------------------------ object creation

        object CreateValue(XElement el, Ctx ctx)
        {
            var uri = el.Name.NamespaceName;
            var local = el.Name.LocalName;
            if (uri == XUri || uri == X2006Uri)
            {
                if (local == "Null") return null;
                if (local == "Type") return ResolveTypeName(el.Attribute("TypeName")?.Value ?? el.Value, el);
                if (local == "Static") return StaticMember(el.Attribute("Member")?.Value ?? el.Value, el);
                if (local == "Reference") return ctx.Scope.FindByName(el.Attribute("Name")?.Value ?? el.Value);
                if (local == "Array")
                {
                    var itemType = ResolveTypeName(el.Attribute("Type").Value, el);
                    var items = el.Elements().Select(e => CreateValue(e, ctx)).ToList();
                    var arr = Array.CreateInstance(itemType, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var xt = XType(local);
                if (xt != null) return xt == typeof(string) ? el.Value : TypeConversion.FromString(el.Value, xt);
                Warn($"x:{local} is not supported");
                return null;
            }

            var typeArgs = TypeArguments(el);
            var type = ResolveType(uri, local, typeArgs);
            if (type == null)
            {
                // An unresolved type drops the element, and its parent is left without it.
                // Xamarin.Forms throws XamlParseException when a type cannot be found in the
                // element's xmlns.
                Warn($"type {local} ({uri}) not found; element skipped");
                return null;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(OnPlatform<>))
                return OnPlatformElement(el, type.GetGenericArguments()[0], ctx);
            if (typeof(ElementTemplate).IsAssignableFrom(type) && !typeof(DataTemplateSelector).IsAssignableFrom(type))
                return CreateTemplate(el, type, ctx);
            if (type == typeof(Setter)) return CreateSetter(el, ctx);

            // text content: <x:Double>14</x:Double>, <Color>Red</Color>, <ListViewCachingStrategy>RecycleElement</...>
            bool hasChildren = el.Elements().Any();
            var text = string.Concat(el.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
            if (!hasChildren && text.Length > 0 && (type.IsValueType || type == typeof(string) || TypeConversion.GetConverter(type) != null))
                return TypeConversion.FromString(text, type);

            var consumed = new HashSet<string>();
            object obj = Instantiate(type, el, ctx, consumed);
            Populate(obj, el, ctx, false, consumed);
            if (obj is IMarkupExtension me && !(obj is BindingBase))
                obj = me.ProvideValue(new ServiceProvider(null, null, ctx.Root, this, el));
            return obj;
        }

        object Instantiate(Type type, XElement el, Ctx ctx, HashSet<string> consumed)
        {
            var argsEl = el.Element(XName.Get("Arguments", XUri));
            if (argsEl != null)
            {
                var args = argsEl.Elements().Select(e => CreateValue(e, ctx)).ToArray();
                foreach (var ci in type.GetConstructors())
                {
                    var ps = ci.GetParameters();
                    if (ps.Length != args.Length) continue;
                    var conv = new object[args.Length];
                    bool ok = true;
                    for (int i = 0; i < ps.Length && ok; i++) ok = TypeConversion.TryConvert(args[i], ps[i].ParameterType, out conv[i]);
                    if (ok) return ci.Invoke(conv);
                }
                throw new XamlParseException($"No constructor of {type} takes the given x:Arguments");
            }
            var factory = el.Attribute(XName.Get("FactoryMethod", XUri));
            if (factory != null)
            {
                var m = type.GetMethod(factory.Value, BindingFlags.Public | BindingFlags.Static);
                return m.Invoke(null, new object[0]);
            }
            if (type.IsValueType) return Activator.CreateInstance(type);
            if (type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            // a constructor whose parameters are given as attributes (Style TargetType, GridItemsLayout Orientation...)
            foreach (var ci in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var ps = ci.GetParameters();
                var vals = new object[ps.Length];
                bool ok = true;
                for (int i = 0; i < ps.Length && ok; i++)
                {
                    var a = el.Attributes().FirstOrDefault(x => x.Name.NamespaceName == "" && string.Equals(x.Name.LocalName, ps[i].Name, StringComparison.OrdinalIgnoreCase));
                    if (a == null) { ok = false; break; }
                    vals[i] = ps[i].ParameterType == typeof(Type) ? ResolveTypeName(a.Value.StartsWith("{x:Type ") ? a.Value.Substring(8).TrimEnd('}').Trim() : a.Value, el) : TypeConversion.FromString(a.Value, ps[i].ParameterType);
                }
                if (!ok) continue;
                foreach (var p in ps) consumed.Add(p.Name.ToLowerInvariant());
                return ci.Invoke(vals);
            }
            throw new XamlParseException($"Cannot create {type}: no suitable constructor");
        }

        object OnPlatformElement(XElement el, Type t, Ctx ctx)
        {
            var platform = Device.RuntimePlatform;
            foreach (var on in el.Elements().Where(e => e.Name.LocalName == "On"))
            {
                var plats = (on.Attribute("Platform")?.Value ?? "").Split(',').Select(s => s.Trim());
                if (!plats.Contains(platform)) continue;
                var va = on.Attribute("Value");
                if (va != null) return ConvertAttributeValue(va.Value, t, null, on, ctx, null, null);
                var child = on.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains("."));
                var pe = on.Elements().FirstOrDefault(e => e.Name.LocalName == "On.Value");
                if (pe != null) child = pe.Elements().FirstOrDefault();
                if (child != null) return Coerce(CreateValue(child, ctx), t);
            }
            var attr = el.Attribute(platform) ?? el.Attribute("Default");
            if (attr != null) return ConvertAttributeValue(attr.Value, t, null, el, ctx, null, null);
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        static object Coerce(object v, Type t)
        {
            if (v == null || t.IsInstanceOfType(v)) return v;
            return TypeConversion.TryConvert(v, t, out var c) ? c : v;
        }

        object CreateTemplate(XElement el, Type type, Ctx ctx)
        {
            var template = (ElementTemplate)Activator.CreateInstance(type, true);
            var content = el.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains(".") && e.Name.NamespaceName != XUri);
            if (content != null)
            {
                var captured = ctx.ForTemplate(null);
                ((IDataTemplate)template).LoadTemplate = () =>
                {
                    var scope = new NameScope();
                    var tctx = captured.ForTemplate(scope);
                    var obj = CreateValue(content, tctx);
                    if (obj is BindableObject bo && NameScope.GetNameScope(bo) == null) NameScope.SetNameScope(bo, scope);
                    return obj;
                };
            }
            var key = el.Attribute(XName.Get("Name", XUri));
            if (key != null) Register(key.Value, template, ctx);
            return template;
        }

        object CreateSetter(XElement el, Ctx ctx)
        {
            var setter = new Setter();
            var pa = el.Attribute("Property");
            var targetType = ctx.Parents.OfType<Style>().LastOrDefault()?.TargetType
                             ?? ctx.Parents.OfType<VisualStateGroup>().LastOrDefault()?.TargetType
                             ?? ctx.Parents.OfType<VisualElement>().LastOrDefault()?.GetType() ?? typeof(VisualElement);
            PropertyInfo clr = null;
            if (pa != null)
            {
                var pname = pa.Value.Trim();
                Type owner = targetType;
                int dot = pname.LastIndexOf('.');
                if (dot > 0) { owner = ResolveTypeName(pname.Substring(0, dot), el) ?? targetType; pname = pname.Substring(dot + 1); }
                setter.Property = FindBindableProperty(owner, pname);
                clr = owner.GetProperty(pname, BindingFlags.Public | BindingFlags.Instance);
                if (setter.Property == null) Warn($"Setter: property {pa.Value} not found on {targetType.Name}");
            }
            var rt = setter.Property?.ReturnType ?? typeof(object);
            var va = el.Attribute("Value");
            if (va != null) setter.Value = ConvertAttributeValue(va.Value, rt, clr, el, ctx, setter, null);
            else
            {
                var child = el.Elements().FirstOrDefault(e => e.Name.LocalName == "Setter.Value")?.Elements().FirstOrDefault()
                            ?? el.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains("."));
                if (child != null) setter.Value = Coerce(CreateValue(child, ctx), rt);
                else if (!string.IsNullOrWhiteSpace(el.Value)) setter.Value = ConvertAttributeValue(el.Value.Trim(), rt, clr, el, ctx, setter, null);
            }
            var ta = el.Attribute("TargetName");
            if (ta != null) setter.TargetName = ta.Value;
            return setter;
        }

        void Register(string name, object obj, Ctx ctx)
        {
            try { ctx.Scope.RegisterName(name, obj); }
            catch (ArgumentException) { Warn($"x:Name '{name}' is used twice in one scope; the first is kept"); }
            if (obj is Element e)
            {
                e.XName = name;
                if (e.StyleId == null) e.StyleId = name;
            }
        }

        // ------------------------------------------------------------ populating

        void Populate(object obj, XElement el, Ctx ctx, bool isRoot, HashSet<string> consumed = null)
        {
            var nameAttr = el.Attribute(XName.Get("Name", XUri));
            if (nameAttr != null) Register(nameAttr.Value, obj, ctx);
            ctx.Parents.Add(obj);
            try
            {
                foreach (var a in el.Attributes())
                {
                    if (a.IsNamespaceDeclaration) continue;
                    var uri = a.Name.NamespaceName;
                    if (uri == XUri || uri == X2006Uri || IgnoredUris.Contains(uri)) continue;
                    if (consumed != null && uri == "" && consumed.Contains(a.Name.LocalName.ToLowerInvariant())) continue;
                    // A failure while applying one attribute is only warned about, and the
                    // element's remaining attributes and children are still applied. In
                    // Xamarin.Forms the exception ends the load.
                    try { ApplyAttribute(obj, a, el, ctx); }
                    catch (Exception ex) { Warn($"{obj.GetType().Name}.{a.Name.LocalName}=\"{a.Value}\": {Inner(ex).Message}"); }
                }
                var contentProp = ContentPropertyOf(obj.GetType());
                bool contentSet = false;
                foreach (var node in el.Nodes())
                {
                    if (node is XElement child)
                    {
                        var cu = child.Name.NamespaceName;
                        if (IgnoredUris.Contains(cu)) continue;
                        if ((cu == XUri || cu == X2006Uri) && child.Name.LocalName == "Arguments") continue;
                        if (child.Name.LocalName.Contains(".") && cu != XUri)
                        {
                            try { ApplyPropertyElement(obj, child, ctx); }
                            catch (Exception ex) { Warn($"{obj.GetType().Name}: <{child.Name.LocalName}>: {Inner(ex).Message}"); }
                            continue;
                        }
                        object value;
                        try { value = CreateValue(child, ctx); }
                        catch (Exception ex) { Warn($"<{child.Name.LocalName}> in {obj.GetType().Name}: {Inner(ex).Message}"); continue; }
                        if (value == null && !IsXNull(child)) continue; // skipped (warned) element
                        AddContent(obj, contentProp, value, child, ctx, ref contentSet);
                    }
                    else if (node is XText t && !string.IsNullOrWhiteSpace(t.Value) && contentProp != null)
                    {
                        try { SetMember(obj, null, contentProp, t.Value.Trim(), null, el, ctx); }
                        catch (Exception ex) { Warn($"{obj.GetType().Name}.{contentProp} text: {Inner(ex).Message}"); }
                    }
                }
            }
            finally { ctx.Parents.RemoveAt(ctx.Parents.Count - 1); }
        }

        static bool IsXNull(XElement e) => (e.Name.NamespaceName == XUri || e.Name.NamespaceName == X2006Uri) && e.Name.LocalName == "Null";

        static Exception Inner(Exception e) => e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;

        static string ContentPropertyOf(Type t) => t.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;

        void AddContent(object obj, string contentProp, object value, XElement childEl, Ctx ctx, ref bool contentSet)
        {
            if (contentProp == null)
            {
                if (!TryAddToCollection(obj, value, childEl))
                    Warn($"{obj.GetType().Name} takes no content (<{childEl.Name.LocalName}> skipped)");
                return;
            }
            var current = GetMember(obj, contentProp, out var memberType);
            if (current != null && IsCollection(current) && (value == null || !memberType.IsInstanceOfType(value)))
            {
                if (!TryAddToCollection(current, value, childEl)) Warn($"cannot add {value?.GetType().Name} to {obj.GetType().Name}.{contentProp}");
                return;
            }
            if (contentSet) Warn($"{obj.GetType().Name}.{contentProp} is set more than once");
            SetMember(obj, null, contentProp, value, null, childEl, ctx);
            contentSet = true;
        }

        static bool IsCollection(object o) => o is IList || o is ResourceDictionary || o is IDictionary ||
            o.GetType().GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));

        bool TryAddToCollection(object coll, object value, XElement childEl)
        {
            var key = childEl.Attribute(XName.Get("Key", XUri))?.Value;
            if (coll is ResourceDictionary rd)
            {
                if (key != null) { rd[key] = value; if (value is Style && key.Contains(".")) ResourceDictionary.ImplicitStyleCount++; return true; }
                if (value is Style st) { rd.Add(st); return true; }
                if (value is ResourceDictionary merged) { rd.MergedDictionaries.Add(merged); return true; }
                Warn($"resource <{childEl.Name.LocalName}> has no x:Key");
                return true;
            }
            if (coll is IDictionary dict && key != null) { dict[key] = value; return true; }
            if (coll is IList list)
            {
                try { list.Add(value); return true; } catch (Exception) { }
            }
            foreach (var i in coll.GetType().GetInterfaces())
            {
                if (!i.IsGenericType || i.GetGenericTypeDefinition() != typeof(ICollection<>)) continue;
                var et = i.GetGenericArguments()[0];
                var v = Coerce(value, et);
                if (v != null && !et.IsInstanceOfType(v)) continue;
                i.GetMethod("Add").Invoke(coll, new[] { v });
                return true;
            }
            return false;
        }

        object GetMember(object obj, string name, out Type type)
        {
            var bp = FindBindableProperty(obj.GetType(), name);
            var pi = FindProperty(obj.GetType(), name);
            type = bp?.ReturnType ?? pi?.PropertyType ?? typeof(object);
            if (pi != null && pi.GetIndexParameters().Length == 0 && pi.GetGetMethod() != null) return pi.GetValue(obj);
            if (bp != null && obj is BindableObject bo) return bo.GetValue(bp);
            return null;
        }

        static PropertyInfo FindProperty(Type t, string name)
        {
            for (var cur = t; cur != null; cur = cur.BaseType)
            {
                var pi = cur.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (pi != null) return pi;
            }
            return null;
        }

        static BindableProperty FindBindableProperty(Type t, string name)
        {
            for (var cur = t; cur != null; cur = cur.BaseType)
            {
                var f = cur.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null && f.FieldType == typeof(BindableProperty)) return (BindableProperty)f.GetValue(null);
                var p = cur.GetProperty(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (p != null && p.PropertyType == typeof(BindableProperty)) return (BindableProperty)p.GetValue(null);
            }
            return null;
        }

        void ApplyAttribute(object obj, XAttribute a, XElement el, Ctx ctx)
        {
            var uri = a.Name.NamespaceName;
            var name = a.Name.LocalName;
            Type owner = null;
            int dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                var ownerName = name.Substring(0, dot);
                name = name.Substring(dot + 1);
                owner = uri == "" ? ResolveType(el.GetDefaultNamespace().NamespaceName, ownerName) : ResolveType(uri, ownerName);
                if (owner == null) { Warn($"attached property owner {ownerName} not found ({a.Name})"); return; }
                if (owner.IsInstanceOfType(obj)) owner = null;
            }
            else if (uri != "") { Warn($"attribute {a.Name} ignored"); return; }

            if (owner == null)
            {
                var ev = obj.GetType().GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
                if (ev != null) { HookEvent(obj, ev, a.Value, ctx); return; }
            }
            SetMember(obj, owner, name, a.Value, null, el, ctx, isAttributeString: true);
        }

        void HookEvent(object obj, EventInfo ev, string handlerName, Ctx ctx)
        {
            var root = ctx.Root;
            var invoke = ev.EventHandlerType.GetMethod("Invoke");
            var argCount = invoke.GetParameters().Length;
            for (var t = root.GetType(); t != null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != handlerName || m.GetParameters().Length != argCount) continue;
                    var d = m.IsStatic ? Delegate.CreateDelegate(ev.EventHandlerType, m, false) : Delegate.CreateDelegate(ev.EventHandlerType, root, m, false);
                    if (d == null) continue;
                    ev.AddEventHandler(obj, d);
                    return;
                }
            }
            // A missing or mismatched handler only warns, and the event stays unhooked.
            // Xamarin.Forms throws XamlParseException when no handler method with a matching
            // signature is found on the root.
            Warn($"handler {handlerName} for {obj.GetType().Name}.{ev.Name} not found on {root.GetType().Name}");
        }

        void ApplyPropertyElement(object obj, XElement pe, Ctx ctx)
        {
            var full = pe.Name.LocalName;
            int dot = full.LastIndexOf('.');
            var ownerName = full.Substring(0, dot);
            var name = full.Substring(dot + 1);
            var owner = ResolveType(pe.Name.NamespaceName, ownerName);
            if (owner == null && ownerName.Contains(".")) owner = FindTypeAnywhere(ownerName);
            if (owner == null) { Warn($"<{full}>: type {ownerName} not found"); return; }
            bool attached = !owner.IsInstanceOfType(obj);
            var children = pe.Elements().Where(e => !IgnoredUris.Contains(e.Name.NamespaceName)).ToList();
            if (children.Count == 0)
            {
                var text = pe.Value.Trim();
                if (text.Length > 0) SetMember(obj, attached ? owner : null, name, text, null, pe, ctx, isAttributeString: true);
                return;
            }
            object current; Type memberType;
            if (attached)
            {
                var bp = FindBindableProperty(owner, name);
                memberType = bp?.ReturnType ?? typeof(object);
                current = bp != null && obj is BindableObject bo ? bo.GetValue(bp) : null;
            }
            else current = GetMember(obj, name, out memberType);

            ctx.Parents.Add(obj);
            try
            {
                if (children.Count == 1)
                {
                    var v = CreateValue(children[0], ctx);
                    if (v == null && !IsXNull(children[0])) return;
                    if (current != null && IsCollection(current) && (v == null || !memberType.IsInstanceOfType(v)))
                    {
                        if (!TryAddToCollection(current, v, children[0])) Warn($"cannot add {v?.GetType().Name} to {full}");
                    }
                    else SetMember(obj, attached ? owner : null, name, v, null, pe, ctx);
                    return;
                }
                if (current == null && !attached)
                {
                    var pi = FindProperty(obj.GetType(), name);
                    if (pi != null && pi.CanWrite && !memberType.IsInterface && !memberType.IsAbstract && memberType.GetConstructor(Type.EmptyTypes) != null)
                    {
                        current = Activator.CreateInstance(memberType);
                        SetMember(obj, null, name, current, null, pe, ctx);
                    }
                }
                if (current == null || !IsCollection(current)) { Warn($"<{full}> has {children.Count} children but is not a collection"); return; }
                foreach (var c in children)
                {
                    object v;
                    try { v = CreateValue(c, ctx); }
                    catch (Exception ex) { Warn($"<{c.Name.LocalName}> in <{full}>: {Inner(ex).Message}"); continue; }
                    if (v == null && !IsXNull(c)) continue;
                    if (!TryAddToCollection(current, v, c)) Warn($"cannot add {v?.GetType().Name} to {full}");
                }
            }
            finally { ctx.Parents.RemoveAt(ctx.Parents.Count - 1); }
        }

        /// <summary>Sets a property (CLR or bindable, or attached when owner is given) from a XAML string or a created value.</summary>
        void SetMember(object obj, Type owner, string name, object value, PropertyInfo ignored, XElement el, Ctx ctx, bool isAttributeString = false)
        {
            var type = obj.GetType();
            BindableProperty bp = FindBindableProperty(owner ?? type, name);
            PropertyInfo pi = owner == null ? FindProperty(type, name) : null;
            MethodInfo attachedSetter = null;
            if (owner != null && bp == null)
                attachedSetter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2);
            Type targetType = bp?.ReturnType ?? pi?.PropertyType ?? attachedSetter?.GetParameters()[1].ParameterType;
            if (targetType == null)
            {
                Warn($"{type.Name} has no property {(owner != null ? owner.Name + "." : "")}{name}");
                return;
            }

            if (isAttributeString && value is string s)
                value = ConvertAttributeValue(s, targetType, pi, el, ctx, obj, (object)bp ?? pi);
            if (value is Unset) return;

            if (value is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(targetType))
            {
                if (bp != null && obj is BindableObject bbo) { bbo.SetBinding(bp, binding); return; }
                Warn($"{type.Name}.{name} is not bindable");
                return;
            }
            if (value is DynamicValue dv) value = dv.Value;
            if (!isAttributeString && value is string str && targetType != typeof(string) && targetType != typeof(object))
                value = TypeConversion.FromString(str, targetType, pi);
            value = Coerce(value, targetType);

            if (bp != null && obj is BindableObject bo)
            {
                if (!bp.IsReadOnly) { bo.SetValue(bp, value); return; }
            }
            if (pi != null && pi.GetSetMethod() != null) { pi.SetValue(obj, value); return; }
            if (attachedSetter != null) { attachedSetter.Invoke(null, new[] { obj, value }); return; }
            if (pi != null && value != null && pi.GetGetMethod() != null)
            {
                var cur = pi.GetValue(obj);
                if (cur != null && IsCollection(cur) && value is IEnumerable items && !(value is string))
                {
                    foreach (var it in items) TryAddToCollection(cur, it, el);
                    return;
                }
            }
            Warn($"{type.Name}.{name} cannot be set");
        }

        sealed class Unset { public static readonly Unset Value = new Unset(); }
        sealed class DynamicValue { public object Value; }

        object ConvertAttributeValue(string s, Type targetType, PropertyInfo pi, XElement el, Ctx ctx, object targetObject, object targetProperty)
        {
            if (s.StartsWith("{}")) return TypeConversion.FromString(s.Substring(2), targetType, pi);
            if (s.StartsWith("{") && s.EndsWith("}") && s.Length > 2 && !char.IsDigit(s[1]))
            {
                var node = MarkupParser.Parse(s);
                var v = Evaluate(node, targetType, el, ctx, targetObject, targetProperty);
                if (v is string vs && targetType != typeof(string) && targetType != typeof(object)) return TypeConversion.FromString(vs, targetType, pi);
                return v;
            }
            if (targetType == typeof(Type)) return ResolveTypeName(s, el);
            if (targetType == typeof(string) || targetType == typeof(object)) return s;
            if (targetType == typeof(BindableProperty))
            {
                var st = ctx.Parents.OfType<Style>().LastOrDefault()?.TargetType;
                return st != null ? FindBindableProperty(st, s) : null;
            }
            return TypeConversion.FromString(s, targetType, pi);
        }

        // ------------------------------------------------------------ markup extensions

        object Evaluate(MarkupParser.Node node, Type targetType, XElement el, Ctx ctx, object targetObject, object targetProperty)
        {
            object Arg(string key, int position = -1)
            {
                foreach (var kv in node.Args)
                    if (key != null && string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase)) return Val(kv.Value);
                if (position >= 0)
                {
                    var positional = node.Args.Where(kv => kv.Key == null).ToList();
                    if (position < positional.Count) return Val(positional[position].Value);
                }
                return null;
            }
            object Val(object raw) => raw is MarkupParser.Node n ? Evaluate(n, typeof(object), el, ctx, targetObject, targetProperty) : raw;

            var name = node.Name;
            switch (name)
            {
                case "Binding":
                // TemplateBinding is built here as an ordinary Binding, so its path resolves
                // against the BindingContext. In Xamarin.Forms, TemplateBinding resolves its path
                // against the templated parent of a ControlTemplate.
                case "TemplateBinding":
                {
                    var b = new Binding { Path = (Arg("Path", 0) as string) ?? "." };
                    var mode = Arg("Mode") as string;
                    if (mode != null) b.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), mode, true);
                    b.Converter = Arg("Converter") as IValueConverter;
                    b.ConverterParameter = Arg("ConverterParameter");
                    b.StringFormat = Arg("StringFormat") as string;
                    b.Source = Arg("Source");
                    b.FallbackValue = Arg("FallbackValue");
                    b.TargetNullValue = Arg("TargetNullValue");
                    b.UpdateSourceEventName = Arg("UpdateSourceEventName") as string;
                    return b;
                }
                case "StaticResource":
                // DynamicResource is looked up once and set as a fixed value, exactly like
                // StaticResource. In Xamarin.Forms it is applied through SetDynamicResource, so
                // the property follows later changes to that resource key.
                case "DynamicResource":
                {
                    var key = (Arg("Key", 0) as string)?.Trim();
                    var v = LookupResource(key, ctx);
                    // A key that is found nowhere returns Unset, so SetMember leaves the property
                    // at its current value and only a warning is written. Xamarin.Forms throws
                    // XamlParseException for a StaticResource that cannot be found.
                    if (v == null) { Warn($"resource '{key}' not found"); return Unset.Value; }
                    return Coerce(v, targetType);
                }
                case "x:Static":
                    return StaticMember(Arg("Member", 0) as string, el);
                case "x:Reference":
                {
                    var n = Arg("Name", 0) as string;
                    var r = ctx.Scope.FindByName(n);
                    if (r == null && ctx.Root is Element re) r = re.FindByName(n);
                    if (r == null) Warn($"x:Reference {n} not found");
                    return r;
                }
                case "x:Type":
                    return ResolveTypeName(Arg("TypeName", 0) as string, el);
                case "x:Null":
                    return null;
                case "OnPlatform":
                {
                    var v = Arg(Device.RuntimePlatform) ?? Arg("Default");
                    if (v == null && !node.Args.Any(kv => string.Equals(kv.Key, "Default", StringComparison.OrdinalIgnoreCase))) return Unset.Value;
                    return v;
                }
                case "OnIdiom":
                {
                    var v = Arg(Device.Idiom.ToString()) ?? Arg("Default");
                    return v ?? Unset.Value;
                }
            }
            var type = ResolveTypeName(name, el, markupExtension: true);
            if (type == null) { Warn($"markup extension {name} not found"); return Unset.Value; }
            var positionalArgs = node.Args.Where(kv => kv.Key == null).Select(kv => Val(kv.Value)).ToList();
            object ext = null;
            if (positionalArgs.Count > 0)
            {
                var cp = ContentPropertyOf(type);
                if (cp == null)
                {
                    var ci = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == positionalArgs.Count);
                    if (ci != null) ext = ci.Invoke(ci.GetParameters().Select((p, i) => Coerce(positionalArgs[i], p.ParameterType)).ToArray());
                }
                else
                {
                    ext = Activator.CreateInstance(type, true);
                    var p = type.GetProperty(cp);
                    p?.SetValue(ext, Coerce(positionalArgs[0], p.PropertyType));
                }
            }
            if (ext == null) ext = Activator.CreateInstance(type, true);
            foreach (var kv in node.Args.Where(kv => kv.Key != null))
            {
                var p = type.GetProperty(kv.Key, BindingFlags.Public | BindingFlags.Instance);
                if (p == null) { Warn($"{type.Name}.{kv.Key} not found"); continue; }
                var v = Val(kv.Value);
                p.SetValue(ext, v is string sv && p.PropertyType != typeof(string) && p.PropertyType != typeof(object) ? TypeConversion.FromString(sv, p.PropertyType, p) : Coerce(v, p.PropertyType));
            }
            if (ext is IMarkupExtension me) return me.ProvideValue(new ServiceProvider(targetObject, targetProperty, ctx.Root, this, el));
            return ext;
        }

        static object LookupResource(string key, Ctx ctx)
        {
            for (int i = ctx.Parents.Count - 1; i >= 0; i--)
            {
                var p = ctx.Parents[i];
                if (p is ResourceDictionary rd && rd.TryGetValue(key, out var v1)) return v1;
                if (p is Element e && e.TryGetResource(key, out var v2)) return v2;
            }
            if (ctx.Parents.Count > 0 && ctx.Parents[0] is Element root)
            {
                var v = ResourceLookup.Lookup(root, key);
                if (v != null) return v;
            }
            return Application.Current != null && Application.Current.TryGetResource(key, out var v3) ? v3 : null;
        }

        object StaticMember(string member, XElement el)
        {
            if (string.IsNullOrEmpty(member)) return null;
            int dot = member.LastIndexOf('.');
            var type = ResolveTypeName(member.Substring(0, dot), el);
            var mname = member.Substring(dot + 1);
            if (type == null) { Warn($"x:Static {member}: type not found"); return null; }
            var f = type.GetField(mname, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (f != null) return f.GetValue(null);
            var p = type.GetProperty(mname, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (p != null) return p.GetValue(null);
            Warn($"x:Static {member}: member not found");
            return null;
        }

        sealed class ServiceProvider : IServiceProvider, IProvideValueTarget, IRootObjectProvider, IXamlTypeResolver
        {
            readonly XamlLoader _loader;
            readonly XElement _el;
            public ServiceProvider(object target, object property, object root, XamlLoader loader, XElement el)
            { TargetObject = target; TargetProperty = property; RootObject = root; _loader = loader; _el = el; }
            public object TargetObject { get; }
            public object TargetProperty { get; }
            public object RootObject { get; }
            public object GetService(Type serviceType)
            {
                // Only these three services are offered, and every other request returns null. The
                // Xamarin.Forms service provider also supplies services such as
                // IXmlLineInfoProvider and INameScopeProvider to markup extensions.
                if (serviceType == typeof(IProvideValueTarget) || serviceType == typeof(IRootObjectProvider) || serviceType == typeof(IXamlTypeResolver)) return this;
                return null;
            }
            public Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null) => _loader.ResolveTypeName(qualifiedTypeName, _el);
            public bool TryResolve(string qualifiedTypeName, out Type type) { type = Resolve(qualifiedTypeName); return type != null; }
        }
    }

    /// <summary>Parses "{Name arg, Key=Value, Key={Nested ...}, Key='quoted'}".</summary>
    internal static class MarkupParser
    {
        internal sealed class Node
        {
            public string Name;
            public List<KeyValuePair<string, object>> Args = new List<KeyValuePair<string, object>>();
        }

        public static Node Parse(string text)
        {
            int pos = 0;
            return ParseNode(text, ref pos);
        }

        static Node ParseNode(string s, ref int pos)
        {
            if (s[pos] != '{') throw new FormatException("Markup extension must start with '{': " + s);
            pos++;
            SkipWs(s, ref pos);
            int start = pos;
            while (pos < s.Length && !char.IsWhiteSpace(s[pos]) && s[pos] != '}' && s[pos] != ',') pos++;
            var node = new Node { Name = s.Substring(start, pos - start) };
            while (true)
            {
                SkipWs(s, ref pos);
                if (pos >= s.Length) throw new FormatException("Unterminated markup extension: " + s);
                if (s[pos] == '}') { pos++; return node; }
                if (s[pos] == ',') { pos++; continue; }
                node.Args.Add(ParseArg(s, ref pos));
            }
        }

        static KeyValuePair<string, object> ParseArg(string s, ref int pos)
        {
            // key (if '=' comes before any ',', '}', quote or brace at top level)
            int p = pos;
            string key = null;
            while (p < s.Length && s[p] != ',' && s[p] != '}' && s[p] != '{' && s[p] != '\'' && s[p] != '"' && s[p] != '=') p++;
            if (p < s.Length && s[p] == '=')
            {
                key = s.Substring(pos, p - pos).Trim();
                pos = p + 1;
                SkipWs(s, ref pos);
            }
            return new KeyValuePair<string, object>(key, ParseValue(s, ref pos));
        }

        static object ParseValue(string s, ref int pos)
        {
            if (pos < s.Length && s[pos] == '{' && pos + 1 < s.Length && !char.IsDigit(s[pos + 1]) && s[pos + 1] != '}')
                return ParseNode(s, ref pos);
            if (pos < s.Length && (s[pos] == '\'' || s[pos] == '"'))
            {
                char q = s[pos++];
                var sb = new StringBuilder();
                while (pos < s.Length && s[pos] != q)
                {
                    if (s[pos] == '\\' && pos + 1 < s.Length) pos++;
                    sb.Append(s[pos++]);
                }
                pos++;
                return sb.ToString();
            }
            var b = new StringBuilder();
            int depth = 0;
            while (pos < s.Length)
            {
                char c = s[pos];
                if (depth == 0 && (c == ',' || c == '}')) break;
                if (c == '{') depth++;
                if (c == '}') depth--;
                if (c == '\\' && pos + 1 < s.Length) { pos++; c = s[pos]; }
                b.Append(c);
                pos++;
            }
            return b.ToString().Trim();
        }

        static void SkipWs(string s, ref int pos) { while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++; }
    }
}
