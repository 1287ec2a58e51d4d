using Nortaza.Info.Wpf;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Nortaza.Info
{
    /// <summary>
    /// Supplies the About dialog's data, mostly read from attributes of the entry assembly, so the
    /// values describe the running executable and not the library this class lives in.
    /// </summary>
    internal class AssemblyAboutProvider : IAboutProvider
    {
        #region "private" methods

        /// <summary>
        /// Determines what value a certain property has in the first instance of given attribute type instantiated from the TExecAssembly resource.
        /// </summary>
        /// <param name="propertyName">A name of the property that will be looked for.</param>
        /// <returns>The value of that property in the first desired instance of TExecAssembly attribute or "wise-style" empty string.</returns>
        /// <remarks></remarks>
        private string CalculatePropertyValue<T>(string propertyName)
        {
            // Stays empty when the attribute or the property is missing; it becomes null when the
            // property exists but its value is not a string.
            string ret = "";

            // get all attributes of given type
            object[] attr = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(T), false);
            // Only the first instance of the attribute counts.
            if (attr.Length > 0)
            {
                var titleAttr = (T)attr[0];
                // The property is looked up by name at run time, so renaming it on the attribute
                // silently yields an empty string here.
                PropertyInfo titleProp = titleAttr.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
                if (titleProp != null)
                    ret = titleProp.GetValue(attr[0], null) as string;
            }

            return ret;
        }

        #endregion


        #region IAboutProvider implementation

        /// <summary>
        /// Gets directory of the current executable.
        /// </summary>
        /// <value>The path (as a string) of the directory where the current executable is placed.</value>
        /// <remarks></remarks>
        public string ExeDirectory => Path.GetDirectoryName(ExePath);

        /// <summary>
        /// Gets full path of the current executable.
        /// </summary>
        /// <value>The full path (as a string) of the currently running executable.</value>
        /// <remarks></remarks>
        public string ExePath => Assembly.GetEntryAssembly().Location;

        /// <summary>
        /// Gets caption of the application.
        /// </summary>
        /// <value>The caption of the application.</value>
        /// <remarks></remarks>
        public string Title => CalculatePropertyValue<AssemblyTitleAttribute>(nameof(Title));

        /// <summary>
        /// Gets version of the application.
        /// </summary>
        /// <value>The version (as a String).</value>
        /// <remarks></remarks>
        public string Version
        {
            get
            {
                string ret = "";

                // get assmeblies' version
                System.Version ver = Assembly.GetEntryAssembly().GetName().Version;
                if (ver != null)
                {
                    ret = String.Concat(ver.Major, ".", ver.Minor, ".", ver.Build);
                }

                // modifier is defined in separate attribute
                string modifier = CalculatePropertyValue<AssemblyVersionModifierAttribute>("Modifier");
                // With modifier "beta" the same version becomes "2.5.17-beta.304".
                if (modifier != null && modifier != "")
                {
                    ret = String.Concat(ret, "-", modifier, ".", ver.Revision);
                }
                // The suffix is always appended, e.g. "2.5.17-beta.304+[PORTABLE]"; with neither
                // version nor modifier the text is just "+[PORTABLE]".
                ret += "+[PORTABLE]";

                return ret;
            }
        }

        /// <summary>
        /// Gets short description of the application.
        /// </summary>
        /// <value>The short description.</value>
        /// <remarks></remarks>
        public string Description => CalculatePropertyValue<AssemblyDescriptionAttribute>(nameof(Description));

        /// <summary>
        /// Gets date when the application was built.
        /// </summary>
        /// <value>The release date (as a String).</value>
        /// <remarks></remarks>
        public string ReleaseDate => DateTime.Parse(resourceMan.GetString("BuildDate")).ToString("yyyy-MM-dd HH:mm:ss");


        /// <summary>
        /// Gets product name of the application.
        /// </summary>
        /// <value>The product name of the application.</value>
        /// <remarks></remarks>
        public string Product => CalculatePropertyValue<AssemblyProductAttribute>(nameof(Product));

        /// <summary>
        /// Gets copyright information about the application.
        /// </summary>
        /// <value>The copyright information.</value>
        /// <remarks></remarks>
        public string Copyright => CalculatePropertyValue<AssemblyCopyrightAttribute>(nameof(Copyright));


        /// <summary>
        /// Gets the name of the company which develops the application.
        /// </summary>
        /// <value>The name of the company.</value>
        /// <remarks></remarks>
        public string Company => CalculatePropertyValue<AssemblyCompanyAttribute>(nameof(Company));

        /// <summary>
        /// Gets the Link of the company which develops the application.
        /// </summary>
        /// <value>The Link in the form of "Caption|URI".</value>
        /// <remarks></remarks>
        public Link CompanyLink => new Link("http://www.company.example", "http://www.company.example/?userLang=en");

        /// <summary>
        /// Gets the email of the company which develops the application.
        /// </summary>
        /// <value>The email.</value>
        /// <remarks></remarks>
        public Link CompanyMailLink => new Link("info@company.example", "mailto:info@company.example");


        /// <summary>
        /// Gets value indicating whether the customer section is visible in the dialog.
        /// </summary>
        /// <value>True if it's visible.</value>
        /// <remarks></remarks>
        public bool CustomerVisible => false;

        /// <summary>
        /// Gets the name of the customer to whom the application was developed.
        /// </summary>
        /// <value>The name of the customer.</value>
        /// <remarks></remarks>
        public string Customer => "Example Company s.r.o.";

        /// <summary>
        /// Gets the Link of the customer to whom the application was developed.
        /// </summary>
        /// <value>The Link in the form of "Caption|URI".</value>
        /// <remarks></remarks>
        public Link CustomerLink => new Link("http://www.company.example", "http://www.company.example/?userLang=en");

        /// <summary>
        /// Gets the e-mail of the customer to whom the application was developed.
        /// </summary>
        /// <value>customer e-mail.</value>
        /// <remarks></remarks>
        public Link CustomerMailLink => new Link("info@company.example", "mailto:info@company.example");

        #endregion

        /// <summary>
        /// Source of the "BuildDate" string; ReleaseDate parses it on every read, so a missing or
        /// unparsable value throws at that point.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        static AssemblyAboutProvider()
        {
            // The base name comes from the namespace of the running Application subclass, e.g.
            // namespace X gives "X.Properties.Resources". Application.Current must exist when this
            // type is first used, and resources are looked up in the assembly containing this
            // class.
            resourceMan = new global::System.Resources.ResourceManager(System.Windows.Application.Current.GetType().Namespace + ".Properties.Resources", typeof(AssemblyAboutProvider).Assembly);
        }
    }
}
