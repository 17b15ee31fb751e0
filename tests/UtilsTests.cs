/*
 * Checks the WinBooksUtils, TheGlobal and Registre helpers against SQLite files written into a
 * fresh temp folder. The history tests build a company ABC with book years 2021 and 2022 in its
 * own folder, plus an archive folder ABC-X1 beside it for the earlier year, and compare the tables
 * WB_Compose_Hst writes row by row. The other tests cover reading book years from the Param table,
 * the scan for DBK files, the one-character year code, disconnected recordsets, the checksum,
 * counters, the reflection helpers and registry access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using NorlaRex.Utilities.Utils;
using Xunit;

namespace NorlaRex.Tests
{
    /// <summary>
    /// NorlaRex.Utilities.Utils, called as its callers do.
    /// </summary>
    public class UtilsTests
    {
        /// <summary>
        /// A new helper and a new temp folder for each test, since xUnit creates a new instance for
        /// each one.
        /// </summary>
        private readonly WinBooksUtils wb = new WinBooksUtils();
        private readonly string dir = TestData.NewDir();

        /// <summary>
        /// Company ABC: book years 2021 and 2022 in its folder, 2021 also in the archive folder ABC-X1.
        /// </summary>
        private string ComposeData()
        {
            // In the ACF and CSF rows, the four figures after number and type are two debit/credit
            // pairs. As the DEF case below shows, the first pair belongs to the year before and
            // the second to the current year.
            List<string> main = new List<string>(TestData.Years(2, 2021))
            {
                "insert into \"<CODE>_ACF\" values ('400000', '3', 1200.456, 200.1, 300, 50), ('600000', '3', 50, 0, 80, 0), ('100000', '1', 10, 0, 0, 0), ('700000', '3', 0, 0, 5, 9)",
                "insert into \"<CODE>_CSF\" values ('C001', '1', 100, 40, 70, 20), ('C002', '3', 1, 1, 0, 0)",
                "insert into \"<CODE>_ACT\" values ('2', '01', '600000', 'C001', 100, 'D1', 'ACH', '1', '3'), ('2', '01', '600000', 'C001', -40, 'D2', 'ACH', '1', '3'), " +
                "('2', '02', '400000', null, 25, 'D3', 'VEN', '2', '1'), ('2', '01', '400000', null, 7, 'D4', 'REOPEN', '2', '1')",
            };
            // ABC writes ABC_DBK_02.dbf and ABC-X1 writes ABC-X1_DBK_01.dbf. The archive holds
            // only account 400000 and one entry of book year 1.
            TestData.Company(dir, "ABC", "ABC", 2, main.ToArray());
            TestData.Company(dir, "ABC-X1", "ABC-X1", 1, "insert into \"<CODE>_ACF\" values ('400000', '3', 300, 100, 0, 0)",
                "insert into \"<CODE>_ACT\" values ('1', '05', '600000', 'C009', 10, 'D7', 'ACH', '1', '3')");
            // The path of ABC's database, where every result table checked below is written.
            return Path.Combine(dir, "ABC", ADODB.Connection.FolderDatabase);
        }

        [Fact]
        public void WB_Compose_Hst_builds_the_history_of_a_company_and_its_archive()
        {
            string db = ComposeData();
            string msg = "";
            // All four flags are true, so every table is built.
            Assert.True(wb.WB_Compose_Hst(dir, "ABC", "ABC", 0, ref msg, true, true, true, true), msg);

            // 400000 in year 02 is 1200.456 + 300 − 200.1 − 50 = 1250.356, stored as 1250.36. Its
            // year 01 comes from the archive: 300 − 100 = 200. For 600000 and 700000 only the
            // second pair counts, giving 80 and 5 − 9 = −4. Account 100000, of type 1, gets no
            // row.
            Assert.Equal(new[] { "400000|01|200", "400000|02|1250.36", "600000|02|80", "700000|02|-4" },
                TestData.Rows(db, "select NUMBER || '|' || BKY || '|' || SOLDE as r from ABC_ACFHST order by BKY, NUMBER"));
            // One row per account, with a balance column for each year named after that year.
            // 600000 and 700000 have no 2021 balance, shown here as empty.
            Assert.Equal(new[] { "400000|1250.36|200", "600000|80|", "700000|-4|" },
                TestData.Rows(db, "select NUMBER || '|' || Sol_2022 || '|' || ifnull(Sol_2021, '') as r from ABC_ACFGLB order by NUMBER"));
            // C001 keeps 70 − 20 = 50 and its type 1. C002 gets no row.
            Assert.Equal(new[] { "C001|02|50" }, TestData.Rows(db, "select NUMBER || '|' || BKY || '|' || SOLDE as r from ABC_CSFHST"));
            Assert.Equal(new[] { "C001|1|50" }, TestData.Rows(db, "select NUMBER || '|' || TYPE || '|' || Sol_2022 as r from ABC_CSFGLB"));
            // The two 600000 lines of period 01 give debit 100, credit 40 from the negative
            // amount, and balance 60 over 2 lines. The REOPEN line of 400000 is left out, and the
            // archive's line appears under year 01.
            Assert.Equal(new[] { "01|05|600000|10|0|10|1", "02|01|600000|100|40|60|2", "02|02|400000|25|0|25|1" },
                TestData.Rows(db, "select BKY || '|' || PRD || '|' || NUMBER || '|' || DEBIT || '|' || CREDIT || '|' || SOLDE || '|' || TLines as r from ABC_ACFMTH order by BKY, PRD"));
            // Only the 600000 lines reach P&L, with their third-party code, summed per year and
            // period.
            Assert.Equal(new[] { "01|05|2|C009|600000|10|1", "02|01|2|C001|600000|60|2" },
                TestData.Rows(db, "select BKY || '|' || PRD || '|' || TType || '|' || Third_Code || '|' || Account || '|' || SOLDE || '|' || TLines as r from ABC_PandL order by BKY"));
        }

        [Fact]
        public void WB_Compose_Hst_options_choose_the_years_columns_and_summaries()
        {
            string db = ComposeData();
            string msg = "";
            // With the second and third flags false, P&L still gets its two rows, but ACFMTH is
            // never created.
            Assert.True(wb.WB_Compose_Hst(dir, "ABC", "ABC", 0, ref msg, true, false, false, true), msg);
            Assert.Equal(2, TestData.Rows(db, "select BKY as r from ABC_PandL").Count);
            Assert.Equal(new[] { "0" }, TestData.Rows(db, "select count(*) as r from sqlite_master where name = 'ABC_ACFMTH'"));

            // A fourth argument of 1 leaves only book year 02 in ACFHST.
            Assert.True(wb.WB_Compose_Hst(dir, "ABC", "ABC", 1, ref msg), msg);
            Assert.Equal(new[] { "02" }, TestData.Rows(db, "select distinct BKY as r from ABC_ACFHST"));

            // With the first flag false, the global table gets debit, credit and balance columns
            // for each year, oldest year first.
            Assert.True(wb.WB_Compose_Hst(dir, "ABC", "ABC", 0, ref msg, false), msg);
            Assert.Equal(new[] { "NUMBER,Deb_2021,Cre_2021,Sol_2021,Deb_2022,Cre_2022,Sol_2022" },
                TestData.Rows(db, "select group_concat(name, ',') as r from pragma_table_info('ABC_ACFGLB')"));

            // Three years and no archive: year 1 is missing, so only the run of years 2 and 3 is used, both
            // from the main folder: year 3 from the current-year columns, year 2 from the ones before.
            string gap = Path.Combine(TestData.Company(dir, "DEF", "DEF", 3, new List<string>(TestData.Years(3, 2020)) { "insert into \"<CODE>_ACF\" values ('400000', '3', 10, 0, 4, 1)" }.ToArray()), ADODB.Connection.FolderDatabase);
            // Year 02 takes the first pair, 10 and 0. Year 03 adds both pairs: 10 + 4 and 0 + 1.
            Assert.True(wb.WB_Compose_Hst(dir, "DEF", "DEF", 0, ref msg), msg);
            Assert.Equal(new[] { "400000|02|10|0", "400000|03|14|1" }, TestData.Rows(gap, "select NUMBER || '|' || BKY || '|' || DEBIT || '|' || CREDIT as r from DEF_ACFHST order by BKY"));

            // One year only: the main folder holds it, with no year before.
            string single = Path.Combine(TestData.Company(dir, "GHI", "GHI", 1, new List<string>(TestData.Years(1, 2022)) { "insert into \"<CODE>_ACF\" values ('400000', '3', 10, 0, 0, 0)" }.ToArray()), ADODB.Connection.FolderDatabase);
            // The single year gets balance 10 under book year 01.
            Assert.True(wb.WB_Compose_Hst(dir, "GHI", "GHI", 0, ref msg), msg);
            Assert.Equal(new[] { "400000|01|10" }, TestData.Rows(single, "select NUMBER || '|' || BKY || '|' || SOLDE as r from GHI_ACFHST"));

            // A main folder without the DBK file of its last year gives no unbroken run of years.
            string noDbk = Path.Combine(TestData.Company(dir, "MNO", "MNO", 1, new List<string>(TestData.Years(2, 2021)) { "insert into \"<CODE>_ACF\" values ('400000', '3', 10, 0, 0, 0)" }.ToArray()), ADODB.Connection.FolderDatabase);
            // MNO writes only MNO_DBK_01.dbf but declares two book years, so its last year has no
            // DBK file. The call still succeeds, and ACFHST exists but stays empty.
            Assert.True(wb.WB_Compose_Hst(dir, "MNO", "MNO", 0, ref msg), msg);
            Assert.Equal(new[] { "0" }, TestData.Rows(noDbk, "select count(*) as r from MNO_ACFHST"));

            // Labels with a dot in their last four characters, and an archive without a DBK file, which fills no year.
            string dotted = Path.Combine(TestData.Company(dir, "JKL", "JKL", 2, new List<string>(TestData.Years(2, 2021)) { "update \"<CODE>_Param\" set Value = replace(Value, 'Ex.20', 'FY.') where ID like '%ShortLabel'",
                "insert into \"<CODE>_ACF\" values ('400000', '3', 10, 0, 4, 0)", "insert into \"<CODE>_CSF\" values ('C001', '1', 10, 0, 5, 0)" }.ToArray()), ADODB.Connection.FolderDatabase);
            // JKL-X9 sits beside JKL but has its DBK file deleted, so its 999 figures must not
            // appear in the results below.
            File.Delete(Path.Combine(TestData.Company(dir, "JKL-X9", "JKL-X9", 1, "insert into \"<CODE>_ACF\" values ('400000', '3', 999, 0, 999, 0)"), "JKL-X9_DBK_01.dbf"));
            Assert.True(wb.WB_Compose_Hst(dir, "JKL", "JKL", 0, ref msg), msg);
            // The labels Ex.2021 and Ex.2022 become FY.21 and FY.22, and the columns are named
            // Deb_FY21 and Deb_FY22. FY21 takes the first pair, 10; FY22 takes both, 10 + 4.
            Assert.Equal(new[] { "400000|10|14" }, TestData.Rows(dotted, "select NUMBER || '|' || Deb_FY21 || '|' || Deb_FY22 as r from JKL_ACFGLB"));
            // The third-party table uses the same suffixes. C001's FY22 debit is 5, the second
            // pair alone, unlike account 400000.
            Assert.Equal(new[] { "C001|5" }, TestData.Rows(dotted, "select NUMBER || '|' || Deb_FY22 as r from JKL_CSFGLB"));
        }

        [Fact]
        public void Get_Bky_WB_Infos_reads_book_years_from_the_Param_table()
        {
            List<PeriodCpt_Struc> periods = new List<PeriodCpt_Struc>();
            int bbky = 0;
            string sbky = null, actBky = null, dbkNum = null;
            string company = TestData.Company(dir, "A", "ABC", 2, TestData.Years(2, 2021));
            // The connection string names no file here; the company folder is passed separately,
            // with a trailing slash.
            Assert.True(wb.Get_Bky_WB_Infos("Data Source=INITIAL_CATALOG", company + "/", "", "", "ABC", false, ref periods, ref bbky, ref sbky, ref actBky, ref dbkNum));
            // For book years 2021 and 2022: bbky is 2020, sbky and actBky are the first and last
            // book-year numbers, and dbkNum names the DBK file of the folder.
            Assert.Equal(new object[] { 2020, "01", "02", "ABC_DBK_02" }, new object[] { bbky, sbky, actBky, dbkNum });
            PeriodCpt_Struc year2 = periods[1];
            // The second year runs from 1 January to 31 December 2022 in 12 periods, with GapPrd
            // 1, IsAn true and its short label kept.
            Assert.Equal(new object[] { "02", 2022, new DateTime(2022, 1, 1), new DateTime(2022, 12, 31), 12, 12, 1, true, "Ex.2022" },
                new object[] { year2.BOOKYear_Str, year2.RealYear, year2.Begin, year2.End, year2.Duree, year2.DureePrd, year2.GapPrd, year2.IsAn, year2.ShortLabel });

            // Without BOOKYEAR1.Perdate the first year comes from the label of year count - 1.
            periods.Clear();
            // Three years, no Perdate at all, and only a long label for year 2. The call still
            // returns true, with three entries, bbky 2019 and a first short label of "Year ".
            company = TestData.Company(dir, "B", "ABC", 3, "insert into \"<CODE>_Param\" values ('BOOKYEARCOUNT', '3'), ('BOOKYEAR2.LONGLABEL', 'Year2023')");
            Assert.True(wb.Get_Bky_WB_Infos("Data Source=" + company, "", "", "", "ABC", false, ref periods, ref bbky, ref sbky, ref actBky, ref dbkNum));
            Assert.Equal(2019, bbky);
            Assert.Equal(3, periods.Count);
            Assert.Equal("Year ", periods[0].ShortLabel);

            // The only Perdate contains 01132021, whose month is 13, and the call returns false.
            company = TestData.Company(dir, "C", "ABC", 1, "insert into \"<CODE>_Param\" values ('BOOKYEARCOUNT', '1'), ('BOOKYEAR1.Perdate', '01012021011320213112202131122021')");
            Assert.False(wb.Get_Bky_WB_Infos("Data Source=" + company, "", "", "", "ABC", false, ref periods, ref bbky, ref sbky, ref actBky, ref dbkNum));
        }

        [Fact]
        public void WB_Analyse_Dir_finds_the_free_or_forced_DBK_number()
        {
            // At first only DBK number 03 exists, so the scan picks it.
            foreach (string file in new[] { "ABC_ACF.dbf", "ABC_CSF.dbf", "ABC_DBK_03.dbf" })
            {
                File.WriteAllText(Path.Combine(dir, file), "");
            }
            Arr_Dir_WB_Struc found = new Arr_Dir_WB_Struc();
            string msg = null;
            Assert.True(wb.WB_Analyse_Dir(dir, "ABC", 0, ref found, ref msg));
            Assert.Equal("03", found.DbkNum);

            File.WriteAllText(Path.Combine(dir, "ABC_DBK_02.dbf"), "");
            found = new Arr_Dir_WB_Struc();
            // With 02 also present, a forced "02" is taken; the trailing slash on the folder makes
            // no difference.
            Assert.True(wb.WB_Analyse_Dir(dir + "/", "ABC", 0, ref found, ref msg, "02"));
            Assert.Equal("02", found.DbkNum);
            // No file exists for 05. found is reused from the call above, and DbkNum still reads
            // 02 after this call.
            Assert.True(wb.WB_Analyse_Dir(dir, "ABC", 0, ref found, ref msg, "05"));
            Assert.Equal("02", found.DbkNum);
        }

        [Theory]
        [InlineData(5, "5")]
        [InlineData(10, "A")]
        [InlineData("11", "B")]
        [InlineData(5L, "")]
        public void Bky_Wb_codes_a_year_number_in_one_character(object year, string code)
        {
            // Integers and numeric strings map to one character, digits up to 9 and letters from
            // 10 on. A long value gives an empty string.
            Assert.Equal(code, wb.Bky_Wb(year));
        }

        [Fact]
        public void Yvda_Make_DisconectRecset4_gives_a_disconnected_recordset()
        {
            string db = Path.Combine(dir, "t.sqlite");
            // Four rows, with 2 appearing twice, so the DISTINCT query below changes the count.
            TestData.Sql(db, "create table T (a INT)", "insert into T values (1), (2), (2), (3)");
            string cnc = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + db;
            ADODB.Recordset rs = null;
            string msg = null;
            // The recordset comes back detached from its connection and holds all four rows.
            Assert.True(wb.Yvda_Make_DisconectRecset4(cnc, "select a from T order by a", ref rs, ref msg));
            Assert.Equal(4, rs.RecordCount);
            Assert.Null(rs.ActiveConnection);

            // When there are no rows, the call returns false with No Record, yet still hands back
            // an open recordset.
            Assert.False(wb.Yvda_Make_DisconectRecset4(cnc, "select a from T where a > 5", ref rs, ref msg));
            Assert.Equal("No Record", msg);
            Assert.Equal((int)ADODB.ObjectStateEnum.adStateOpen, rs.State);

            // The last argument caps the rows, here 2 of 4. An upper-case SELECT is handled too.
            Assert.True(wb.Yvda_Make_DisconectRecset4(cnc, "SELECT a FROM T order by a", ref rs, ref msg, 2));
            Assert.Equal(2, rs.RecordCount);
            // DISTINCT, descending order and a cap of 1 leave only the highest value, 3, which is
            // read through the upper-case field name A.
            Assert.True(wb.Yvda_Make_DisconectRecset4(cnc, "select DISTINCT a from T order by a desc", ref rs, ref msg, 1));
            Assert.Equal(1, rs.RecordCount);
            Assert.Equal(3, rs.Fields["A"].Value);

            // A SQL error returns false and puts the database's own message in msg.
            Assert.False(wb.Yvda_Make_DisconectRecset4(cnc, "select b from T", ref rs, ref msg));
            Assert.Contains("no such column", msg);
        }

        [Fact]
        public void SLBKY_Make_DBF_reports_a_missing_year_count_and_builds_nothing()
        {
            string company = TestData.Company(dir, "ABC", "ABC", 1);
            string msg = "";
            // With no BOOKYEARCOUNT in Param, the call returns false with a non-empty message and
            // creates no ABC_SLBKY table.
            Assert.False(wb.SLBKY_Make_DBF(company, "ABC", false, ref msg));
            Assert.NotEqual("", msg);
            Assert.Equal(new[] { "0" }, TestData.Rows(Path.Combine(company, ADODB.Connection.FolderDatabase), "select count(*) as r from sqlite_master where name = 'ABC_SLBKY'"));
        }

        [Fact]
        public void YVDA_Checksum_multiplies_then_divides_the_letter_codes()
        {
            // Fixed outputs for small inputs. Any change to this result also changes the tokens
            // that GestLogin returns and CheckUser compares.
            Assert.Equal(10, TheGlobal.YVDA_Checksum("a", "b", "c"));
            Assert.Equal(23, TheGlobal.YVDA_Checksum("Q", "Q", "Q"));
            Assert.Equal(3913338, TheGlobal.YVDA_Checksum("ZZZZZZZZA", "", ""));
        }

        [Theory]
        [InlineData(null, null, 0, "X12A", "Last caract is not a number.", false)]
        [InlineData("Grp='A'", null, 0, "M0100", "", true)]
        [InlineData("Grp='A'", "M", 0, "M0100", "", true)]
        [InlineData("Grp='D'", null, 0, "124", "", true)]
        [InlineData("Grp='Z'", null, 3, "001", "", true)]
        [InlineData("Grp='Z'", "X", 3, "X001", "", true)]
        [InlineData("Grp='C'", "X", 0, "", "String après préfix non numérique", false)]
        public void GetNextCounterValue_increments_the_highest_code(string filter, string prefix, int padding, string next, string message, bool result)
        {
            // Members holds codes with and without a prefix, plus one ending in a letter. Each
            // case selects rows by Grp.
            string db = Path.Combine(dir, "counters.sqlite");
            TestData.Sql(db, "create table Members (Code Char(20), Grp Char(5))",
                "insert into Members values ('M0041', 'A'), ('M0099', 'A'), ('123', 'D'), ('X12A', 'C')");
            string value = "", msg = "";
            // On success, value is the highest code plus one, padded and prefixed. Grp A has M0041
            // and M0099, giving M0100 with or without prefix M. Grp D has 123, giving 124. Grp Z
            // has no rows, so padding 3 gives 001, or X001 with prefix X. Without a filter the
            // call fails on X12A, and prefix X leaves 12A, which also fails.
            Assert.Equal(result, new TheGlobal().GetNextCounterValue("Data Source=" + db, "Members", "Code", ref value, ref msg, padding, filter, prefix));
            Assert.Equal(result ? next : "", value);
            Assert.Equal(message, msg);
        }

        [Fact]
        public void Reflection_helpers_read_and_write_properties_and_bitness()
        {
            PeriodCpt_Struc period = new PeriodCpt_Struc();
            // SetProperty and GetProperty reach the ShortLabel property by its name.
            TheGlobal.SetProperty(period, "ShortLabel", "Ex.2021");
            Assert.Equal("Ex.2021", TheGlobal.GetProperty(period, "ShortLabel"));
            // The expected bitness follows the pointer size of the running process.
            Assert.Equal(IntPtr.Size == 8 ? EAppBitCompilation._64_bits : EAppBitCompilation._32_bits, TheGlobal.GetAppBitsCompilation());
        }

        [Fact]
        public void Registre_writes_a_value_of_the_default_kind_and_reads_it_back()
        {
            const string key = @"Software\NorlaRexTests";
            string msg = null;
            dynamic read = null;
            try
            {
                // The value is written with no kind given, so the default kind applies, and it
                // reads back as the same string.
                Assert.True(Registre.SetRegValue(Registry.CurrentUser, key, "PathManager", "/opt/manager", ref msg), msg);
                Assert.True(Registre.GetRegValue(Registry.CurrentUser, key, "PathManager", ref read, ref msg));
                Assert.Equal("/opt/manager", (string)read);
                // A subkey that does not exist makes GetRegValue return false.
                Assert.False(Registre.GetRegValue(Registry.CurrentUser, key + @"\Missing", "PathManager", ref read, ref msg));
            }
            finally
            {
                // Removes the whole test key; the false argument means no error is raised when the
                // key was never created.
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }
    }
}
