/*
 * Runs the ODBC_SNP methods on real files: each test writes INI files, SQLite databases or scripts
 * into its own temp folder, calls one group of methods with ref arguments the way the COM host
 * does, and checks the returned bool and the text left in the message argument. Licence and
 * validation requests go to a LicenceServerProcess on a loopback port, and each call made to it
 * here ends in a refusal. Some tests point registry values under the current user at that server
 * or at a script, and remove them in finally blocks. Parallel runs are turned off because of that
 * shared state.
 */
using System;
using System.IO;
using Microsoft.Win32;
using NorlaRex.Utilities.Utils;
using ODBC_SNP_Prj;
using Xunit;

namespace NorlaRex.Tests
{
    /// <summary>
    /// ODBC_SNP's methods, called on an instance as the COM host calls them.
    /// </summary>
    public class OdbcSnpTests
    {
        /// <summary>
        /// The exact text Get_Activation_Code and Check_Still_Valide are expected to leave in their
        /// message argument after the local licence server refuses. Its first word, Erreur, is also
        /// what snp.Activation holds afterwards.
        /// </summary>
        private const string Refusal = "Erreur : REFUSED: this licence server grants no key";
        /// <summary>
        /// xUnit creates a new instance of the test class for each test, so every test gets its own
        /// ODBC_SNP and its own temp folder. Nothing carries over between tests through these
        /// fields.
        /// </summary>
        private readonly ODBC_SNP snp = new ODBC_SNP();
        private readonly string dir = TestData.NewDir();

        /// <summary>
        /// Writes the text into the test folder under name and returns the full path, which the INI
        /// readers take as their first argument.
        /// </summary>
        private string Ini(string name, string text)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// A controller database with a manager (jdoe) and a user without the right (asmith).
        /// </summary>
        private string Controller()
        {
            // The file keeps the .mdb name, but TestData.Sql creates it as a SQLite file and loads
            // Controller.sql before the two users. jdoe is level 3 and admin, with TabPlus, TabPro
            // and TabFlash set and TabLogi clear. asmith is not admin and has the opposite Tab
            // flags. Both have Snapi_User = 1.
            string mdb = Path.Combine(dir, "controller.mdb");
            TestData.Sql(mdb, TestData.Schema("Controller.sql"),
                "insert into Users (Userlogin, Password, Name, FName, Level, Snapi_User, IsAdmin, TabPlus, TabPro, TabLogi, TabFlash) values " +
                "('jdoe', 'pw1', 'Doe', 'John', 3, 1, 1, 1, 1, 0, 1), ('asmith', 'pw9', 'Smith', 'Ann', 1, 1, 0, 0, 0, 1, 0)");
            return mdb;
        }

        /// <summary>
        /// Builds the token GestLogin is expected to return: the checksum of login, password and
        /// the fixed text FLASH, as a decimal string. CheckUser and Check_User_Tab take that
        /// string, and Token(login, "bad") gives the token of a wrong password.
        /// </summary>
        private static string Token(string login, string password)
        {
            return TheGlobal.YVDA_Checksum(login, password, "FLASH").ToString();
        }

        [Fact]
        public void Get_SnapShot_Serial_joins_licence_and_date()
        {
            string serial = null, msg = null;
            // The licence holder and the limit date come back joined by "||", so "Fidu SA" and
            // "31/12/2030" give "Fidu SA||31/12/2030".
            Assert.True(snp.Get_SnapShot_Serial(Ini("Green.ini", "[SMART_WINBOOKS]\nLicencedTo=Fidu SA\nLimitDate=31/12/2030\n"), ref serial, ref msg));
            Assert.Equal("Fidu SA||31/12/2030", serial);

            // A LimitDate key that is present but empty fails with EMPTYSERIAL. A missing key,
            // checked next, succeeds and puts NOVALUE in its place, so the two cases are told
            // apart.
            Assert.False(snp.Get_SnapShot_Serial(Ini("Empty.ini", "[SMART_WINBOOKS]\nLicencedTo=Fidu SA\nLimitDate=\n"), ref serial, ref msg));
            Assert.Equal("EMPTYSERIAL", msg);

            Assert.True(snp.Get_SnapShot_Serial(Ini("NoDate.ini", "[SMART_WINBOOKS]\nLicencedTo=Fidu SA\n"), ref serial, ref msg));
            Assert.Equal("Fidu SA||NOVALUE", serial);
        }

