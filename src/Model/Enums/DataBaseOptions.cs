namespace Beldevo.Year_2021_Rep.Model.Enums
{
    /// <summary>
    /// The engine a database runs on; also the name of its template folder DB\&lt;option&gt;.
    /// </summary>
    public enum DataBaseOptions
    {
        SQLServer,
        MySql,
        UserData,
        Excel
    }
}
