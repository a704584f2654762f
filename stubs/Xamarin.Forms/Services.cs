// Stand-in for Xamarin.Forms: Device, DependencyService, MessagingCenter, OnPlatform/OnIdiom, visual states.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface IDispatcher
    {
        bool IsInvokeRequired { get; }
        void BeginInvokeOnMainThread(Action action);
    }

    sealed class DeviceDispatcher : IDispatcher
    {
        public static readonly DeviceDispatcher Instance = new DeviceDispatcher();
        public bool IsInvokeRequired => Device.IsInvokeRequired;
        public void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";
        public const string macOS = "macOS";
        public const string GTK = "GTK";
        public const string Tizen = "Tizen";
        public const string WPF = "WPF";

        /// <summary>The UI thread's context (captured by the Application constructor; the host may set it).</summary>
        public static SynchronizationContext MainThreadContext { get; set; }

        /// <summary>
        /// RuntimePlatform is settable here and starts as Android, whereas in Xamarin.Forms it is
        /// read-only and reports the platform the app actually runs on.
        /// </summary>
        public static string RuntimePlatform { get; set; } = Android;
        /// <summary>
        /// Idiom starts as Phone and anyone can set it here, while in Xamarin.Forms the platform
        /// sets it during initialisation and callers can only read it.
        /// </summary>
        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;
        /// <summary>
        /// Always left-to-right in this stub, whereas Xamarin.Forms reports the device's own layout
        /// direction.
        /// </summary>
        public static FlowDirection FlowDirection => FlowDirection.LeftToRight;

        static SynchronizationContext Context => MainThreadContext ?? (MainThreadContext = SynchronizationContext.Current);

        public static bool IsInvokeRequired
        {
            get
            {
                var ctx = Context;
                return ctx != null && SynchronizationContext.Current != ctx;
            }
        }

        /// <summary>
        /// With no captured context the action runs at once, on the calling thread, before this
        /// method returns; Xamarin.Forms always queues it to the platform's UI thread instead.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            var ctx = Context;
            if (ctx == null) { action(); return; }
            ctx.Post(_ => action(), null);
        }

        internal static void BeginInvokeOnMainThreadIfNeeded(Action action)
        {
            if (IsInvokeRequired) BeginInvokeOnMainThread(action); else action();
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            var tcs = new TaskCompletionSource<bool>();
            BeginInvokeOnMainThread(() => { try { action(); tcs.SetResult(true); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(() => { try { tcs.SetResult(func()); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            var tcs = new TaskCompletionSource<bool>();
            BeginInvokeOnMainThread(async () => { try { await funcTask(); tcs.SetResult(true); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            var tcs = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(async () => { try { tcs.SetResult(await funcTask()); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }

        public static Task<SynchronizationContext> GetMainThreadSynchronizationContextAsync() => Task.FromResult(Context);

        /// <summary>Calls callback every interval on the UI thread until it returns false.</summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var ctx = Context;
            if (ctx == null)
            {
                Task.Run(async () =>
                {
                    while (true)
                    {
                        await Task.Delay(interval).ConfigureAwait(false);
                        if (!callback()) break;
                    }
                });
                return;
            }
            ctx.Post(async _ =>
            {
                while (true)
                {
                    await Task.Delay(interval);
                    bool again;
                    try { again = callback(); }
                    catch (Exception e) { Console.Error.WriteLine("[Forms] timer callback: " + e); again = false; }
                    if (!again) break;
                }
            }, null);
        }

        /// <summary>
        /// Only writes the address to the console, whereas Xamarin.Forms asks the platform to open
        /// it in the matching app.
        /// </summary>
        public static void OpenUri(Uri uri) => Console.WriteLine("[open] " + uri);

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => GetNamedSize(size, targetElementType);
        /// <summary>
        /// Returns fixed sizes that are the same on every platform and for every element type;
        /// Xamarin.Forms asks the platform, so its values differ by platform and by element.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default:
                    if (targetElementType != null && (typeof(Button).IsAssignableFrom(targetElementType) || typeof(InputView).IsAssignableFrom(targetElementType))) return 14;
                    return 14;
            }
        }

        [Obsolete("Use switch(RuntimePlatform)")]
        public static T OnPlatform<T>(T iOS, T Android, T WinPhone) => RuntimePlatform == Device.iOS ? iOS : RuntimePlatform == Device.Android ? Android : WinPhone;

        [Obsolete("Use switch(RuntimePlatform)")]
        public static void OnPlatform(Action iOS = null, Action Android = null, Action WinPhone = null, Action Default = null)
        {
            var a = RuntimePlatform == Device.iOS ? iOS : RuntimePlatform == Device.Android ? Android : WinPhone;
            (a ?? Default)?.Invoke();
        }

        public static class Styles
        {
            /// <summary>
            /// These styles are bare Label styles with no setters and no base resource key, whereas
            /// Xamarin.Forms ties its device styles to platform resources.
            /// </summary>
            public static readonly Style TitleStyle = new Style(typeof(Label));
            public static readonly Style SubtitleStyle = new Style(typeof(Label));
            public static readonly Style BodyStyle = new Style(typeof(Label));
            public static readonly Style CaptionStyle = new Style(typeof(Label));
            public static readonly Style ListItemTextStyle = new Style(typeof(Label));
            public static readonly Style ListItemDetailTextStyle = new Style(typeof(Label));
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementor) { Implementor = implementor; }
        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly object Lock = new object();
        static readonly List<Type> Types = new List<Type>();
        static readonly Dictionary<Type, Type> Mapped = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> Globals = new Dictionary<Type, object>();
        static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();

        /// <summary>Finds an implementation of T among the registered types ([assembly: Dependency] of loaded assemblies included).</summary>
        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            var impl = Resolve(typeof(T));
            if (impl == null) { ScanLoadedAssemblies(); impl = Resolve(typeof(T)); }
            if (impl == null) return null;
            lock (Lock)
            {
                if (Globals.TryGetValue(typeof(T), out var g) && fetchTarget == DependencyFetchTarget.GlobalInstance) return (T)g;
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && Globals.TryGetValue(impl, out var gi) && gi is T)
                {
                    Globals[typeof(T)] = gi;
                    return (T)gi;
                }
            }
            var created = (T)Activator.CreateInstance(impl, true);
            if (fetchTarget == DependencyFetchTarget.GlobalInstance)
                lock (Lock) { Globals[typeof(T)] = created; Globals[impl] = created; }
            return created;
        }

        static Type Resolve(Type t)
        {
            lock (Lock)
            {
                if (Globals.ContainsKey(t)) return Globals[t].GetType();
                if (Mapped.TryGetValue(t, out var m)) return m;
                return Types.LastOrDefault(x => t.IsAssignableFrom(x));
            }
        }

        public static void Register<T>() where T : class => Register(typeof(T));
        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (Lock) { Mapped[typeof(T)] = typeof(TImpl); Globals.Remove(typeof(T)); }
        }
        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (Lock) { Globals[typeof(T)] = instance; }
        }

        /// <summary>Registers an implementation type (as [assembly: Dependency(typeof(X))] does).</summary>
        public static void Register(Type implementor)
        {
            lock (Lock) { if (!Types.Contains(implementor)) Types.Add(implementor); }
        }

        /// <summary>Registers every [assembly: Dependency] type of the given assemblies.</summary>
        public static void Register(params Assembly[] assemblies)
        {
            foreach (var a in assemblies)
            {
                lock (Lock) { if (!Scanned.Add(a)) continue; }
                IEnumerable<DependencyAttribute> attrs;
                try { attrs = a.GetCustomAttributes<DependencyAttribute>(); } catch { continue; }
                foreach (var d in attrs) Register(d.Implementor);
            }
        }

        static void ScanLoadedAssemblies() => Register(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray());
    }

    public interface IMessagingCenter
    {
        void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class;
        void Send<TSender>(TSender sender, string message) where TSender : class;
        void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class;
        void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class;
        void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class;
        void Unsubscribe<TSender>(object subscriber, string message) where TSender : class;
    }

    public class MessagingCenter : IMessagingCenter
    {
        public static IMessagingCenter Instance { get; } = new MessagingCenter();

        sealed class Sub
        {
            public object Subscriber;
            public Action<object, object> Callback;
        }

        /// <summary>
        /// Subscribers and their callbacks stay in this table through strong references until
        /// Unsubscribe removes them; Xamarin.Forms holds them weakly, so there a collected
        /// subscriber simply stops receiving messages.
        /// </summary>
        readonly Dictionary<(string, Type, Type), List<Sub>> _subs = new Dictionary<(string, Type, Type), List<Sub>>();

        void Add(string message, Type sender, Type args, object subscriber, Action<object, object> cb)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (_subs)
            {
                var key = (message, sender, args);
                if (!_subs.TryGetValue(key, out var list)) _subs[key] = list = new List<Sub>();
                list.Add(new Sub { Subscriber = subscriber, Callback = cb });
            }
        }

        void Remove(string message, Type sender, Type args, object subscriber)
        {
            lock (_subs)
            {
                if (_subs.TryGetValue((message, sender, args), out var list)) list.RemoveAll(s => s.Subscriber == subscriber);
            }
        }

        void Raise(string message, Type sender, Type args, object senderObj, object argObj)
        {
            List<Sub> copy;
            lock (_subs)
            {
                if (!_subs.TryGetValue((message, sender, args), out var list)) return;
                copy = list.ToList();
            }
            foreach (var s in copy)
            {
                bool still;
                lock (_subs) still = _subs.TryGetValue((message, sender, args), out var l) && l.Contains(s);
                if (still) s.Callback(senderObj, argObj);
            }
        }

        void IMessagingCenter.Send<TSender, TArgs>(TSender sender, string message, TArgs args)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            Raise(message, typeof(TSender), typeof(TArgs), sender, args);
        }
        void IMessagingCenter.Send<TSender>(TSender sender, string message)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            Raise(message, typeof(TSender), null, sender, null);
        }
        void IMessagingCenter.Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            Add(message, typeof(TSender), typeof(TArgs), subscriber, (s, a) => { if (source == null || ReferenceEquals(s, source)) callback((TSender)s, (TArgs)a); });
        }
        void IMessagingCenter.Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            Add(message, typeof(TSender), null, subscriber, (s, a) => { if (source == null || ReferenceEquals(s, source)) callback((TSender)s); });
        }
        void IMessagingCenter.Unsubscribe<TSender, TArgs>(object subscriber, string message) => Remove(message, typeof(TSender), typeof(TArgs), subscriber);
        void IMessagingCenter.Unsubscribe<TSender>(object subscriber, string message) => Remove(message, typeof(TSender), null, subscriber);

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Instance.Send(sender, message, args);
        public static void Send<TSender>(TSender sender, string message) where TSender : class => Instance.Send(sender, message);
        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class => Instance.Unsubscribe<TSender, TArgs>(subscriber, message);
        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class => Instance.Unsubscribe<TSender>(subscriber, message);
    }

    [ContentProperty("Value")]
    public class On
    {
        public IList<string> Platform { get; set; } = new List<string>();
        public object Value { get; set; }
    }

    [ContentProperty("Platforms")]
    public class OnPlatform<T>
    {
        T _android, _ios, _winPhone, _default;
        bool _hasAndroid, _hasIos, _hasWinPhone;
        public OnPlatform() { Platforms = new List<On>(); }
        public T Android { get => _android; set { _hasAndroid = true; _android = value; } }
        public T iOS { get => _ios; set { _hasIos = true; _ios = value; } }
        public T WinPhone { get => _winPhone; set { _hasWinPhone = true; _winPhone = value; } }
        public T Default { get => _default; set => _default = value; }
        public IList<On> Platforms { get; private set; }

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            foreach (var on in onPlatform.Platforms)
            {
                if (on.Platform == null || !on.Platform.Contains(Device.RuntimePlatform)) continue;
                if (on.Value is T t) return t;
                if (on.Value != null && TypeConversion.TryConvert(on.Value, typeof(T), out var c)) return (T)c;
            }
            switch (Device.RuntimePlatform)
            {
                case Device.Android: if (onPlatform._hasAndroid) return onPlatform._android; break;
                case Device.iOS: if (onPlatform._hasIos) return onPlatform._ios; break;
                case Device.UWP: if (onPlatform._hasWinPhone) return onPlatform._winPhone; break;
            }
            return onPlatform._default;
        }
    }

    public sealed class OnIdiom<T>
    {
        public T Phone { get; set; }
        public T Tablet { get; set; }
        public T Desktop { get; set; }
        public T TV { get; set; }
        public T Watch { get; set; }
        public T Default { get; set; }
        /// <summary>
        /// TV and Watch are never returned here, because those idioms fall through to Default;
        /// Xamarin.Forms returns the TV and Watch values for those idioms.
        /// </summary>
        public static implicit operator T(OnIdiom<T> onIdiom)
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Phone: return onIdiom.Phone;
                case TargetIdiom.Tablet: return onIdiom.Tablet;
                case TargetIdiom.Desktop: return onIdiom.Desktop;
                default: return onIdiom.Default;
            }
        }
    }

    // ---------------------------------------------------------------- visual states (kept, not evaluated)

    public static class VisualStateManager
    {
        public static readonly BindableProperty VisualStateGroupsProperty = BindableProperty.CreateAttached("VisualStateGroups", typeof(IList<VisualStateGroup>), typeof(VisualElement), null,
            defaultValueCreator: b => new VisualStateGroupList());
        public static IList<VisualStateGroup> GetVisualStateGroups(VisualElement e) => (IList<VisualStateGroup>)e.GetValue(VisualStateGroupsProperty);
        public static void SetVisualStateGroups(VisualElement e, VisualStateGroupList value) => e.SetValue(VisualStateGroupsProperty, value);
        /// <summary>
        /// Never applies a state and always returns false; Xamarin.Forms applies the setters of the
        /// named state and returns true when it finds that state.
        /// </summary>
        public static bool GoToState(VisualElement e, string name) => false;
        public class CommonStates
        {
            public const string Normal = "Normal";
            public const string Disabled = "Disabled";
            public const string Focused = "Focused";
            public const string Selected = "Selected";
        }
    }

    public class VisualStateGroupList : List<VisualStateGroup> { }

    [ContentProperty("States")]
    public sealed class VisualStateGroup
    {
        public string Name { get; set; }
        public Type TargetType { get; set; }
        public IList<VisualState> States { get; } = new List<VisualState>();
    }

    [ContentProperty("Setters")]
    public sealed class VisualState
    {
        public string Name { get; set; }
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }
}