        [Fact]
        public void Get_Winbooks_Serial_reads_install_serial()
        {
            string serial = null, msg = null;
            // Only the Serial value of the [Install] section is returned, unchanged.
            Assert.True(snp.Get_Winbooks_Serial(Ini("wb.ini", "[Install]\nSerial=WB-123\n"), ref serial, ref msg));
            Assert.Equal("WB-123", serial);
        }

        [Fact]
        public void Get_Activation_Code_checks_its_inputs_and_is_refused_by_the_server()
        {
            string msg = "";
            // Every input is bad here: both INI paths name a file that was never written, the mail
            // is malformed, and reseller and company are left out. All five messages come back in
            // this fixed order, joined by newlines with none at the end.
            Assert.False(snp.Get_Activation_Code("http://127.0.0.1/act", 80, Path.Combine(dir, "none.ini"), Path.Combine(dir, "none.ini"), "not-a-mail", false, ref msg));
            Assert.Equal("Adresse Mail non valide\nSociété non spécifiée\nRevendeur WinBooks non spécifié\nDirectory WinBooks non valide\nDirectory SnapShot non valide", msg);

            // This INI has both a serial and a version, and the mail, reseller and company below
            // are valid, so the request gets as far as the licence server.
            string wbIni = Ini("wb.ini", "[Install]\nSerial=WB-123\nVersion=7\n");
            using (LicenceServerProcess server = new LicenceServerProcess())
            {
                msg = "";
                // The SnapShot directory is given as "" yet adds no message: the whole text is the
                // server refusal. The word before the colon is also stored in Activation.
                Assert.False(snp.Get_Activation_Code("http://127.0.0.1/act", server.Port, wbIni, "", "a@b.be", true, ref msg, null, "Reseller", null, "Company"));
                Assert.Equal(Refusal, msg);
                Assert.Equal("Erreur", snp.Activation);

                msg = "";
                // The same request with the flag false and an extra last argument, PAY-1, is
                // refused the same way.
                Assert.False(snp.Get_Activation_Code("http://127.0.0.1/act", server.Port, wbIni, "", "a@b.be", false, ref msg, null, "Reseller", null, "Company", null, "PAY-1"));
                Assert.Equal(Refusal, msg);
            }
        }

        [Fact]
        public void Get_Computer_Serial_reads_the_disk_serial()
        {
            string serial = null, msg = null;
            // The outcome depends on the machine: the serial is either non-empty, or it is empty
            // and the message is NoSerial. The call returns true in both cases.
            Assert.True(snp.Get_Computer_Serial(ref serial, ref msg));
            Assert.True(serial != "" || msg == "NoSerial");
        }

        [Fact]
        public void Licenced_jobs_are_refused_without_an_activation_key()
        {
            string msg = null, list = null;
            // A new ODBC_SNP holds no activation key, so every licensed call is expected to fail
            // with the same message. This holds even though controller.mdb was never created.
            Assert.False(snp.GetRecSetSql("select 1", "", ref msg, dir));
            Assert.Equal("Activation key missing", msg);
            // msg is reset before each call, so each assert sees only the message of its own call.
            msg = null;
            Assert.False(snp.GetRecSetSqlPro("select 1", "", dir, "", "", "", "", "", ref msg));
            Assert.Equal("Activation key missing", msg);
            msg = null;
            Assert.False(snp.Get_Extra_Sql(Path.Combine(dir, "controller.mdb"), "GETLIST", "", ref list, ref msg));
            Assert.Equal("Activation key missing", msg);
            msg = null;
            Assert.False(snp.Make_WB_History(dir, "ABC", "ABC", 0, ref msg));
            Assert.Equal("Activation key missing", msg);
        }

