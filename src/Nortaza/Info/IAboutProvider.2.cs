using System;

namespace Nortaza.Info
{
    /// <summary>
    /// Product, version and contact details shown in an About view. The customer fields are meant
    /// to be shown only when CustomerVisible is set.
    /// </summary>
    public interface IAboutProvider
    {
        string ExeDirectory { get; }
        string ExePath { get; }
        string Title { get; }
        string Version { get; }
        string Description { get; }
        string ReleaseDate { get; }
        string Product { get; }
        string Copyright { get; }
        string Company { get; }
        Link CompanyLink { get; }
        Link CompanyMailLink { get; }
        bool CustomerVisible { get; }
        string Customer { get; }
        Link CustomerLink { get; }
        Link CustomerMailLink { get; }
    }
}
