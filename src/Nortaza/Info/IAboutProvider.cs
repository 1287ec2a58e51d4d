namespace Nortaza.Info
{
    /// <summary>
    /// Read-only data source for the About dialog. String members may be empty when the information
    /// is not defined, and each link member pairs a display text with its URI.
    /// </summary>
    public interface IAboutProvider
    {
        /// <summary>
        /// Gets directory of the current executable.
        /// </summary>
        /// <value>The path (as a string) of the directory where the current executable is placed.</value>
        /// <remarks></remarks>
        string ExeDirectory
        {
            // Derived from ExePath in the implementation, so both always point at the same
            // executable.
            get;
        }

        /// <summary>
        /// Gets full path of the current executable.
        /// </summary>
        /// <value>The full path (as a string) of the currently running executable.</value>
        /// <remarks></remarks>
        string ExePath
        {
            get;
        }

        /// <summary>
        /// Gets caption of the application.
        /// </summary>
        /// <value>The caption of the application.</value>
        /// <remarks></remarks>
        string Title
        {
            get;
        }

        /// <summary>
        /// Gets version of the application.
        /// </summary>
        /// <value>The version (as a String).</value>
        /// <remarks></remarks>
        string Version
        {
            // A display text, not a parseable version; it can carry a modifier and a suffix after
            // the numeric part.
            get;
        }

        /// <summary>
        /// Gets short description of the application.
        /// </summary>
        /// <value>The short description.</value>
        /// <remarks></remarks>
        string Description
        {
            get;
        }

        /// <summary>
        /// Gets date when the application was built.
        /// </summary>
        /// <value>The release date (as a String).</value>
        /// <remarks></remarks>
        string ReleaseDate { get; }


        /// <summary>
        /// Gets product name of the application.
        /// </summary>
        /// <value>The product name of the application.</value>
        /// <remarks></remarks>
        string Product
        {
            get;
        }

        /// <summary>
        /// Gets copyright information about the application.
        /// </summary>
        /// <value>The copyright information.</value>
        /// <remarks></remarks>
        string Copyright
        {
            get;
        }

        /// <summary>
        /// Gets the name of the company which develops the application.
        /// </summary>
        /// <value>The name of the company.</value>
        /// <remarks></remarks>
        string Company
        {
            get;
        }

        /// <summary>
        /// Gets the Link of the company which develops the application.
        /// </summary>
        /// <value>The Link in the form of "Caption|URI".</value>
        /// <remarks></remarks>
        Link CompanyLink
        {
            get;
        }

        /// <summary>
        /// Gets the email of the company which develops the application.
        /// </summary>
        /// <value>The email.</value>
        /// <remarks></remarks>
        Link CompanyMailLink
        {
            get;
        }

        /// <summary>
        /// Gets value indicating whether the customer section is visible in the dialog.
        /// </summary>
        /// <value>True if it's visible.</value>
        bool CustomerVisible
        {
            // Decides whether the customer section is shown; the customer members still have to
            // return values either way.
            get;
        }

        /// <summary>
        /// Gets the name of the customer to whom the application was developed.
        /// </summary>
        /// <value>The name of the customer.</value>
        /// <remarks></remarks>
        string Customer
        {
            get;
        }

        /// <summary>
        /// Gets the Link of the customer to whom the application was developed.
        /// </summary>
        /// <value>The Link in the form of "Caption|URI".</value>
        /// <remarks></remarks>
        Link CustomerLink
        {
            get;
        }

        /// <summary>
        /// Gets the e-mail of the customer to whom the application was developed.
        /// </summary>
        /// <value>customer e-mail.</value>
        /// <remarks></remarks>
        Link CustomerMailLink
        {
            get;
        }
    }
}
