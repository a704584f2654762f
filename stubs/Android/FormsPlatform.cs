// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init and the activity that hosts the Forms application.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>Registers every [assembly: Dependency] type of the loaded assemblies.</summary>
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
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
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public Application Application { get; private set; }

        protected void LoadApplication(Application application)
        {
            Application = application;
            application.SendStart();
        }
    }
}
