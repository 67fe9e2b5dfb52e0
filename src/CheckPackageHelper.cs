/*
 * Checks an import package before it is used, and tests whether any school falls under a region
 * listed in a per-year spreadsheet. CheckPackage takes the province code from the package file
 * name and asks the IDALRegion data layer for a count of matching import records. If none are
 * found, it retries with a longer code and then shows a message on the UI thread.
 * ExistsMergedSchools reads region-code prefixes from a spreadsheet under the application folder
 * and matches them against the given school list.
 */
using Beldevo.Year_2021_Rep.DataAccess.Region;
using Beldevo.Year_2021_Rep.Model;
using Beldevo.Year_2021_Rep.Unity;
using GemBox.Spreadsheet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Beldevo.Year_2021_Rep.Module
{
    public class CheckPackageHelper
    {
        /// <summary>
        /// 校验你的包
        /// </summary>
        /// <param name="zipPackagePath"></param>
        /// <param name="con"></param>
        /// <param name="global"></param>
        /// <returns></returns>
        public static bool CheckPackage(string zipPackagePath,
            UserControl con = null, bool global = true)
        {
            IDALRegion dal = DataAccess.DALResolver.Instance.Resolve<IDALRegion>();
            #region 包校验提示
            try
            {
                FileInfo packageInfo = new FileInfo(zipPackagePath);
                // The second underscore-separated part of the file name is the province code, so
                // "pkg_110000_a.zip" gives "110000". A name without an underscore throws here, and
                // the catch below returns false.
                string pProvinceCode = packageInfo.Name.Split('_')[1];
                int count = dal.CountImport(pProvinceCode, global);
                // A six-character code ending in "00" is looked up again with "000" appended, so
                // "110000" becomes "110000000".
                if (count == 0 && !string.IsNullOrEmpty(pProvinceCode) && pProvinceCode.Length == 6 && pProvinceCode.EndsWith("00"))
                {
                    count = dal.CountImport(pProvinceCode + "000", global);
                }
                if (count == 0)
                {
                    // Dispatcher.Invoke runs the message box on the UI thread and waits for it to
                    // close, so the method can be called from a worker thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(
                    ((Action)(() =>
                    {
                        if (con != null)
                        {
                            var win = Unity.FindParent.FindVisualParent<System.Windows.Window>(con);
                            System.Windows.MessageBox.Show(win, "代码包不完整，请重新下载代码包进行操作。", "提示");
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("代码包不完整，请重新下载代码包进行操作。", "提示");
                        }
                    })));
                }
                return count >= 1;
            }
            catch (Exception)
            {
                // Any failure, such as a data-layer error, counts as an invalid package, and no
                // message is shown.
                return false;
            }
            #endregion
        }

        /// <summary>
        /// 判断地区代码是否存在已覆盖后的学校
        /// </summary>
        /// <param name="schoolsList"></param>
        /// <param name="year"></param>
        public static bool ExistsMergedSchools(List<ModelSchoolInfo> schoolsList, int year)
        {
            if (schoolsList == null || schoolsList.Count == 0)
            {
                return false;
            }

            string schoolUnmerged = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileData", year.ToString(), "School", "setting_schoolsunmerged.xlsx");
            if (!File.Exists(schoolUnmerged))
            {
                return false;
            }
            SpreadsheetInfo.SetLicense("EQU2-1000-0000-000U");
            var ef = ExcelFile.Load(schoolUnmerged);
            var rows = ef.Worksheets[0].Rows.GetEnumerator();
            // The first MoveNext skips the header row, so only later rows are read as codes.
            if (rows.MoveNext())
            {
                while (rows.MoveNext())
                {
                    var row = rows.Current;
                    if (row.Cells[0].Value != null)
                    {
                        string dqdm = row.Cells[0].Value.ToString();
                        // For the prefix "65", codes starting with "6553" are left out of the
                        // match.
                        if (dqdm == "65")
                        {
                            if (schoolsList.Exists(item => item.DQDM.Trim().StartsWith(dqdm) && !item.DQDM.Trim().StartsWith("6553") && item.JGS > 1))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            // A school matches when its trimmed DQDM starts with the row's code
                            // and its JGS is above 1. The first match returns true without reading
                            // further rows.
                            if (schoolsList.Exists(item => item.DQDM.Trim().StartsWith(dqdm) && item.JGS > 1))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
