using System;
using System.Text.RegularExpressions;
using System.Windows.Markup;

namespace Nortaza.Wpf.I18n
{
    /// <summary>Format with each "[Key]" replaced by the key's translated text.</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class LStrExtension : MarkupExtension
    {
        public string Format { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) =>
            Regex.Replace(Format ?? "", @"\[(\w+)\]", m => Localize.Translate(serviceProvider, m.Groups[1].Value));
    }
}
