/*
 * One account's database for one year: account ID, year, database name and a Selected state.
 */
namespace Beldevo.Year_2021_Rep.Model.Account
{
    /// <summary>
    /// 账套的年份库
    /// </summary>
    public class ModelAccountInfodbs
    {
        public int AccountID { get; set; }

        public sbyte Selected { get; set; }

        public int Year { get; set; }

        public string DBName { get; set; }
    }
}
