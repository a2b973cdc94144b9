/*
 * Declares two unit values, MM and In, with alias names.
 */
namespace SeltaDex
{
    public enum UnitTypes
    {
        MM,
        In,
        SI = MM,
        Metric = MM,
        METRIC = MM,
        Imperial = In,
        IMPERIAL = In,
    }
}
