/*
 * Wraps license-gated data access for COM callers. Activation, pro-activation and validation codes
 * share one layout: a decimal value from EVNELIN_Checksum, then four hex digits counting days from
 * a fixed base date, with an optional leading flag character. Get_Activation_Code gathers the disk
 * serial, INI values and caller fields into a "||"-joined, Base64 query string, then either calls
 * an activation URL or opens it in the browser, storing the three returned codes in fields read
 * through properties. GetRecSetSql and GetRecSetSqlPro check a registry activation code, open a
 * client-side read-only recordset into a shared field, detach it and expose it through
 * MyRecsetFnc, so callers must read it before the next query replaces it. Other members read
 * button and query definitions and user rights from an Access file, issue login tokens, keep small
 * pipe-delimited history files and start external programs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Management;
using Microsoft.Win32;
using System.Collections.Generic;
using NorlaRex.Utilities.Extended;

namespace ODBC_SNP_Prj
{
    /// <summary>
    /// AutoDual together with ComVisible lets COM clients bind early to every public member,
    /// properties included, through a dual interface whose layout follows declaration order.
    /// Adding, removing or reordering public members therefore changes the interface those clients
    /// were built against.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]

    public class ODBC_SNP
    {
        #region Property

        #region Private Variables

        /// <summary>
        /// Used as the Connect Timeout value in the connection strings that GetRecSetSql and
        /// GetRecSetSqlPro build from a directory. The string built in Get_WinBooks_Params does not
        /// include it.
        /// </summary>
        private int _Time_out = 120;
        /// <summary>
        /// These three are filled only by Get_Activation_Code. On success they hold the three codes
        /// returned by the server, or "Voir Email" when the browser was opened instead. pActivation
        /// becomes "Erreur" when a reply cannot be parsed, and Ask_New_Valid_Key sets it to
        /// "Erreur" as well.
        /// </summary>
        private string pProActivation, pValidation, pActivation;
        /// <summary>
        /// When non-empty, this connection string takes priority over one built from a data
        /// directory in GetRecSetSql, GetRecSetSqlPro and Get_WinBooks_Params. CncExtra still
        /// overrides it in GetRecSetSql.
        /// </summary>
        private string pCnc_Dll = null;
        /// <summary>
        /// Each call to GetRecSetSql or GetRecSetSqlPro replaces this with a new Recordset, even
        /// when the query then fails or no connection is found. After a false return it therefore
        /// holds an unopened recordset.
        /// </summary>
        private ADODB.Recordset  pMyRecset;
        /// <summary>
        /// Holds the last exception or activation failure text. It is set by the query methods and
        /// TestRegistryActivation and is never cleared on success, so a stale message can remain
        /// after a later call succeeds.
        /// </summary>
        private string pErrorInfo;


        #endregion

        #region Accessor

        public Int32 Timeout
        {
            get { return _Time_out; }
            set { _Time_out = value; }
        }

        public string ProActivation
        {
            get { return this.pProActivation; }
        }

        public string Validation
        {
            get { return this.pValidation; }
            set { this.pValidation = value; }
        }

        public string Activation
        {
            get { return this.pActivation; }
        }

        /// <summary>
        /// Callers read the detached result of the last successful query here. A value assigned
        /// through the setter is replaced by the next query call.
        /// </summary>
        public ADODB.Recordset MyRecsetFnc
        {
            set { this.pMyRecset = value; }
            get { return this.pMyRecset; }
        }

        public string ErrorInfo
        {
            get { return pErrorInfo; }
            set { pErrorInfo = value; }
        }

        /// <summary>
        /// Write-only: the value can be read back only indirectly, through the queries that use it.
        /// </summary>
        public string Cnc_Dll {
            set { pCnc_Dll = value; } 
        }
        #endregion

        #endregion

        #region Method

        #region GestUts

        /// <summary>
        /// Reads LicencedTo and LimitDate from one section of the INI at SnpDirIni, loaded under
        /// the alias "GREENCONFIG". It joins them with "||": values "X" and "Y" give "X||Y".
        /// Because the comma replacement runs on the whole joined text, commas inside either value
        /// also become "||": "A,B" and "C" give "A||B||C". If either value is missing or empty it
        /// returns false with "EMPTYSERIAL". Exceptions return false with their message.
        /// </summary>
        public bool Get_SnapShot_Serial(string SnpDirIni, ref string SnpSerial, ref string BigRetMsg)
        {
            Boolean RetVal = default(Boolean);
            try
            {
                // Loads the file under the "GREENCONFIG" alias so that the GetValue calls below
                // read this file rather than data loaded earlier.
                NorlaRex.Utilities.IniMngr.IniDataAccess.Instance.RefreshData("GREENCONFIG", SnpDirIni, false);

                string ThePart1 = null;
                string ThePart2 = null;
                Boolean A = NorlaRex.Utilities.IniMngr.IniDataAccess.Instance.GetValue("GREENCONFIG", "SMART_WINBOOKS", "LicencedTo", out ThePart1);
                if (!A) ThePart1 = string.Empty;
                A = NorlaRex.Utilities.IniMngr.IniDataAccess.Instance.GetValue("GREENCONFIG", "SMART_WINBOOKS", "LimitDate", out ThePart2);
                if (!A) ThePart2 = string.Empty;

                // A is reused here and now means that at least one part is empty.
                A = string.IsNullOrEmpty(ThePart1) || string.IsNullOrEmpty(ThePart2);
                if (!A)
                {
                    SnpSerial = string.Format("{0},{1}", ThePart1, ThePart2).Replace(",", "||");
                    RetVal = true;
                }
                else
                {
                    BigRetMsg = "EMPTYSERIAL"; RetVal = false;
                }
            }
            catch (Exception exc)
            { BigRetMsg = exc.Message; RetVal = default(Boolean); }
            return RetVal;
        }
        /// <summary>
        /// Checks the caller's input, builds an activation request and either fetches the codes
        /// from the server or opens the request in the default browser. It returns true when three
        /// codes were received or the browser was started. It returns false with reasons in
        /// BigRetMsg on invalid input, unreadable INI values, a malformed reply or any exception,
        /// including network errors from WebClient.
        /// </summary>
        public Boolean Get_Activation_Code(string ActSite, int ActPort, string WBDirIni, string SnpDirIni, string Email, Boolean ForDemo, ref string BigRetMsg,
            string pcs = null, string Reseller = null, string serialProCode = null, string Company = null, string RefUnique = null, string KeyPay = "")
        {
            Boolean RetVal = false;
            try
            {
                // Kfat collects input failures, so every failed check adds its reason to BigRetMsg
                // before the single return below.
                Boolean Kfat = false;

                // An email is required. Both a missing and a malformed address set the same
                // message, assigned rather than appended. Any text the caller had in BigRetMsg is
                // therefore replaced when the email is bad and kept otherwise, because the later
                // checks append with a leading newline.
                if (!string.IsNullOrEmpty(Email))
                {
                    if (!Email.IsMail()) { BigRetMsg = "Adresse Mail non valide"; Kfat = true; }
                }
                else
                { BigRetMsg = "Adresse Mail non valide"; Kfat = true; }


                BigRetMsg += (string.IsNullOrEmpty(Company) ? string.Format("\nSociété non spécifiée") : string.Empty);
                Kfat = string.IsNullOrEmpty(Company) ? true : Kfat;

                BigRetMsg += (string.IsNullOrEmpty(Reseller) ? string.Format("\nRevendeur WinBooks non spécifié") : string.Empty);
                Kfat = string.IsNullOrEmpty(Reseller) ? true : Kfat;

                // WBDirIni must name an existing file, not a directory, despite the message
                // wording.
                BigRetMsg += (!File.Exists(WBDirIni) ? string.Format("\nDirectory WinBooks non valide") : string.Empty);
                Kfat = !File.Exists(WBDirIni) ? true : Kfat;

                // The snapshot INI is optional: an empty path passes, while a non-empty path must
                // be an existing file.
                BigRetMsg += (!(File.Exists(SnpDirIni) || string.IsNullOrEmpty(SnpDirIni)) ? string.Format("\nDirectory SnapShot non valide") : string.Empty);
                Kfat = !(File.Exists(SnpDirIni) || string.IsNullOrEmpty(SnpDirIni)) ? true : Kfat;


                if (Kfat) { return false; }

                string komp_Serial = string.Empty;
                string wbSerial = string.Empty;
                string SnpSerial = string.Empty;
                string wbCode = string.Empty;

                // Its boolean result is not checked. komp_Serial stays empty when no physical
                // drive is reported or WMI throws, and wbSerial only collects message text at this
                // point.
                Get_Computer_Serial(ref komp_Serial, ref wbSerial);
                // If the caller's pcs starts with the disk serial, the part after that prefix
                // replaces komp_Serial. For example, serial "AB12" and pcs "AB12X9" give
                // komp_Serial "X9". Otherwise the disk serial is kept.
                if (!string.IsNullOrEmpty(pcs))
                { if (NorlaRex.Utilities.Extended.StringEx.Left(pcs, komp_Serial.Length) == komp_Serial) { komp_Serial = pcs.Substring(komp_Serial.Length); } }
         
                // "||||" is the fallback snapshot field when no snapshot INI is given or it lacks
                // either value. Snapshot errors are written into wbSerial and are not reported to
                // the caller.
                if (!string.IsNullOrEmpty(SnpDirIni))
                {
                    if (!Get_SnapShot_Serial(SnpDirIni, ref SnpSerial, ref wbSerial))
                    {
                        SnpSerial = string.Format("||||"); 
                    }
                }
                else { SnpSerial = string.Format("||||"); }

                // The INI Install/Serial value lands in wbCode, while wbSerial carries only the
                // error text shown in BigRetMsg.
                if (!Get_Winbooks_Serial(WBDirIni, ref wbCode, ref wbSerial))
                {
                    BigRetMsg = string.Format("Serial WinBooks Error : {0}", wbSerial);
                }
                else
                {
                    string WBSection = string.Empty;

                    // WBSection receives the whole Install section flattened to one string by
                    // GetValuesToString. It becomes the second payload field.
                    if (!Get_Winbooks_Section(WBDirIni, ref WBSection, ref wbSerial))
                    {
                        BigRetMsg = string.Format("Serial WinBooks Error : {0}", wbSerial);
                    }
                    else
                    {
                        string ActSiteBase = string.Empty;
                        string PageCall = string.Empty;
                        Int32 LgActSite = ActSite.IndexOf("//");

                        if (LgActSite >= 0)
                        {
                            Int32 LgActSitePos = ActSite.IndexOf("/", LgActSite + 2);

                            if (LgActSitePos >= 0)
                            {
                                ActSiteBase = NorlaRex.Utilities.Extended.StringEx.Left(ActSite, LgActSitePos);
                                PageCall = ActSite.Substring(LgActSitePos + 1);
                            }
                        }

                        // Only pActivation is cleared here. pProActivation and pValidation keep
                        // values from an earlier call until a branch below sets them.
                        pActivation = "";
                        KeyPay = string.IsNullOrEmpty(KeyPay) ? "" : KeyPay.Trim();
                        // Eleven fields joined by "||" in this order: wbCode, WBSection,
                        // komp_Serial, Email, demo flag ("-1" for demo, "0" otherwise), SnpSerial,
                        // Reseller, serialProCode, Company, RefUnique, KeyPay. CodePageCmp below
                        // is the same text with a "DEMO+=" prefix. The two must stay
                        // field-for-field identical.
                        string CodePageRed = string.Format("{0}||{1}||{2}||{3}||{4}||{5}||{6}||{7}||{8}||{9}||{10}", wbCode, WBSection, komp_Serial, Email, ForDemo ? "-1" : "0", SnpSerial, Reseller, serialProCode, Company, RefUnique,KeyPay);
                        string CodePageCmp = string.Format("DEMO+={0}||{1}||{2}||{3}||{4}||{5}||{6}||{7}||{8}||{9}||{10}", wbCode, WBSection, komp_Serial, Email, ForDemo ? "-1" : "0", SnpSerial, Reseller, serialProCode, Company, RefUnique, KeyPay);
                        string UrnCode = string.Format("{0}:{1}/{2}?{3}", ActSiteBase, ActPort, PageCall, CodePageRed.ToBase64());
                        // Demo requests, and non-demo requests that carry a KeyPay, are fetched
                        // directly and their reply is parsed. A non-demo request without KeyPay
                        // only opens the URL in the browser.
                        if (ForDemo)
                        {
                            System.Net.WebClient CurlReader = new System.Net.WebClient();
                            // A synchronous GET. Connection or HTTP errors throw and are caught at
                            // the end of the method, giving false with the exception message.
                            System.IO.Stream stream = CurlReader.OpenRead(UrnCode);
                            System.IO.StreamReader Streamreader = new System.IO.StreamReader(stream);
                            string Reply = Streamreader.ReadToEnd();
                            stream.Close();
                            Streamreader.Close();

                            string Question = "ACTIVATION=";
                            // The reply must start with "ACTIVATION=". After that prefix,
                            // "REDIRECTWEB" means the browser is opened with the DEMO+= payload.
                            // Anything else must split into exactly three "||" parts: activation,
                            // pro activation and validation, in that order.
                            if (Reply.StartsWith(Question))
                            {
                                string Answer = Reply.Substring(Question.Length);

                                if (Answer == "REDIRECTWEB")
                                {
                                    pActivation = "Voir Email"; pProActivation = "Voir Email"; pValidation = "Voir Email";
                                    System.Diagnostics.Process exe = new System.Diagnostics.Process();
                                    // Passing a URL as FileName relies on shell execution, which
                                    // is the Process default on .NET Framework. It opens the
                                    // user's default handler for the URL.
                                    exe.StartInfo.FileName = string.Format("{0}:{1}/{2}?{3}", ActSiteBase, ActPort, PageCall, CodePageCmp.ToBase64());
                                    exe.Start();
                                    RetVal = true;
                                }
                                else
                                {
                                    List<string> Stuff = new List<string>();
                                    Stuff = Answer.SplitMulti("||");
                                    // Any other count, for example "A||B", is treated as an error
                                    // and the raw reply is shown after "Erreur : ".
                                    if (Stuff.Count == 3)
                                    {
                                        pActivation = Stuff[0]; pProActivation = Stuff[1]; pValidation = Stuff[2];
                                        RetVal = true;
                                    }
                                    else
                                    {
                                        BigRetMsg = "Erreur : " + Reply;
                                        pActivation = "Erreur";
                                    }
                                }
                            }
                            else
                            {
                                BigRetMsg = "Erreur : " + Reply;
                                pActivation = "Erreur";
                            }
                        }
                        else
                        {
                            // A paid request with a key follows the same fetch and parse steps as
                            // the demo branch above. Any change to the reply format must be made
                            // in both places.
                            if (!(string.IsNullOrEmpty(KeyPay)))
                            {
                                System.Net.WebClient CurlReader = new System.Net.WebClient();
                                System.IO.Stream stream = CurlReader.OpenRead(UrnCode);
                                System.IO.StreamReader Streamreader = new System.IO.StreamReader(stream);
                                string Reply = Streamreader.ReadToEnd();
                                stream.Close();
                                Streamreader.Close();

                                string Question = "ACTIVATION=";
                                if (Reply.StartsWith(Question))
                                {
                                    string Answer = Reply.Substring(Question.Length);

                                    if (Answer == "REDIRECTWEB")
                                    {
                                        pActivation = "Voir Email"; pProActivation = "Voir Email"; pValidation = "Voir Email";
                                        System.Diagnostics.Process exe = new System.Diagnostics.Process();
                                        exe.StartInfo.FileName = string.Format("{0}:{1}/{2}?{3}", ActSiteBase, ActPort, PageCall, CodePageCmp.ToBase64());
                                        exe.Start();
                                        RetVal = true;
                                    }
                                    else
                                    {
                                        List<string> Stuff = new List<string>();
                                        Stuff = Answer.SplitMulti("||");
                                        if (Stuff.Count == 3)
                                        {
                                            pActivation = Stuff[0]; pProActivation = Stuff[1]; pValidation = Stuff[2];
                                            RetVal = true;
                                        }
                                        else
                                        {
                                            BigRetMsg = "Erreur : " + Reply;
                                            pActivation = "Erreur";
                                        }
                                    }
                                }
                                else
                                {
                                    BigRetMsg = "Erreur : " + Reply;
                                    pActivation = "Erreur";
                                }
                            }
                            else
                            {
                                // No key was given, so the server is not contacted from here. The
                                // plain payload URL is opened in the browser, and the method
                                // reports success with placeholder codes.
                                pActivation = "Voir Email"; pProActivation = "Voir Email"; pValidation = "Voir Email";
                                System.Diagnostics.Process exe = new System.Diagnostics.Process();
                                exe.StartInfo.FileName = UrnCode; exe.Start();
                                RetVal = true;
                            }
                        }
                    }
                }       
            }
            catch (Exception ex)
            { BigRetMsg = ex.Message; }
            return RetVal;
        }

        /// <summary>
        /// Loads the INI at WBDirIni under the alias "WINBOOKS" and reads Install/Serial into
        /// WBSerial. There is no try/catch here, so file or parse errors from the INI helper reach
        /// the caller; Get_Activation_Code's outer catch handles them there.
        /// </summary>
        public Boolean Get_Winbooks_Serial(string WBDirIni, ref string WBSerial, ref string BigRetMsg)
        {
            Boolean RetVal = false;

            NorlaRex.Utilities.IniMngr.IniDataAccess.Instance.RefreshData("WINBOOKS", WBDirIni, false);
            if (!NorlaRex.Utilities.IniMngr.IniDataAccess.Instance.GetValue("WINBOOKS", "Install", "Serial", out WBSerial))
            {
                BigRetMsg = "Error Winbooks Serial";
            }
            else
            {
                RetVal = true;
            }
            return RetVal;
        }

        /// <summary>
        /// Reloads the same INI under the same alias and returns every key of the Install section
        /// flattened by GetValuesToString. On failure it reuses the serial error text.
        /// </summary>
        private Boolean Get_Winbooks_Section(string WBDirIni, ref string WBSection, ref string BigRetMsg)
        {
            Boolean RetVal = false;

            NorlaRex.Utilities.IniMngr.IniDataAccess.Instance.RefreshData("WINBOOKS", WBDirIni, false);
            if (!NorlaRex.Utilities.IniMngr.IniDataAccess.Instance.GetValuesToString("WINBOOKS", "Install", out WBSection))
            {
                BigRetMsg = "Error Winbooks Serial";
            }
            else
            {
                RetVal = true;
            }
            return RetVal;
        }

        #endregion

        #region RecSet

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' literal in the Access SQL
        /// built below. For example, O'Neil becomes O''Neil. Null becomes the empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs Sql only while the registry CodeActivation is present and not expired. Connection
        /// priority is CncExtra, then Cnc_Dll, then a local-server string built from WBDir. With
        /// none of these it returns false with "No Connection". On success the rows are in
        /// MyRecsetFnc.
        /// </summary>
        public Boolean GetRecSetSql(string Sql, string Csmb, ref string BigRetMsg, string WBDir = null, string CncExtra = null)
        {
            // On refusal, BigRetMsg receives the reason from TestRegistryActivation, such as a
            // missing key, an expired date or a parse error.
            string retVal = ""; Boolean K1 = TestRegistryActivation("Software\\Rensaren\\DirectWinbooks", "CodeActivation", ref retVal);
            if (!K1)
            { BigRetMsg = retVal; return false; }

            pMyRecset = new ADODB.Recordset();
            Boolean RetVal = false;
            string ConnStr = null;

            if (!(string.IsNullOrEmpty(CncExtra)))
            {
                ConnStr = CncExtra;
            }
            else
            {
                ConnStr = pCnc_Dll;
            }

            if (string.IsNullOrEmpty(ConnStr))
            {
                if (!string.IsNullOrEmpty(WBDir))
                {
                    // Opens the directory read-only as a local server with CDX tables and trimmed
                    // trailing spaces. The Timeout property is used as the connect timeout.
                    ConnStr = String.Format("Provider=Advantage.OLEDB.1;Data Source={0};Connect Timeout={1};Mode=Read;Persist Security Info=False;Advantage Server Type=ADS_LOCAL_SERVER;Advantage Table Type=ADS_CDX;TrimTrailingSpaces=TRUE;", WBDir, Timeout);
                }
            }

            // Every "<[CSMB]>" marker in Sql is replaced verbatim with Csmb. No quoting is
            // applied.
            String TheRequest = Sql.Replace("<[CSMB]>", Csmb);

            try
            {
                if (string.IsNullOrEmpty(ConnStr))
                    BigRetMsg = "No Connection";
                else
                {
                    // A client-side cursor copies all rows locally. This is what lets the
                    // recordset stay readable after its connection is dropped on the next lines.
                    pMyRecset.CursorLocation = ADODB.CursorLocationEnum.adUseClient;
                    pMyRecset.Open(TheRequest, ConnStr, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, -1);
                    pMyRecset.ActiveConnection = null; //dconnection of pMyRecset
                    RetVal = true;
                }
            }
            catch (Exception exc)
            { BigRetMsg = exc.Message; pErrorInfo = exc.Message; }
            return RetVal;
        }

        /// <summary>
        /// Reads button and query definitions from the Mis_Director table of an Access file, gated
        /// by the registry activation code. A missing file is not an error: the method returns true
        /// with an empty list. When FlashUser is given, it must pass Check_Flash_User in "TEST"
        /// mode. "GETLIST" builds the button list and "GETSQL" returns one query definition.
        /// </summary>
        public bool Get_Extra_Sql(string PathMdb , string Ordre, string SqlCode, ref string LstBt_Sql, ref string BigRetMsg, string Src = "", string lng = "" , string FlashUser = "" , string FlashUserChk = "")
        {
            string retVal = ""; Boolean K2  = TestRegistryActivation("Software\\Rensaren\\DirectWinbooks", "CodeActivation", ref retVal);
            if (!K2)
            { BigRetMsg = retVal; return false; }

            ADODB.Recordset TheRec;
            string ConnMdbStr;
            string DbFn;
            Boolean K;
            // -1 marks "no authenticated user". It stays -1 unless Check_Flash_User sets it, which
            // only happens when FlashUser is supplied.
            int FlashLevel = -1;
            bool FlashReturn;
            String rsUserName;
            string MyRetMsg = "";

            try
            {
                TheRec = new ADODB.Recordset();
                K = File.Exists(PathMdb);
                if (!K)
                { LstBt_Sql = string.Empty; return true; }

                // Connection template for the ACE OLE DB provider. The marker is replaced with
                // PathMdb just below.
                ConnMdbStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=<[THEMDB]>;Persist Security Info=False";
                DbFn = ConnMdbStr;
                DbFn = DbFn.Replace("<[THEMDB]>", PathMdb);

                if (!string.IsNullOrEmpty(FlashUser))
                {
                    FlashReturn = false;
                    rsUserName = "";

                    if (NorlaRex.Utilities.Utils.FlashInfo.Check_Flash_User(DbFn, "TEST", FlashUser, FlashUserChk, ref rsUserName, false, ref MyRetMsg, ref FlashLevel, ref FlashReturn, false))
                    {
                        // Ok
                    }
                    else
                    {
                        BigRetMsg = MyRetMsg;
                        LstBt_Sql = string.Empty;
                        return false;
                    }
                }

                TheRec = new ADODB.Recordset();
                TheRec.CursorLocation = ADODB.CursorLocationEnum.adUseClient;

                LstBt_Sql = string.Empty;

                switch (Ordre)
                {
                    case "GETLIST":
                        // Only rows with a non-empty TheSqlCode are listed, optionally filtered by
                        // Src, in Posit order. Src goes through SqlText before entering the
                        // literal.
                        if (!string.IsNullOrEmpty(Src))
                        { TheRec.Open("Select * from Mis_Director where TheSqlCode<>'' and  Src='" + SqlText(Src) + "' order by Posit", DbFn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, -1); }
                        else
                        {
                            TheRec.Open("Select * from Mis_Director where TheSqlCode<>'' order by Posit", DbFn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, -1);
                        }
                        while (!TheRec.EOF)
                        {
                            string lngRes = "";

                            // Selects the column suffix: "fr" or "FR" gives "_FR", "nl" gives
                            // "_NL", and any other value uses the unsuffixed columns.
                            switch (lng.ToUpper())
                            {
                                case "FR": lngRes = "_FR"; break;
                                case "NL": lngRes = "_NL"; break;
                                default: lngRes = ""; break;
                            }

                            String extrSql;
                            Boolean Allowed = false;
                            String GS_FlashRestrictTo = TheRec.Fields["RestrictedTo"].Value.o();

                            // When RestrictedTo lists logins, only those logins see the row,
                            // whatever their level. For example, "u1, u2" with FlashUser "U2" is
                            // allowed, because entries are trimmed and compared ignoring case.
                            // Unrestricted rows are shown to an authenticated user when Level is
                            // empty or Level is at most FlashLevel. Without authentication, every
                            // unrestricted row is shown.
                            if (!string.IsNullOrEmpty(GS_FlashRestrictTo))
                            {         // RestrictedTo,  username, username, username, 
                                if (!string.IsNullOrEmpty(FlashUser) && GS_FlashRestrictTo.Split(',').Any(u => u.Trim().Equals(FlashUser, StringComparison.OrdinalIgnoreCase)))
                                {
                                    Allowed = true;
                                }
                            }
                            else
                            {
                                if (FlashLevel != -1)    // Flash User authenti
                                {
                                    if (string.IsNullOrEmpty(TheRec.Fields["Level"].Value.o()))
                                    { Allowed = true; }    // Level Numerique Vide Pour tous le monde 
                                    else
                                    {
                                        // int.Parse throws on a non-numeric Level. The catch below
                                        // then ends the whole call with false, not just this row.
                                        if (int.Parse(TheRec.Fields["Level"].Value.o()) <= FlashLevel)
                                            Allowed = true;
                                    }
                                }
                                else
                                {  // User Not authenti
                                    Allowed = true;
                                }
                            }

                            if (Allowed == true)
                            {
                                // Falls back to the base Button_Title when the localized title is
                                // empty. For an unsupported language lngRes is empty, so both
                                // branches read the same column.
                                if (!string.IsNullOrEmpty(TheRec.Fields["Button_Title" + lngRes].Value.o()))
                                {
                                    // Each entry is TheSqlCode|title|Icone|RequestType|Explicat.
                                    // Entries are joined with the two characters "/\". Two rows
                                    // give "C1|T1|i1|r1|e1/\C2|T2|i2|r2|e2".
                                    extrSql = String.Format("{0}|{1}|{2}|{3}|{4}", TheRec.Fields["TheSqlCode"].Value.o(),
                                        TheRec.Fields["Button_Title" + lngRes].Value.o(),
                                        TheRec.Fields["Icone"].Value.o(),
                                        TheRec.Fields["RequestType"].Value.o(),
                                        TheRec.Fields["Explicat"].Value.o());
                                }
                                else
                                {
                                    extrSql = String.Format("{0}|{1}|{2}|{3}|{4}", TheRec.Fields["TheSqlCode"].Value.o(),
                                        TheRec.Fields["Button_Title"].Value.o(),
                                        TheRec.Fields["Icone"].Value.o(),
                                        TheRec.Fields["RequestType"].Value.o(),
                                        TheRec.Fields["Explicat"].Value.o());
                                }

                                if (String.IsNullOrEmpty(LstBt_Sql))
                                    LstBt_Sql = extrSql;
                                else
                                    LstBt_Sql = LstBt_Sql + "/\\" + extrSql;
                            }


                            TheRec.MoveNext();
                        }
                        break;
                    case "GETSQL":
                        // Looks up one definition by exact TheSqlCode, and also by Src when given.
                        // No match returns true with an empty string.
                        if (!string.IsNullOrEmpty(Src))
                        { TheRec.Open("Select * from Mis_Director where TheSqlCode='" + SqlText(SqlCode) + "' and Src='" + SqlText(Src) + "'", DbFn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, -1); }
                        else
                        {
                            TheRec.Open("Select * from Mis_Director where TheSqlCode='" + SqlText(SqlCode) + "'", DbFn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, -1);
                        }
                        if (TheRec.EOF)
                        { LstBt_Sql = string.Empty; }
                        else
                        {
                            String lngRes = "";

                            switch (lng.ToUpper())
                            {
                                case "FR": lngRes = "_FR"; break;
                                case "NL": lngRes = "_NL"; break;
                                default: lngRes = ""; break;
                            }

                            // Uses the localized Request column only when it has text; otherwise
                            // it falls back to the base Request.
                            if (TheRec.Fields["Request" + lngRes].Value.o() == "")
                            {
                                lngRes = "";
                            }

                            string Connect_Str = TheRec.Fields["ConnectString"].Value.o();
                            // Stored connection strings naming the Jet 4.0 provider are switched
                            // to ACE 12.0. Any other provider text is left unchanged.
                            Connect_Str = Connect_Str.Replace("Provider=Microsoft.Jet.OLEDB.4.0;", "Provider=Microsoft.ACE.OLEDB.12.0;");

                            // Six fields joined by "/\": connection string, request, SubTotals,
                            // GroupOnRow, GroupOnCol and RequestType.
                            LstBt_Sql = String.Format("{0}/\\{1}/\\{2}/\\{3}/\\{4}/\\{5}", Connect_Str,
                                TheRec.Fields["Request" + lngRes].Value.o(),
                                TheRec.Fields["SubTotals"].Value.o(),
                                TheRec.Fields["GroupOnRow"].Value.o(),
                                TheRec.Fields["GroupOnCol"].Value.o(),
                                TheRec.Fields["RequestType"].Value.o());
                        }
                        break;
                    default:

                        break;
                }
                TheRec.Close();

                TheRec = new ADODB.Recordset();

                return true;
            }
            catch (Exception exc)
            { BigRetMsg = exc.Message; pErrorInfo = exc.Message; return false; }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Reads a code from the current user's registry and passes only when it is present and its
        /// encoded date is today or later. Get_Limit_Validitity turns the code's last four hex
        /// digits into a date string. Codes it cannot read come back as "Invalid" or "Err ...",
        /// which DateTime.Parse rejects. Every failure sets both bigRetMsg and pErrorInfo and
        /// returns false.
        /// </summary>
        private bool TestRegistryActivation(string subKey, string valueName, ref string bigRetMsg)
        {
            try
            {
                object ActiVal = null;
                string WpValueKind = "";

                NorlaRex.Utilities.Utils.Registre.GetRegValue(Registry.CurrentUser, subKey, valueName, ref ActiVal, ref WpValueKind, null);

                Int32 wpEr = 0;

                // A missing value, a non-string value or an empty string are all treated as a
                // missing key.
                if (string.IsNullOrEmpty((ActiVal as string)))
                {
                    bigRetMsg = string.Format("Activation key missing"); pErrorInfo = string.Format("Activation key missing");
                    return false;
                }

                string rsVal = null;
                DateTime rsExpDt = default(DateTime);

                rsVal = Get_Limit_Validitity(ActiVal as string, ref wpEr);
                // Parses the "yyyy/MM/dd" text produced above. Both sides use the current
                // culture's date separator, so they agree with each other.
                rsExpDt = DateTime.Parse(rsVal);

                // The comparison is against midnight today, so a code whose date is today still
                // passes.
                if (rsExpDt < DateTime.Today)
                {
                    bigRetMsg = string.Format("Activation Out of Date"); pErrorInfo = string.Format("Activation Out of Date");
                    return false;
                }
            }
            catch (System.FormatException ex)
            { bigRetMsg = string.Format(ex.Message); pErrorInfo = string.Format(ex.Message); return false; }
            catch (Exception ex1)
            { bigRetMsg = string.Format(ex1.Message); pErrorInfo = string.Format(ex1.Message); return false; }

            return true;

        }
        /// <summary>
        /// Like GetRecSetSql, but gated by the registry ProActivation value and by
        /// Check_Valid_SerialPro on the caller's codes. The connection comes from Cnc_Dll or WBDir;
        /// there is no CncExtra override. On success the rows are in MyRecsetFnc.
        /// </summary>
        public bool GetRecSetSqlPro(string Sql, string Csmb, string WBDir, string LicenceWB, string LicenceSnp, string CodeCpy, string RefUnique, string ProActivation, ref string BigRetMsg)
        {
            string VarVal = ""; 
            Boolean K1 = TestRegistryActivation("Software\\Rensaren\\DirectWinbooks", "ProActivation", ref VarVal);
            if (!K1)
            { BigRetMsg = VarVal; return false; }

            pMyRecset = new ADODB.Recordset();

            Boolean RetVal = false;
            string ConnStr = null;
            Boolean K = false;
            ConnStr = pCnc_Dll;

            K = Check_Valid_SerialPro(LicenceWB, LicenceSnp, CodeCpy, RefUnique, ProActivation, ref BigRetMsg);
            if (!K)
            {
                // This replaces the more specific message that Check_Valid_SerialPro wrote, such
                // as an expired date or a checksum mismatch.
                BigRetMsg = "Invalid Serial Pro";
            }
            else
            {
                if (string.IsNullOrEmpty(ConnStr))
                {
                    if (!string.IsNullOrEmpty(WBDir))
                    {
                        ConnStr = String.Format("Provider=Advantage.OLEDB.1;Data Source={0};Connect Timeout={1};Mode=Read;Persist Security Info=False;Advantage Server Type=ADS_LOCAL_SERVER;Advantage Table Type=ADS_CDX;TrimTrailingSpaces=TRUE;", WBDir, Timeout);
                    }
                }

                String TheRequest = Sql.Replace("<[CSMB]>", Csmb);

                try
                {
                    if (string.IsNullOrEmpty(ConnStr))
                        BigRetMsg = "No Connection";
                    else
                    {
                        pMyRecset.CursorLocation = ADODB.CursorLocationEnum.adUseClient;
                        pMyRecset.Open(TheRequest, ConnStr, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, -1);
                        pMyRecset.ActiveConnection = null; //dconnection of pMyRecset
                        RetVal = true;
                    }
                }
                catch (Exception exc)
                { BigRetMsg = exc.Message; pErrorInfo = exc.Message; }
            }
            return RetVal;
        }

        /// <summary>
        /// Queries WMI Win32_PhysicalMedia and keeps only entries whose Tag begins with
        /// \\.\PhysicalDrive. The loop does not stop at the first match, so the last matching drive
        /// enumerated decides Serial. A match with no serial still returns true, with an empty
        /// Serial and "NoSerial". With no match the method returns false. An exception returns
        /// false with an empty Serial.
        /// </summary>
        public Boolean Get_Computer_Serial(ref string Serial, ref string BigRetMsg)
        {
            Boolean RetVal = false;
            try
            {
                ManagementObjectSearcher MoSearch =
                    new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");

                foreach (ManagementObject currentObject in MoSearch.Get())
                {
                    if (NorlaRex.Utilities.Extended.StringEx.Left(currentObject["Tag"].ToString(), 17).Equals("\\\\.\\PhysicalDrive", StringComparison.OrdinalIgnoreCase))
                    {
                        if (currentObject["SerialNumber"] == null)
                        {
                            Serial = "";
                            BigRetMsg = "NoSerial";
                            RetVal = true;
                        }
                        else
                        {
                            RetVal = true;
                            Serial = currentObject["SerialNumber"].ToString().Trim();
                        }
                    }
                }
            }
            catch (Exception exc)
            { Serial = ""; BigRetMsg = exc.Message; }
            return RetVal;
        }

        /// <summary>
        /// Validates an activation code against a serial and licence. Layout: optional "D", decimal
        /// checksum, four hex digits of days after the base date. For example, "D9876" followed by
        /// "00C8" means 0xC8 = 200 days, and "9876" must equal EVNELIN_Checksum(serial, "D" +
        /// licence, "00C8"). After that, Check_Still_Valide must succeed. The method returns true
        /// only when that call grants app use. oKValid becomes true whenever Check_Still_Valide
        /// succeeds.
        /// </summary>
        public Boolean Check_Valid_Activation(string serial, string licence, string activation, string validation, ref Boolean oKValid, ref string BigRetMsg)
        {
            string Topology = string.Empty;
            Boolean ReturnValue = false;
            Boolean Ack = false;
            Boolean needChkKey = false;
            Boolean needAppkey = false;
            Boolean needProKey = false;
            string ThesVal;
            try
            {
                if (NorlaRex.Utilities.Extended.StringEx.Left(activation, 1) == "D")
                {
                    ThesVal = activation.Substring(1);
                    Topology = "D";
                }
                else
                { ThesVal = activation; }

                // The length test counts the "D" prefix, so "D" plus four characters passes it
                // even though no checksum digits remain.
                if (activation.Length >= 5)
                {
                    string xa = NorlaRex.Utilities.Extended.StringEx.Right(ThesVal, 4);
                    string ya = NorlaRex.Utilities.Extended.StringEx.Left(ThesVal, (ThesVal.Length - 4));
                    // Non-hex characters in the last four positions throw a FormatException. The
                    // catch turns this into false with the exception text.
                    Int32 za = Convert.ToInt32(xa, 16);
                    DateTime awq = new DateTime(2010, 9, 1).AddDays(za);


                    if (awq < DateTime.Today)
                    {
                        BigRetMsg = "Activation out Off Date";
                    }
                    else
                    {
                        Int32 wdk = EVNELIN_Checksum(serial, Topology + licence, xa);
                        if (ya == string.Format("{0}", wdk))
                        {
                            Ack = true;
                        }
                        else
                        {
                            BigRetMsg = "Invalid Activation Code";
                        }
                    }
                }
                else
                {
                    BigRetMsg = "Invalid Activation Code";
                }
                if (!Ack)
                {
                }
                else
                {
                    ReturnValue = false;
                    string username = string.Empty ;
                    string p = string.Empty;
                    // The full activation, including any "D", is passed on. Check_Still_Valide
                    // writes its failure reason into username, which is copied to BigRetMsg.
                    if (Check_Still_Valide(activation, validation, ref p, ref needChkKey, ref needAppkey, ref needProKey, ref username))
                    {
                        if (needAppkey) { ReturnValue = true; }
                        oKValid = true;
                    }
                    else
                    {
                        BigRetMsg = username;
                    }
                }
            }
            catch (Exception exc)
            { BigRetMsg = exc.Message; return ReturnValue; }
            return ReturnValue;
        }

        /// <summary>
        /// Validates a pro code with the same layout as activation codes. When licenceSnp has
        /// exactly three "||" parts and parts 0 and 1 produce the checksum in part 2, a past date
        /// in part 1 fails the check. Otherwise the snapshot part is skipped. The pro checksum is
        /// nested: FlashStr = EVNELIN_Checksum(refUnique, licenceWB, days), and the code's checksum
        /// must equal EVNELIN_Checksum(FlashStr, flag + licenceWB, days).
        /// </summary>
        public Boolean Check_Valid_SerialPro(string licenceWB, string licenceSnp, string codeCpy, string refUnique, string proActivation, ref string bigretmsg)
        {
            Boolean Rv = false;
            string Topology = string.Empty;

            try
            {

                if (NorlaRex.Utilities.Extended.StringEx.Left(proActivation, 1) == "D")
                {
                    proActivation = proActivation.Substring(1);
                    Topology = "D";
                }

                if (proActivation.Length >= 5)
                {
                    string xa = NorlaRex.Utilities.Extended.StringEx.Right(proActivation, 4);
                    string ya = NorlaRex.Utilities.Extended.StringEx.Left(proActivation, (proActivation.Length - 4));
                    Int32 za = Convert.ToInt32(xa, 16);
                    DateTime awq = new DateTime(2010, 9, 1).AddDays(za);

                    // The pro code stays valid through its encoded day, because the comparison is
                    // against midnight today.
                    if (awq < DateTime.Today)
                    {
                        bigretmsg = "Activation out Off Date";
                    }
                    else
                    {
                        
                        string[] SnpArr = NorlaRex.Utilities.Extended.StringEx.SplitMultiToTable(licenceSnp, "||");
                        if (SnpArr.Length == 3)
                        {

                            string snpV = string.Format("{0}", EVNELIN_Checksum("SMART_WINBOOKS", SnpArr[0], SnpArr[1]));

                            if (snpV.Equals(SnpArr[2],StringComparison.OrdinalIgnoreCase) && SnpArr[1].IsDate())
                            {
                                // The snapshot date is compared with the current time, not today.
                                // A snapshot date equal to today already counts as expired.
                                if (DateTime.Parse(SnpArr[1]) < DateTime.Now)
                                {
                                    bigretmsg = "SerialPro Out of Date SnapShot";
                                    return false;
                                }

                            }

                        }

                        string FlashStr = string.Format("{0}", EVNELIN_Checksum(refUnique, licenceWB, xa));
                        if (ya.Equals(string.Format("{0}", EVNELIN_Checksum(FlashStr, Topology + licenceWB, xa)),StringComparison.OrdinalIgnoreCase))
                        {
                            Rv = true;
                        }
                        else
                        {
                            bigretmsg = "Invalid Serial Pro Code";
                        }

                    }
                }
                else
                {
                    bigretmsg = "Invalid Serial Pro Code";
                }
            }
            catch (Exception exc)
            { bigretmsg = exc.Message; return false; }
            return Rv;
        }

        /// <summary>
        /// Reads zone settings from the [WBCode_param] table. Each SigGlParamZone{n}.Params value
        /// is parsed as comma-separated KEY=VALUE pairs. The first value matching
        /// ZONANA&lt;digit&gt; yields a column ",Ant.ZonanaN as [TIT1]" and its label. The Cs zones
        /// with ZON&lt;digit&gt; yield csf.ZonN, and the Gl zones again, with ZONGEN&lt;digit&gt;,
        /// yield acf.ZonGenN. The three field lists are appended to what the caller passes in.
        /// myZonxxGrp joins the Ant, acf and csf column lists with "|", myAnalib joins the labels
        /// with "|", and DbkNum gets a two-digit book-year count.
        /// </summary>
        public Boolean Get_WinBooks_Params(string WBDir, string WBCode, ref string ZonAnaFld, ref string ZonCsfFld, ref string ZonAcfFld, ref string myZonxxGrp, ref string myAnalib, ref string DbkNum, ref string BigRetMsg)
        {
            String[] Zonana;
            String[] ZonCsf;
            String[] ZonAcf;
            string[] Analib = null;
            string[] ZonxxGrp = new string[3]; // Reasemblement des trois ZONE EN UNE pour un Dimontionnel 

            String[,] ZoneParams = null;
            string tmpConn = null;
            Regex ZonanaRegX = new Regex("^ZONANA[0-9]");
            Boolean retVal; if (string.IsNullOrEmpty(ZonAnaFld)) ZonAnaFld = string.Empty;
            retVal = false;
            try
            {
                ADODB.Recordset TheRec = new ADODB.Recordset();

                String ConnStr;
                // Cnc_Dll wins over WBDir. If neither is set, tmpConn stays null, Open throws and
                // the method returns false.
                if (!string.IsNullOrEmpty(pCnc_Dll))
                { ConnStr = pCnc_Dll; tmpConn = ConnStr; }
                else
                {
                    if (!string.IsNullOrEmpty(WBDir))
                    {
                        ConnStr = String.Format("Provider=Advantage.OLEDB.1;Data Source={0};Persist Security Info=False;Advantage Server Type=ADS_LOCAL_SERVER;Advantage Table Type=ADS_CDX;TrimTrailingSpaces=TRUE;", WBDir);
                        tmpConn = ConnStr;
                    }
                }
                TheRec.CursorLocation = ADODB.CursorLocationEnum.adUseClient;

                string ReqZona;
                ReqZona = string.Format("select * from [{0}_param]", WBCode);

                TheRec.Open(ReqZona, tmpConn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, -1);

                if (TheRec.EOF)
                { }
                else {
                    TheRec.MoveFirst();
                    // Find searches forward from the current row, which is why MoveFirst precedes
                    // each lookup. When the ID is absent the cursor is at EOF, and reading Value
                    // throws into the catch.
                    TheRec.Find("ID='SigGlParamZoneCount'", 0, ADODB.SearchDirectionEnum.adSearchForward, 0);
                    Int32 wpCount = Convert.ToInt32(((string)TheRec.Fields["Value"].Value).Trim());
                    Zonana = new string[wpCount];
                    Analib = new string[wpCount];
                    Int32 ZonCpt = -1;

                    for (int n = 1; n <= wpCount; n++)
                    {
                        TheRec.MoveFirst();
                        TheRec.Find(string.Format("ID='SigGlParamZone{0}.Params'", n), 0, ADODB.SearchDirectionEnum.adSearchForward, 0);
                        if (!TheRec.EOF)
                        {
                            String ZoneText = ((string)TheRec.Fields["Value"].Value).Trim();
                            Dictionary<string, string> wpCol;
                            wpCol = new Dictionary<string, string>();
                            ZoneParams = new string[2, 0];

                            // ZoneParams row 0 holds the upper-cased keys and row 1 the values;
                            // wpCol maps key to value. For example, "NAME=ZONANA2,TIT1=Dept" gives
                            // value "ZONANA2", TheNum "2" and the label "Dept".
                            decoupe_CmsString_InArray(ZoneText, ref ZoneParams, ref wpCol, ",");
                            for (int i = 0; i < ZoneParams.GetLength(1); i++)
                            {
                                if (ZonanaRegX.IsMatch(ZoneParams[1, i]))
                                {
                                    ZonCpt += 1;
                                    String TheNum = ZoneParams[1, i].Substring(6);
                                    // A missing TIT1 key throws KeyNotFoundException, and the
                                    // whole call returns false.
                                    Zonana[ZonCpt] = wpCol["TIT1"];
                                    Analib[ZonCpt] = wpCol["TIT1"];
                                    // Each match appends text that starts with a comma, for
                                    // example ",Ant.Zonana2 as [Dept]". An empty label leaves out
                                    // the alias, giving ",Ant.Zonana2".
                                    ZonAnaFld = String.Format("{0},Ant.Zonana{1}{2}", ZonAnaFld, TheNum, (!string.IsNullOrEmpty(Zonana[ZonCpt]) ? string.Format(" as [{0}]", Zonana[ZonCpt]) : string.Empty));
                                    ZonxxGrp[0] = string.Format("{0},Ant.Zonana{1}", ZonxxGrp[0], TheNum);
                                    break;
                                }
                                else if (i > 100) { break; }
                            }
                        }
                    }
                    Zonana = NorlaRex.Utilities.Extended.StringEx.ReDimPreserve(Zonana, ZonCpt + 1);
                    // "^ZON[0-9]" needs a digit right after ZON, so ZONANA and ZONGEN values do
                    // not match it.
                    Regex ZonRegX = new Regex("^ZON[0-9]");
                    TheRec.MoveFirst();
                    TheRec.Find("ID='SigCsParamZoneCount'", 0, ADODB.SearchDirectionEnum.adSearchForward, 0);
                    wpCount = Convert.ToInt32(((string)TheRec.Fields["Value"].Value).Trim());
                    ZonCsf = new string[wpCount];
                    ZonCpt = -1;

                    for (int n = 1; n <= wpCount; n++)
                    {
                        TheRec.MoveFirst();
                        TheRec.Find(string.Format("ID='SigCsParamZone{0}.Params'", n), 0, ADODB.SearchDirectionEnum.adSearchForward, 0);
                        if (!TheRec.EOF)
                        {
                            String ZoneText = ((string)TheRec.Fields["Value"].Value).Trim();
                            Dictionary<string, string> wpCol;
                            wpCol = new Dictionary<string, string>();
                            ZoneParams = new string[2, 0];
                            decoupe_CmsString_InArray(ZoneText, ref ZoneParams, ref wpCol, ",");

                            for (int i = 0; i < ZoneParams.GetLength(1); i++)
                            {
                                if (ZonRegX.IsMatch(ZoneParams[1, i]))
                                {
                                    ZonCpt += 1;
                                    String TheNum = ZoneParams[1, i].Substring(3);
                                    ZonCsf[ZonCpt] = wpCol["TIT1"];
                                    // A Cs label identical to an analytic label, ignoring case,
                                    // gets "(Tiers)" appended, so "Dept" becomes "Dept(Tiers)".
                                    // This keeps the generated column aliases distinct.
                                    for (int u = 0; u < Analib.Length; u++)
                                    {
                                        if (!string.IsNullOrEmpty(Analib[u]))
                                        {
                                            if (Analib[u].Equals(ZonCsf[ZonCpt], StringComparison.OrdinalIgnoreCase))
                                            {
                                                ZonCsf[ZonCpt] = string.Format("{0}(Tiers)", ZonCsf[ZonCpt]);
                                            }
                                        }
                                    }
                                    ZonCsfFld = String.Format("{0},csf.Zon{1}{2}", ZonCsfFld, TheNum, (!string.IsNullOrEmpty(ZonCsf[ZonCpt]) ? string.Format(" as [{0}]", ZonCsf[ZonCpt]) : string.Empty));
                                    ZonxxGrp[2] = string.Format("{0},csf.Zon{1}", ZonxxGrp[2], TheNum);
                                    break;
                                }
                                else if (i > 100) { break; }
                            }
                        }
                    }
                    ZonCsf = NorlaRex.Utilities.Extended.StringEx.ReDimPreserve(ZonCsf, ZonCpt + 1);
                    Regex ZonGRegX = new Regex("^ZONGEN[0-9]");
                    TheRec.MoveFirst();
                    // The Gl zone records are scanned a second time, this time for ZONGEN values,
                    // filling the acf list.
                    TheRec.Find("ID='SigGlParamZoneCount'", 0, ADODB.SearchDirectionEnum.adSearchForward, 0);
                    wpCount = Convert.ToInt32(((string)TheRec.Fields["Value"].Value).Trim());
                    ZonAcf = new string[wpCount];
                    ZonCpt = -1;

                    for (int n = 1; n <= wpCount; n++)
                    {
                        TheRec.MoveFirst();
                        TheRec.Find(string.Format("ID='SigGlParamZone{0}.Params'", n), 0, ADODB.SearchDirectionEnum.adSearchForward, 0);
                        if (!TheRec.EOF)
                        {
                            String ZoneText = ((string)TheRec.Fields["Value"].Value).Trim();
                            Dictionary<string, string> wpCol;
                            wpCol = new Dictionary<string, string>();
                            ZoneParams = new string[2, 0];
                            decoupe_CmsString_InArray(ZoneText, ref ZoneParams, ref wpCol, ",");
                            for (int i = 0; i < ZoneParams.GetLength(1); i++)
                            {
                                if (ZonGRegX.IsMatch(ZoneParams[1, i]))
                                {
                                    ZonCpt += 1;
                                    String TheNum = ZoneParams[1, i].Substring(6);
                                    ZonAcf[ZonCpt] = wpCol["TIT1"];
                                    for (int u = 0; u < Analib.Length; u++)
                                    {
                                        if (!string.IsNullOrEmpty(Analib[u]))
                                        {

                                            if (Analib[u].Equals(ZonAcf[ZonCpt], StringComparison.OrdinalIgnoreCase))
                                            {
                                                ZonAcf[ZonCpt] = string.Format("{0}(Tiers)", ZonAcf[ZonCpt]);
                                            }
                                        }
                                    }
                                    ZonAcfFld = String.Format("{0},acf.ZonGen{1}{2}", ZonAcfFld, TheNum, (!string.IsNullOrEmpty(ZonAcf[ZonCpt]) ? string.Format(" as [{0}]", ZonAcf[ZonCpt]) : string.Empty));
                                    ZonxxGrp[1] = string.Format("{0},acf.ZonGen{1}", ZonxxGrp[1], TheNum);
                                    break;
                                }
                                else if (i > 100) { break; }
                            }
                        }
                    }
                    ZonAcf = NorlaRex.Utilities.Extended.StringEx.ReDimPreserve(ZonAcf, ZonCpt + 1);
                }
                TheRec.Close();

                ReqZona = string.Format("select * from [{0}_param] where id='BOOKYEARCOUNT'", WBCode);
                TheRec.Open(ReqZona, tmpConn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, -1);
                if (TheRec.EOF)
                { }
                else
                {
                    // "{0:d2}" pads the count to two digits: "3" becomes "03", while "12" stays
                    // "12". A non-numeric value throws into the catch.
                    DbkNum = string.Format("{0:d2}", Int32.Parse((string)TheRec.Fields["Value"].Value));
                }
                TheRec.Close();
                if (Analib != null)
                {
                    // Analib keeps one slot per Gl zone. Zones without a ZONANA value stay null
                    // and show as empty segments, for example "Dept||Site".
                    for (int u = 0; u < Analib.Length; u++)
                    {
                        if ((u == 0))
                        {
                            myAnalib = Analib[u];
                        }
                        else
                        {
                            myAnalib = myAnalib + "|" + Analib[u];
                        }
                    }
                }
                if (ZonxxGrp != null)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        if ((i == 0))
                        {
                            myZonxxGrp = ZonxxGrp[i];
                        }
                        else
                        {
                            myZonxxGrp = myZonxxGrp + "|" + ZonxxGrp[i];
                        }
                    }
                }
                retVal = true;
            }
            catch (Exception exc)
            { retVal = false; BigRetMsg = exc.Message; }
            return retVal;
        }

        /// <summary>
        /// Convenience overload that discards the key/value dictionary. The default separator is
        /// "&amp;".
        /// </summary>
        private void decoupe_CmsString_InArray(string stqy, ref string[,] Line_Item, string separ = "&")
        {
            Dictionary<string, string> strCol;
            strCol = new Dictionary<string, string>();

            decoupe_CmsString_InArray(stqy, ref Line_Item, ref strCol, separ);
        }

        /// <summary>
        /// Splits "KEY=VALUE" pairs divided by separ into a 2-by-N array and fills strCol at the
        /// same time. Keys are upper-cased; values are trimmed. With ",", the input
        /// "Name=ZON3,Tit1= Client " gives NAME→"ZON3" and TIT1→"Client". A repeated key keeps its
        /// last value in strCol but appears twice in the array. Empty input gives a 2-by-0 array.
        /// Exceptions are swallowed, leaving Line_Item as the caller passed it.
        /// </summary>
        private void decoupe_CmsString_InArray(string stqy, ref string[,] Line_Item, ref Dictionary<string, string> strCol, string separ = "&")
        // Extrait le strings OLEDB / ODBC / STRING / ASPX / PHP . 
        {
            List<string> Zitm = new List<string>();
            List<string> Zdat = new List<string>();

            try
            {
                int ItemCount = 0;
                string SeStr = string.Empty;
                int PosEqual;
                int PosSepar = 0;
                string TheItem = string.Empty;
                string TheDat = string.Empty;
                Int32 i;

                if (strCol == null) { strCol = new Dictionary<string, string>(); }

                separ = string.IsNullOrEmpty(separ) ? "&" : separ;

                if (!string.IsNullOrEmpty(stqy))
                {
                    SeStr = stqy.Trim(); i = 0;

                    do
                    {
                        PosEqual = SeStr.IndexOf("=", i);

                        if (PosEqual > 0)
                        {
                            // Skips the separator left at the scan position after the previous
                            // pair, so the next key does not start with it.
                            if (SeStr.Substring(i, 1) == separ) { i++; }
                            TheItem = SeStr.Substring(i, PosEqual - i).ToUpper();
                            PosSepar = SeStr.IndexOf(separ, PosEqual + 1);
                            // A value runs to the next separator, or to the end of the string for
                            // the last pair, so a value cannot contain the separator.
                            if (PosSepar > 0)
                            {
                                TheDat = SeStr.Substring(PosEqual + 1, PosSepar - (PosEqual + 1)).Trim();
                                i = PosSepar + 1;
                            }
                            else
                            {
                                TheDat = SeStr.Substring(PosEqual + 1).Trim(); i = SeStr.Length;
                            }

                            ItemCount += 1; Zitm.Add(TheItem); Zdat.Add(TheDat);
                            if (strCol != null) { strCol[TheItem] = TheDat; }
                        }
                    }
                    while (PosEqual != -1);
                }

                Line_Item = new string[2, ItemCount];
                for (int n = 0; n < Zitm.Count; n++)
                {
                    Line_Item[0, n] = Zitm[n];
                    Line_Item[1, n] = Zdat[n];
                }
            }
            catch (Exception) { }
        }

        // Calcul de clef de contrôle . 
        private Int32 EVNELIN_Checksum(string str1, string str2, string str3)
        {
            // Each argument is upper-cased and walked character by character. A character is cast
            // to byte and reduced modulo 27; a zero becomes 11, 13 or 17 depending on the
            // argument. A running value starting at 1 multiplies by that number until it exceeds
            // 10,000,000. It then divides, using DoubleEx.Arrondi on the quotient, until it drops
            // below 100, and multiplies again; between the two limits it keeps its last direction.
            // The three running values are XORed. For example, "AB", "" and "" give 11×12 = 132,
            // then 1^132^1 = 132. Argument order matters, and null throws.
            Int32 Adj = 1;
            string Topology;
            string n1 = str1.ToUpper();
            string n2 = str2.ToUpper();
            string n3 = str3.ToUpper();
            byte myByte;


            Topology = "HAUT";
            for (int i = 0; i < n1.Length; i++)
            {
                myByte = (byte)n1[i];
                myByte %= 27;
                if (myByte == 0)
                    myByte = 11;
                if (Adj > 10000000)
                    Topology = "BAS";
                else if (Adj < 100)
                { Topology = "HAUT"; }
                // A multiplication happens only while the value is at most 10,000,000, and the
                // factor is at most 26. Results therefore stay below 260,000,001 and cannot
                // overflow Int32.
                if (Topology == "HAUT")
                { Adj = Adj * myByte; }
                else if (Topology == "BAS")
                { Adj = NorlaRex.Utilities.Extended.DoubleEx.Arrondi( (double)Adj / (double)myByte) ;  }
            }

            Int32 Kesari = 1;
            Topology = "HAUT";
            for (int i = 0; i < n2.Length; i++)
            {
                myByte = (byte)n2[i];
                myByte %= 27;
                if (myByte == 0)
                    myByte = 13;
                if (Kesari > 10000000)
                    Topology = "BAS";
                else if (Kesari < 100)
                { Topology = "HAUT"; }
                if (Topology == "HAUT")
                { Kesari = Kesari * myByte; }
                else if (Topology == "BAS")
                { Kesari = NorlaRex.Utilities.Extended.DoubleEx.Arrondi((double)Kesari / (double)myByte); }
            }

            Int32 Jftu = 1;
            Topology = "HAUT";
            for (int i = 0; i < n3.Length; i++)
            {
                myByte = (byte)n3[i];
                myByte %= 27;
                if (myByte == 0)
                    myByte = 17;
                if (Jftu > 10000000)
                    Topology = "BAS";
                else if (Jftu < 100)
                { Topology = "HAUT"; }
                if (Topology == "HAUT")
                { Jftu = Jftu * myByte; }
                else if (Topology == "BAS")
                { Jftu = NorlaRex.Utilities.Extended.DoubleEx.Arrondi((double)Jftu / (double)myByte); }
            }

            // Each accumulator is positive. The XOR can still exceed what one loop produces, so
            // callers compare the decimal text rather than ranges.
            return Kesari ^ Adj ^ Jftu;
        }

        /// <summary>
        /// Keeps a history file beside Exe_Path, one "first|second" line per entry. LOAD returns a
        /// 1-based array: row 0 and column 0 are unused, and line k fills row k+1. The line "a|b"
        /// becomes [1,1]="a" and [1,2]="b". A missing file leaves Hst_Dossier unchanged and still
        /// returns true. SAVE rewrites the file from rows 1 onward. Any other Ordre does nothing
        /// and returns true.
        /// </summary>
        public Boolean Gest_Hst_Dossiers(string Exe_Path, string Ordre, ref string[,] Hst_Dossier, ref string BigRetMsg)
        {
            Exe_Path = NorlaRex.Utilities.Extended.StringEx.Check_End_Directory(Exe_Path);
            Exe_Path = string.Format("{0}Snapi_Dos_Hst.txt", Exe_Path);
            try
            {
                switch (Ordre)
                {
                    case "LOAD":
                        if (File.Exists(Exe_Path))
                        {
                            string[] Ret;
                            List<string> Ret1 = File.ReadAllLines(Exe_Path).ToList();
                            Hst_Dossier = new string[Ret1.Count + 1, 3];
                            for (int i = 0; i < Ret1.Count; i++)
                            {
                                Ret = Ret1[i].SplitMultiToTable("|");
                                Hst_Dossier[i + 1, 1] = Ret[0];
                                Hst_Dossier[i + 1, 2] = Ret[1];
                            }
                        }
                        break;
                    case "SAVE":
                        // File.Delete does nothing when the file is absent. The append below
                        // therefore always starts a fresh file.
                        File.Delete(Exe_Path);
                        List<string> Ret2 = new List<string>();
                        for (int i = 1; i < Hst_Dossier.GetLength(0); i++)
                        {
                            Ret2.Add(string.Format("{0}|{1}", Hst_Dossier[i, 1], Hst_Dossier[i, 2]));
                        }

                        File.AppendAllLines(Exe_Path, Ret2);
                        break;
                    default:
                        break;
                }
                return true;
            }
            catch (Exception exc)
            { BigRetMsg = exc.Message; return false; }
        }

        /// <summary>
        /// Same LOAD and SAVE behaviour and array layout as Gest_Hst_Dossiers, stored in a separate
        /// file name. The two must keep the same line format.
        /// </summary>
        public Boolean Gest_Hst_Dossiers_Logi(string Exe_Path, string Ordre, ref string[,] Hst_Dossier, ref string BigRetMsg)
        {
            Exe_Path = NorlaRex.Utilities.Extended.StringEx.Check_End_Directory(Exe_Path);
            Exe_Path = string.Format("{0}Snapi_Dos_Hst_Logi.txt", Exe_Path);
            try
            {
                switch (Ordre)
                {
                    case "LOAD":
                        if (File.Exists(Exe_Path))
                        {
                            string[] Ret;
                            List<string> Ret1 = File.ReadAllLines(Exe_Path).ToList();
                            Hst_Dossier = new string[Ret1.Count + 1, 3];
                            for (int i = 0; i < Ret1.Count; i++)
                            {
                                Ret = Ret1[i].SplitMultiToTable("|");
                                Hst_Dossier[i + 1, 1] = Ret[0];
                                Hst_Dossier[i + 1, 2] = Ret[1];
                            }
                        }
                        break;
                    case "SAVE":
                        File.Delete(Exe_Path);
                        List<string> Ret2 = new List<string>();
                        for (int i = 1; i < Hst_Dossier.GetLength(0); i++)
                        {
                            Ret2.Add(string.Format("{0}|{1}", Hst_Dossier[i, 1], Hst_Dossier[i, 2]));
                        }

                        File.AppendAllLines(Exe_Path, Ret2);
                        break;
                    default:
                        break;
                }
                return true;
            }
            catch (Exception exc)
            { BigRetMsg = exc.Message; return false; }
        }

        /// <summary>
        /// Returns the whole file text, or an empty string on any read error. An empty file and a
        /// missing file give the same result.
        /// </summary>
        private void ReadText(string rcsFile, ref string rsTxt)
        {
            try
            {
                rsTxt = File.ReadAllText(rcsFile);
            }
            catch (Exception)
            {
                rsTxt = string.Empty;
            }

        }

        /// <summary>
        /// Returns the file's lines, or null on any read error. This differs from an existing empty
        /// file, which gives an empty array.
        /// </summary>
        private void EVNELIN_ReadTextArr(string rcsFile, out string[] OutArr)
        {
            try
            {
                OutArr = File.ReadAllLines(rcsFile);
            }
            catch (Exception)
            {
                OutArr = null;
            }
        }


        /// <summary>
        /// Overwrites the file, or appends when ForAppend is true. BigRetMsg is cleared first, so
        /// an empty message afterwards means the write succeeded.
        /// </summary>
        private void EVNELIN_Write_File(string Buffer_ToWrite, string Nom_Du_File, ref string BigRetMsg, string TheExt = "", Boolean ForAppend = false)
        {
            BigRetMsg = string.Empty;
            try
            {
                if (ForAppend)
                {

                    File.AppendAllText(Nom_Du_File, Buffer_ToWrite);
                }
                else
                {
                    File.WriteAllText(Nom_Du_File, Buffer_ToWrite);
                }


            }
            catch (Exception exc)
            { BigRetMsg = exc.Message; }
        }

        #endregion

        #region Validation des Nouveaux Services

        /// <summary>
        /// Reads the last four characters of code as hex days after the base date and returns that
        /// date as "yyyy/MM/dd". For example, a code ending "00C8" gives the base date plus 200
        /// days. Counts outside 1..3000 return "Invalid", and non-hex text returns "Err " plus the
        /// message. Neither is a parsable date, which TestRegistryActivation relies on to reject
        /// such codes.
        /// </summary>
        public string Get_Limit_Validitity(string code, ref int maxDay)
        {
            try
            {
                string wpTempStr = NorlaRex.Utilities.Extended.StringEx.Right(code, 4);
                maxDay = Convert.ToInt32(wpTempStr, 16);
                if (maxDay > 3000 || maxDay < 1)
                {
                    return "Invalid";
                }
                DateTime wpVal = new DateTime(2010, 9, 1).AddDays(maxDay);
                TimeSpan wpDif = DateTime.Today - wpVal.AddDays(maxDay);
                maxDay = (Int32)wpDif.TotalDays;
                return wpVal.ToString("yyyy/MM/dd");
            }
            catch (Exception E)
            {
                return "Err " + E.Message;
            }
        }

        /// <summary>
        /// Checks a validation code and renews it from the server. The DEMO validation paired with
        /// a "D" activation grants app and pro use at once. Otherwise the layout is a two-character
        /// prefix, a checksum and four hex days. For example, "S+1234" followed by "0100" requires
        /// "1234" to equal EVNELIN_Checksum(activation, "S+", "0100"), with 0x100 = 256 days. A
        /// successful renewal stores the new key in the registry. It grants app use when the server
        /// echoes the stored CodeActivation, and pro use when it echoes activation.
        /// </summary>
        public Boolean Check_Still_Valide(string activation, string validation, ref string newValidation, ref Boolean okRefresh, ref Boolean okUseApp, ref Boolean okUsePro, ref string bigretmsg)
        {
            Boolean retVal = false;
            Boolean FistTime = false;
            try
            {
                if (validation.Equals("DEMO", StringComparison.OrdinalIgnoreCase) && NorlaRex.Utilities.Extended.StringEx.Left(activation, 1).Equals("D", StringComparison.OrdinalIgnoreCase))
                {
                    okUseApp = true; okUsePro = true;
                    return true;
                }

                // Rejects codes too short for a prefix plus four hex digits. A code of six or
                // fewer characters can still pass this test and then fail in Substring(2), which
                // the catch reports.
                if (validation.Length < 5)
                {
                    bigretmsg = "Invalid Validation Code";
                    return false;
                }
                string xa = NorlaRex.Utilities.Extended.StringEx.Right(validation, 4);
                string ya = NorlaRex.Utilities.Extended.StringEx.Left(validation, validation.Length - 4).Substring(2);
                Int32 za = Convert.ToInt32(xa, 16);

                if (ya == string.Format("{0}", EVNELIN_Checksum(activation, "S+", xa)))
                {
                    // A validation that expires within three days does not grant app use here;
                    // only a later renewal can grant it.
                    if ((new DateTime(2010, 9, 1).AddDays(za) < DateTime.Now.AddDays(3)))
                    {
                        FistTime = true;
                    }
                    else
                    {
                        FistTime = true;
                        okUseApp = true;
                        retVal = true;
                    }
                }
                else
                {
                    FistTime = true;
                }

                // Each branch of the checksum test above sets FistTime, so the renewal request
                // below runs after every non-demo check.
                if (FistTime)
                {
                    string validUrl = string.Empty;
                    string actSiteBase = string.Empty;
                    string actPort = string.Empty;
                    string pageCall = string.Empty;
                    string regKind = string.Empty;
                    object regVal = null;

                    // Reads the renewal URL and port as strings from the current user's registry.
                    // If the URL value is missing, IndexOf below throws and the catch returns
                    // false with the message.
                    NorlaRex.Utilities.Utils.Registre.GetRegValue(Registry.CurrentUser, "Software\\Rensaren\\Global", "ValidUrl", ref regVal, ref regKind, null);
                    validUrl = (string)regVal;
                    NorlaRex.Utilities.Utils.Registre.GetRegValue(Registry.CurrentUser, "Software\\Rensaren\\Global", "ValidPort", ref regVal, ref regKind, null);
                    actPort = (string)regVal;

                    Int32 posSite = validUrl.IndexOf("//", StringComparison.OrdinalIgnoreCase);
                    if (posSite >= 0)
                    {
                        Int32 posPage = validUrl.IndexOf("/", posSite + 2, StringComparison.OrdinalIgnoreCase);
                        if (posPage > 2)
                        {
                            actSiteBase = NorlaRex.Utilities.Extended.StringEx.Left(validUrl, posPage);
                            pageCall = validUrl.Substring(posPage + 1);
                        }
                    }

                    // Slot order matters to the renewal request and to the echo checks below. The
                    // slots are: serial, snapshot serial, company, unique reference, stored
                    // CodeActivation, and the activation being checked.
                    string[] codesToVerif = new string[6];
                    string[] codesReturn = new string[6];

                    NorlaRex.Utilities.Utils.Registre.GetRegValue(Registry.CurrentUser, "Software\\Rensaren\\DirectWinbooks", "WBSerial", ref regVal, ref regKind, null);
                    codesToVerif[0] = (string)regVal;
                    NorlaRex.Utilities.Utils.Registre.GetRegValue(Registry.CurrentUser, "Software\\Rensaren\\DirectWinbooks", "SnpSerial", ref regVal, ref regKind, null);
                    codesToVerif[1] = (string)regVal;
                    // The snapshot serial holds "||" itself. Replacing it with "*" keeps it one
                    // field once the codes are joined with "||" for the request. For example,
                    // "X||Y" is sent as "X*Y".
                    codesToVerif[1] = codesToVerif[1].Replace("||", "*");
                    NorlaRex.Utilities.Utils.Registre.GetRegValue(Registry.CurrentUser, "Software\\Rensaren\\DirectWinbooks", "Company", ref regVal, ref regKind, null);
                    codesToVerif[2] = (string)regVal;
                    NorlaRex.Utilities.Utils.Registre.GetRegValue(Registry.CurrentUser, "Software\\Rensaren\\DirectWinbooks", "RefUnique", ref regVal, ref regKind, null);
                    codesToVerif[3] = (string)regVal;
                    NorlaRex.Utilities.Utils.Registre.GetRegValue(Registry.CurrentUser, "Software\\Rensaren\\DirectWinbooks", "CodeActivation", ref regVal, ref regKind, null);
                    codesToVerif[4] = (string)regVal;
                    codesToVerif[5] = activation;

                    string codeApp = "S+";
                    string newKey = string.Empty;
                    string askRetMsg = string.Empty;

                    if (Ask_New_Valid_Key(actSiteBase, actPort, pageCall, codeApp, codesToVerif, ref codesReturn, ref validation, ref newKey, ref askRetMsg))
                    {
                        newValidation = newKey;
                        string setKind = string.Empty;
                        NorlaRex.Utilities.Utils.Registre.SetRegValue(Registry.CurrentUser, "Software\\Rensaren\\DirectWinbooks", "Validation", newKey, ref setKind, RegistryValueKind.String);

                        // codesReturn[0] and [1] must echo slots 4 and 5 of codesToVerif. A reply
                        // with fewer than two returned codes throws into the catch.
                        if (codesReturn[0].Equals(codesToVerif[4], StringComparison.OrdinalIgnoreCase))
                        {
                            okUseApp = true;
                        }
                        if (codesReturn[1].Equals(codesToVerif[5], StringComparison.OrdinalIgnoreCase))
                        {
                            okUsePro = true;
                        }
                        retVal = true;
                    }
                    else
                    {
                        bigretmsg = askRetMsg;
                    }
                }
                else
                {
                    retVal = true;
                }
            }
            catch (Exception exc)
            { bigretmsg = exc.Message; }
            return retVal;
        }

        /// <summary>
        /// Builds a renewal request from the current key and the codes to check, then parses the
        /// server's reply. The request is "NEWVALIDATION=app||oldKey||proof||codes..." in Base64,
        /// where proof is a checksum over the app code plus the current minute. A reply of
        /// "VALIDATION=new||c1||c2" returns newKey "new" and codes_return ["c1","c2"]. Any other
        /// reply sets bigRetMsg to "Erreur : " plus the reply and sets pActivation to "Erreur".
        /// </summary>
        private Boolean Ask_New_Valid_Key(string actSiteBase, string actPort, string pageCall, string codeApp, string[] codes_To_Verif, ref string[] codes_return, ref string oldKey, ref string newKey, ref string bigRetMsg)
        {
            Boolean RetVal = false;

            try
            {
                // La key e comparer . 
                string OldCmp1 = string.Format("{0}", EVNELIN_Checksum(string.Format("{0}{1}", codeApp, DateTime.Now.ToString("ddMMyy hh:mm")), codes_To_Verif[0], oldKey));

                string CodesToSend = string.Empty;
                for (int i = 0; i < codes_To_Verif.Length; i++)
                {
                    if (i == 0)
                    { CodesToSend = codes_To_Verif[i]; }
                    else
                    { CodesToSend = CodesToSend + "||" + codes_To_Verif[i]; }
                }

                string Wp1 = NorlaRex.Utilities.Extended.StringEx.ToBase64(string.Format("NEWVALIDATION={0}||{1}||{2}||{3}", codeApp, oldKey, OldCmp1, CodesToSend));
                string UrnCode = string.Format("{0}:{1}/{2}?{3}", actSiteBase, actPort, pageCall, Wp1);

                string wbVal = string.Empty;

                string Reply = string.Empty;

                if (RetVal)
                {
                    Ask_New_Valid_Key_Direct(Wp1, ref Reply);
                    wbVal = Reply;
                }
                else
                {
                    string stStatusCode = null;
                    string StatusText = null;
                    wbVal = UrlPost(UrnCode, "", ref stStatusCode, ref StatusText);
                }

                // An empty reply is replaced with a readable message, so the user sees it after
                // "Erreur : " below.
                if (string.IsNullOrEmpty(wbVal))
                { wbVal = "No internet - Please Call your WinBooks Dealer !!"; }

                if (NorlaRex.Utilities.Extended.StringEx.Left(wbVal, 11) == "VALIDATION=")
                {
                    Reply = wbVal.Substring(11);
                    List<string> Stuff = new List<string>();
                    Stuff = Reply.SplitMulti("||");
                    newKey = Stuff[0];
                    // Every part after the new key is returned in order. A reply holding only the
                    // key gives an empty codes_return array.
                    codes_return = new string[Stuff.Count - 1];
                    for (int i = 1; i < Stuff.Count; i++)
                    { codes_return[i - 1] = Stuff[i]; }
                    RetVal = true;
                }
                else
                {
                    bigRetMsg = "Erreur : " + wbVal;
                    pActivation = "Erreur";
                }
            }
            catch (Exception exc)
            { bigRetMsg = exc.Message; return RetVal; }
            return RetVal;
        }


        #region SERVEUR WEB


        /// <summary>
        /// Checks a Base64 request whose decoded "||" parts need at least nine entries. Part 2 must
        /// match a checksum of part 0 plus the previous, current or next minute, against part 3 and
        /// part 1, allowing one minute of clock difference either way. The returned codes are parts
        /// 7 onward; in the request layout above these are the stored CodeActivation and the
        /// activation. For "S+" the new key is "S+", then EVNELIN_Checksum(part 7, "SNAPI+", days),
        /// then the days. Exceptions return false and leave Codes_Return_Str unchanged.
        /// </summary>
        private Boolean Ask_New_Valid_Key_Direct(string Codes_to_Verif_Str, ref string Codes_Return_Str)
        {
            Boolean RetVal = false;
            try
            {
                List<string> Codes_to_Verif = NorlaRex.Utilities.Extended.StringEx.FromBase64(Codes_to_Verif_Str).SplitMulti("||");
                if (Codes_to_Verif.Count >= 9)
                {
                    string kps, xxCmp1, xxCmp2, kayStr, Gena;
                    kps = Codes_to_Verif[0];
                    string ckey1 = Codes_to_Verif[1];
                    string Cmp1 = Codes_to_Verif[2];
                    string stKey = Codes_to_Verif[7];

                    xxCmp1 = string.Format("{0}", this.EVNELIN_Checksum(kps + DateTime.Now.AddMinutes(1).ToString("ddMMyy hh:mm"), Codes_to_Verif[3], ckey1));
                    xxCmp2 = string.Format("{0}", this.EVNELIN_Checksum(kps + DateTime.Now.ToString("ddMMyy hh:mm"), Codes_to_Verif[3], ckey1));
                    string xxCmp3 = string.Format("{0}", this.EVNELIN_Checksum(kps + DateTime.Now.AddMinutes(-1).ToString("ddMMyy hh:mm"), Codes_to_Verif[3], ckey1));

                    RetVal = false;

                    if (Cmp1.Equals(xxCmp1, StringComparison.OrdinalIgnoreCase)) { RetVal = true; }
                    else if (Cmp1.Equals(xxCmp2, StringComparison.OrdinalIgnoreCase)) { RetVal = true; }
                    else if (Cmp1.Equals(xxCmp3, StringComparison.OrdinalIgnoreCase)) { RetVal = true; }

                    if (RetVal)
                    {
                        kayStr = string.Empty;
                        for (int i = 7; i < Codes_to_Verif.Count; i++)
                        {
                            if (i == 7)
                            { Codes_Return_Str = Codes_to_Verif[i]; }
                            else
                            { Codes_Return_Str = Codes_Return_Str + "||" + Codes_to_Verif[i]; }
                        }

                        // Usage choix . 
                        Gena = string.Format("{0:x4}", (DateTime.Today.AddDays(7) - new DateTime(2010, 9, 1)).Days);
                        switch (kps)
                        {
                            case "S+":
                                kayStr = string.Format("S+{0}{1}", EVNELIN_Checksum(stKey, "SNAPI+", Gena), Gena);
                                break;
                            default:
                                break;
                        }
                        Codes_Return_Str = string.Format("VALIDATION={0}||{1}", kayStr, Codes_Return_Str);
                        RetVal = true;
                    }
                    else
                    {
                        Codes_Return_Str = "Invalid Code Structure";
                    }
                }
                else
                {
                    Codes_Return_Str = "Invalid Code Structure";
                }
            }
            catch (Exception)
            {
                return RetVal;
            }
            return RetVal;
        }

        /// <summary>
        /// Performs a GET on url and returns the whole body as text. Network and HTTP errors throw
        /// to the caller, where Ask_New_Valid_Key catches them.
        /// </summary>
        private string UrlPost(string url, string postData, ref string stStatusCode, ref string StatusText, int port = 25)
        {

            System.Net.WebClient CurlReader = new System.Net.WebClient();
            System.IO.Stream stream = CurlReader.OpenRead(url);
            System.IO.StreamReader Streamreader = new System.IO.StreamReader(stream);
            string Reply = Streamreader.ReadToEnd();
            return Reply;
        }


        #endregion

        #endregion

        #region Gestion Logiciel

        /// <summary>
        /// Starts FilePath through the shell with verb Oper, which defaults to "Open". Status 0 or
        /// 1 gives a normal window. Other values are cast straight to ProcessWindowStyle, so 2 is
        /// minimized and 3 is maximized. TheHwnd receives the process handle, not a window handle.
        /// The method returns false when Start reports that no new process was started. Exceptions
        /// return false with the message.
        /// </summary>
        public Boolean MyShellExecute(ref int TheHwnd, string Oper, string FilePath, int Status, ref string BigRetMsg)
        {
            try
            {
                Oper = string.IsNullOrEmpty(Oper) ? "Open" : Oper;
                Status = Status == 0 ? 1 : Status;
                var exe = new Process();
                exe.StartInfo.FileName = FilePath;
                exe.StartInfo.WindowStyle = Status == 1 ? ProcessWindowStyle.Normal : (ProcessWindowStyle)Status;
                exe.StartInfo.Verb = Oper;
                if (!exe.Start())
                { return false; }
                TheHwnd = (int)exe.Handle; 
                return true;
            }
            catch (Exception exc)
            { BigRetMsg = exc.Message; return false; }
        }

        /// <summary>
        /// Refuses to run without a valid registry CodeActivation. Otherwise it passes every
        /// argument unchanged to WinBooksUtils.WB_Compose_Hst and returns its result.
        /// </summary>
        public Boolean Make_WB_History(string DirData, string WBCodeDir, string WBCodeIn, Int32 MaxBky, ref string BigRetMsg, Boolean CurBkyFirst = true, Boolean Trace = false, Boolean ByMonth = false, Boolean PandL = false)
        {
            string ErrorVal = "";
            if (!TestRegistryActivation("Software\\Rensaren\\DirectWinbooks", "CodeActivation", ref ErrorVal))
            { BigRetMsg = ErrorVal; return false; }
            NorlaRex.Utilities.Utils.WinBooksUtils WbUtils = new NorlaRex.Utilities.Utils.WinBooksUtils();

            return WbUtils.WB_Compose_Hst(DirData, WBCodeDir, WBCodeIn, MaxBky, ref BigRetMsg, CurBkyFirst, Trace, ByMonth, PandL);
        }

        /// <summary>
        /// Unlike Make_WB_History, this does not check activation. The directory goes through
        /// Check_End_Directory with false, and on failure SLBKY_Make_DBF's message is copied to
        /// BigRetMsg.
        /// </summary>
        public Boolean Make_WB_Slbky(string TheDirDossier, string WBCodeIn, ref string BigRetMsg, Boolean Trace = false)
        {
            string OrdVal = "";
            TheDirDossier = NorlaRex.Utilities.Extended.StringEx.Check_End_Directory(TheDirDossier, false);
            NorlaRex.Utilities.Utils.WinBooksUtils WbUtils = new NorlaRex.Utilities.Utils.WinBooksUtils();

            if (WbUtils.SLBKY_Make_DBF(TheDirDossier, WBCodeIn, Trace, ref OrdVal))
            {
                return true;
            }
            else
            {
                BigRetMsg = OrdVal;
                return false;
            }
        }


        #endregion

        #region Gestion Login/Password / FlashUsers / 

        /// <summary>
        /// Checks a user token against the Access file through Check_Flash_User. Gest selects
        /// "GEST" mode with its flag set; otherwise "TEST" is used. IsAdmin takes the slot where
        /// Get_Extra_Sql receives FlashReturn. Only the non-Gest failure message gets the "Please
        /// Relog !! " prefix. A missing file fails before any check.
        /// </summary>
        public bool CheckUser(string PathMdb, string FlashUser, string FlashUserChk, ref String UserName, ref bool IsAdmin, ref string BigRetmsg, bool Gest = false)
        {
            string MyRetMsg = "";

            if (!File.Exists(PathMdb))
            { BigRetmsg = "Invalid Controller"; return false; }

            const string ConnMdbStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=<[THEMDB]>;Persist Security Info=False";
            string DbFn = ConnMdbStr;
            int FlashLevel = 0;
            DbFn = DbFn.Replace("<[THEMDB]>", PathMdb);

            if (Gest)
            {
                if (NorlaRex.Utilities.Utils.FlashInfo.Check_Flash_User(DbFn, "GEST", FlashUser, FlashUserChk, ref UserName,
                    true, ref MyRetMsg, ref FlashLevel, ref IsAdmin, false))
                {
                    return true;
                }
                else
                {
                    BigRetmsg = MyRetMsg; return false;
                }
            }
            else
            {
                if (NorlaRex.Utilities.Utils.FlashInfo.Check_Flash_User(DbFn, "TEST", FlashUser, FlashUserChk, ref UserName,
                    false, ref MyRetMsg, ref FlashLevel, ref IsAdmin, false))
                {
                    return true;
                }
                else
                {
                    BigRetmsg = "Please Relog !! " + MyRetMsg; return false;
                }
            }
        } // CheckUser

        /// <summary>
        /// Logs a user in against the Users rows flagged Snapi_User. The password must equal Pass1
        /// exactly, comparing strings case-sensitively. A non-empty Pass2 replaces the stored
        /// password, and the token is then computed from Pass2. The returned FlashUserChk is
        /// YVDA_Checksum(Login, password, "FLASH"), the value Check_User_Tab later recomputes from
        /// the stored password. UserName is "Name FName", trimmed.
        /// </summary>
        public Boolean GestLogin(string PathMdb, string Login, string Pass1, string Pass2, ref string FlashUser, ref string FlashUserChk, ref String UserName, ref string BigRetmsg)
        {
            const string ConnMdbStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=<[THEMDB]>;Persist Security Info=False";
            string DbFn = ConnMdbStr;
            DbFn = DbFn.Replace("<[THEMDB]>", PathMdb);
            ADODB.Connection TheLogConn = new ADODB.Connection();
            ADODB.Recordset TheLogRec = new ADODB.Recordset();

            try
            {
                if (!File.Exists(PathMdb))
                {
                    BigRetmsg = "Invalid Controller";
                    TheLogConn = null;
                    TheLogRec = null;
                    return false;
                }
                TheLogConn.Open(DbFn, "", "", -1);
                string SqlStr = "Select * from Users where Snapi_User=True and Userlogin='" + SqlText(Login) + "'";
                // Optimistic locking on a dynamic cursor is what allows the Update call below to
                // write the new password.
                TheLogRec.Open(SqlStr, TheLogConn, ADODB.CursorTypeEnum.adOpenDynamic, ADODB.LockTypeEnum.adLockOptimistic, -1);
                // A recordset that did not open is reported as "No Controller" without closing the
                // connection object.
                if (TheLogRec.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    TheLogConn = null;
                    TheLogRec = null;
                    BigRetmsg = "No Controller"; return false;
                }
                if (TheLogRec.EOF)
                {
                    CloseRecset(ref TheLogRec); CloseConn(ref TheLogConn); BigRetmsg = "Invalid Login"; return false;
                }

                if (Pass1 == TheLogRec.Fields["Password"].Value.o())
                {
                    if (!string.IsNullOrEmpty(Pass2))
                    {
                        TheLogRec.Fields["Password"].Value = Pass2;
                        TheLogRec.Update();
                        UserName = (TheLogRec.Fields["Name"].Value.o() + " " + TheLogRec.Fields["FName"].Value.o()).Trim();
                        FlashUserChk = string.Format("{0}", NorlaRex.Utilities.Utils.TheGlobal.YVDA_Checksum(Login, Pass2, "FLASH"));
                        FlashUser = Login;
                    }
                    else
                    {
                        FlashUserChk = string.Format("{0}", NorlaRex.Utilities.Utils.TheGlobal.YVDA_Checksum(Login, Pass1, "FLASH"));
                        UserName = (TheLogRec.Fields["Name"].Value.o() + " " + TheLogRec.Fields["FName"].Value.o()).Trim();
                        FlashUser = Login;
                    }

                    CloseRecset(ref TheLogRec); CloseConn(ref TheLogConn);

                    FlashUser = Login;
                    return true;
                }
                else { BigRetmsg = "Invalid Login, try again!"; CloseRecset(ref TheLogRec); CloseConn(ref TheLogConn); return false; }
            }
            catch (Exception exc)
            { BigRetmsg = exc.Message; CloseRecset(ref TheLogRec); CloseConn(ref TheLogConn); return false; }
        } // GestLogin

        /// <summary>
        /// Closes and nulls the caller's reference only when the connection is open. It returns
        /// false and leaves the reference unchanged otherwise.
        /// </summary>
        bool CloseConn(ref ADODB.Connection conn)
        {
            if (conn.State == (int)ADODB.ObjectStateEnum.adStateOpen)
            {
                conn.Close(); conn = null; return true;
            }
            else { return false; }
        }

        /// <summary>
        /// Same rule as CloseConn, applied to a recordset.
        /// </summary>
        bool CloseRecset(ref ADODB.Recordset recset)
        {
            if (recset.State == (int)ADODB.ObjectStateEnum.adStateOpen) { recset.Close(); recset = null; return true; } else { return false; }
        }

        /// <summary>
        /// Reports which tabs a user may see. A missing Access file returns false. When no Snapi
        /// users exist, or the user query does not open, every tab is allowed and the method
        /// returns true. Otherwise the login is matched ignoring case. The token must equal
        /// YVDA_Checksum(Login, stored password, "FLASH") with Login exactly as passed, so it has
        /// to be cased as it was at login. An unknown login or a bad token denies every tab.
        /// </summary>
        public bool Check_User_Tab(string PathMdb, string Login, string FlashUserChk, ref Boolean TabPlus, ref Boolean TabPro, ref Boolean TabLogi, ref Boolean TabFlash, ref string BigRetmsg)
        {
            const string ConnMdbStr = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=<[THEMDB]>;Persist Security Info=False";
            ADODB.Connection TheLogConn = new ADODB.Connection();
            ADODB.Recordset TheLogRec = new ADODB.Recordset();
            if (!File.Exists(PathMdb))
            { BigRetmsg = "Invalid Controller"; return false; }
            string DbFn = ConnMdbStr;
            DbFn = DbFn.Replace("<[THEMDB]>", PathMdb);

            try
            {
                TheLogConn.CursorLocation = ADODB.CursorLocationEnum.adUseClient;
                TheLogConn.Open(DbFn, "", "", -1);
                TheLogRec.Open(string.Format("Select Password,Userlogin,TabPlus,TabPro,TabLogi,TabFlash,Snapi_User from Users where Snapi_User=True"), TheLogConn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, -1);

                if (TheLogRec.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    BigRetmsg = "No Controler";
                    TabPlus = true; TabPro = true; TabLogi = true; TabFlash = true;
                    return true;
                }

                if (TheLogRec.EOF == true)
                {
                    CloseRecset(ref TheLogRec); CloseConn(ref TheLogConn);
                    TabPlus = true; TabPro = true; TabLogi = true; TabFlash = true;
                    return true;
                }
                TheLogRec.MoveFirst();
                string loginToFind = Login ?? string.Empty;
                while (!TheLogRec.EOF && !string.Equals(TheLogRec.Fields["Userlogin"].Value.o(), loginToFind, StringComparison.OrdinalIgnoreCase))
                {
                    TheLogRec.MoveNext();
                }
                if (TheLogRec.EOF == true)
                {
                    BigRetmsg = "Invalid Login"; CloseRecset(ref TheLogRec); CloseConn(ref TheLogConn);
                    TabPlus = false; TabPro = false; TabLogi = false; TabFlash = false;
                    return false;
                }
                string myPass = TheLogRec.Fields["Password"].Value.o();
                if (FlashUserChk == string.Format("{0}", NorlaRex.Utilities.Utils.TheGlobal.YVDA_Checksum(Login, myPass, "FLASH")))
                {
                    // Boolean.Parse needs "True" or "False" text. Any other field value throws,
                    // and the catch returns false with the tab flags left as they were before the
                    // failure.
                    TabPlus = Boolean.Parse(TheLogRec.Fields["TabPlus"].Value.o());
                    TabPro = Boolean.Parse(TheLogRec.Fields["TabPro"].Value.o());
                    TabLogi = Boolean.Parse(TheLogRec.Fields["TabLogi"].Value.o());
                    TabFlash = Boolean.Parse(TheLogRec.Fields["TabFlash"].Value.o());
                    CloseRecset(ref TheLogRec); CloseConn(ref TheLogConn); return true;
                }
                else
                {
                    BigRetmsg = "Invalid Login or Password"; TabPlus = false; TabPro = false; TabLogi = false; TabFlash = false;
                    CloseRecset(ref TheLogRec); CloseConn(ref TheLogConn); return false;
                }
            }
            catch (Exception exc)
            { CloseRecset(ref TheLogRec); CloseConn(ref TheLogConn); BigRetmsg = exc.Message; return false; }
        }  // Check_User_Tab
        #endregion

        #region Manager

        /// <summary>
        /// Starts an external manager program with ManagerCode as its argument. The program path
        /// comes from the current user's registry. If that file does not exist, the user is asked
        /// to pick the executable, and the chosen path is saved back after a successful start.
        /// Cancelling the dialog keeps the missing path, so Start throws and the method returns
        /// false. ShowDialog needs the caller to be on an STA thread.
        /// </summary>
        public bool Manager_Authentify(string PathMdb, string ManagerCode, ref string BigRetMsg)
        {
            try
            {
                object rsPathManager = "";
                string RegRetMsg = "";
                NorlaRex.Utilities.Utils.Registre.GetRegValue(Registry.CurrentUser, "Software\\Rensaren\\DirectWinbooks", "PathManager", ref rsPathManager,
                    ref RegRetMsg, null);
                string rsFullPath = (rsPathManager as string);
                var exe = new Process();

                if (!System.IO.File.Exists(rsFullPath))
                {
                    using (var ofd = new OpenFileDialog())
                    {
                        ofd.AddExtension = true;
                        ofd.DefaultExt = "exe";
                        ofd.Multiselect = false;
                        ofd.Filter = "Snapi Manager.exe|Snapi Manager.exe";
                        ofd.Title = "Selectionnez le fichier Snapi Manager.exe";

                        if (ofd.ShowDialog() == DialogResult.OK)
                        { rsFullPath = ofd.FileName; }
                    }
                }
                exe.StartInfo.FileName = rsFullPath;
                exe.StartInfo.Arguments = ManagerCode;
                exe.Start();
                NorlaRex.Utilities.Utils.Registre.SetRegValue(Registry.CurrentUser, "Software\\Rensaren\\DirectWinbooks", "PathManager", rsFullPath, ref RegRetMsg, RegistryValueKind.Unknown);
            }
            catch (Exception exc)
            { BigRetMsg = exc.Message; return false; }
            return true;
        }

        /// <summary>
        /// Same path lookup, prompt and registry update as Manager_Authentify, but it starts the
        /// program with no arguments.
        /// </summary>
        public bool Snapi_Manager(string PathMdb, string FlashUser, string FlashUserChk, string WBDossier, string WBDir, string LogiDossier, string LogiDir, ref string BigRetMsg)
        {
            try
            {
                object rsPathManager = "";
                string RegRetMsg = "";
                NorlaRex.Utilities.Utils.Registre.GetRegValue(Registry.CurrentUser, "Software\\Rensaren\\DirectWinbooks", "PathManager", ref rsPathManager,
                    ref RegRetMsg, null);
                string rsFullPath = (rsPathManager as string);
                var exe = new Process();

                if (!System.IO.File.Exists(rsFullPath))
                {
                    using (var ofd = new OpenFileDialog())
                    {
                        ofd.AddExtension = true;
                        ofd.DefaultExt = "exe";
                        ofd.Multiselect = false;
                        ofd.Filter = "Snapi Manager.exe|Snapi Manager.exe";
                        ofd.Title = "Selectionnez le fichier Snapi Manager.exe";

                        if (ofd.ShowDialog() == DialogResult.OK)
                        { rsFullPath = ofd.FileName; }
                    }
                }
                exe.StartInfo.FileName = rsFullPath;
                exe.Start();
                NorlaRex.Utilities.Utils.Registre.SetRegValue(Registry.CurrentUser, "Software\\Rensaren\\DirectWinbooks", "PathManager", rsFullPath, ref RegRetMsg, RegistryValueKind.Unknown);
            }
            catch (Exception exc)
            { BigRetMsg = exc.Message; return false; }
            return true;
        }

        /// <summary>
        /// Behaves exactly like Snapi_Manager: the same lookup and prompt, a start with no
        /// arguments, and the path saved back to the registry.
        /// </summary>
        public bool Snapi_Generation_Launcher(string PathMdb, string FlashUser, string FlashUserChk, string WBDossier, string WBDir, string LogiDossier, string LogiDir, ref string BigRetMsg)
        {
            try
            {
                object rsPathManager = "";
                string RegRetMsg = "";
                NorlaRex.Utilities.Utils.Registre.GetRegValue(Registry.CurrentUser, "Software\\Rensaren\\DirectWinbooks", "PathManager", ref rsPathManager,
                    ref RegRetMsg, null);
                string rsFullPath = (rsPathManager as string);
                var exe = new Process();

                if (!System.IO.File.Exists(rsFullPath))
                {
                    using (var ofd = new OpenFileDialog())
                    {
                        ofd.AddExtension = true;
                        ofd.DefaultExt = "exe";
                        ofd.Multiselect = false;
                        ofd.Filter = "Snapi Manager.exe|Snapi Manager.exe";
                        ofd.Title = "Selectionnez le fichier Snapi Manager.exe";

                        if (ofd.ShowDialog() == DialogResult.OK)
                        { rsFullPath = ofd.FileName; }
                    }
                }
                exe.StartInfo.FileName = rsFullPath;
                exe.Start();
                NorlaRex.Utilities.Utils.Registre.SetRegValue(Registry.CurrentUser, "Software\\Rensaren\\DirectWinbooks", "PathManager", rsFullPath, ref RegRetMsg, RegistryValueKind.Unknown);
            }
            catch (Exception exc)
            { BigRetMsg = exc.Message; return false; }
            return true;
        }



        #endregion

        #endregion
    }
}
