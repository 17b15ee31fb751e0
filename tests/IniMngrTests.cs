/*
 * Tests that read INI files with IniReader, resolve settings and <[name]> placeholders through
 * IniDataAccess, load MIS_Constant rows through MISConstants, and load the Eview stub with the
 * path of the GREEN_WEB.INI file. Before each test the constructor writes GREEN_WEB.INI,
 * GREENCONFIG.INI and a new MIS.DB, then clears GreenConfig and CNCSmartWB. The assertions expect
 * those two settings to be read again from the new files.
 */
using System;
using System.IO;
using NorlaRex.Utilities.IniMngr;
using NorlaRex.Utilities.InterfaceDef;
using NorlaRex.Utilities.Utils;
using Xunit;

namespace NorlaRex.Tests
{
    /// <summary>
    /// NorlaRex.Utilities.IniMngr, and what reads the GreenWebIni setting. IniDataAccess and
    /// MISConstants are singletons: each test sets what it needs. The setting is GREEN_WEB.INI in the
    /// working folder; the SMART_WINBOOKS database is MIS.DB there, a name that survives the
    /// uppercasing of the connection string.
    /// </summary>
    public class IniMngrTests
    {
        /// <summary>
        /// Only reader.ini goes into work; the other files are written by relative name into the
        /// working folder.
        /// </summary>
        private readonly string work = TestData.UseWorkDir();
        private readonly IniDataAccess ini = IniDataAccess.Instance;

        public IniMngrTests()
        {
            File.WriteAllText("GREEN_WEB.INI", "[MAINGREENWAY]\nconfigini=GREENCONFIG.INI\n");
            // The <[DB]> placeholder appears in two sections, SMART_WINBOOKS and CNCTEST, so the
            // tests can check that [MAPPINGS] applies to values outside its own section.
            File.WriteAllText("GREENCONFIG.INI", "[SMART_WINBOOKS]\nConnectString=Provider=Microsoft.ACE.OLEDB.12.0;Data Source=<[DB]>\nLicencedTo=Fidu SA\n" +
                "[MAPPINGS]\n<[DB]>=MIS.DB\n[CNCTEST]\nDsn=dsn <[DB]>\n");
            File.Delete("MIS.DB");
            // The dossier column holds '' for default rows; D1 overrides Rate with 6 and is the
            // only dossier that has Unit.
            TestData.Sql("MIS.DB", TestData.Schema("MIS_Constant.sql"),
                "insert into MIS_Constant values (1, '', 'Rate', '21', ''), (2, 'D1', 'Rate', '6', ''), (3, 'D1', 'Unit', 'EUR', '')");
            ini.GreenConfig = null;
            ini.CNCSmartWB = null;
        }

        [Fact]
        public void IniReader_reads_sections_keys_and_quotes()
        {
            string file = Path.Combine(work, "reader.ini");
            // Half has an unclosed quote, Key appears twice, and [Other] appears twice. The
            // asserts expect the opening quote dropped, the last Key kept, and the second [Other]
            // to replace the first whole, listed once.
            File.WriteAllText(file, "[Main]\nName=\"Quoted\"\nHalf=\"open\nKey=first\nKey=second\n[Other]\nA=1\n[Other]\nB=2\n");
            IniReader reader = new IniReader(file, false);
            Assert.Equal(new[] { "Main", "Other" }, reader.GetSectionList());
            Assert.Equal("Quoted", reader.GetValue("Main", "Name"));
            Assert.Equal("open", reader.GetValue("Main", "Half"));
            Assert.Equal("second", reader.GetValue("Main", "Key"));
            Assert.Equal(new[] { "B" }, reader.GetKeyList("Other"));
            // A missing key or section gives the text NOVALUE, whereas GetKeyList on a missing
            // section throws.
            Assert.Equal("NOVALUE", reader.GetValue("Main", "None"));
            Assert.Equal("NOVALUE", reader.GetValue("None", "Name"));
            Assert.Contains("section : None", Assert.ThrowsAny<Exception>(() => reader.GetKeyList("None")).Message);

            reader.RefreshData(file);
            // Read through RefreshData, the value keeps its quotes.
            Assert.Equal("\"Quoted\"", reader.GetValue("Main", "Name"));
            Assert.Throws<IniDataException>(() => new IniReader().GetValue("Main", "Name"));
        }

