/*
 * Exposes one shared IAboutProvider, an AssemblyAboutProvider created once when the class is
 * initialized.
 */
using Nortaza.Info;

namespace Nortaza.Info
{
#pragma warning disable
    public static class AboutProviders
    {
        

        public static IAboutProvider AssemblyAboutProvider { get; } = new AssemblyAboutProvider();
     
    }
#pragma warning restore
}
