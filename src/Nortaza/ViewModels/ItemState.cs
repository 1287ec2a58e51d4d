/*
 * Display state of a list item: empty, ok or in error.
 */
namespace Nortaza.ViewModels
{
    public enum ItemState
    {
        Empty, Ok, Error
    }
}
