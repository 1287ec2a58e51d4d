/*
 * Shared key constant for short exception messages; its value is "ShortMessage".
 */
namespace Nortaza.IO.Communication
{
    public static class ExHandling
    {
        public const string ShortExceptionMessageKey = "ShortMessage";
    }
}
