// Stand-in for Xamarin.Forms: cells, data templates, ListView, CollectionView and BindableLayout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    // ---------------------------------------------------------------- templates

    public class ElementTemplate : IDataTemplate
    {
        Func<object> _loadTemplate;
        internal ElementTemplate() { }
        internal ElementTemplate(Type type) : this(() => Activator.CreateInstance(type)) { if (type == null) throw new ArgumentNullException(nameof(type)); }
        internal ElementTemplate(Func<object> createTemplate) { _loadTemplate = createTemplate ?? throw new ArgumentNullException(nameof(createTemplate)); }
        Func<object> IDataTemplate.LoadTemplate { get => _loadTemplate; set => _loadTemplate = value; }
        internal Func<object> Loader => _loadTemplate;

        public object CreateContent()
        {
            if (_loadTemplate == null) throw new InvalidOperationException("LoadTemplate should not be null");
            if (this is DataTemplateSelector) throw new InvalidOperationException("Cannot call CreateContent directly on a DataTemplateSelector");
            var item = _loadTemplate();
            if (this is DataTemplate dt && item is BindableObject bo) dt.ApplyValues(bo);
            return item;
        }
    }

    public class DataTemplate : ElementTemplate
    {
        readonly Dictionary<BindableProperty, BindingBase> _bindings = new Dictionary<BindableProperty, BindingBase>();
        readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
        public DataTemplate() { }
        public DataTemplate(Type type) : base(type) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
        public IDictionary<BindableProperty, BindingBase> Bindings => _bindings;
        public IDictionary<BindableProperty, object> Values => _values;
        public void SetBinding(BindableProperty property, BindingBase binding) { _values.Remove(property); _bindings[property] = binding; }
        public void SetValue(BindableProperty property, object value) { _bindings.Remove(property); _values[property] = value; }
        internal void ApplyValues(BindableObject bo)
        {
            foreach (var kv in _values) bo.SetValue(kv.Key, kv.Value);
            foreach (var kv in _bindings) bo.SetBinding(kv.Key, kv.Value);
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var t = OnSelectTemplate(item, container);
            if (t is DataTemplateSelector) throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return t;
        }
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    internal static class TemplateSupport
    {
        public static object Create(DataTemplate template, object item, BindableObject container)
        {
            if (template is DataTemplateSelector sel) template = sel.SelectTemplate(item, container);
            if (template == null) return null;
            var content = template.CreateContent();
            if (content is BindableObject bo) bo.BindingContext = item;
            return content;
        }
    }

    // ---------------------------------------------------------------- cells

    public abstract class Cell : Element
    {
        public const int DefaultCellHeight = 40;
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Height { get; set; } = -1;
        /// <summary>
        /// RenderHeight here looks only at the cell's own Height and falls back to
        /// DefaultCellHeight (40) when Height is not positive. In Xamarin.Forms a cell inside a
        /// ListView or TableView takes the parent's RowHeight, and uses its own Height only when
        /// the parent has HasUnevenRows set and Height is positive.
        /// </summary>
        public double RenderHeight => Height > 0 ? Height : DefaultCellHeight;
        public bool HasContextActions => ContextActions.Count > 0;
        public IList<MenuItem> ContextActions { get; } = new ObservableCollection<MenuItem>();
        public event EventHandler Tapped;
        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler ForceUpdateSizeRequested;
        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        protected virtual void OnAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
        protected virtual void OnDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);
        public void ForceUpdateSize() => ForceUpdateSizeRequested?.Invoke(this, EventArgs.Empty);
        /// <summary>Host: the user tapped this cell (raises Tapped only; ListView.SendItemTapped does the list part).</summary>
        public void SendTapped() => OnTapped();
        internal void SendAppearingInternal() => OnAppearing();
        internal void SendDisappearingInternal() => OnDisappearing();
        public View ParentView => Parent as View;
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View _view;
        public View View
        {
            get => _view;
            set
            {
                if (_view == value) return;
                OnPropertyChanging();
                if (_view != null) RemoveLogicalChild(_view);
                _view = value;
                if (_view != null) AddLogicalChild(_view);
                OnPropertyChanged();
            }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty DetailColorProperty = BindableProperty.Create(nameof(DetailColor), typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TextCell), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TextCell), null);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color DetailColor { get => (Color)GetValue(DetailColorProperty); set => SetValue(DetailColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        protected override void OnTapped()
        {
            base.OnTapped();
            var c = Command;
            if (c != null && c.CanExecute(CommandParameter)) c.Execute(CommandParameter);
        }
    }

    public class ImageCell : TextCell
    {
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ImageCell), null);
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
    }

    public class SwitchCell : Cell
    {
        public static readonly BindableProperty OnProperty = BindableProperty.Create(nameof(On), typeof(bool), typeof(SwitchCell), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SwitchCell)b).OnChanged?.Invoke(b, new ToggledEventArgs((bool)n)));
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SwitchCell), null);
        public static readonly BindableProperty OnColorProperty = BindableProperty.Create(nameof(OnColor), typeof(Color), typeof(SwitchCell), Color.Default);
        public bool On { get => (bool)GetValue(OnProperty); set => SetValue(OnProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color OnColor { get => (Color)GetValue(OnColorProperty); set => SetValue(OnColorProperty, value); }
        public event EventHandler<ToggledEventArgs> OnChanged;
    }

    public class EntryCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(EntryCell), null, BindingMode.TwoWay);
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(EntryCell), null);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(EntryCell), null);
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(EntryCell), Keyboard.Default);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public event EventHandler Completed;
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    // ---------------------------------------------------------------- ListView

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) : this(selectedItem, -1) { }
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item) : this(group, item, -1) { }
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class ItemVisibilityEventArgs : EventArgs
    {
        public ItemVisibilityEventArgs(object item, int itemIndex) { Item = item; ItemIndex = itemIndex; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class ScrollToRequestedEventArgs : EventArgs
    {
        public ScrollToRequestedEventArgs(object item, object group, ScrollToPosition position, bool animated) { Item = item; Group = group; Position = position; ShouldAnimate = animated; }
        public object Item { get; }
        public object Group { get; }
        public ScrollToPosition Position { get; }
        public bool ShouldAnimate { get; }
    }

    /// <summary>Shared item realization: one template instance per item, reused while the item stays.</summary>
    public abstract class ItemsViewBase : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsViewBase), null,
            propertyChanged: (b, o, n) => ((ItemsViewBase)b).OnSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsViewBase), null,
            propertyChanged: (b, o, n) => ((ItemsViewBase)b).Invalidate(true));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        readonly List<INotifyCollectionChanged> _watched = new List<INotifyCollectionChanged>();
        protected bool Dirty = true;
        protected Dictionary<object, Element> Realized = new Dictionary<object, Element>(ReferenceComparer.Instance);

        internal sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public new bool Equals(object a, object b) => ReferenceEquals(a, b) || (a != null && a.GetType().IsValueType && a.Equals(b));
            public int GetHashCode(object o) => o == null ? 0 : (o.GetType().IsValueType || o is string ? o.GetHashCode() : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o));
        }

        void OnSourceChanged(IEnumerable o, IEnumerable n)
        {
            Unwatch();
            Invalidate(true);
        }

        void Unwatch()
        {
            foreach (var w in _watched) w.CollectionChanged -= CollectionChanged;
            _watched.Clear();
        }

        protected void Watch(object o)
        {
            if (o is INotifyCollectionChanged ncc && !_watched.Contains(ncc)) { ncc.CollectionChanged += CollectionChanged; _watched.Add(ncc); }
        }

        void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Device.BeginInvokeOnMainThreadIfNeeded(() => Invalidate(false));

        protected void Invalidate(bool dropAll)
        {
            if (dropAll)
            {
                foreach (var el in Realized.Values) if (el.Parent == this) el.Parent = null;
                Realized.Clear();
            }
            Dirty = true;
            OnPropertyChanged("Items");
        }

        protected IEnumerable<object> SourceItems()
        {
            var src = ItemsSource;
            if (src == null) return Enumerable.Empty<object>();
            Watch(src);
            return src.Cast<object>().ToList();
        }

        protected Element RealizeItem(object item, DataTemplate template, Func<object, Element> wrap)
        {
            if (item != null && Realized.TryGetValue(item, out var existing)) return existing;
            object content = template != null ? TemplateSupport.Create(template, item, this) : null;
            if (content == null) content = DefaultContent(item);
            var el = wrap(content);
            if (el.BindingContext != item) el.BindingContext = item;
            el.Parent = this;
            if (item != null) Realized[item] = el;
            OnItemRealized(item, el);
            return el;
        }

        protected virtual object DefaultContent(object item) => new Label { Text = item?.ToString() };
        protected virtual void OnItemRealized(object item, Element element) { }

        protected void DropStale(HashSet<object> keep)
        {
            foreach (var k in Realized.Keys.ToList())
                if (!keep.Contains(k)) { var el = Realized[k]; Realized.Remove(k); if (el.Parent == this) el.Parent = null; }
        }

        internal override IEnumerable<Element> LogicalChildrenForContext() => Realized.Values.Concat(Decorations()).ToList();
        internal virtual IEnumerable<Element> Decorations() => Enumerable.Empty<Element>();
    }

    /// <summary>ListView's base in Forms (ItemsView&lt;Cell&gt;).</summary>
    public abstract class ItemsView<TVisual> : ItemsViewBase where TVisual : BindableObject { }

    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty IsGroupingEnabledProperty = BindableProperty.Create(nameof(IsGroupingEnabled), typeof(bool), typeof(ListView), false,
            propertyChanged: (b, o, n) => ((ListView)b).Invalidate(true));
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).Invalidate(true));
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b)._headerView = null);
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b)._headerView = null);
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b)._footerView = null);
        public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b)._footerView = null);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);
        public static readonly BindableProperty RefreshControlColorProperty = BindableProperty.Create(nameof(RefreshControlColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ListView), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ListView), ScrollBarVisibility.Default);
        public new static readonly BindableProperty ItemsSourceProperty = ItemsViewBase.ItemsSourceProperty;
        public new static readonly BindableProperty ItemTemplateProperty = ItemsViewBase.ItemTemplateProperty;

        Element _headerView, _footerView;
        List<Element> _cells = new List<Element>();
        List<object> _items = new List<object>();
        List<object> _itemGroups = new List<object>();

        public ListView() { }
        public ListView(ListViewCachingStrategy cachingStrategy) { CachingStrategy = cachingStrategy; }

        /// <summary>
        /// Nothing in this stub reads CachingStrategy. Realize always keeps one cell per item and
        /// reuses it while that item stays in the source, whereas in Xamarin.Forms RecycleElement
        /// reuses cells across different items.
        /// </summary>
        public ListViewCachingStrategy CachingStrategy { get; set; }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public bool IsGroupingEnabled { get => (bool)GetValue(IsGroupingEnabledProperty); set => SetValue(IsGroupingEnabledProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public BindingBase GroupDisplayBinding { get; set; }
        public BindingBase GroupShortNameBinding { get; set; }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public Color RefreshControlColor { get => (Color)GetValue(RefreshControlColorProperty); set => SetValue(RefreshControlColorProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;
        public event EventHandler<ItemVisibilityEventArgs> ItemDisappearing;
        public event EventHandler Refreshing;
        public event EventHandler<ScrolledEventArgs> Scrolled;
        public event EventHandler<ScrollToRequestedEventArgs> ScrollToRequested;

        /// <summary>The items (groups flattened), in order; the index used by SendItemTapped.</summary>
        public IReadOnlyList<object> Items { get { Realize(); return _items.ToList(); } }

        /// <summary>The realized cells in screen order: group header cells and item cells.</summary>
        public IReadOnlyList<Cell> RealizedCells { get { Realize(); return _cells.OfType<Cell>().ToList(); } }

        public override IEnumerable<Element> LogicalChildren
        {
            get
            {
                Realize();
                var list = new List<Element>();
                var h = HeaderElement(); if (h != null) list.Add(h);
                list.AddRange(_cells);
                var f = FooterElement(); if (f != null) list.Add(f);
                return list;
            }
        }

        internal override IEnumerable<Element> Decorations() => new[] { _headerView, _footerView }.Where(e => e != null);

        Element HeaderElement()
        {
            if (_headerView == null && Header != null) _headerView = MakeDecoration(Header, HeaderTemplate);
            return _headerView;
        }

        Element FooterElement()
        {
            if (_footerView == null && Footer != null) _footerView = MakeDecoration(Footer, FooterTemplate);
            return _footerView;
        }

        Element MakeDecoration(object value, DataTemplate template)
        {
            Element el;
            if (template != null) el = TemplateSupport.Create(template, value, this) as Element;
            else el = value as Element ?? new Label { Text = value.ToString() };
            if (el is ViewCell vc) el = vc.View;
            if (el != null) el.Parent = this;
            return el;
        }

        protected override object DefaultContent(object item) => new TextCell { Text = item?.ToString() };

        void Realize()
        {
            if (!Dirty) return;
            Dirty = false;
            var cells = new List<Element>();
            var items = new List<object>();
            var groups = new List<object>();
            var keep = new HashSet<object>(ReferenceComparer.Instance);
            if (IsGroupingEnabled)
            {
                foreach (var g in SourceItems())
                {
                    Watch(g);
                    keep.Add(g);
                    cells.Add(RealizeGroupHeader(g));
                    if (g is IEnumerable ge && !(g is string))
                        foreach (var it in ge.Cast<object>().ToList())
                        {
                            items.Add(it); groups.Add(g); keep.Add(it ?? "");
                            cells.Add(RealizeItem(it, ItemTemplate, AsCell));
                        }
                }
            }
            else
            {
                foreach (var it in SourceItems())
                {
                    items.Add(it); groups.Add(null); keep.Add(it ?? "");
                    cells.Add(RealizeItem(it, ItemTemplate, AsCell));
                }
            }
            DropStale(keep);
            _cells = cells; _items = items; _itemGroups = groups;
        }

        readonly Dictionary<object, Element> _groupHeaders = new Dictionary<object, Element>(ReferenceComparer.Instance);

        Element RealizeGroupHeader(object g)
        {
            if (_groupHeaders.TryGetValue(g, out var h) && Realized.ContainsKey(g)) return h;
            Element cell;
            if (GroupHeaderTemplate != null) cell = AsCell(TemplateSupport.Create(GroupHeaderTemplate, g, this));
            else
            {
                var tc = new TextCell();
                if (GroupDisplayBinding != null) tc.SetBinding(TextCell.TextProperty, GroupDisplayBinding);
                else tc.Text = g?.ToString();
                cell = tc;
            }
            cell.BindingContext = g;
            cell.Parent = this;
            _groupHeaders[g] = cell;
            Realized[g] = cell;
            return cell;
        }

        static Element AsCell(object content)
        {
            if (content is Cell c) return c;
            if (content is View v) return new ViewCell { View = v, BindingContext = v.BindingContext };
            return new TextCell { Text = content?.ToString() };
        }

        /// <summary>
        /// Appearing and ItemAppearing fire here once, when Realize first creates a cell for an
        /// item. In Xamarin.Forms they fire as the platform brings the row into view, so they can
        /// fire again after scrolling.
        /// </summary>
        protected override void OnItemRealized(object item, Element element)
        {
            if (element is Cell c) c.SendAppearingInternal();
            ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(item, _items.Count));
        }

        void OnSelectedItemChanged(object item)
        {
            int index = item == null ? -1 : Items.ToList().IndexOf(item);
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, index));
        }

        /// <summary>Host: the user tapped the n-th item (0-based, over the flattened items).</summary>
        public void SendItemTapped(int index)
        {
            Realize();
            if (index < 0 || index >= _items.Count) throw new ArgumentOutOfRangeException(nameof(index), $"The list has {_items.Count} items.");
            if (!IsEnabled) return;
            var item = _items[index];
            var cell = item != null && Realized.TryGetValue(item, out var el) ? el as Cell : null;
            if (cell != null && !cell.IsEnabled) return;
            if (SelectionMode != ListViewSelectionMode.None) SelectedItem = item;
            cell?.SendTapped();
            var group = _itemGroups[index];
            int inGroup = 0;
            for (int i = 0; i < index; i++) if (ReferenceEquals(_itemGroups[i], group)) inGroup++;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(group, item, inGroup));
        }

        public void BeginRefresh()
        {
            IsRefreshing = true;
            var cmd = RefreshCommand;
            if (cmd != null && cmd.CanExecute(null)) cmd.Execute(null);
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        public void EndRefresh() => IsRefreshing = false;

        /// <summary>
        /// Both ScrollTo overloads only raise ScrollToRequested, with no checks. Xamarin.Forms
        /// throws InvalidOperationException for the overload without a group on a grouped list and
        /// for the overload with a group on an ungrouped list. It throws ArgumentException for a
        /// position that is not a defined ScrollToPosition.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated)
            => ScrollToRequested?.Invoke(this, new ScrollToRequestedEventArgs(item, null, position, animated));
        public void ScrollTo(object item, object group, ScrollToPosition position, bool animated)
            => ScrollToRequested?.Invoke(this, new ScrollToRequestedEventArgs(item, group, position, animated));

        internal void SendItemDisappearing(object item, int index) => ItemDisappearing?.Invoke(this, new ItemVisibilityEventArgs(item, index));
    }

    // ---------------------------------------------------------------- CollectionView

    public interface IItemsLayout { }

    [TypeConverter(typeof(ItemsLayoutTypeConverter))]
    public abstract class ItemsLayout : BindableObject, IItemsLayout
    {
        protected ItemsLayout(ItemsLayoutOrientation orientation) { Orientation = orientation; }
        public ItemsLayoutOrientation Orientation { get; }
        public SnapPointsAlignment SnapPointsAlignment { get; set; }
        public SnapPointsType SnapPointsType { get; set; }
    }

    public class LinearItemsLayout : ItemsLayout
    {
        public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public static readonly IItemsLayout Vertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
        public static readonly IItemsLayout Horizontal = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
        /// <summary>
        /// These two carousel layouts keep the default snap settings in this stub. Xamarin.Forms
        /// creates them with SnapPointsType.MandatorySingle and SnapPointsAlignment.Center.
        /// </summary>
        public static readonly IItemsLayout CarouselVertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
        public static readonly IItemsLayout CarouselDefault = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
        public double ItemSpacing { get; set; }
    }

    public class GridItemsLayout : ItemsLayout
    {
        public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public GridItemsLayout(int span, ItemsLayoutOrientation orientation) : base(orientation) { Span = span; }
        /// <summary>
        /// Span takes any value here, including zero or negatives. In Xamarin.Forms Span is a
        /// bindable property whose validation rejects values below 1.
        /// </summary>
        public int Span { get; set; } = 1;
        public double VerticalItemSpacing { get; set; }
        public double HorizontalItemSpacing { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object previousSelection, object currentSelection)
        {
            PreviousSelection = previousSelection == null ? new object[0] : new[] { previousSelection };
            CurrentSelection = currentSelection == null ? new object[0] : new[] { currentSelection };
        }
        public SelectionChangedEventArgs(IList<object> previousSelection, IList<object> currentSelection)
        {
            PreviousSelection = previousSelection.ToList(); CurrentSelection = currentSelection.ToList();
        }
        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public class ItemsViewScrolledEventArgs : EventArgs
    {
        public double VerticalOffset { get; set; }
        public int FirstVisibleItemIndex { get; set; }
        public int LastVisibleItemIndex { get; set; }
    }

    public abstract class ItemsView : ItemsViewBase { }

    public class CollectionView : ItemsView
    {
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(IItemsLayout), typeof(CollectionView), LinearItemsLayout.Vertical);
        public static readonly BindableProperty ItemSizingStrategyProperty = BindableProperty.Create(nameof(ItemSizingStrategy), typeof(ItemSizingStrategy), typeof(CollectionView), ItemSizingStrategy.MeasureAllItems);
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(CollectionView), SelectionMode.None);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CollectionView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CollectionView)b).OnSelectedItemChanged(o, n));
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(CollectionView), null);
        public static readonly BindableProperty SelectionChangedCommandParameterProperty = BindableProperty.Create(nameof(SelectionChangedCommandParameter), typeof(object), typeof(CollectionView), null);
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(CollectionView), null);
        public static readonly BindableProperty EmptyViewTemplateProperty = BindableProperty.Create(nameof(EmptyViewTemplate), typeof(DataTemplate), typeof(CollectionView), null);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(CollectionView), null);
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(CollectionView), null);
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(CollectionView), null);
        public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(CollectionView), null);
        public static readonly BindableProperty IsGroupedProperty = BindableProperty.Create(nameof(IsGrouped), typeof(bool), typeof(CollectionView), false,
            propertyChanged: (b, o, n) => ((CollectionView)b).Invalidate(true));
        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(CollectionView), null);
        public static readonly BindableProperty RemainingItemsThresholdProperty = BindableProperty.Create(nameof(RemainingItemsThreshold), typeof(int), typeof(CollectionView), -1);
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(CollectionView), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(CollectionView), ScrollBarVisibility.Default);
        public new static readonly BindableProperty ItemsSourceProperty = ItemsViewBase.ItemsSourceProperty;
        public new static readonly BindableProperty ItemTemplateProperty = ItemsViewBase.ItemTemplateProperty;

        readonly ObservableCollection<object> _selectedItems = new ObservableCollection<object>();
        List<Element> _views = new List<Element>();
        List<object> _items = new List<object>();
        Element _header, _footer, _empty;
        object _headerFor, _footerFor, _emptyFor;

        public IItemsLayout ItemsLayout { get => (IItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public ItemSizingStrategy ItemSizingStrategy { get => (ItemSizingStrategy)GetValue(ItemSizingStrategyProperty); set => SetValue(ItemSizingStrategyProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList<object> SelectedItems { get => _selectedItems; set { _selectedItems.Clear(); if (value != null) foreach (var o in value) _selectedItems.Add(o); } }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
        public DataTemplate EmptyViewTemplate { get => (DataTemplate)GetValue(EmptyViewTemplateProperty); set => SetValue(EmptyViewTemplateProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public bool IsGrouped { get => (bool)GetValue(IsGroupedProperty); set => SetValue(IsGroupedProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public int RemainingItemsThreshold { get => (int)GetValue(RemainingItemsThresholdProperty); set => SetValue(RemainingItemsThresholdProperty, value); }
        public ICommand RemainingItemsThresholdReachedCommand { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public ItemsUpdatingScrollMode ItemsUpdatingScrollMode { get; set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler RemainingItemsThresholdReached;
        public event EventHandler<ItemsViewScrolledEventArgs> Scrolled;
        public event EventHandler<ScrollToRequestEventArgs> ScrollToRequested;

        /// <summary>The items in order (groups flattened); the index used by SendSelectItem.</summary>
        public IReadOnlyList<object> Items { get { Realize(); return _items.ToList(); } }
        /// <summary>The realized item views, BindingContext = item.</summary>
        public IReadOnlyList<View> RealizedViews { get { Realize(); return _views.OfType<View>().ToList(); } }

        public override IEnumerable<Element> LogicalChildren
        {
            get
            {
                Realize();
                var list = new List<Element>();
                var h = Decoration(Header, HeaderTemplate, ref _header, ref _headerFor); if (h != null) list.Add(h);
                list.AddRange(_views);
                if (_items.Count == 0) { var e = Decoration(EmptyView, EmptyViewTemplate, ref _empty, ref _emptyFor); if (e != null) list.Add(e); }
                var f = Decoration(Footer, FooterTemplate, ref _footer, ref _footerFor); if (f != null) list.Add(f);
                return list;
            }
        }

        internal override IEnumerable<Element> Decorations() => new[] { _header, _footer, _empty }.Where(e => e != null);

        Element Decoration(object value, DataTemplate template, ref Element cache, ref object cachedFor)
        {
            if (value == null) return null;
            if (cache != null && ReferenceEquals(cachedFor, value)) return cache;
            Element el = template != null ? TemplateSupport.Create(template, value, this) as Element : value as Element ?? new Label { Text = value.ToString() };
            if (el != null) el.Parent = this;
            cache = el; cachedFor = value;
            return el;
        }

        static Element AsView(object content) => content as View ?? (content as ViewCell)?.View ?? new Label { Text = content?.ToString() };

        void Realize()
        {
            if (!Dirty) return;
            Dirty = false;
            var views = new List<Element>();
            var items = new List<object>();
            var keep = new HashSet<object>(ReferenceComparer.Instance);
            foreach (var it in SourceItems())
            {
                if (IsGrouped && it is IEnumerable g && !(it is string))
                {
                    Watch(g);
                    keep.Add(it);
                    if (GroupHeaderTemplate != null) views.Add(RealizeItem(it, GroupHeaderTemplate, AsView));
                    foreach (var sub in g.Cast<object>().ToList())
                    {
                        items.Add(sub); keep.Add(sub ?? "");
                        views.Add(RealizeItem(sub, ItemTemplate, AsView));
                    }
                }
                else
                {
                    items.Add(it); keep.Add(it ?? "");
                    views.Add(RealizeItem(it, ItemTemplate, AsView));
                }
            }
            DropStale(keep);
            _views = views; _items = items;
        }

        bool _selecting;

        void OnSelectedItemChanged(object old, object now)
        {
            if (_selecting) return;
            if (SelectionMode == SelectionMode.Multiple) return;
            RaiseSelectionChanged(new SelectionChangedEventArgs(old, now));
        }

        void RaiseSelectionChanged(SelectionChangedEventArgs args)
        {
            SelectionChanged?.Invoke(this, args);
            var cmd = SelectionChangedCommand;
            if (cmd != null && cmd.CanExecute(SelectionChangedCommandParameter)) cmd.Execute(SelectionChangedCommandParameter);
        }

        /// <summary>Host: the user tapped the n-th item. Single: selects it; Multiple: toggles it; None: nothing is selected.</summary>
        public void SendSelectItem(int index)
        {
            Realize();
            if (index < 0 || index >= _items.Count) throw new ArgumentOutOfRangeException(nameof(index), $"The collection has {_items.Count} items.");
            if (!IsEnabled) return;
            var item = _items[index];
            switch (SelectionMode)
            {
                case SelectionMode.Single:
                    SelectedItem = item;
                    break;
                case SelectionMode.Multiple:
                    var prev = _selectedItems.ToList();
                    if (_selectedItems.Contains(item)) _selectedItems.Remove(item); else _selectedItems.Add(item);
                    _selecting = true; SelectedItem = _selectedItems.LastOrDefault(); _selecting = false;
                    RaiseSelectionChanged(new SelectionChangedEventArgs(prev, _selectedItems.ToList()));
                    break;
            }
        }

        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
            => ScrollToRequested?.Invoke(this, new ScrollToRequestEventArgs(index, groupIndex, position, animate));
        /// <summary>
        /// This overload turns the item into its index in Items (-1 if absent) and ignores the
        /// group argument. Xamarin.Forms passes the item and group through in element mode, so
        /// ScrollToRequestEventArgs in Forms also carries Mode, Item and Group, which this stub
        /// lacks.
        /// </summary>
        public void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
            => ScrollToRequested?.Invoke(this, new ScrollToRequestEventArgs(Items.ToList().IndexOf(item), -1, position, animate));
        public void SendRemainingItemsThresholdReached()
        {
            RemainingItemsThresholdReached?.Invoke(this, EventArgs.Empty);
            if (RemainingItemsThresholdReachedCommand?.CanExecute(null) == true) RemainingItemsThresholdReachedCommand.Execute(null);
        }
    }

    public class ScrollToRequestEventArgs : EventArgs
    {
        public ScrollToRequestEventArgs(int index, int groupIndex, ScrollToPosition position, bool animate) { Index = index; GroupIndex = groupIndex; ScrollToPosition = position; IsAnimated = animate; }
        public int Index { get; }
        public int GroupIndex { get; }
        public ScrollToPosition ScrollToPosition { get; }
        public bool IsAnimated { get; }
    }

    // ---------------------------------------------------------------- BindableLayout

    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(BindableLayout), null,
            propertyChanged: (b, o, n) => Rebuild(b, o as IEnumerable));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout), null,
            propertyChanged: (b, o, n) => Rebuild(b, null));
        public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.CreateAttached("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(BindableLayout), null,
            propertyChanged: (b, o, n) => Rebuild(b, null));
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.CreateAttached("EmptyView", typeof(object), typeof(BindableLayout), null,
            propertyChanged: (b, o, n) => Rebuild(b, null));
        static readonly BindableProperty HandlerProperty = BindableProperty.CreateAttached("BindableLayoutHandler", typeof(NotifyCollectionChangedEventHandler), typeof(BindableLayout), null);

        public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
        public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
        public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);
        public static DataTemplateSelector GetItemTemplateSelector(BindableObject b) => (DataTemplateSelector)b.GetValue(ItemTemplateSelectorProperty);
        public static void SetItemTemplateSelector(BindableObject b, DataTemplateSelector value) => b.SetValue(ItemTemplateSelectorProperty, value);
        public static object GetEmptyView(BindableObject b) => b.GetValue(EmptyViewProperty);
        public static void SetEmptyView(BindableObject b, object value) => b.SetValue(EmptyViewProperty, value);

        static void Rebuild(BindableObject b, IEnumerable oldSource)
        {
            if (!(b is Layout<View> layout)) return;
            var handler = (NotifyCollectionChangedEventHandler)b.GetValue(HandlerProperty);
            if (handler == null)
            {
                // Any change to an observable source rebuilds the whole layout: every child is
                // cleared and a new view is created from the template for each item. Xamarin.Forms
                // applies adds, removes, moves and replaces one child at a time, so unaffected
                // child views survive there but not here.
                handler = (s, e) => Device.BeginInvokeOnMainThreadIfNeeded(() => Rebuild(b, null));
                b.SetValue(HandlerProperty, handler);
            }
            if (oldSource is INotifyCollectionChanged oc) oc.CollectionChanged -= handler;
            var src = GetItemsSource(b);
            if (src is INotifyCollectionChanged nc) { nc.CollectionChanged -= handler; nc.CollectionChanged += handler; }
            layout.Children.Clear();
            if (src == null) return;
            var template = (DataTemplate)GetItemTemplateSelector(b) ?? GetItemTemplate(b);
            bool any = false;
            foreach (var item in src)
            {
                any = true;
                var content = template != null ? TemplateSupport.Create(template, item, layout) : new Label { Text = item?.ToString() };
                var view = content as View ?? (content as ViewCell)?.View;
                if (view == null) continue;
                view.BindingContext = item;
                layout.Children.Add(view);
            }
            if (!any && GetEmptyView(b) is View ev) layout.Children.Add(ev);
        }
    }
}
