using Beldevo.Year_2021_Rep.DataAccess.JTable;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;

namespace Beldevo.Year_2021_Rep.DataAccess.Data
{
    public class DALJTable : IDALJTable
    {
        /// <summary>
        /// Gives each report-data row of a school the school's codes in schoolinfo: DQDM (from
        /// DQDMAll), LSGXDM, XXLBDM and CXFLDM. Rows of schools schoolinfo no longer holds, and
        /// DataState/VaildTip, stay as they are.
        /// </summary>
        public void SyncData()
        {
            DataBaseHelper.ExecuteNonQuery(string.Format(
                "UPDATE {0} j JOIN {1} s ON j.XXDM = s.XXDM SET j.DQDM = s.DQDMAll, j.LSGXDM = s.LSGXDM, j.XXLBDM = s.XXLBDM, j.CXFLDM = s.CXFLDM",
                DataBaseHelper.Table("", "jtabledata"), DataBaseHelper.Table("", "schoolinfo")));
        }
    }
}
