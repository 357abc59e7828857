/*
 * Named states whose underlying values run 0, 1, 2 in declaration order.
 */
namespace RainforestExcavator.Core.Data
{
    public enum StateEnum
    {
        Start,
        Ready,
        Incomplete
    }
}
