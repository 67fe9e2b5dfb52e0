namespace Beldevo.Year_2021_Rep.DataTransService
{
    /// <summary>
    /// The code-info entry of a code package (read with XmlSerializer):
    /// &lt;CodeInfo&gt;&lt;Year&gt;2021&lt;/Year&gt;&lt;SchoolCount&gt;1234&lt;/SchoolCount&gt;&lt;/CodeInfo&gt;.
    /// </summary>
    public class CodeInfo
    {
        /// <summary>
        /// The year the codes are for.
        /// </summary>
        public string Year { get; set; }

        /// <summary>
        /// The number of schools the package holds.
        /// </summary>
        public int SchoolCount { get; set; }
    }
}
