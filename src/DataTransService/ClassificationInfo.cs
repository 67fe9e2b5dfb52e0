namespace Beldevo.Year_2021_Rep.DataTransService
{
    /// <summary>
    /// One row of a classification table (regionclassificationinfo or schoolclassificationinfo):
    /// the code of the region or school, and its classification.
    /// </summary>
    public class ClassificationInfo
    {
        public string DQDM { get; set; }

        public string FLDM { get; set; }

        public string FLMC { get; set; }
    }
}
