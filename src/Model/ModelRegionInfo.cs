/*
 * A region code row as read from a package; DQDM is the key CodeImportHelper.Insert checks before
 * writing.
 */
using System;

namespace Beldevo.Year_2021_Rep.Model
{
    /// <summary>
    /// 地区代码
    /// </summary>
    public class ModelRegionInfo
    {
        public string DQDM { get; set; }

        public string DQMC { get; set; }

        public long Ver { get; set; }

        public DateTime UpdateTime { get; set; }

        public int levelNum { get; set; }
    }
}
