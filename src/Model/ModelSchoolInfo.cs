/*
 * A school code row whose properties CodeXMLReader fills from attributes of the same names, in the
 * invariant culture. InsertSchoolToDatabase writes the fields in this order, XXDM first, so XXDM
 * is the key that decides whether a row is skipped.
 */
using System;

namespace Beldevo.Year_2021_Rep.Model
{
    /// <summary>
    /// 学校代码
    /// </summary>
    public class ModelSchoolInfo
    {
        public string XXDM { get; set; }
        public string XXMC { get; set; }
        public string XXMCSZM { get; set; }
        public string DQDM { get; set; }
        public string DQDMAll { get; set; }
        public short CXFLDM { get; set; }
        /// <summary>
        /// sbyte holds only -128 to 127; a larger attribute value fails to convert and is reported
        /// with its row number.
        /// </summary>
        public sbyte GXSXDM { get; set; }
        public short JGS { get; set; }
        public short JGSSYTJ { get; set; }
        public short LSGXDM { get; set; }
        public sbyte SFZDY { get; set; }
        public sbyte SYQK { get; set; }
        public string Tel { get; set; }
        public string Updater { get; set; }
        public DateTime UpdateTime { get; set; }
        public long Ver { get; set; }
        public short XXLBDM { get; set; }
        public sbyte XXLBDMSFKXG { get; set; }
        public short ZXXLB { get; set; }
        public string ZXXXXDM { get; set; }
        public string XXJGXZLBM { get; set; }
    }
}
