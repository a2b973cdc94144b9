namespace SeltaDex
{
    public enum UnitTypes
    {
        MM,
        In,
    }
}
