using System;

namespace Nortaza.Info
{
    /// <summary>
    /// This attribute is used to mark a string as assembly version modifier.
    /// </summary>
    /// <remarks></remarks>
    public class AssemblyVersionModifierAttribute : Attribute
    {
        /// <summary>
        /// Fixed at construction. Version reads it through the Modifier property by name, so
        /// renaming that property drops the modifier from the version text.
        /// </summary>
        private string _modifier;

        /// <summary>
        /// Initializes a new instance of the AssemblyVersionModifierAttribute class.
        /// </summary>
        /// <param name="modifier">A string representing the modifier (beta, alpha, RTM, tweak...).</param>
        /// <remarks></remarks>
        public AssemblyVersionModifierAttribute(string modifier)
        {
            _modifier = modifier;
        }

        /// <summary>
        /// Gets the version modifier.
        /// </summary>
        /// <value>The string representing assembly version modifier.</value>
        /// <remarks></remarks>
        public string Modifier => _modifier;
    }
}
