using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Xaml;

namespace Nortaza.Wpf.I18n
{
    /// <summary>
    /// Names, on the root of a XAML file, the assembly whose "&lt;assembly&gt;.Strings" resources
    /// hold the texts of the Tr and LStr keys in that file.
    /// </summary>
    public static class Localize
    {
        public static readonly DependencyProperty AssemblyProperty =
            DependencyProperty.RegisterAttached("Assembly", typeof(string), typeof(Localize), new PropertyMetadata(null));

        private static readonly Dictionary<string, ResourceManager> managers = new Dictionary<string, ResourceManager>();

        public static void SetAssembly(DependencyObject element, string value) => element.SetValue(AssemblyProperty, value);

        public static string GetAssembly(DependencyObject element) => (string)element.GetValue(AssemblyProperty);

        /// <summary>The text of the key; a key that has none comes back as it is.</summary>
        public static string Translate(string assemblyName, string key)
        {
            ResourceManager manager;
            lock (managers)
            {
                if (!managers.TryGetValue(assemblyName, out manager))
                    managers[assemblyName] = manager = new ResourceManager(assemblyName + ".Strings", Assembly.Load(assemblyName));
            }
            return manager.GetString(key) ?? key;
        }

        /// <summary>Looks the key up in the assembly named on the XAML root, or else in this library.</summary>
        internal static string Translate(IServiceProvider serviceProvider, string key)
        {
            var root = (serviceProvider?.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider)?.RootObject as DependencyObject;
            return Translate((root == null ? null : GetAssembly(root)) ?? typeof(Localize).Assembly.GetName().Name, key);
        }
    }
}
