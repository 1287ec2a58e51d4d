/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
namespace Nortaza.Documents
{
    class IData
    {
        public IData()
        {
        }
    }
}