        [Fact]
        public void Check_Valid_Activation_rejects_short_outdated_and_wrong_codes()
        {
            bool ok = false;
            string msg = null;
            // The three codes reach three exits in turn. D12 is too short, 12340001 is turned away
            // for its date, and 12342000 is neither too short nor outdated, yet is still invalid
            // for S and L. ok stays false throughout.
            Assert.False(snp.Check_Valid_Activation("S", "L", "D12", "", ref ok, ref msg));
            Assert.Equal("Invalid Activation Code", msg);
            Assert.False(snp.Check_Valid_Activation("S", "L", "12340001", "", ref ok, ref msg));
            Assert.Equal("Activation out Off Date", msg);
            Assert.False(snp.Check_Valid_Activation("S", "L", "12342000", "", ref ok, ref msg));
            Assert.Equal("Invalid Activation Code", msg);
            Assert.False(ok);
        }

        [Fact]
        public void Check_Valid_SerialPro_rejects_short_outdated_and_wrong_codes()
        {
            string msg = null;
            // The same pattern for Serial Pro: D1 is too short, 10001 is out of date, and 12342000
            // is invalid.
            Assert.False(snp.Check_Valid_SerialPro("WB", "", "C", "R", "D1", ref msg));
            Assert.Equal("Invalid Serial Pro Code", msg);
            Assert.False(snp.Check_Valid_SerialPro("WB", "", "C", "R", "10001", ref msg));
            Assert.Equal("Activation out Off Date", msg);
            Assert.False(snp.Check_Valid_SerialPro("WB", "", "C", "R", "12342000", ref msg));
            Assert.Equal("Invalid Serial Pro Code", msg);

            // The snapshot serial is holder||date||checksum, with the checksum taken over the
            // section name, the holder and the date. With this 01/01/2020 snapshot, the code that
            // was just reported as plainly invalid now reports the outdated snapshot instead.
            string snapshot = string.Format("Fidu SA||01/01/2020||{0}", TheGlobal.YVDA_Checksum("SMART_WINBOOKS", "Fidu SA", "01/01/2020"));
            Assert.False(snp.Check_Valid_SerialPro("WB", snapshot, "C", "R", "12342000", ref msg));
            Assert.Equal("SerialPro Out of Date SnapShot", msg);
        }

        [Fact]
        public void Get_Limit_Validitity_gives_the_date_of_the_last_four_hex_digits()
        {
            int days = 0;
            // The returned string parses to 10 December 2010. days is expected to be today minus
            // that date moved forward by 100 days.
            Assert.Equal(new DateTime(2010, 12, 10), DateTime.Parse(snp.Get_Limit_Validitity("ABCD0064", ref days)));
            Assert.Equal((DateTime.Today - new DateTime(2010, 12, 10).AddDays(100)).Days, days);
            // Codes ending in 0000 or in 0BB9 give the text Invalid instead of a date.
            Assert.Equal("Invalid", snp.Get_Limit_Validitity("AB0000", ref days));
            Assert.Equal("Invalid", snp.Get_Limit_Validitity("AB0BB9", ref days));
        }

        [Fact]
        public void Check_Still_Valide_passes_demo_and_asks_the_validation_server()
        {
            bool refresh = false, useApp = false, usePro = false;
            string newValidation = null, msg = null;
            // A code starting with D, together with the validation text DEMO, succeeds and sets
            // both the app and the pro flags.
            Assert.True(snp.Check_Still_Valide("D123", "DEMO", ref newValidation, ref refresh, ref useApp, ref usePro, ref msg));
            Assert.True(useApp && usePro);

            // A code and a validation text that fit neither form fail with Invalid Validation
            // Code.
            Assert.False(snp.Check_Still_Valide("123", "abc", ref newValidation, ref refresh, ref useApp, ref usePro, ref msg));
            Assert.Equal("Invalid Validation Code", msg);

            using (LicenceServerProcess server = new LicenceServerProcess())
            using (RegistryKey global = Registry.CurrentUser.CreateSubKey(@"Software\Rensaren\Global"))
            {
                // These two values send Check_Still_Valide to the local licence server. The port
                // is stored as a string.
                global.SetValue("ValidUrl", "http://127.0.0.1/valid");
                global.SetValue("ValidPort", server.Port.ToString());
                try
                {
                    // useApp was set true by the DEMO call above, so it is cleared first; the
                    // assert below then shows that a refused call leaves it false.
                    useApp = false;
                    Assert.False(snp.Check_Still_Valide("A123", "S+99992000", ref newValidation, ref refresh, ref useApp, ref usePro, ref msg));
                    Assert.Equal(Refusal, msg);
                    Assert.False(useApp);
                }
                finally
                {
                    // Only the two values are removed; the Global key itself stays.
                    global.DeleteValue("ValidUrl");
                    global.DeleteValue("ValidPort");
                }
            }
        }

