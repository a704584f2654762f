// Stand-in for the phone: starts the app's launcher activity, plays the user's commands and shows the screen.
using System;
using System.Collections.Generic;

using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StubDevice
{
    public sealed class Phone : IDisposable
    {
        readonly UiThread m_ui = new UiThread();
        readonly List<string> m_errors = new List<string>();

        /// <summary>Longest wait for the app to become idle after a command.</summary>
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(8);

        public Phone()
        {
            m_ui.Crashed += e => { lock (m_errors) m_errors.Add("[error] " + e.GetBaseException().Message); };
        }

        /// <summary>Starts the launcher activity of the Android head and returns the first screen.</summary>
        public string Start()
        {
            HttpWatch.Start();
            DialogHost.Clear();
            Xamarin.Forms.Device.MainThreadContext = m_ui;
            var asm = Assembly.Load("IOTPlatform.Android");
            var launcher = asm.GetTypes().First(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
            m_ui.Post(_ => ((Android.App.Activity)Activator.CreateInstance(launcher)).PerformCreate(null), null);
            WaitIdle();
            return Show();
        }

        /// <summary>Runs one command (see README) and returns the screen after it.</summary>
        public string Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0)
                return Show();
            int sp = line.IndexOf(' ');
            string verb = sp < 0 ? line : line.Substring(0, sp);
            string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            string problem = null;
            if (verb != "show")
            {
                m_ui.Send(_ =>
                {
                    try { problem = Act(verb, rest); }
                    catch (Exception e) { problem = "[error] " + e.GetBaseException().Message; }
                }, null);
                WaitIdle();
            }
            var screen = Show();
            return problem == null ? screen : screen + problem + Environment.NewLine;
        }

        public string Show()
        {
            string text = null;
            m_ui.Send(_ => text = Screen.Print(), null);
            lock (m_errors)
            {
                foreach (var e in m_errors)
                    text += e + Environment.NewLine;
                m_errors.Clear();
            }
            return text;
        }

        void WaitIdle()
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            var quiet = System.Diagnostics.Stopwatch.StartNew();
            while (watch.Elapsed < MaxWait)
            {
                Thread.Sleep(20);
                if (m_ui.IsBusy || HttpWatch.InFlight > 0)
                    quiet.Restart();
                else if (quiet.ElapsedMilliseconds >= 300)
                    return;
            }
        }

        string Act(string verb, string rest)
        {
            string name = rest, arg = "";
            int sp = rest.IndexOf(' ');
            if (sp > 0 && verb != "tap" && verb != "answer" && verb != "tab" && verb != "toggle")
            {
                name = rest.Substring(0, sp);
                arg = rest.Substring(sp + 1);
            }
            switch (verb)
            {
                case "tap": return Tap(rest);
                case "scan":
                    return ZXing.Mobile.MobileBarcodeScanner.Read(rest) ? null : "the camera is not open";
                case "answer":
                    return DialogHost.Pending == null ? "no dialog is open" : DialogHost.Answer(rest) ? null : "no such answer: " + rest;
                case "back":
                    if (ZXing.Mobile.MobileBarcodeScanner.Read(null))
                        return null;
                    if (DialogHost.Pending != null)
                    {
                        DialogHost.Pending.Answer(DialogHost.Pending.Cancel);
                        return null;
                    }
                    Application.Current.SendBackButtonPressed();
                    return null;
                case "gps":
                    {
                        var fix = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        if (fix.Length != 2 || !double.TryParse(fix[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                            || !double.TryParse(fix[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lng))
                            return "gps needs <lat> <lon>";
                        Com.Amap.Api.Location.AMapLocationClient.Latitude = lat;
                        Com.Amap.Api.Location.AMapLocationClient.Longitude = lng;
                        return null;
                    }
                case "tab":
                    {
                        var tabs = Screen.Path().OfType<TabbedPage>().LastOrDefault();
                        var page = tabs?.Children.FirstOrDefault(p => p.Title == rest);
                        if (page == null) return "no such tab: " + rest;
                        tabs.CurrentPage = page;
                        return null;
                    }
            }
            var element = Find(name);
            if (element == null)
                return "not on the screen: " + name;
            switch (verb)
            {
                case "type":
                    if (element is InputView input) { input.SendTyped(arg); return null; }
                    break;
                case "slide":
                    if (element is Slider slider && double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out double v)) { slider.SendDrag(v); return null; }
                    break;
                case "enter":
                    if (element is Entry entry) { entry.SendCompleted(); return null; }
                    break;
                case "item":
                    if (!int.TryParse(arg, out int n)) return "item needs a number";
                    if (element is ListView list) { list.SendItemTapped(n); return null; }
                    if (element is CollectionView collection) { collection.SendSelectItem(n); return null; }
                    break;
                case "toggle":
                    if (element is Switch sw) { sw.IsToggled = !sw.IsToggled; return null; }
                    if (element is CheckBox box) { box.IsChecked = !box.IsChecked; return null; }
                    break;
                case "pick":
                    if (element is Picker picker && int.TryParse(arg, out int i)) { picker.SelectedIndex = i; return null; }
                    break;
                case "date":
                    if (element is DatePicker dp && DateTime.TryParseExact(arg, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) { dp.Date = d; return null; }
                    break;
                case "time":
                    if (element is TimePicker tp && TimeSpan.TryParseExact(arg, "hh\\:mm", CultureInfo.InvariantCulture, out var t)) { tp.Time = t; return null; }
                    // a time wheel drawn natively (the app's CustomTimePicker): the wheel hands the app its ReciveTime
                    if (element.GetType().GetProperty("ReciveTime") is { } wheel && wheel.PropertyType == typeof(TimeSpan)
                        && TimeSpan.TryParseExact(arg, "hh\\:mm", CultureInfo.InvariantCulture, out var w)) { wheel.SetValue(element, w); return null; }
                    break;
                default:
                    return "unknown command: " + verb;
            }
            return "cannot " + verb + " " + name;
        }

        static Element Find(string name)
        {
            var scoped = System.Text.RegularExpressions.Regex.Match(name, @"^(\S+)\[(\d+)\]\s+(.+)$");
            if (scoped.Success)
                return FindInItem(scoped.Groups[1].Value, int.Parse(scoped.Groups[2].Value), scoped.Groups[3].Value);
            var all = Screen.Visible().ToList();
            var nth = System.Text.RegularExpressions.Regex.Match(name, @"^(.+)#(\d+)$");
            if (nth.Success)
            {
                // "text#k": the k-th element with that x:Name, text, image or type
                string key = nth.Groups[1].Value;
                return all.Where(e => e.XName == key || Screen.TextOf(e) == key || (e is Image img && img.Source?.ToString() == key)
                    || (e is ImageButton ib && ib.Source?.ToString() == key) || e.GetType().Name == key).Skip(int.Parse(nth.Groups[2].Value) - 1).FirstOrDefault();
            }
            return all.FirstOrDefault(e => e.XName == name)
                ?? all.FirstOrDefault(e => Screen.TextOf(e) == name)
                ?? all.FirstOrDefault(e => Screen.TextOf(e)?.Contains(name) == true)
                ?? all.FirstOrDefault(e => e is Image img && img.Source?.ToString() == name)
                ?? all.FirstOrDefault(e => e is ImageButton ib && ib.Source?.ToString() == name)
                ?? all.FirstOrDefault(e => e.GetType().Name == name);
        }

        /// <summary>
        /// "list[n] target": inside the n-th item of the list named list, the element whose x:Name or text
        /// is target, or the first (target#k: the k-th) element of that type, e.g. "lvwPoints[1] Switch#2".
        /// </summary>
        static Element FindInItem(string listName, int index, string target)
        {
            var list = Screen.Visible().FirstOrDefault(e => e.XName == listName);
            Element root = null;
            if (list is ListView listView && index < listView.Items.Count)
                root = listView.RealizedCells.FirstOrDefault(c => ReferenceEquals(c.BindingContext, listView.Items[index]));
            else if (list is CollectionView collection && index < collection.RealizedViews.Count)
                root = collection.RealizedViews[index];
            if (root == null)
                return null;
            var all = Descendants(root).ToList();
            int hash = target.LastIndexOf('#');
            int nth = hash > 0 && int.TryParse(target.Substring(hash + 1), out int k) ? k : 1;
            string type = nth > 1 || hash > 0 ? target.Substring(0, hash) : target;
            return all.FirstOrDefault(e => e.XName == target)
                ?? all.FirstOrDefault(e => Screen.TextOf(e) == target)
                ?? all.Where(e => e.GetType().Name == type).Skip(nth - 1).FirstOrDefault()
                ?? all.FirstOrDefault(e => Screen.TextOf(e)?.Contains(target) == true);
        }

        static IEnumerable<Element> Descendants(Element e)
        {
            foreach (var child in e.LogicalChildren)
            {
                if (child is VisualElement v && !v.IsVisible)
                    continue;
                yield return child;
                foreach (var d in Descendants(child))
                    yield return d;
            }
        }

        static string Tap(string name)
        {
            var page = Application.Current.CurrentPage;
            var item = page?.ToolbarItems.FirstOrDefault(t => t.Text == name || t.XName == name);
            if (item != null)
            {
                item.Activate();
                return null;
            }
            // a map's marker by its title: a device's opens its info window, whose first button a second tap taps;
            // a land's name (the marker at its middle, which carries nothing) taps the map there, inside the land
            foreach (var map in Screen.Maps())
            {
                var marker = map.Markers.FirstOrDefault(m => m.Visible && m.Title == name);
                if (marker == null) continue;
                if (marker.Object == null) map.SendMapClick(marker.Position);
                else if (marker.IsInfoWindowShown) marker.InfoWindow?.PerformChildClick();
                else map.SendMarkerClick(marker);
                return null;
            }
            var element = Find(name);
            if (element == null)
                return "not on the screen: " + name;
            if (element is Button button) { button.SendClicked(); return null; }
            if (element is ImageButton imageButton) { imageButton.SendClicked(); return null; }
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is View view)
                {
                    var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null) { tap.SendTapped(view); return null; }
                }
                if (e is Cell cell) { cell.SendTapped(); return null; }
            }
            return "nothing to tap: " + name;
        }

        public void Dispose()
        {
            m_ui.Stop();
        }
    }
}
