/*
 * Covers the reading of code-package XML, in which each row element's attributes fill one model,
 * including the error raised when a value cannot be parsed. It also covers the Excel export of
 * change tables through GemBoxExcelHelper and CheckPackageHelper.ExistsMergedSchools, which reads
 * a prefix list from a workbook under FileData for the given year. Xml wraps literal text in a
 * stream for the readers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Beldevo.Year_2021_Rep.Common.Utility;
using Beldevo.Year_2021_Rep.DataTransService;
using Beldevo.Year_2021_Rep.JTableLibUnity;
using Beldevo.Year_2021_Rep.Model;
using GemBox.Spreadsheet;
using Xunit;

namespace Beldevo.Year_2021_Rep.Module.Tests
{
    /// <summary>
    /// Code package XML, the change export and the merged-school check. In the "db" collection
    /// because CodeXMLReader.path and the FileData folder are shared.
    /// </summary>
    [Collection("db")]
    public class CodeXmlTests
    {
        /// <summary>
        /// UTF-8 bytes keep the Chinese names intact for the XML reader.
        /// </summary>
        private static Stream Xml(string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));

        [Fact]
        public void ReadsPackageEntriesIntoModels()
        {
            var regions = CodeXMLReader.ReadRegion(Xml(
                "<regioninfo><row DQDM='110000' DQMC='北京市' Ver='20210901' UpdateTime='2021-09-01 15:00:00' levelNum='1'/></regioninfo>"));
            var region = Assert.Single(regions);
            Assert.Equal("北京市", region.DQMC);
            // Ver is read as a long and UpdateTime as a DateTime, not kept as text.
            Assert.Equal(20210901L, region.Ver);
            Assert.Equal(new DateTime(2021, 9, 1, 15, 0, 0), region.UpdateTime);
            Assert.Equal(1, region.levelNum);

            var schools = CodeXMLReader.ReadSchool(Xml(
                "<schoolinfo><row XXDM='1111' XXMC='一中' XXMCSZM='YZ' DQDM='110101' DQDMAll='110000,110101' CXFLDM='111' GXSXDM='1'" +
                " JGS='2' JGSSYTJ='1' LSGXDM='821' SFZDY='0' SYQK='1' Tel='010' Updater='u' UpdateTime='2021-09-02 08:30:00' Ver='7'" +
                " XXLBDM='211' XXLBDMSFKXG='1' ZXXLB='2' ZXXXXDM='1110' XXJGXZLBM='01'/><row XXDM='2222'/></schoolinfo>"));
            // A row with only XXDM still yields a model.
            Assert.Equal(2, schools.Count);
            var s = schools[0];
            // Assert.Equal on boxed values also compares their types, so each expected value
            // carries its property's exact type (short, sbyte, long); an int 111 would fail.
            Assert.Equal(new object[] { "1111", "一中", "YZ", "110101", "110000,110101", (short)111, (sbyte)1, (short)2, (short)1, (short)821,
                    (sbyte)0, (sbyte)1, "010", "u", new DateTime(2021, 9, 2, 8, 30, 0), 7L, (short)211, (sbyte)1, (short)2, "1110", "01" },
                new object[] { s.XXDM, s.XXMC, s.XXMCSZM, s.DQDM, s.DQDMAll, s.CXFLDM, s.GXSXDM, s.JGS, s.JGSSYTJ, s.LSGXDM,
                    s.SFZDY, s.SYQK, s.Tel, s.Updater, s.UpdateTime, s.Ver, s.XXLBDM, s.XXLBDMSFKXG, s.ZXXLB, s.ZXXXXDM, s.XXJGXZLBM });
            // An absent field stays empty (the import then stores XXJGXZLBM as "00").
            Assert.Null(schools[1].XXJGXZLBM);
            // A missing numeric attribute leaves JGS at 0.
            Assert.Equal(0, schools[1].JGS);

            var classInfo = Assert.Single(CodeXMLReader.ReadClassInfo(Xml(
                "<schoolclassificationinfo><row DQDM='1111' FLDM='01' FLMC='城区'/></schoolclassificationinfo>"), TypeModel.School));
            Assert.Equal(new[] { "1111", "01", "城区" }, new[] { classInfo.DQDM, classInfo.FLDM, classInfo.FLMC });

            // CodeInfo comes from XmlSerializerHelper; Year stays a string and SchoolCount becomes
            // an int.
            var codeInfo = XmlSerializerHelper.XmlToObject<CodeInfo>(
                "<?xml version='1.0' encoding='utf-8'?><CodeInfo><Year>2021</Year><SchoolCount>2</SchoolCount></CodeInfo>");
            Assert.Equal("2021", codeInfo.Year);
            Assert.Equal(2, codeInfo.SchoolCount);
        }

        [Fact]
        public void UnreadableValueNamesEntryRowAndField()
        {
            // path is static and goes into the error message, which is why these tests share a
            // collection.
            CodeXMLReader.path = "110000_schoolinfo_1.xml";
            var error = Assert.Throws<FormatException>(() => CodeXMLReader.ReadSchool(Xml(
                "<schoolinfo><row XXDM='1'/><row XXDM='2' JGS='x'/></schoolinfo>")));
            Assert.Contains("110000_schoolinfo_1.xml", error.Message);
            // The message counts rows from 1, so the bad second row is reported as row 2 with its
            // field and raw value.
            Assert.Contains("第2行 JGS=\"x\"", error.Message);
        }

        [Fact]
        public void ExportWritesOneSheetPerTable()
        {
            var deleted = new DataTable();
            deleted.Columns.Add("学校代码");
            deleted.Columns.Add("结构数", typeof(short));
            deleted.Rows.Add("1111", (short)2);
            // A DBNull cell must come out as an empty cell, checked as null below.
            deleted.Rows.Add("2222", DBNull.Value);
            var changed = new DataTable();
            changed.Columns.Add("更新时间", typeof(DateTime));
            changed.Rows.Add(new DateTime(2021, 9, 1, 15, 0, 0));
            // A new GUID per run keeps parallel or earlier runs from clashing over the file.
            string file = Path.Combine(Path.GetTempPath(), "xml_export_" + Guid.NewGuid().ToString("N") + ".xls");
            try
            {
                GemBoxExcelHelper.ExportToExcel(file, new List<DataTable> { deleted, changed }, new[] { "删除学校", "更新学校" }, null);

                var ef = ExcelFile.Load(file);
                Assert.Equal(new[] { "删除学校", "更新学校" }, new[] { ef.Worksheets[0].Name, ef.Worksheets[1].Name });
                var rows = new List<ExcelRow>(ef.Worksheets[0].Rows);
                // One header row made from the column names, plus the two data rows.
                Assert.Equal(3, rows.Count);
                // The short 2 reads back as the double 2.0 from the sheet.
                Assert.Equal(new object[] { "学校代码", "结构数", "1111", 2.0, "2222", null },
                    new[] { rows[0].Cells[0].Value, rows[0].Cells[1].Value, rows[1].Cells[0].Value, rows[1].Cells[1].Value, rows[2].Cells[0].Value, rows[2].Cells[1].Value });
                // The DateTime column keeps its value through the export.
                Assert.Equal(new DateTime(2021, 9, 1, 15, 0, 0), ef.Worksheets[1].Rows[1].Cells[0].Value);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MergedSchoolsUnderListedPrefixes()
        {
            const int year = 2097;
            string yearFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileData", year.ToString());
            var schools = new List<ModelSchoolInfo> { new ModelSchoolInfo { DQDM = "655301 ", JGS = 2 }, new ModelSchoolInfo { DQDM = "120101", JGS = 2 } };
            // Before the settings workbook exists the check reports no merged schools.
            Assert.False(CheckPackageHelper.ExistsMergedSchools(schools, year));
            try
            {
                Directory.CreateDirectory(Path.Combine(yearFolder, "School"));
                var ef = new ExcelFile();
                var ws = ef.Worksheets.Add("Sheet1");
                ws.Rows[0].Cells[0].Value = "DQDM";
                ws.Rows[1].Cells[0].Value = 65; // a number cell is read as its text "65"
                ws.Rows[2].Cells[0].Value = "11";
                // Column A has the header DQDM followed by the listed prefixes 65 and 11.
                ef.Save(Path.Combine(yearFolder, "School", "setting_schoolsunmerged.xlsx"));

                // "65" leaves out 6553; 12 is not listed.
                Assert.False(CheckPackageHelper.ExistsMergedSchools(schools, year));
                schools.Add(new ModelSchoolInfo { DQDM = "110101", JGS = 1 });
                // 110101 is under the listed 11 but has JGS 1, and the result stays false.
                Assert.False(CheckPackageHelper.ExistsMergedSchools(schools, year));
                schools.Add(new ModelSchoolInfo { DQDM = "650102", JGS = 2 });
                // 650102 with JGS 2 under the listed 65 makes the check true.
                Assert.True(CheckPackageHelper.ExistsMergedSchools(schools, year));
            }
            finally
            {
                // Removes the whole year folder, together with the workbook, after the test.
                Directory.Delete(yearFolder, true);
            }
        }
    }
}
