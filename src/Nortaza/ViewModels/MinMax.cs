/*
 * Pair of bounds; ChannelsVM treats both Min and Max as inclusive.
 */
namespace Nortaza.ViewModels
{
    public struct MinMax
    {
        public int Min, Max;

        public MinMax(int min, int max)
        {
            this.Min = min;
            this.Max = max;
        }
    }
}
