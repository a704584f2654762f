// Stand-in for Xamarin.Forms.Build.Tasks (XamlG): generates the x:Name fields and InitializeComponent of XAML classes.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace Xamarin.Forms.Build
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        const string FormsUri = "http://xamarin.com/schemas/2014/forms";
        const string XUri = "http://schemas.microsoft.com/winfx/2009/xaml";

        static readonly DiagnosticDescriptor Duplicate = new DiagnosticDescriptor("XG0001", "Duplicate x:Class",
            "x:Class {0} is declared by more than one XAML file; {1} is used", "XamlG", DiagnosticSeverity.Warning, true);
        static readonly DiagnosticDescriptor BadXaml = new DiagnosticDescriptor("XG0002", "Invalid XAML",
            "{0}: {1}", "XamlG", DiagnosticSeverity.Warning, true);

        sealed class XamlInfo
        {
            public string Path;
            public string Text;
            public string Namespace;
            public string ClassName;
            public string Error;
            public List<(string Name, string Ns, string Type, bool Generic)> Names = new List<(string, string, string, bool)>();
        }

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var xamls = context.AdditionalTextsProvider
                .Where(t => t.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select((t, ct) => Parse(t.Path, t.GetText(ct)?.ToString()))
                .Where(x => x != null)
                .Collect();
            context.RegisterSourceOutput(context.CompilationProvider.Combine(xamls), (spc, pair) => Emit(spc, pair.Left, pair.Right));
        }

        static XamlInfo Parse(string path, string text)
        {
            if (text == null) return null;
            var info = new XamlInfo { Path = path, Text = text };
            XDocument doc;
            try { doc = XDocument.Parse(text); }
            catch (XmlException e) { info.Error = e.Message; return info; }
            var cls = doc.Root.Attribute(XName.Get("Class", XUri))?.Value;
            if (string.IsNullOrWhiteSpace(cls)) return null;
            cls = cls.Trim();
            int dot = cls.LastIndexOf('.');
            info.Namespace = dot > 0 ? cls.Substring(0, dot) : null;
            info.ClassName = dot > 0 ? cls.Substring(dot + 1) : cls;
            foreach (var el in doc.Root.DescendantsAndSelf())
            {
                var nameAttr = el.Attribute(XName.Get("Name", XUri));
                if (nameAttr == null || el == doc.Root) continue;
                if (el.Ancestors().Any(a => a.Name.LocalName == "DataTemplate" || a.Name.LocalName == "ControlTemplate")) continue;
                bool generic = el.Attribute(XName.Get("TypeArguments", XUri)) != null;
                info.Names.Add((nameAttr.Value.Trim(), el.Name.NamespaceName, el.Name.LocalName, generic));
            }
            return info;
        }

        static string ClrNamespace(string uri)
        {
            if (uri == FormsUri) return "Xamarin.Forms";
            if (uri.StartsWith("clr-namespace:")) { var s = uri.Substring(14); int i = s.IndexOf(';'); return (i >= 0 ? s.Substring(0, i) : s).Trim(); }
            if (uri.StartsWith("using:")) return uri.Substring(6).Trim();
            return null;
        }

        static void Emit(SourceProductionContext spc, Compilation compilation, ImmutableArray<XamlInfo> xamls)
        {
            var done = new Dictionary<string, string>();
            var elementType = compilation.GetTypeByMetadataName("Xamarin.Forms.Element");
            foreach (var x in xamls.OrderBy(x => x.Path, StringComparer.Ordinal))
            {
                if (x.Error != null) { spc.ReportDiagnostic(Diagnostic.Create(BadXaml, Location.None, x.Path, x.Error)); continue; }
                var full = x.Namespace == null ? x.ClassName : x.Namespace + "." + x.ClassName;
                var cls = compilation.GetTypeByMetadataName(full);
                if (cls == null) continue; // the class is not in this build
                if (done.TryGetValue(full, out var first))
                {
                    spc.ReportDiagnostic(Diagnostic.Create(Duplicate, Location.None, full, first));
                    continue;
                }
                done[full] = x.Path;
                bool isElement = false;
                for (var b = cls; b != null; b = b.BaseType)
                    if (SymbolEqualityComparer.Default.Equals(b, elementType)) { isElement = true; break; }
                bool hasInit = cls.GetMembers("InitializeComponent").OfType<IMethodSymbol>().Any(m => m.Parameters.Length == 0);

                var sb = new StringBuilder();
                sb.AppendLine("// <auto-generated/>");
                if (x.Namespace != null) sb.Append("namespace ").AppendLine(x.Namespace).AppendLine("{");
                sb.Append("    partial class ").AppendLine(x.ClassName).AppendLine("    {");
                var assigned = new List<(string Field, string Type, string Name)>();
                var seen = new HashSet<string>();
                if (isElement)
                {
                    foreach (var n in x.Names)
                    {
                        if (!seen.Add(n.Name)) continue;
                        if (!SyntaxFacts.IsValidIdentifier(n.Name)) continue;
                        if (cls.GetMembers(n.Name).Any()) continue; // declared by hand
                        var type = FieldType(compilation, n.Ns, n.Type, n.Generic);
                        var field = SyntaxFacts.GetKeywordKind(n.Name) != SyntaxKind.None ? "@" + n.Name : n.Name;
                        sb.Append("        private ").Append(type).Append(' ').Append(field).AppendLine(";");
                        assigned.Add((field, type, n.Name));
                    }
                }
                if (!hasInit)
                {
                    sb.AppendLine();
                    sb.AppendLine("        private const string __XamlText = @\"" + x.Text.Replace("\"", "\"\"") + "\";");
                    sb.AppendLine();
                    sb.AppendLine("        private void InitializeComponent()");
                    sb.AppendLine("        {");
                    sb.AppendLine("            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, __XamlText);");
                    foreach (var a in assigned)
                        sb.Append("            ").Append(a.Field).Append(" = global::Xamarin.Forms.NameScopeExtensions.FindByName<")
                          .Append(a.Type).Append(">(this, \"").Append(a.Name).AppendLine("\");");
                    sb.AppendLine("        }");
                }
                sb.AppendLine("    }");
                if (x.Namespace != null) sb.AppendLine("}");
                spc.AddSource(full + ".xaml.g.cs", SourceText.From(sb.ToString(), Encoding.UTF8));
            }
        }

        static string FieldType(Compilation compilation, string uri, string localName, bool generic)
        {
            if (generic) return "object";
            var ns = ClrNamespace(uri);
            if (ns == null) return "object";
            var full = ns + "." + localName;
            if (compilation.GetTypeByMetadataName(full) != null || compilation.GetTypesByMetadataName(full).Length > 0) return "global::" + full;
            return uri == FormsUri ? "global::Xamarin.Forms.Element" : "object";
        }
    }
}