        [Fact]
        public void IniDataAccess_bootstraps_from_GreenWebIni_and_applies_mappings()
        {
            Assert.Equal("GREENCONFIG.INI", ini.GreenConfig);
            // ConnectString comes back uppercased, with <[DB]> replaced by its mapping.
            Assert.Equal("PROVIDER=MICROSOFT.ACE.OLEDB.12.0;DATA SOURCE=MIS.DB", ini.CNCSmartWB);

            string value;
            Assert.True(ini.GetValue("GREENCONFIG", "SMART_WINBOOKS", "LicencedTo", out value));
            Assert.Equal("Fidu SA", value);
            Assert.True(ini.GetValue("GREENCONFIG", "CNCTEST", "Dsn", out value));
            // Mapped values are uppercased; LicencedTo, with no placeholder, keeps its case.
            Assert.Equal("DSN MIS.DB", value);
            Assert.True(ini.GetValuesToString("GREENCONFIG", "MAPPINGS", out value));
            // The pair ends with '_', and the mapping key itself is not replaced.
            Assert.Equal("<[DB]>=MIS.DB_", value);
            Assert.False(ini.GetValue("NOFILE", "S", "K", out value));
            // A failed lookup returns false and puts the error text in the out value.
            Assert.Equal("The file key NOFILE is not in dictionary", value);

            // Without a file key, placeholders come from every loaded file, here configini from
            // GREEN_WEB.INI; with GREENCONFIG, only that file's keys count.
            Assert.Equal("to Fidu SA from GREENCONFIG.INI", ini.ReplaceString("to <[LicencedTo]> from <[configini]>"));
            Assert.Equal("to Fidu SA from <[configini]>", ini.ReplaceString("to <[LicencedTo]> from <[configini]>", "GREENCONFIG"));
            // The placeholder matches without regard to case.
            Assert.Equal("DATA SOURCE=MIS.DB", ini.ReplaceMapping("data source=<[db]>"));
        }

        [Fact]
        public void MISConstants_loads_constants_by_dossier_and_IniReader_substitutes_them()
        {
            MISConstants constants = MISConstants.Inst;
            Assert.True(constants.Init(ini.CNCSmartWB));
            Assert.Equal("21", constants.GetValue("Rate"));
            Assert.Equal("6", constants.GetValue("Rate", "D1"));
            // A lookup with no dossier reads only the default rows, so Unit, held by D1 alone, is
            // not found; ReplaceConstant leaves unknown placeholders as they are.
            Assert.Equal("key not found", constants.GetValue("Unit"));
            Assert.Equal("6 EUR <[Other]>", constants.ReplaceConstant("<[Rate]> <[Unit]> <[Other]>", "D1"));

            File.WriteAllText("CONSTS.INI", "[Vat]\nRate=<[Rate]>\n");
            // The constants must be loaded before RefreshData, which replaces <[Rate]> with the
            // default dossier's 21.
            ini.RefreshData("CONSTS", "CONSTS.INI");
            string value;
            Assert.True(ini.GetValue("CONSTS", "Vat", "Rate", out value));
            Assert.Equal("21", value);

            TestData.Sql("MIS.DB", "drop table MIS_Constant");
            // Without the table Init fails, and the constants loaded before are gone.
            Assert.False(constants.Init(ini.CNCSmartWB));
            Assert.Equal("key not found", constants.GetValue("Rate"));
            Assert.Equal("<[Rate]> kept", constants.ReplaceConstant("<[Rate]> kept"));
        }

        [Fact]
        public void GetEviewMakerVersion_loads_the_dll_with_the_GreenWebIni_file()
        {
            // The expected value is the version of TheGlobal's assembly, so the test relies on the
            // stub having the same version.
            Assert.Equal(typeof(TheGlobal).Assembly.GetName().Version.ToString(), TheGlobal.GetEviewMakerVersion());
            File.Delete("GREEN_WEB.INI");
            // The stub loads only when the INI file it is given exists.
            Assert.StartsWith("DLLNotLoaded ", TheGlobal.GetEviewMakerVersion());
        }
    }
}
