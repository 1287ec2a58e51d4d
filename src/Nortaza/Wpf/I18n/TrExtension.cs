using System;
using System.Windows.Markup;

namespace Nortaza.Wpf.I18n
{
    /// <summary>The translated text of the key in Text.</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class TrExtension : MarkupExtension
    {
        public string Text { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) => Localize.Translate(serviceProvider, Text);
    }
}
