// Stand-in for the phone's screen: prints the page on screen, its visible elements, dialogs and toasts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StubDevice
{
    static class Screen
    {
        /// <summary>The pages from the root to the one on screen (modal first when one is open).</summary>
        public static IEnumerable<Page> Path()
        {
            var page = Application.Current?.RootPage;
            while (page != null)
            {
                yield return page;
                if (page is NavigationPage nav) page = nav.CurrentPage;
                else if (page is TabbedPage tabs) page = tabs.CurrentPage;
                else page = null;
            }
        }

        /// <summary>Every visible element of the page on screen.</summary>
        public static IEnumerable<Element> Visible()
        {
            var page = Application.Current?.CurrentPage;
            return page == null ? Enumerable.Empty<Element>() : Walk(page).Skip(1);
        }

        /// <summary>The maps drawn natively on the page on screen.</summary>
        public static IEnumerable<Com.Amap.Api.Maps.AMap> Maps() => Visible().OfType<VisualElement>()
            .Select(v => Xamarin.Forms.Platform.Android.Platform.GetRenderer(v)?.View).OfType<Android.Views.ViewGroup>()
            .SelectMany(n => n.Children.OfType<Com.Amap.Api.Maps.TextureMapView>()).Select(m => m.Map);

        static IEnumerable<Element> Walk(Element e)
        {
            if (e is VisualElement v && !v.IsVisible)
                yield break;
            yield return e;
            foreach (var child in e.LogicalChildren)
                foreach (var d in Walk(child))
                    yield return d;
        }

        public static string TextOf(Element e)
        {
            switch (e)
            {
                case Label l: return l.DisplayText;
                case Span s: return s.Text;
                case Button b: return b.Text;
                case InputView i: return (i as Entry)?.Text ?? (i as Editor)?.Text ?? (i as SearchBar)?.Text;
                case Page p: return p.Title;
                default: return null;
            }
        }

        public static string Print()
        {
            var sb = new StringBuilder();
            var page = Application.Current?.CurrentPage;
            sb.Append("== ").Append(page?.Title ?? page?.GetType().Name ?? "(nothing)").AppendLine(" ==");
            var tabs = Path().OfType<TabbedPage>().LastOrDefault();
            if (tabs != null)
                sb.AppendLine("[tabs] " + string.Join(" | ", tabs.Children.Select(c => c == tabs.CurrentPage ? "*" + c.Title + "*" : c.Title)));
            if (page != null)
            {
                if (page.ToolbarItems.Count > 0)
                    sb.AppendLine("[toolbar] " + string.Join(" | ", page.ToolbarItems.Select(t => t.Text ?? t.XName)));
                foreach (var child in page.LogicalChildren)
                    Print(sb, child, 0);
            }
            foreach (var d in DialogHost.Open)
            {
                string kind = d.Kind == DialogKind.Alert ? "alert" : d.Kind == DialogKind.ActionSheet ? "sheet" : "prompt";
                sb.AppendLine($"[{kind}] {d.Title} | {d.Message} | {string.Join(" / ", d.Buttons)}");
            }
            if (ZXing.Mobile.MobileBarcodeScanner.IsScanning)
                sb.AppendLine("[camera] scanning (scan <text>)");
            while (Xamarin.Essentials.PhoneDialer.Screen.TryDequeue(out var call))
                sb.AppendLine(call);
            foreach (var popup in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack)
                sb.AppendLine($"[popup] {popup.Title ?? popup.GetType().Name}");
            while (Android.Widget.Toast.Screen.TryDequeue(out var line))
                sb.AppendLine(line);
            return sb.ToString();
        }

        static void Print(StringBuilder sb, Element e, int depth)
        {
            if (e is VisualElement v && !v.IsVisible)
                return;
            string line = Describe(e);
            if (line != null)
            {
                sb.Append(new string(' ', depth * 2)).AppendLine(line);
                depth++;
            }
            // a view drawn natively by its renderer: the map's markers and polygons, the chart's bars, the web view's address
            if (e is VisualElement ve && Xamarin.Forms.Platform.Android.Platform.GetRenderer(ve)?.View is Android.Views.ViewGroup native)
            {
                foreach (var map in native.Children.OfType<Com.Amap.Api.Maps.TextureMapView>())
                    foreach (var mapLine in map.Map.Describe())
                        sb.Append(new string(' ', depth * 2)).AppendLine(mapLine);
                foreach (var chart in native.Children.OfType<Android.Views.ViewGroup>().SelectMany(c => c.Children).OfType<MikePhil.Charting.Charts.BarChart>())
                    foreach (var barLine in chart.Describe())
                        sb.Append(new string(' ', depth * 2)).AppendLine(barLine);
                foreach (var web in native.Children.OfType<Android.Webkit.WebView>().Where(w => w.Url != null))
                    sb.Append(new string(' ', depth * 2)).AppendLine($"[web] {web.Url}" + (Android.Webkit.CookieManager.Instance.GetCookie(web.Url) is string cookie ? " (cookie " + cookie.Split('=')[0] + ")" : ""));
            }
            if (e is Label || e is FormattedString)
                return;
            if (e is ListView list)
            {
                var items = list.Items;
                foreach (var cell in list.RealizedCells)
                {
                    int i = IndexOf(items, cell.BindingContext);
                    sb.Append(new string(' ', depth * 2)).AppendLine(i >= 0 ? $"[{i}]" : "[group]");
                    if (cell is TextCell textCell)
                        sb.Append(new string(' ', depth * 2 + 2)).AppendLine($"TextCell \"{textCell.Text}\"");
                    foreach (var child in cell.LogicalChildren)
                        Print(sb, child, depth + 1);
                }
                return;
            }
            if (e is CollectionView collection)
            {
                int i = 0;
                foreach (var view in collection.RealizedViews)
                {
                    sb.Append(new string(' ', depth * 2)).AppendLine($"[{i++}]");
                    Print(sb, view, depth + 1);
                }
                return;
            }
            foreach (var child in e.LogicalChildren)
                Print(sb, child, depth);
        }

        static int IndexOf(IReadOnlyList<object> items, object item)
        {
            for (int i = 0; i < items.Count; i++)
                if (ReferenceEquals(items[i], item))
                    return i;
            return -1;
        }

        static string Describe(Element e)
        {
            string name = string.IsNullOrEmpty(e.XName) ? "" : " " + e.XName;
            string tap = e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? " (tap)" : "";
            switch (e)
            {
                case Label l:
                    return string.IsNullOrEmpty(l.DisplayText) && name == "" ? null : $"Label{name} \"{l.DisplayText}\"{tap}";
                case Button b: return $"Button{name} \"{b.Text}\"" + (b.ImageSource == null ? "" : $" {b.ImageSource}");
                case ImageButton ib: return $"ImageButton{name} \"{ib.Source}\"";
                case Entry en: return $"{e.GetType().Name}{name} \"{(en.IsPassword && !string.IsNullOrEmpty(en.Text) ? new string('*', en.Text.Length) : en.Text)}\"" + (string.IsNullOrEmpty(en.Text) ? $" ({en.Placeholder})" : "");
                case Editor ed: return $"Editor{name} \"{ed.Text}\"";
                case SearchBar sbar: return $"SearchBar{name} \"{sbar.Text}\"";
                case Switch sw: return $"Switch{name} {(sw.IsToggled ? "on" : "off")}";
                case CheckBox cb: return $"CheckBox{name} {(cb.IsChecked ? "checked" : "unchecked")}";
                case Picker p: return $"Picker{name} \"{p.DisplayText}\"";
                case DatePicker dp: return $"DatePicker{name} {dp.Date:yyyy-MM-dd}";
                case TimePicker tp: return $"TimePicker{name} {tp.Time:hh\\:mm}";
                case Slider s: return $"Slider{name} {s.Value}";
                case ProgressBar pb: return $"ProgressBar{name} {pb.Progress}";
                case ActivityIndicator ai: return ai.IsRunning ? $"ActivityIndicator{name} running" : null;
                case ListView lv: return $"ListView{name} ({lv.Items.Count} items)";
                case CollectionView cv: return $"CollectionView{name} ({cv.Items.Count} items)";
                case Image img: return name == "" && tap == "" && !(img.Parent is View pv && pv.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) ? null : $"Image{name} \"{img.Source}\"{tap}";
                case Layout _:
                case BoxView _:
                case Span _:
                case FormattedString _:
                case Cell _:
                    return name == "" && tap == "" ? null : $"{e.GetType().Name}{name}{tap}";
                case WebView wv: return $"WebView{name} \"{wv.Source}\"";
                case View _:
                    var url = e.GetType().GetProperty("WebURL")?.GetValue(e) as string;
                    return url == null ? $"{e.GetType().Name}{name}{tap}" : $"{e.GetType().Name}{name} \"{url}\"{tap}";
                default:
                    return null;
            }
        }
    }
}
