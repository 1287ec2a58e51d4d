/*
 * A WPF binding that always uses the shared assembly about-provider as its source, so markup names
 * only a property path. Both constructors make the binding one-way.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace Nortaza.Info.Wpf
{
    public class BindingExtension : Binding
    {
        public BindingExtension() : base()
        {
            this.Initialize();
        }

        public BindingExtension(String path) : base(path)
        {
            this.Initialize();
        }

        private void Initialize()
        {
            Source = AboutProviders.AssemblyAboutProvider;
            Mode = BindingMode.OneWay;
        }
    }
}
