namespace Beldevo.Year_2021_Rep.Model.Code
{
    /// <summary>
    /// The Selected state of a year database; a new one is in use.
    /// </summary>
    public enum DataBaseVersion
    {
        Disabled = 0,
        Default = 1
    }
}