        [Fact]
        public void Get_WinBooks_Params_lists_analytic_zones_titles_and_years()
        {
            // The Param rows declare two general zones, ZONANA1 titled Projet and ZONGEN2 titled
            // Region, and one third-party zone, ZON3 titled Projet. Because dbk is 2, Company also
            // writes ABC_DBK_02.dbf.
            TestData.Company(dir, "ABC", "ABC", 2, "insert into \"<CODE>_Param\" values ('BOOKYEARCOUNT', '2'), ('SigGlParamZoneCount', '2'), " +
                "('SigGlParamZone1.Params', 'FIELD=ZONANA1,TIT1=Projet'), ('SigGlParamZone2.Params', 'FIELD=ZONGEN2,TIT1=Region'), " +
                "('SigCsParamZoneCount', '1'), ('SigCsParamZone1.Params', 'FIELD=ZON3,TIT1=Projet')");
            string ana = "", csf = "", acf = "", groups = "", titles = "", dbk = "", msg = "";
            Assert.True(snp.Get_WinBooks_Params(Path.Combine(dir, "ABC"), "ABC", ref ana, ref csf, ref acf, ref groups, ref titles, ref dbk, ref msg), msg);
            // Each zone becomes a select fragment with a leading comma. ZONANA1 goes under the Ant
            // alias, ZONGEN2 under acf, and ZON3 under csf with (Tiers) added to its title. The
            // field names come back as Zonana1, ZonGen2 and Zon3.
            Assert.Equal(",Ant.Zonana1 as [Projet]", ana);
            Assert.Equal(",csf.Zon3 as [Projet(Tiers)]", csf);
            Assert.Equal(",acf.ZonGen2 as [Region]", acf);
            // groups lists the same columns without titles, joined by "|". titles holds only
            // "Projet|". dbk is the number of the DBK file found in the folder.
            Assert.Equal(",Ant.Zonana1|,acf.ZonGen2|,csf.Zon3", groups);
            Assert.Equal("Projet|", titles);
            Assert.Equal("02", dbk);
        }

        [Fact]
        public void Gest_Hst_Dossiers_saves_then_loads_the_recent_folders()
        {
            string msg = null;
            // Only rows and columns 1 and 2 are filled, and index 0 stays null. The loaded array
            // must equal the saved one cell for cell, nulls included.
            string[,] saved = new string[3, 3];
            saved[1, 1] = "ABC";
            saved[1, 2] = "/data/abc";
            saved[2, 1] = "DEF";
            saved[2, 2] = "/data/def";
            string[,] loaded = null;
            Assert.True(snp.Gest_Hst_Dossiers(dir, "SAVE", ref saved, ref msg));
            Assert.True(snp.Gest_Hst_Dossiers(dir, "LOAD", ref loaded, ref msg));
            Assert.Equal(saved, loaded);

            loaded = null;
            // The Logi variant writes its own file, so both lists end up side by side in dir.
            Assert.True(snp.Gest_Hst_Dossiers_Logi(dir, "SAVE", ref saved, ref msg));
            Assert.True(snp.Gest_Hst_Dossiers_Logi(dir, "LOAD", ref loaded, ref msg));
            Assert.Equal(saved, loaded);
            Assert.True(File.Exists(Path.Combine(dir, "Snapi_Dos_Hst.txt")) && File.Exists(Path.Combine(dir, "Snapi_Dos_Hst_Logi.txt")));
        }

