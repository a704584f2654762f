// Stand-in for Xamarin.Forms: bindable objects, bindable properties, bindings, commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public static readonly object UnsetValue = new object();

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; internal set; }
        public bool IsAttached { get; internal set; }
        internal BindingPropertyChangedDelegate PropertyChanged;
        internal BindingPropertyChangingDelegate PropertyChanging;
        internal ValidateValueDelegate ValidateValue;
        internal CoerceValueDelegate CoerceValue;
        internal CreateDefaultValueDelegate DefaultValueCreator;

        /// <summary>
        /// Null names or types are not checked here, while Xamarin.Forms throws
        /// ArgumentNullException for a null propertyName, returnType or declaringType.
        /// </summary>
        BindableProperty(string name, Type returnType, Type declaringType, object defaultValue, BindingMode mode,
            ValidateValueDelegate validate, BindingPropertyChangedDelegate changed, BindingPropertyChangingDelegate changing,
            CoerceValueDelegate coerce, CreateDefaultValueDelegate creator)
        {
            PropertyName = name; ReturnType = returnType; DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue) && TypeConversion.TryConvert(defaultValue, returnType, out var conv))
                defaultValue = conv;
            DefaultValue = defaultValue;
            DefaultBindingMode = mode == BindingMode.Default ? BindingMode.OneWay : mode;
            ValidateValue = validate; PropertyChanged = changed; PropertyChanging = changing; CoerceValue = coerce; DefaultValueCreator = creator;
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator) { IsAttached = true };

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator) { IsReadOnly = true });

        public override string ToString() => DeclaringType?.Name + "." + PropertyName;
    }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty p) { BindableProperty = p; }
        public BindableProperty BindableProperty { get; }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject), null);

        readonly Dictionary<BindableProperty, object> _values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingExpression> _bindings = new Dictionary<BindableProperty, BindingExpression>();
        readonly HashSet<BindableProperty> _fromStyle = new HashSet<BindableProperty>();
        object _bindingContext;
        bool _contextExplicit;
        bool _applyingBinding;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        /// <summary>The UI thread's dispatcher (Device's main thread).</summary>
        public IDispatcher Dispatcher => DeviceDispatcher.Instance;

        public object BindingContext
        {
            get => _bindingContext;
            set { _contextExplicit = true; SetBindingContextCore(value); }
        }

        /// <summary>True when BindingContext was set on this object (not inherited from the parent).</summary>
        public bool IsBindingContextSetExplicitly => _contextExplicit;

        void SetBindingContextCore(object value)
        {
            if (ReferenceEquals(_bindingContext, value)) return;
            OnPropertyChanging(nameof(BindingContext));
            _bindingContext = value;
            foreach (var b in new List<BindingExpression>(_bindings.Values))
                if (b.Binding.UsesContext) b.Apply();
            OnPropertyChanged(nameof(BindingContext));
            OnBindingContextChanged();
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null || bindable._contextExplicit || bindable._bindings.ContainsKey(BindingContextProperty)) return;
            bindable.SetBindingContextCore(value);
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
            => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        public object GetValue(BindableProperty property)
        {
            if (property == BindingContextProperty) return BindingContext;
            if (_values.TryGetValue(property, out var v)) return v;
            if (property.DefaultValueCreator != null)
            {
                v = property.DefaultValueCreator(this);
                _values[property] = v;
                return v;
            }
            return property.DefaultValue;
        }

        /// <summary>
        /// Once GetValue has run a property's default value creator, this stub reports the property
        /// as set, because the created value goes into the same table. Xamarin.Forms keeps IsSet
        /// false for a created default.
        /// </summary>
        public bool IsSet(BindableProperty property) => _values.ContainsKey(property);

        /// <summary>
        /// Read-only properties are not guarded here, so setting one without its key succeeds,
        /// while Xamarin.Forms throws InvalidOperationException.
        /// </summary>
        public void SetValue(BindableProperty property, object value)
        {
            if (property == BindingContextProperty) { BindingContext = value; return; }
            _fromStyle.Remove(property);
            SetValueCore(property, value, false);
        }

        public void SetValue(BindablePropertyKey propertyKey, object value) => SetValue(propertyKey.BindableProperty, value);

        internal void SetValueFromStyle(BindableProperty property, object value)
        {
            if (_values.ContainsKey(property) && !_fromStyle.Contains(property)) return;
            if (_bindings.ContainsKey(property)) return;
            _fromStyle.Add(property);
            SetValueCore(property, value, false);
        }

        internal void SetValueFromBinding(BindableProperty property, object value)
        {
            if (property == BindingContextProperty) { _contextExplicit = true; SetBindingContextCore(value); return; }
            SetValueCore(property, value, true);
        }

        internal virtual object InheritedBindingContext => null;

        void SetValueCore(BindableProperty property, object value, bool fromBinding)
        {
            // Here a value that cannot be converted throws ArgumentException, and null on a
            // non-nullable value type becomes that type's default. In both cases Xamarin.Forms
            // logs a warning and leaves the property unchanged.
            if (value != null && !property.ReturnType.IsInstanceOfType(value))
            {
                if (TypeConversion.TryConvert(value, property.ReturnType, out var converted)) value = converted;
                else throw new ArgumentException($"Value of type {value.GetType()} cannot be assigned to {property} of type {property.ReturnType}");
            }
            else if (value == null && property.ReturnType.IsValueType && Nullable.GetUnderlyingType(property.ReturnType) == null)
                value = Activator.CreateInstance(property.ReturnType);
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            if (property.CoerceValue != null) value = property.CoerceValue(this, value);
            var old = GetValue(property);
            bool same = Equals(old, value);
            if (same) { _values[property] = value; return; }
            property.PropertyChanging?.Invoke(this, old, value);
            OnPropertyChanging(property.PropertyName);
            _values[property] = value;
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, value);
            if (!fromBinding && !_applyingBinding && _bindings.TryGetValue(property, out var expr))
                expr.PushBack(value);
        }

        /// <summary>
        /// Only the changed notifications are raised here. Xamarin.Forms also raises
        /// PropertyChanging and calls the property's changing callback before clearing, and it
        /// throws for a read-only property cleared without its key.
        /// </summary>
        public void ClearValue(BindableProperty property)
        {
            var old = GetValue(property);
            _values.Remove(property);
            _fromStyle.Remove(property);
            var now = GetValue(property);
            if (!Equals(old, now))
            {
                OnPropertyChanged(property.PropertyName);
                property.PropertyChanged?.Invoke(this, old, now);
            }
        }

        public void ClearValue(BindablePropertyKey key) => ClearValue(key.BindableProperty);

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            RemoveBinding(targetProperty);
            var expr = new BindingExpression(this, targetProperty, (Binding)binding);
            _bindings[targetProperty] = expr;
            _fromStyle.Remove(targetProperty);
            expr.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (_bindings.TryGetValue(property, out var e)) { e.Detach(); _bindings.Remove(property); }
        }

        /// <summary>The binding set on a property, or null.</summary>
        public BindingBase GetBinding(BindableProperty property) => _bindings.TryGetValue(property, out var e) ? e.Binding : null;

        internal void ApplyingBinding(bool on) { _applyingBinding = on; }

        public void UnapplyBindings()
        {
            foreach (var b in _bindings.Values) b.Detach();
        }

        public void Dispatch(Action action) => Device.BeginInvokeOnMainThread(action);
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, null, stringFormat));
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
        internal virtual bool UsesContext => true;
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";
        public Binding() { }
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }
        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
        /// <summary>
        /// Nothing in this stub reads this name, so an event on the target never pushes a value
        /// back to the source. Xamarin.Forms updates the source when the target raises the named
        /// event.
        /// </summary>
        public string UpdateSourceEventName { get; set; }
        internal override bool UsesContext => Source == null;
    }

    /// <summary>A live binding from a source path to one property of one target.</summary>
    internal sealed class BindingExpression
    {
        readonly BindableObject _target;
        readonly BindableProperty _property;
        public readonly Binding Binding;
        readonly List<(INotifyPropertyChanged obj, PropertyChangedEventHandler h)> _subs = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        readonly string[] _parts;
        object _leafOwner;
        string _leafPart;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            _target = target; _property = property; Binding = binding;
            var path = (binding.Path ?? ".").Trim();
            _parts = path == "." || path.Length == 0 ? new string[0] : SplitPath(path);
        }

        static string[] SplitPath(string path)
        {
            var parts = new List<string>();
            foreach (var seg in path.Split('.'))
            {
                var s = seg.Trim();
                if (s.Length == 0) continue;
                int br = s.IndexOf('[');
                if (br > 0) { parts.Add(s.Substring(0, br)); s = s.Substring(br); }
                while (s.StartsWith("["))
                {
                    int end = s.IndexOf(']');
                    parts.Add(s.Substring(0, end + 1));
                    s = s.Substring(end + 1);
                }
                if (s.Length > 0) parts.Add(s);
            }
            return parts.ToArray();
        }

        BindingMode Mode => Binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : Binding.Mode;

        object Source => Binding.Source ?? (_property == BindableObject.BindingContextProperty ? _target.InheritedBindingContext : _target.BindingContext);

        public void Detach()
        {
            foreach (var (o, h) in _subs) o.PropertyChanged -= h;
            _subs.Clear();
        }

        bool _applied;

        public void Apply()
        {
            Detach();
            var mode = Mode;
            object cur = Source;
            bool ok = cur != null;
            _leafOwner = null; _leafPart = null;
            for (int i = 0; i < _parts.Length && ok; i++)
            {
                if (mode != BindingMode.OneTime && cur is INotifyPropertyChanged npc)
                {
                    string part = _parts[i];
                    string name = part.StartsWith("[") ? "Item" : part;
                    PropertyChangedEventHandler h = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || (name == "Item" && e.PropertyName.StartsWith("Item")))
                            Device.BeginInvokeOnMainThreadIfNeeded(Apply);
                    };
                    npc.PropertyChanged += h;
                    _subs.Add((npc, h));
                }
                if (i == _parts.Length - 1) { _leafOwner = cur; _leafPart = _parts[i]; }
                ok = TryGetMember(cur, _parts[i], out cur);
            }
            if (mode == BindingMode.OneWayToSource)
            {
                if (!_applied) { _applied = true; PushBack(_target.GetValue(_property)); }
                return;
            }
            if (mode == BindingMode.OneTime && _applied && Binding.Source != null) return;
            _applied = true;
            object value;
            if (!ok) value = Binding.FallbackValue ?? _property.DefaultValue;
            else value = ConvertToTarget(cur);
            _target.ApplyingBinding(true);
            try { _target.SetValueFromBinding(_property, value); }
            catch (Exception ex) { Console.Error.WriteLine($"[Forms] binding '{Binding.Path}' -> {_property}: {ex.Message}"); }
            finally { _target.ApplyingBinding(false); }
        }

        object ConvertToTarget(object value)
        {
            var targetType = _property.ReturnType;
            if (Binding.Converter != null)
                value = Binding.Converter.Convert(value, targetType, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (value == null && Binding.TargetNullValue != null) value = Binding.TargetNullValue;
            if (Binding.StringFormat != null && value != null)
                value = string.Format(CultureInfo.CurrentCulture, Binding.StringFormat, value);
            if (value == null) return null;
            if (value == BindableProperty.UnsetValue) return _property.DefaultValue;
            if (targetType.IsInstanceOfType(value)) return value;
            if (TypeConversion.TryConvert(value, targetType, out var conv)) return conv;
            return Binding.FallbackValue ?? _property.DefaultValue;
        }

        public void PushBack(object value)
        {
            var mode = Mode;
            if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource) return;
            object owner = Source;
            if (_parts.Length == 0 || owner == null) return;
            for (int i = 0; i < _parts.Length - 1; i++)
                if (!TryGetMember(owner, _parts[i], out owner) || owner == null) return;
            var last = _parts[_parts.Length - 1];
            try
            {
                if (last.StartsWith("["))
                {
                    var key = last.Substring(1, last.Length - 2);
                    var idx = owner.GetType().GetProperty("Item");
                    if (owner is IList list && int.TryParse(key, out int n)) list[n] = value;
                    else if (idx != null && idx.CanWrite)
                    {
                        var pt = idx.GetIndexParameters()[0].ParameterType;
                        TypeConversion.TryConvert(key, pt, out var k);
                        idx.SetValue(owner, ConvertBackValue(value, idx.PropertyType), new[] { k });
                    }
                    return;
                }
                var pi = owner.GetType().GetProperty(last, BindingFlags.Public | BindingFlags.Instance);
                if (pi != null && pi.CanWrite && pi.GetSetMethod() != null)
                {
                    pi.SetValue(owner, ConvertBackValue(value, pi.PropertyType));
                    return;
                }
                var fi = owner.GetType().GetField(last, BindingFlags.Public | BindingFlags.Instance);
                if (fi != null) fi.SetValue(owner, ConvertBackValue(value, fi.FieldType));
            }
            catch (Exception ex) { Console.Error.WriteLine($"[Forms] binding back '{Binding.Path}': {ex.Message}"); }
        }

        object ConvertBackValue(object value, Type type)
        {
            if (Binding.Converter != null)
                value = Binding.Converter.ConvertBack(value, type, Binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (value == null || type.IsInstanceOfType(value)) return value;
            return TypeConversion.TryConvert(value, type, out var c) ? c : value;
        }

        internal static bool TryGetMember(object obj, string part, out object result)
        {
            result = null;
            if (obj == null) return false;
            var t = obj.GetType();
            if (part.StartsWith("["))
            {
                var key = part.Substring(1, part.Length - 2).Trim();
                if (obj is IList list && int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
                {
                    if (n < 0 || n >= list.Count) return false;
                    result = list[n]; return true;
                }
                if (obj is IDictionary dict)
                {
                    if (!dict.Contains(key)) return false;
                    result = dict[key]; return true;
                }
                foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    var ip = p.GetIndexParameters();
                    if (ip.Length != 1) continue;
                    if (!TypeConversion.TryConvert(key, ip[0].ParameterType, out var k)) continue;
                    try { result = p.GetValue(obj, new[] { k }); return true; } catch { return false; }
                }
                return false;
            }
            var pi = t.GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
            if (pi == null)
            {
                foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (p.Name == part && p.GetIndexParameters().Length == 0) { pi = p; break; }
            }
            if (pi != null && pi.GetIndexParameters().Length == 0)
            {
                try { result = pi.GetValue(obj); return true; }
                catch (TargetInvocationException) { return false; }
            }
            var fi = t.GetField(part, BindingFlags.Public | BindingFlags.Instance);
            if (fi != null) { result = fi.GetValue(obj); return true; }
            return false;
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;
        public event EventHandler CanExecuteChanged;
        public Command(Action<object> execute) { _execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        /// <summary>
        /// A null canExecute is accepted here and makes CanExecute always true, while Xamarin.Forms
        /// throws ArgumentNullException for it.
        /// </summary>
        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute) { _canExecute = canExecute; }
        /// <summary>
        /// Neither delegate is checked for null here, so a null canExecute fails only when
        /// CanExecute is called and a null execute only when the command runs. Xamarin.Forms throws
        /// ArgumentNullException at construction.
        /// </summary>
        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute()) { }
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
        public void Execute(object parameter) => _execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        /// <summary>
        /// A null execute is not rejected here and fails only when the command runs, while
        /// Xamarin.Forms throws ArgumentNullException at construction.
        /// </summary>
        public Command(Action<T> execute) : base(o => execute(Cast(o))) { }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Cast(o)), o => canExecute(Cast(o))) { }
        /// <summary>
        /// Here a parameter that is not a T is converted or replaced by default(T) and is still
        /// passed on. Xamarin.Forms skips execute, and reports CanExecute false, for a parameter
        /// that is neither a T nor a null that T allows.
        /// </summary>
        static T Cast(object o)
        {
            if (o == null) return default(T);
            if (o is T t) return t;
            return TypeConversion.TryConvert(o, typeof(T), out var c) ? (T)c : default(T);
        }
    }
}
