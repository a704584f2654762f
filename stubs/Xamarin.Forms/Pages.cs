// Stand-in for Xamarin.Forms: application, pages, navigation, toolbar items and dialogs.
//
// HOST-FACING API (for the device program that shows the app and plays the user):
//   Start and lifetime
//     Application.Current                      the app (set by its constructor)
//     void Application.SendStart()              OnStart, then the main page appears (idempotent)
//     void Application.SendSleep() / SendResume()
//     Page Application.RootPage                 top modal page, else MainPage
//     Page Application.CurrentPage              the page on screen: RootPage drilled through NavigationPage.CurrentPage / TabbedPage.CurrentPage
//     IReadOnlyList<Page> Application.ModalStack
//     bool Application.SendBackButtonPressed()  the phone's back key; false means nothing handled it (the activity would close)
//     Device.MainThreadContext                  SynchronizationContext used by BeginInvokeOnMainThread/StartTimer (captured by
//                                               the Application constructor when null; the host may set it)
//   Walking the screen
//     IEnumerable<Element> Element.LogicalChildren  pages: TitleView (NavigationPage.TitleView, if any) then Content;
//         NavigationPage: its stack (root first; CurrentPage is last); TabbedPage: Children; layouts: Children;
//         ContentView/ScrollView/Frame: Content; Label: its FormattedString, whose children are the Spans;
//         ListView: Header view, realized cells (group header cells and item cells, BindingContext = item), Footer view;
//         ViewCell: View; CollectionView: Header, realized item views, EmptyView (when no items), Footer.
//     string Element.XName (x:Name; also StyleId when that was empty), View.GestureRecognizers, Page.ToolbarItems,
//     NavigationPage.GetTitleView(page), NavigationPage.GetHasNavigationBar(page), Label.DisplayText,
//     Picker.DisplayText / Items, DatePicker.DisplayText, TimePicker.DisplayText.
//   Acting
//     Button.SendClicked(), ImageButton.SendClicked()         (+ SendPressed/SendReleased)
//     TapGestureRecognizer.SendTapped(View sender)            SwipeGestureRecognizer.SendSwiped(View, SwipeDirection)
//     ToolbarItem.Activate()                                   Cell.SendTapped()
//     InputView.SendTyped(string) (Entry/Editor/SearchBar: Focus, Text -> TextChanged); Entry.SendCompleted();
//         Editor.SendCompleted(); SearchBar.OnSearchButtonPressed()
//     Switch.IsToggled = v (Toggled); CheckBox.IsChecked = v (CheckedChanged); Picker.SelectedIndex = n (SelectedIndexChanged)
//     DatePicker.Date = d (DateSelected); TimePicker.Time = t (PropertyChanged "Time"); Slider.SendDrag(v)
//     ListView.SendItemTapped(int n)   n-th item (0-based, groups flattened): SelectedItem, ItemSelected, cell Tapped, ItemTapped
//     ListView.Items (flattened items), ListView.RealizedCells, ListView.BeginRefresh() (pull to refresh)
//     CollectionView.SendSelectItem(int n)  SelectedItem/SelectedItems, SelectionChanged, SelectionChangedCommand
//     CollectionView.Items, CollectionView.RealizedViews
//     TabbedPage.CurrentPage = page (tab switch: Disappearing/Appearing, CurrentPageChanged)
//     NavigationPage.PopAsync(); Application.SendBackButtonPressed()
//   Dialogs (never block: DisplayAlert/DisplayActionSheet/DisplayPromptAsync return a pending task)
//     Xamarin.Forms.Internals.DialogHost.Pending        oldest unanswered PendingDialog or null
//     DialogHost.Open                                   all unanswered dialogs; event DialogHost.Opened(PendingDialog)
//     PendingDialog: Kind (Alert/ActionSheet/Prompt), Title, Message, Accept, Cancel, Destruction, Buttons (all choices
//         in order), IsPrompt, Placeholder, InitialValue, MaxLength, Keyboard, Page, bool Answer(string)
//     bool DialogHost.Answer(string)  alert: accept text -> true, cancel text -> false (one-button alert: any answer);
//         action sheet: one of the buttons (the text is the result); prompt: the typed text (the cancel text -> null).
//         Returns false (dialog kept open) when the answer fits no choice.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
    public enum DialogKind { Alert, ActionSheet, Prompt }

    /// <summary>An alert, action sheet or prompt waiting for the user's answer.</summary>
    public sealed class PendingDialog
    {
        readonly TaskCompletionSource<object> _tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        internal PendingDialog() { }
        public DialogKind Kind { get; internal set; }
        public Page Page { get; internal set; }
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public string Accept { get; internal set; }
        public string Cancel { get; internal set; }
        public string Destruction { get; internal set; }
        public IReadOnlyList<string> Buttons { get; internal set; } = new string[0];
        public bool IsPrompt => Kind == DialogKind.Prompt;
        public string Placeholder { get; internal set; }
        public string InitialValue { get; internal set; }
        public int MaxLength { get; internal set; } = -1;
        public Keyboard Keyboard { get; internal set; }
        public bool IsAnswered => _tcs.Task.IsCompleted;
        internal Task<object> Task => _tcs.Task;

        /// <summary>Answers the dialog; false when the answer fits none of its choices.</summary>
        public bool Answer(string answer)
        {
            if (IsAnswered) return false;
            object result;
            switch (Kind)
            {
                case DialogKind.Alert:
                    if (Accept == null) result = false;
                    else if (Same(answer, Accept)) result = true;
                    else if (Same(answer, Cancel)) result = false;
                    else return false;
                    break;
                case DialogKind.ActionSheet:
                    var hit = Buttons.FirstOrDefault(b => Same(answer, b));
                    if (hit == null) return false;
                    result = hit;
                    break;
                default:
                    if (Cancel != null && Same(answer, Cancel)) result = null;
                    else
                    {
                        var text = answer ?? "";
                        if (MaxLength >= 0 && text.Length > MaxLength) text = text.Substring(0, MaxLength);
                        result = text;
                    }
                    break;
            }
            DialogHost.Close(this);
            _tcs.TrySetResult(result);
            return true;
        }

        static bool Same(string a, string b) => b != null && string.Equals((a ?? "").Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        public override string ToString()
        {
            var choices = Kind == DialogKind.Prompt ? "[" + (InitialValue ?? Placeholder ?? "") + "] " + string.Join(" / ", new[] { Accept, Cancel }.Where(s => s != null))
                : string.Join(" / ", Buttons);
            return $"[{Kind.ToString().ToLowerInvariant()}] {Title} | {Message} | {choices}";
        }
    }

    /// <summary>Where pages put their dialogs for the host to show and answer.</summary>
    public static class DialogHost
    {
        static readonly List<PendingDialog> _open = new List<PendingDialog>();
        public static event Action<PendingDialog> Opened;
        public static IReadOnlyList<PendingDialog> Open { get { lock (_open) return _open.ToList(); } }
        public static PendingDialog Pending { get { lock (_open) return _open.FirstOrDefault(); } }
        public static bool Answer(string answer) => Pending?.Answer(answer) ?? false;

        internal static void Show(PendingDialog d)
        {
            lock (_open) _open.Add(d);
            Opened?.Invoke(d);
        }
        internal static void Close(PendingDialog d) { lock (_open) _open.Remove(d); }
        /// <summary>A device that starts has no dialog open (those of an app run before are gone).</summary>
        public static void Clear() { lock (_open) _open.Clear(); }
    }
}

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page; }
        public Page Page { get; }
    }

    public class ModalEventArgs : EventArgs
    {
        public ModalEventArgs(Page modal) { Modal = modal; }
        public Page Modal { get; }
    }

    public class ModalPushedEventArgs : ModalEventArgs { public ModalPushedEventArgs(Page modal) : base(modal) { } }
    public class ModalPoppedEventArgs : ModalEventArgs { public ModalPoppedEventArgs(Page modal) : base(modal) { } }

    public class Application : Element
    {
        static Application _current;
        Page _mainPage;
        ResourceDictionary _resources;
        readonly List<Page> _modal = new List<Page>();
        bool _started;

        public Application()
        {
            _current = this;
            if (Device.MainThreadContext == null) Device.MainThreadContext = SynchronizationContext.Current;
        }

        public static Application Current { get => _current; set => _current = value; }

        public Page MainPage
        {
            get => _mainPage;
            // This stub accepts a null MainPage and only detaches the old page, unlike
            // Xamarin.Forms, whose setter throws ArgumentNullException for null.
            set
            {
                if (value == _mainPage) return;
                var old = _mainPage;
                if (old != null)
                {
                    if (_started && _modal.Count == 0) old.SendDisappearing();
                    RemoveLogicalChild(old);
                }
                _mainPage = value;
                if (value != null)
                {
                    AddLogicalChild(value);
                    if (_started && _modal.Count == 0) value.SendAppearing();
                }
                OnPropertyChanged();
            }
        }

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set => _resources = value;
        }

        internal override bool TryGetResource(string key, out object value)
        {
            value = null;
            return _resources != null && _resources.TryGetValue(key, out value);
        }

        /// <summary>
        /// Properties starts empty on every run and nothing here loads or stores it. In
        /// Xamarin.Forms it is filled from the platform's saved settings.
        /// </summary>
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        /// <summary>
        /// In this stub, SavePropertiesAsync returns a completed task and writes nothing. In
        /// Xamarin.Forms it persists Properties so they survive a restart.
        /// </summary>
        public Task SavePropertiesAsync() => Task.CompletedTask;
        /// <summary>
        /// This stub always reports the fixed string "Light" and never follows the device setting.
        /// In Xamarin.Forms, RequestedTheme is an OSAppTheme value read from the system.
        /// </summary>
        public string RequestedTheme => "Light";

        public IReadOnlyList<Page> ModalStack => _modal.ToList();
        public Page RootPage => _modal.Count > 0 ? _modal[_modal.Count - 1] : _mainPage;
        public Page CurrentPage
        {
            get
            {
                var p = RootPage;
                while (true)
                {
                    if (p is NavigationPage np && np.CurrentPage != null) p = np.CurrentPage;
                    else if (p is TabbedPage tp && tp.CurrentPage != null) p = tp.CurrentPage;
                    else if (p is CarouselPage cp && cp.CurrentPage != null) p = cp.CurrentPage;
                    else return p;
                }
            }
        }

        public event EventHandler<ModalPushedEventArgs> ModalPushed;
        public event EventHandler<ModalPoppedEventArgs> ModalPopped;
        public event EventHandler<Page> PageAppearing;
        public event EventHandler<Page> PageDisappearing;
        internal void OnPageAppearing(Page p) => PageAppearing?.Invoke(this, p);
        internal void OnPageDisappearing(Page p) => PageDisappearing?.Invoke(this, p);

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
        protected virtual void OnAppLinkRequestReceived(Uri uri) { }

        public void SendStart()
        {
            if (_started) return;
            _started = true;
            OnStart();
            RootPage?.SendAppearing();
        }
        public void SendSleep() { OnSleep(); }
        public void SendResume() { OnResume(); }
        public bool IsStarted => _started;

        public bool SendBackButtonPressed() => RootPage?.SendBackButtonPressed() ?? false;

        internal Task PushModal(Page page)
        {
            var below = RootPage;
            _modal.Add(page);
            page.Parent = this;
            if (_started) { below?.SendDisappearing(); page.SendAppearing(); }
            ModalPushed?.Invoke(this, new ModalPushedEventArgs(page));
            return Task.CompletedTask;
        }

        internal Task<Page> PopModal()
        {
            if (_modal.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = _modal[_modal.Count - 1];
            _modal.RemoveAt(_modal.Count - 1);
            if (_started) { page.SendDisappearing(); RootPage?.SendAppearing(); }
            if (page.Parent == this) page.Parent = null;
            ModalPopped?.Invoke(this, new ModalPoppedEventArgs(page));
            return Task.FromResult(page);
        }

        internal bool IsModal(Page p) => _modal.Contains(p);
    }

    /// <summary>Page.Navigation: stack operations go to the nearest NavigationPage, modal ones to the Application.</summary>
    internal sealed class NavigationProxy : INavigation
    {
        readonly Page _owner;
        public NavigationProxy(Page owner) { _owner = owner; }

        NavigationPage Nav
        {
            get
            {
                for (Element e = _owner; e != null; e = e.Parent)
                {
                    if (e is NavigationPage np) return np;
                    if (e is Page p && Application.Current != null && Application.Current.IsModal(p) && !(p is NavigationPage)) break;
                }
                return null;
            }
        }

        NavigationPage RequireNav => Nav ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        static Application App => Application.Current ?? throw new InvalidOperationException("No Application.");

        public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStack ?? new Page[0];
        public IReadOnlyList<Page> NavigationStack => Nav?.Stack ?? (IReadOnlyList<Page>)new Page[0];
        public void InsertPageBefore(Page page, Page before) => RequireNav.InsertPageBefore(page, before);
        public Task<Page> PopAsync() => RequireNav.PopAsync();
        public Task<Page> PopAsync(bool animated) => RequireNav.PopAsync(animated);
        public Task<Page> PopModalAsync() => App.PopModal();
        public Task<Page> PopModalAsync(bool animated) => App.PopModal();
        public Task PopToRootAsync() => RequireNav.PopToRootAsync();
        public Task PopToRootAsync(bool animated) => RequireNav.PopToRootAsync(animated);
        public Task PushAsync(Page page) => RequireNav.PushAsync(page);
        public Task PushAsync(Page page, bool animated) => RequireNav.PushAsync(page, animated);
        public Task PushModalAsync(Page page) => App.PushModal(page);
        public Task PushModalAsync(Page page, bool animated) => App.PushModal(page);
        public void RemovePage(Page page) => RequireNav.RemovePage(page);
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

        readonly ObservableCollection<ToolbarItem> _toolbarItems = new ObservableCollection<ToolbarItem>();
        bool _appearing;

        public Page()
        {
            Navigation = new NavigationProxy(this);
            _toolbarItems.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (ToolbarItem t in e.NewItems) t.Parent = this;
            };
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public FileImageSource Icon { get => IconImageSource as FileImageSource; set => IconImageSource = value; }
        public ImageSource BackgroundImageSource { get => (ImageSource)GetValue(BackgroundImageSourceProperty); set => SetValue(BackgroundImageSourceProperty, value); }
        public string BackgroundImage { get => (BackgroundImageSource as FileImageSource)?.File; set => BackgroundImageSource = value; }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public IList<ToolbarItem> ToolbarItems => _toolbarItems;
        public INavigation Navigation { get; internal set; }
        public bool IsAppearing => _appearing;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler LayoutChanged;

        internal override IEnumerable<Element> LogicalChildrenForContext() => base.LogicalChildrenForContext().Concat(_toolbarItems);

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed()
        {
            var app = Application.Current;
            if (app != null && app.IsModal(this) && app.ModalStack.LastOrDefault() == this)
            {
                app.PopModal();
                return true;
            }
            return false;
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        public void SendAppearing()
        {
            if (_appearing) return;
            _appearing = true;
            // This stub gives a page that was never laid out a fixed 360 by 640 frame before
            // OnAppearing, so Width and Height are positive in handlers. Xamarin.Forms sizes pages
            // from the real screen during its own layout pass.
            if (Width < 0) Layout(new Rectangle(0, 0, 360, 640));
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            Application.Current?.OnPageAppearing(this);
            foreach (var child in VisibleChildPages()) child.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!_appearing) return;
            foreach (var child in VisibleChildPages()) child.SendDisappearing();
            _appearing = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
            Application.Current?.OnPageDisappearing(this);
        }

        internal virtual IEnumerable<Page> VisibleChildPages() => Enumerable.Empty<Page>();

        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
        /// <summary>
        /// Here ForceLayout only raises LayoutChanged. It never measures children or calls
        /// LayoutChildren, whereas in Xamarin.Forms it reruns the page's layout. Overrides of
        /// LayoutChildren are therefore never invoked by this stub.
        /// </summary>
        public void ForceLayout() => LayoutChanged?.Invoke(this, EventArgs.Empty);
        protected void UpdateChildrenLayout() => ForceLayout();

        /// <summary>
        /// Xamarin.Forms shows a native dialog here. This stub only adds a PendingDialog to
        /// DialogHost, and the returned task stays pending until the host calls Answer. Code
        /// awaiting it does not continue until then, and a dialog nobody answers keeps the await
        /// open forever.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel)
            => ShowDialog(new PendingDialog { Kind = DialogKind.Alert, Title = title, Message = message, Cancel = cancel, Buttons = new[] { cancel } });

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var r = await ShowDialog(new PendingDialog { Kind = DialogKind.Alert, Title = title, Message = message, Accept = accept, Cancel = cancel, Buttons = new[] { accept, cancel } });
            return r is bool b && b;
        }

        public async Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var all = new List<string>();
            if (destruction != null) all.Add(destruction);
            if (buttons != null) all.AddRange(buttons.Where(b => b != null));
            if (cancel != null) all.Add(cancel);
            // The destruction button goes first and cancel goes last in Buttons. Answering with
            // the cancel text returns that text. Answering with the destruction text or any other
            // listed button returns that button's text. An answer that matches no button leaves
            // the dialog open.
            var r = await ShowDialog(new PendingDialog { Kind = DialogKind.ActionSheet, Title = title, Cancel = cancel, Destruction = destruction, Buttons = all });
            return (string)r;
        }

        public async Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string placeholder = null, int maxLength = -1, Keyboard keyboard = default(Keyboard), string initialValue = "")
        {
            // For prompts in this stub, an answer that equals the cancel text, ignoring case and
            // surrounding spaces, yields null. Any other answer becomes the typed text, truncated
            // to MaxLength when MaxLength is 0 or more.
            var r = await ShowDialog(new PendingDialog
            {
                Kind = DialogKind.Prompt, Title = title, Message = message, Accept = accept, Cancel = cancel,
                Buttons = new[] { accept, cancel }, Placeholder = placeholder, MaxLength = maxLength, Keyboard = keyboard ?? Keyboard.Default, InitialValue = initialValue
            });
            return (string)r;
        }

        Task<object> ShowDialog(PendingDialog d)
        {
            d.Page = this;
            DialogHost.Show(d);
            return d.Task;
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => { var p = (ContentPage)b; p.RemoveLogicalChild((Element)o); p.AddLogicalChild((Element)n); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class TemplatedPage : Page
    {
        /// <summary>
        /// In this stub, ControlTemplate is a plain property that is never applied to the page. In
        /// Xamarin.Forms, setting it builds the templated visual tree around the content.
        /// </summary>
        public ControlTemplate ControlTemplate { get; set; }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(NavigationPage), null);
        public static readonly BindableProperty TitleIconImageSourceProperty = BindableProperty.CreateAttached("TitleIconImageSource", typeof(ImageSource), typeof(NavigationPage), null);
        public static readonly BindableProperty IconColorProperty = BindableProperty.CreateAttached("IconColor", typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null,
            propertyChanged: (b, o, n) =>
            {
                if (!(b is Page page)) return;
                if (o is Element oe) page.RemoveLogicalChild(oe);
                if (n is Element ne) page.InsertLogicalChild(0, ne);
            });
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

        readonly List<Page> _stack = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { PushCore(root); }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => _stack.Count > 0 ? _stack[_stack.Count - 1] : null;
        public Page RootPage => _stack.Count > 0 ? _stack[0] : null;
        public int StackDepth => _stack.Count;
        public IReadOnlyList<Page> Stack => _stack.ToList();
        public override IEnumerable<Element> LogicalChildren => _stack.ToList();
        internal override IEnumerable<Element> LogicalChildrenForContext() => _stack.ToList();
        internal override IEnumerable<Page> VisibleChildPages() => CurrentPage == null ? Enumerable.Empty<Page>() : new[] { CurrentPage };

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);
        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);
        public static ImageSource GetTitleIconImageSource(BindableObject b) => (ImageSource)b.GetValue(TitleIconImageSourceProperty);
        public static void SetTitleIconImageSource(BindableObject b, ImageSource value) => b.SetValue(TitleIconImageSourceProperty, value);
        public static void SetTitleIcon(BindableObject b, FileImageSource value) => b.SetValue(TitleIconImageSourceProperty, value);
        public static Color GetIconColor(BindableObject b) => (Color)b.GetValue(IconColorProperty);
        public static void SetIconColor(BindableObject b, Color value) => b.SetValue(IconColorProperty, value);

        void PushCore(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            // This stub rejects only a page already on this stack. Xamarin.Forms throws for any
            // page that already has a parent, including one that belongs to another NavigationPage
            // or a TabbedPage.
            if (_stack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            _stack.Add(page);
            page.Parent = this;
        }

        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated)
        {
            var old = CurrentPage;
            PushCore(page);
            if (IsAppearing) { old?.SendDisappearing(); page.SendAppearing(); }
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
            if (IsAppearing) { page.SendDisappearing(); CurrentPage?.SendAppearing(); }
            if (page.Parent == this) page.Parent = null;
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated)
        {
            if (_stack.Count <= 1) return Task.CompletedTask;
            var top = CurrentPage;
            var removed = _stack.Skip(1).ToList();
            _stack.RemoveRange(1, _stack.Count - 1);
            if (IsAppearing) { top.SendDisappearing(); RootPage.SendAppearing(); }
            foreach (var p in removed) if (p.Parent == this) p.Parent = null;
            PoppedToRoot?.Invoke(this, new NavigationEventArgs(RootPage));
            return Task.CompletedTask;
        }

        public void InsertPageBefore(Page page, Page before)
        {
            int i = _stack.IndexOf(before);
            if (i < 0) throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            _stack.Insert(i, page);
            page.Parent = this;
        }

        public void RemovePage(Page page)
        {
            if (page == CurrentPage && _stack.Count > 1) { PopAsync(); return; }
            if (page == RootPage && _stack.Count == 1) throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
            if (_stack.Remove(page) && page.Parent == this) page.Parent = null;
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (_stack.Count > 1) { PopAsync(); return true; }
            return base.OnBackButtonPressed();
        }
    }

    public abstract class MultiPage<T> : Page where T : Page
    {
        readonly ObservableCollection<T> _children = new ObservableCollection<T>();
        T _current;
        object _selectedItem;

        protected MultiPage()
        {
            _children.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (T p in e.OldItems) { if (p.Parent == this) p.Parent = null; }
                if (e.NewItems != null) foreach (T p in e.NewItems) p.Parent = this;
                if (_current == null && _children.Count > 0) CurrentPage = _children[0];
                if (_current != null && !_children.Contains(_current)) CurrentPage = _children.FirstOrDefault();
            };
        }

        public IList<T> Children => _children;
        public override IEnumerable<Element> LogicalChildren => _children.Cast<Element>().ToList();
        internal override IEnumerable<Element> LogicalChildrenForContext() => _children.Cast<Element>().ToList();
        internal override IEnumerable<Page> VisibleChildPages() => _current == null ? Enumerable.Empty<Page>() : new Page[] { _current };

        public T CurrentPage
        {
            get => _current;
            set
            {
                if (value == _current) return;
                var old = _current;
                OnPropertyChanging();
                if (IsAppearing) old?.SendDisappearing();
                _current = value;
                _selectedItem = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SelectedItem));
                if (IsAppearing) value?.SendAppearing();
                OnCurrentPageChanged();
            }
        }

        public object SelectedItem
        {
            get => _selectedItem;
            set { if (value is T p) CurrentPage = p; else _selectedItem = value; }
        }

        /// <summary>
        /// In this stub, ItemsSource and ItemTemplate are stored but never used to create child
        /// pages. In Xamarin.Forms, MultiPage generates one page per item from the template and
        /// fills Children.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public event EventHandler CurrentPageChanged;
        protected virtual void OnCurrentPageChanged() => CurrentPageChanged?.Invoke(this, EventArgs.Empty);

        protected override bool OnBackButtonPressed()
        {
            if (_current != null && _current.SendBackButtonPressed()) return true;
            return base.OnBackButtonPressed();
        }
    }

    public class TabbedPage : MultiPage<Page>
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty SelectedTabColorProperty = BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty UnselectedTabColorProperty = BindableProperty.Create(nameof(UnselectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Color SelectedTabColor { get => (Color)GetValue(SelectedTabColorProperty); set => SetValue(SelectedTabColorProperty, value); }
        public Color UnselectedTabColor { get => (Color)GetValue(UnselectedTabColorProperty); set => SetValue(UnselectedTabColorProperty, value); }
    }

    public class CarouselPage : MultiPage<ContentPage> { }

    /// <summary>Minimal Shell: Current is the main page when it is a Shell.</summary>
    public class Shell : Page
    {
        public static Shell Current => Application.Current?.MainPage as Shell;
        /// <summary>
        /// In this stub, GoToAsync ignores the route and completes at once without changing the
        /// visible page. In Xamarin.Forms, Shell navigates to the given route.
        /// </summary>
        public Task GoToAsync(string state) => Task.CompletedTask;
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(MenuItem), null);
        public static readonly BindableProperty IsDestructiveProperty = BindableProperty.Create(nameof(IsDestructive), typeof(bool), typeof(MenuItem), false);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public FileImageSource Icon { get => IconImageSource as FileImageSource; set => IconImageSource = value; }
        public bool IsDestructive { get => (bool)GetValue(IsDestructiveProperty); set => SetValue(IsDestructiveProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public event EventHandler Clicked;

        /// <summary>Host: the user chose this item (runs Command, raises Clicked).</summary>
        public void Activate()
        {
            if (!IsEnabled) return;
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItem() { }
        public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
        {
            Text = name;
            if (!string.IsNullOrEmpty(icon)) IconImageSource = icon;
            if (activated != null) Clicked += (s, e) => activated();
            Order = order; Priority = priority;
        }
        public ToolbarItemOrder Order { get; set; }
        public int Priority { get; set; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public interface IConfigPlatform { }
    public sealed class Android : IConfigPlatform { }
    public sealed class iOS : IConfigPlatform { }
    public sealed class Windows : IConfigPlatform { }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public enum SeparatorStyle { Default, FullWidth }

    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.CreateAttached("UseSafeArea", typeof(bool), typeof(Page), false);
        public static bool GetUseSafeArea(BindableObject element) => (bool)element.GetValue(UseSafeAreaProperty);
        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);
    }

    public static class ListView
    {
        public static readonly BindableProperty SeparatorStyleProperty = BindableProperty.CreateAttached("SeparatorStyle", typeof(SeparatorStyle), typeof(ListView), SeparatorStyle.Default);
        public static SeparatorStyle GetSeparatorStyle(BindableObject element) => (SeparatorStyle)element.GetValue(SeparatorStyleProperty);
        public static void SetSeparatorStyle(BindableObject element, SeparatorStyle value) => element.SetValue(SeparatorStyleProperty, value);
    }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    [Flags] public enum ImeFlags { Default = 0, None = 1073741824, NoExtractUi = 268435456, NoAccessoryAction = 536870912 }
}

namespace Xamarin.Forms.PlatformConfiguration.WindowsSpecific
{
    public enum CollapseStyle { Full, Partial }
}