        [Fact]
        public void Make_WB_Slbky_builds_book_years_and_periods()
        {
            // Two book years, 2021 and 2022, of 12 periods each, plus an ABC_DBK_02.dbf file.
            string company = TestData.Company(dir, "ABC", "ABC", 2, TestData.Years(2, 2021));
            string msg = "";
            Assert.True(snp.Make_WB_Slbky(company, "ABC", ref msg));
            Assert.Equal("", msg);
            string db = Path.Combine(company, ADODB.Connection.FolderDatabase);
            // Each SLBKY row holds the book-year number, the period count, a label made of the
            // two-digit year number and the short label, then the begin and end years.
            Assert.Equal(new[] { "1|12|01-Ex.2021|2021|2021", "2|12|02-Ex.2022|2022|2022" },
                TestData.Rows(db, "select Bookyear || '|' || Periods || '|' || Year_Cpt || '|' || Year_Begin || '|' || Year_End as r from ABC_SLBKY order by Bookyear"));
            // Two years give 26 periods: 13 each, period 00 plus 12 months.
            Assert.Equal(26, TestData.Rows(db, "select Snp_Period as r from ABC_SLPRD").Count);
            // Period 00 shares real month 1 with period 01 and is labelled 2021-00. Period 12 is
            // month 12.
            Assert.Equal(new[] { "00|1|2021-00", "01|1|2021-01", "12|12|2021-12" },
                TestData.Rows(db, "select Periods || '|' || RealMonth || '|' || Snp_Period as r from ABC_SLPRD where Bookyear = '1' and Periods in ('00', '01', '12') order by Periods"));
        }

        [Fact]
        public void GestLogin_logs_in_refuses_a_wrong_password_and_changes_it()
        {
            string mdb = Controller();
            string user = null, token = null, name = null, msg = null;
            // A successful login returns the login, the same token Token builds, and the name as
            // Name followed by FName.
            Assert.True(snp.GestLogin(mdb, "jdoe", "pw1", "", ref user, ref token, ref name, ref msg));
            Assert.Equal(new[] { "jdoe", Token("jdoe", "pw1"), "Doe John" }, new[] { user, token, name });

            // A wrong password and an unknown login give different messages. A controller file
            // that does not exist gives Invalid Controller.
            Assert.False(snp.GestLogin(mdb, "jdoe", "bad", "", ref user, ref token, ref name, ref msg));
            Assert.Equal("Invalid Login, try again!", msg);
            Assert.False(snp.GestLogin(mdb, "nobody", "pw1", "", ref user, ref token, ref name, ref msg));
            Assert.Equal("Invalid Login", msg);
            Assert.False(snp.GestLogin(Path.Combine(dir, "none.mdb"), "jdoe", "pw1", "", ref user, ref token, ref name, ref msg));
            Assert.Equal("Invalid Controller", msg);

            // A non-empty fourth argument changes the password after the old one is accepted. The
            // returned token is already built on pw2, and from then on only pw2 logs in.
            Assert.True(snp.GestLogin(mdb, "jdoe", "pw1", "pw2", ref user, ref token, ref name, ref msg));
            Assert.Equal(Token("jdoe", "pw2"), token);
            Assert.False(snp.GestLogin(mdb, "jdoe", "pw1", "", ref user, ref token, ref name, ref msg));
            Assert.True(snp.GestLogin(mdb, "jdoe", "pw2", "", ref user, ref token, ref name, ref msg));
        }

        [Fact]
        public void CheckUser_tests_the_token_and_the_manager_right()
        {
            string mdb = Controller();
            string name = null, msg = null;
            bool admin = false;
            // The token is checked against the stored password: one built from bad fails, and the
            // message starts with the relog text.
            Assert.True(snp.CheckUser(mdb, "jdoe", Token("jdoe", "pw1"), ref name, ref admin, ref msg));
            Assert.Equal("Doe John", name);
            Assert.False(snp.CheckUser(mdb, "jdoe", Token("jdoe", "bad"), ref name, ref admin, ref msg));
            Assert.StartsWith("Please Relog !! ", msg);

            // With the last argument true, the manager right is also required. jdoe has it, so
            // admin is set. asmith has a valid token but no right, so the call fails and admin
            // stays false.
            Assert.True(snp.CheckUser(mdb, "jdoe", Token("jdoe", "pw1"), ref name, ref admin, ref msg, true));
            Assert.True(admin);
            admin = false;
            Assert.False(snp.CheckUser(mdb, "asmith", Token("asmith", "pw9"), ref name, ref admin, ref msg, true));
            Assert.False(admin);
            // With a missing controller, the token plays no part in the result.
            Assert.False(snp.CheckUser(Path.Combine(dir, "none.mdb"), "jdoe", "", ref name, ref admin, ref msg));
            Assert.Equal("Invalid Controller", msg);
        }

