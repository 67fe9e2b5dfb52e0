namespace Beldevo.Year_2021_Rep.Model
{
    /// <summary>
    /// SCHOOL is 0 and REGION is 1, the reverse of TypeModel's order.
    /// </summary>
    public enum UnitTypes
    {
        UNITTYPE_SCHOOL = 0,
        UNITTYPE_REGION = 1
    }
}
