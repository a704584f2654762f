// Stand-in for Xamarin.Forms: elements, name scopes, resources, styles, gestures and layouts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty =
            BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

        readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        object INameScope.FindByName(string name) => _names.TryGetValue(name, out var o) ? o : null;
        public object FindByName(string name) => ((INameScope)this).FindByName(name);

        void INameScope.RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            _names[name] = scopedElement;
        }
        public void RegisterName(string name, object scopedElement) => ((INameScope)this).RegisterName(name, scopedElement);

        void INameScope.UnregisterName(string name) => _names.Remove(name);

        public IEnumerable<string> Names => _names.Keys;

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value)
        {
            if (bindable.GetValue(NameScopeProperty) == null) bindable.SetValue(NameScopeProperty, value);
        }
    }

    public interface IDataTemplate
    {
        Func<object> LoadTemplate { get; set; }
    }
}

namespace Xamarin.Forms
{
    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            var o = element.FindByName(name);
            return o is T t ? t : default(T);
        }
    }

    /// <summary>Base of the visual and logical tree.</summary>
    public abstract class Element : BindableObject
    {
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element), null);
        public static readonly BindableProperty ClassIdProperty = BindableProperty.Create(nameof(ClassId), typeof(string), typeof(Element), null);

        readonly List<Element> _logicalChildren = new List<Element>();
        Element _parent;

        public Guid Id { get; } = Guid.NewGuid();
        public string AutomationId { get => (string)GetValue(AutomationIdProperty); set => SetValue(AutomationIdProperty, value); }
        public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }
        public string StyleId { get; set; }

        /// <summary>The x:Name given to this element in XAML, else its StyleId (null if none).</summary>
        public string XName { get => _xName ?? StyleId; set => _xName = value; }
        string _xName;

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value) return;
                OnParentSetting();
                _parent = value;
                if (!IsBindingContextSetExplicitly && value != null) SetInheritedBindingContext(this, value.BindingContext);
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
                ParentChanged?.Invoke(this, EventArgs.Empty);
                StyleSupport.ApplyImplicitStylesInSubtree(this);
            }
        }

        public Element RealParent => _parent;
        public event EventHandler ParentChanged;
        public event EventHandler<ElementEventArgs> ChildAdded;
        public event EventHandler<ElementEventArgs> ChildRemoved;

        internal override object InheritedBindingContext => _parent?.BindingContext;

        /// <summary>The children of this element in the logical tree (for pages, layouts, content, list cells, spans...).</summary>
        public virtual IEnumerable<Element> LogicalChildren => _logicalChildren;

        protected internal void AddLogicalChild(Element child)
        {
            if (child == null || _logicalChildren.Contains(child)) return;
            _logicalChildren.Add(child);
            child.Parent = this;
            OnChildAdded(child);
        }

        protected internal void InsertLogicalChild(int index, Element child)
        {
            if (child == null || _logicalChildren.Contains(child)) return;
            _logicalChildren.Insert(Math.Min(index, _logicalChildren.Count), child);
            child.Parent = this;
            OnChildAdded(child);
        }

        protected internal void RemoveLogicalChild(Element child)
        {
            if (child == null || !_logicalChildren.Remove(child)) return;
            if (child.Parent == this) child.Parent = null;
            OnChildRemoved(child);
        }

        protected virtual void OnChildAdded(Element child) => ChildAdded?.Invoke(this, new ElementEventArgs(child));
        protected virtual void OnChildRemoved(Element child) => ChildRemoved?.Invoke(this, new ElementEventArgs(child));
        protected virtual void OnParentSet() { }
        internal virtual void OnParentSetting() { }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildrenForContext().ToList())
                SetInheritedBindingContext(child, BindingContext);
            base.OnBindingContextChanged();
        }

        internal virtual IEnumerable<Element> LogicalChildrenForContext() => _logicalChildren;

        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                if (scope != null) return scope.FindByName(name);
            }
            return null;
        }

        public IEnumerable<Element> Descendants()
        {
            foreach (var c in LogicalChildren.ToList())
            {
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }

        internal virtual bool TryGetResource(string key, out object value) { value = null; return false; }
    }

    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element) { Element = element; }
        public Element Element { get; }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public bool IsFocused { get; }
        public VisualElement VisualElement { get; }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty ScaleXProperty = BindableProperty.Create(nameof(ScaleX), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty ScaleYProperty = BindableProperty.Create(nameof(ScaleY), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty RotationXProperty = BindableProperty.Create(nameof(RotationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty RotationYProperty = BindableProperty.Create(nameof(RotationY), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty AnchorXProperty = BindableProperty.Create(nameof(AnchorX), typeof(double), typeof(VisualElement), .5d);
        public static readonly BindableProperty AnchorYProperty = BindableProperty.Create(nameof(AnchorY), typeof(double), typeof(VisualElement), .5d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty IsTabStopProperty = BindableProperty.Create(nameof(IsTabStop), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty TabIndexProperty = BindableProperty.Create(nameof(TabIndex), typeof(int), typeof(VisualElement), 0);
        public static readonly BindableProperty FlowDirectionProperty = BindableProperty.Create(nameof(FlowDirection), typeof(FlowDirection), typeof(VisualElement), FlowDirection.MatchParent);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => StyleSupport.ApplyStyle((VisualElement)b, (Style)o, (Style)n));
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);

        ResourceDictionary _resources;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double ScaleX { get => (double)GetValue(ScaleXProperty); set => SetValue(ScaleXProperty, value); }
        public double ScaleY { get => (double)GetValue(ScaleYProperty); set => SetValue(ScaleYProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double RotationX { get => (double)GetValue(RotationXProperty); set => SetValue(RotationXProperty, value); }
        public double RotationY { get => (double)GetValue(RotationYProperty); set => SetValue(RotationYProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public double AnchorX { get => (double)GetValue(AnchorXProperty); set => SetValue(AnchorXProperty, value); }
        public double AnchorY { get => (double)GetValue(AnchorYProperty); set => SetValue(AnchorYProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public bool IsTabStop { get => (bool)GetValue(IsTabStopProperty); set => SetValue(IsTabStopProperty, value); }
        public int TabIndex { get => (int)GetValue(TabIndexProperty); set => SetValue(TabIndexProperty, value); }
        public FlowDirection FlowDirection { get => (FlowDirection)GetValue(FlowDirectionProperty); set => SetValue(FlowDirectionProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public IList<Behavior> Behaviors { get; }
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();
        public IList<string> StyleClass { get; set; }
        /// <summary>
        /// In this stub Background is only another name for BackgroundColor, typed Color. In
        /// Xamarin.Forms, Background is its own property typed Brush, separate from
        /// BackgroundColor.
        /// </summary>
        public Color Background { get => BackgroundColor; set => BackgroundColor = value; }

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set { _resources = value; StyleSupport.ApplyImplicitStylesInSubtree(this); }
        }
        internal bool HasResources => _resources != null;

        internal override bool TryGetResource(string key, out object value)
        {
            value = null;
            return _resources != null && _resources.TryGetValue(key, out value);
        }

        public VisualElement()
        {
            var behaviors = new ObservableCollection<Behavior>();
            behaviors.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (Behavior b in e.OldItems) ((IAttachedObject)b).DetachFrom(this);
                if (e.NewItems != null) foreach (Behavior b in e.NewItems) ((IAttachedObject)b).AttachTo(this);
            };
            Behaviors = behaviors;
        }

        // geometry (set by Layout; a page is laid out at phone size when it first appears)
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Width { get; private set; } = -1;
        public double Height { get; private set; } = -1;
        public Rectangle Bounds => new Rectangle(X, Y, Width, Height);
        public event EventHandler SizeChanged;
        public event EventHandler MeasureInvalidated;

        public void Layout(Rectangle bounds)
        {
            bool sizeChanged = bounds.Width != Width || bounds.Height != Height;
            X = bounds.X; Y = bounds.Y; Width = bounds.Width; Height = bounds.Height;
            if (sizeChanged)
            {
                OnSizeAllocated(Width, Height);
                SizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSizeAllocated(double width, double height) { }
        /// <summary>
        /// Here the result is just WidthRequest and HeightRequest, with negatives read as 0;
        /// constraints, flags and Margin are ignored and OnMeasure is never called. In
        /// Xamarin.Forms, Measure calls OnMeasure and adds the margin when IncludeMargins is set.
        /// </summary>
        public virtual SizeRequest Measure(double widthConstraint, double heightConstraint, MeasureFlags flags = MeasureFlags.None)
            => new SizeRequest(new Size(WidthRequest < 0 ? 0 : WidthRequest, HeightRequest < 0 ? 0 : HeightRequest));
        protected virtual SizeRequest OnMeasure(double widthConstraint, double heightConstraint) => Measure(widthConstraint, heightConstraint);
        protected void InvalidateMeasure() => MeasureInvalidated?.Invoke(this, EventArgs.Empty);
        /// <summary>
        /// These do nothing in this stub. In Xamarin.Forms they count nested batches and raise
        /// BatchCommitted when the outermost batch ends.
        /// </summary>
        public void BatchBegin() { }
        public void BatchCommit() { }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        // one focused element a phone (its UI thread): focusing another unfocuses it
        [ThreadStatic] static VisualElement s_focused;

        /// <summary>
        /// Here focus is granted locally by setting IsFocused and unfocusing the previously focused
        /// element. In Xamarin.Forms, Focus sends a request through FocusChangeRequested, returns
        /// the result of that request, and returns false when no handler answers it.
        /// </summary>
        public bool Focus()
        {
            if (IsFocused) return true;
            if (!IsEnabled || !IsVisible) return false;
            s_focused?.Unfocus();
            s_focused = this;
            SetValue(IsFocusedProperty, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused) return;
            SetValue(IsFocusedProperty, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }
    }

    public enum FlowDirection { MatchParent, LeftToRight, RightToLeft }
    [Flags] public enum MeasureFlags { None = 0, IncludeMargins = 1 }

    public struct SizeRequest
    {
        public SizeRequest(Size request, Size minimum) { Request = request; Minimum = minimum; }
        public SizeRequest(Size request) : this(request, request) { }
        public Size Request { get; set; }
        public Size Minimum { get; set; }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        readonly GestureCollection _gestures;

        public View()
        {
            _gestures = new GestureCollection(this);
        }

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => _gestures;

        internal override IEnumerable<Element> LogicalChildrenForContext() => base.LogicalChildrenForContext().Concat(_gestures.OfType<Element>());

        sealed class GestureCollection : ObservableCollection<IGestureRecognizer>
        {
            readonly View _owner;
            public GestureCollection(View owner) { _owner = owner; }
            protected override void InsertItem(int index, IGestureRecognizer item)
            {
                base.InsertItem(index, item);
                if (item is Element e) e.Parent = _owner;
            }
            protected override void RemoveItem(int index)
            {
                var item = this[index];
                base.RemoveItem(index);
                if (item is Element e && e.Parent == _owner) e.Parent = null;
            }
            protected override void ClearItems()
            {
                foreach (var g in this.ToList()) if (g is Element e && e.Parent == _owner) e.Parent = null;
                base.ClearItems();
            }
        }
    }

    // ---------------------------------------------------------------- gestures

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }
        public event EventHandler Tapped;

        /// <summary>Host: the user tapped the view this recognizer is attached to.</summary>
        public void SendTapped(View sender)
        {
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public class SwipedEventArgs : EventArgs
    {
        public SwipedEventArgs(object parameter, SwipeDirection direction) { Parameter = parameter; Direction = direction; }
        public object Parameter { get; }
        public SwipeDirection Direction { get; }
    }

    public sealed class SwipeGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SwipeGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SwipeGestureRecognizer), null);
        public static readonly BindableProperty DirectionProperty = BindableProperty.Create(nameof(Direction), typeof(SwipeDirection), typeof(SwipeGestureRecognizer), default(SwipeDirection));
        public static readonly BindableProperty ThresholdProperty = BindableProperty.Create(nameof(Threshold), typeof(uint), typeof(SwipeGestureRecognizer), 100u);
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public SwipeDirection Direction { get => (SwipeDirection)GetValue(DirectionProperty); set => SetValue(DirectionProperty, value); }
        public uint Threshold { get => (uint)GetValue(ThresholdProperty); set => SetValue(ThresholdProperty, value); }
        public event EventHandler<SwipedEventArgs> Swiped;

        /// <summary>Host: the user swiped on the view in a direction.</summary>
        public void SendSwiped(View sender, SwipeDirection direction)
        {
            if ((Direction & direction) == 0) return;
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            Swiped?.Invoke(sender, new SwipedEventArgs(CommandParameter, direction));
        }
    }

    public class PanUpdatedEventArgs : EventArgs
    {
        public PanUpdatedEventArgs(GestureStatus type, int gestureId, double totalx = 0, double totaly = 0) { StatusType = type; GestureId = gestureId; TotalX = totalx; TotalY = totaly; }
        public GestureStatus StatusType { get; }
        public int GestureId { get; }
        public double TotalX { get; }
        public double TotalY { get; }
    }

    public class PanGestureRecognizer : GestureRecognizer
    {
        public int TouchPoints { get; set; } = 1;
        public event EventHandler<PanUpdatedEventArgs> PanUpdated;
        /// <summary>
        /// One call here raises Started, Running and Completed in turn, with totals only on
        /// Running. In Xamarin.Forms the started, running, completed and canceled updates each come
        /// from a separate call.
        /// </summary>
        public void SendPan(View sender, double totalX, double totalY, int gestureId = 1)
        {
            PanUpdated?.Invoke(sender, new PanUpdatedEventArgs(GestureStatus.Started, gestureId));
            PanUpdated?.Invoke(sender, new PanUpdatedEventArgs(GestureStatus.Running, gestureId, totalX, totalY));
            PanUpdated?.Invoke(sender, new PanUpdatedEventArgs(GestureStatus.Completed, gestureId));
        }
    }

    // ---------------------------------------------------------------- behaviors and triggers (kept, not evaluated)

    public interface IAttachedObject
    {
        void AttachTo(BindableObject bindable);
        void DetachFrom(BindableObject bindable);
    }

    public abstract class Behavior : BindableObject, IAttachedObject
    {
        protected Behavior() : this(typeof(BindableObject)) { }
        internal Behavior(Type associatedType) { AssociatedType = associatedType; }
        protected Type AssociatedType { get; }
        /// <summary>
        /// This stub attaches any bindable object without checks. In Xamarin.Forms, AttachTo throws
        /// ArgumentNullException for null and InvalidOperationException when the object is not an
        /// instance of AssociatedType, which for Behavior&lt;T&gt; is T.
        /// </summary>
        void IAttachedObject.AttachTo(BindableObject bindable) { OnAttachedTo(bindable); }
        void IAttachedObject.DetachFrom(BindableObject bindable) { OnDetachingFrom(bindable); }
        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() : base(typeof(T)) { }
        protected override void OnAttachedTo(BindableObject bindable) { base.OnAttachedTo(bindable); OnAttachedTo((T)bindable); }
        protected virtual void OnAttachedTo(T bindable) { }
        protected override void OnDetachingFrom(BindableObject bindable) { OnDetachingFrom((T)bindable); base.OnDetachingFrom(bindable); }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    public abstract class TriggerBase : BindableObject
    {
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    // ---------------------------------------------------------------- resources and styles

    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
        internal static int ImplicitStyleCount;

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();
        /// <summary>
        /// In this stub Source is a plain value, and setting it loads nothing into the dictionary.
        /// In Xamarin.Forms, Source names a XAML resource dictionary that gets loaded.
        /// </summary>
        public Uri Source { get; set; }
        public event EventHandler ValuesChanged;

        public void Add(string key, object value)
        {
            if (_inner.ContainsKey(key)) throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            _inner.Add(key, value);
            if (value is Style && key.Contains('.')) ImplicitStyleCount++;
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Add(Style style)
        {
            if (style.TargetType == null) throw new ArgumentException("Style has no TargetType");
            _inner[style.TargetType.FullName] = style;
            ImplicitStyleCount++;
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Add(ResourceDictionary mergedResourceDictionary) => MergedDictionaries.Add(mergedResourceDictionary);

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var v)) return v;
                throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            }
            set { _inner[key] = value; ValuesChanged?.Invoke(this, EventArgs.Empty); }
        }

        public bool TryGetValue(string key, out object value)
        {
            if (_inner.TryGetValue(key, out value)) return true;
            foreach (var m in MergedDictionaries.Reverse())
                if (m.TryGetValue(key, out value)) return true;
            return false;
        }

        public bool ContainsKey(string key) => TryGetValue(key, out _);
        public bool Remove(string key) => _inner.Remove(key);
        public void Clear() => _inner.Clear();
        public int Count => _inner.Count;
        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public bool IsReadOnly => false;
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Remove(item);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _inner.GetEnumerator();
    }

    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        public string TargetName { get; set; }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        public string BasedOnResourceKey { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public bool CanCascade { get; set; }
        public string Class { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();
        public IList<Behavior> Behaviors { get; } = new List<Behavior>();

        internal IEnumerable<Setter> AllSetters()
        {
            if (BasedOn != null) foreach (var s in BasedOn.AllSetters()) yield return s;
            foreach (var s in Setters) yield return s;
        }
    }

    internal static class StyleSupport
    {
        static readonly BindableProperty ImplicitStyleProperty = BindableProperty.Create("ImplicitStyle", typeof(Style), typeof(VisualElement), null);

        /// <summary>
        /// Only the setters of the new style and its BasedOn chain are applied, and a failing
        /// setter is just logged. The old style's values stay in place, and Triggers, Behaviors,
        /// Class, CanCascade and BasedOnResourceKey are ignored. In Xamarin.Forms, changing Style
        /// unapplies the old style and also applies that style's triggers and behaviors.
        /// </summary>
        public static void ApplyStyle(VisualElement target, Style oldStyle, Style newStyle)
        {
            if (newStyle == null) return;
            foreach (var s in newStyle.AllSetters())
            {
                if (s.Property == null) continue;
                try { target.SetValueFromStyle(s.Property, s.Value); }
                catch (Exception ex) { Console.Error.WriteLine($"[Forms] style setter {s.Property}: {ex.Message}"); }
            }
        }

        public static void ApplyImplicitStylesInSubtree(Element root)
        {
            if (ResourceDictionary.ImplicitStyleCount == 0) return;
            Walk(root);
        }

        static void Walk(Element e)
        {
            ApplyImplicit(e);
            foreach (var c in e.LogicalChildrenForContext().ToList()) Walk(c);
        }

        static void ApplyImplicit(Element e)
        {
            if (!(e is VisualElement ve) || ve.IsSet(VisualElement.StyleProperty)) return;
            if (ve.GetValue(ImplicitStyleProperty) != null) return;
            for (var t = e.GetType(); t != null && t != typeof(BindableObject); t = t.BaseType)
            {
                var style = ResourceLookup.Lookup(e, t.FullName) as Style;
                if (style == null) continue;
                if (t != e.GetType() && !style.ApplyToDerivedTypes) continue;
                ve.SetValue(ImplicitStyleProperty, style);
                ApplyStyle(ve, null, style);
                return;
            }
        }
    }

    /// <summary>Resource lookup up the element tree, then Application.Current.Resources.</summary>
    internal static class ResourceLookup
    {
        public static object Lookup(Element start, string key)
        {
            for (var e = start; e != null; e = e.Parent)
                if (e.TryGetResource(key, out var v)) return v;
            if (Application.Current != null && Application.Current.TryGetResource(key, out var av)) return av;
            return null;
        }
    }
}
