// Stand-in for the spreadsheet library's SpreadsheetInfo, over NPOI. It checks no key and makes none.
namespace GemBox.Spreadsheet
{
    /// <summary>
    /// Library settings.
    /// </summary>
    public static class SpreadsheetInfo
    {
        /// <summary>
        /// Accepted and ignored: NPOI needs no key.
        /// </summary>
        public static void SetLicense(string serialKey)
        {
        }
    }
}