        [Fact]
        public void Check_User_Tab_gives_the_rights_of_a_user()
        {
            string mdb = Controller();
            // logi starts true so the assert below can show that the call clears it for jdoe.
            bool plus = false, pro = false, logi = true, flash = false;
            string msg = null;
            // The four flags follow jdoe's TabPlus, TabPro, TabLogi and TabFlash columns.
            Assert.True(snp.Check_User_Tab(mdb, "jdoe", Token("jdoe", "pw1"), ref plus, ref pro, ref logi, ref flash, ref msg));
            Assert.Equal(new[] { true, true, false, true }, new[] { plus, pro, logi, flash });

            // A wrong token fails and resets all four flags to false, logi included.
            Assert.False(snp.Check_User_Tab(mdb, "jdoe", Token("jdoe", "bad"), ref plus, ref pro, ref logi, ref flash, ref msg));
            Assert.Equal("Invalid Login or Password", msg);
            Assert.Equal(new[] { false, false, false, false }, new[] { plus, pro, logi, flash });

            // Once Snapi_User is cleared for every user, an empty token is accepted and all four
            // rights come back true, whatever the Tab columns hold.
            TestData.Sql(mdb, "update Users set Snapi_User = 0");
            Assert.True(snp.Check_User_Tab(mdb, "jdoe", "", ref plus, ref pro, ref logi, ref flash, ref msg));
            Assert.Equal(new[] { true, true, true, true }, new[] { plus, pro, logi, flash });
        }

        [Fact]
        public void Manager_launchers_start_the_remembered_manager()
        {
            string script = TestData.Script(dir);
            string msg = "";
            const string key = @"Software\Rensaren\DirectWinbooks";
            try
            {
                // PathManager under DirectWinbooks is pointed at the test script, which writes its
                // arguments to the marker file beside it.
                Assert.True(Registre.SetRegValue(Registry.CurrentUser, key, "PathManager", script, ref msg));
                // CODE7 reaches the script as its argument list. The two launchers below, given
                // only empty strings, leave an empty marker, and none of the calls rewrites
                // PathManager.
                Assert.True(snp.Manager_Authentify("", "CODE7", ref msg));
                Assert.Equal("CODE7", TestData.Marker(dir));
                Assert.True(snp.Snapi_Manager("", "", "", "", "", "", "", ref msg));
                Assert.Equal("", TestData.Marker(dir));
                Assert.True(snp.Snapi_Generation_Launcher("", "", "", "", "", "", "", ref msg));
                Assert.Equal("", TestData.Marker(dir));
                Assert.Equal(script, Registry.CurrentUser.OpenSubKey(key).GetValue("PathManager"));
            }
            finally
            {
                // Only PathManager is removed, and the key is deleted only when nothing else is
                // left in it, so values already on the machine survive the test.
                bool empty;
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(key, true))
                {
                    rk.DeleteValue("PathManager", false);
                    empty = rk.ValueCount == 0 && rk.SubKeyCount == 0;
                }
                if (empty)
                {
                    Registry.CurrentUser.DeleteSubKey(key);
                }
            }
        }

        [Fact]
        public void MyShellExecute_starts_a_program()
        {
            int handle = 0;
            string msg = null;
            // The script path is passed as the file to start. A non-zero handle and an empty
            // marker show it ran with no arguments.
            Assert.True(snp.MyShellExecute(ref handle, "", TestData.Script(dir), 0, ref msg));
            Assert.NotEqual(0, handle);
            Assert.Equal("", TestData.Marker(dir));
        }
    }
}
