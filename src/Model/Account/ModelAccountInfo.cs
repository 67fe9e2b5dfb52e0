namespace Beldevo.Year_2021_Rep.Model.Account
{
    /// <summary>
    /// 账套
    /// </summary>
    public class ModelAccountInfo
    {
        public int AccountID { get; set; }

        public string DQDM { get; set; }

        public string DWDM { get; set; }

        public string DWMC { get; set; }

        /// <summary>
        /// UnitTypes: 0 school, 1 region.
        /// </summary>
        public int Type { get; set; }
    }
}
