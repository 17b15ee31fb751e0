/*
 * Reads book-year settings from a company's Param table in DBF folders through ADO and writes
 * derived tables back into the same folder. WB_Compose_Hst is the main path. Get_Bky_WB_Infos
 * turns the Param rows into one PeriodCpt_Struc per book year. WB_Analyse_Dir finds which DBK
 * number the current folder and each sibling archive folder hold, so each year is tied to a
 * folder. The ACF and CSF totals of the kept years are then copied into per-year (HST) tables and
 * per-account, column-per-year (GLB) tables, with optional monthly and P&L tables built from the
 * _ACT entries. SLBKY_Make_DBF separately rebuilds _SLBKY and _SLPRD from the same Param values;
 * all reads go through Yvda_Make_DisconectRecset4 and all table DDL through ADODBExecute.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.CSharp;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using NorlaRex.Utilities.Extended;
using ADODB;

namespace NorlaRex.Utilities.Utils
{
    /// <summary>
    /// Holds no fields. Every method works only through its parameters, the ADO objects it opens
    /// itself and the refs it fills, so one instance can serve any number of calls in turn.
    /// </summary>
    public class WinBooksUtils
    {
        public WinBooksUtils() { }

        /// <summary>
        /// Appends one PeriodCpt entry per book year counted in BOOKYEARCOUNT and sets the ref
        /// outputs from the same Param rows. It returns true whenever no exception occurs, even
        /// when the Param query could not run and nothing was filled. Any exception gives false
        /// with no message: a missing BOOKYEARCOUNT on the fallback path, a Perdate value too short
        /// to cut, or a period count of zero. Entries are appended rather than replacing the list's
        /// contents, so a caller wanting only this company's years must pass an empty list.
        /// </summary>
        public bool Get_Bky_WB_Infos(string Mask, string DirToWB, string WbUser, string WbPswd, string TheCptCode, bool UseCat, ref List<PeriodCpt_Struc> PeriodCpt,
            ref int BBKY, ref string Sbky, ref string ActBKY, ref string DbkNum, int BaseMonth = 0, int Exe1len = 0)
        {
            string ret_msg = "";

            try
            {
                // A closed placeholder. Yvda_Make_DisconectRecset4 replaces it through the ref,
                // and the recordset left behind stays closed whenever the query could not run,
                // which is what the State test below detects.
                ADODB.Recordset oRecSet = new ADODB.Recordset();

                string chConnectString = Mask;
                DirToWB = DirToWB.Check_End_Directory(false);
                string TheInitial_Catalog = DirToWB;
                string UserWb = "";
                string ParamValue = "";
                int Cpt = 0;
                int BkyCount = 0;
                int LoopBkyCount = 0;

                // Placeholders are replaced only when a directory text is present; otherwise Mask
                // is used as the connection string as it stands. WB_Compose_Hst relies on the
                // latter: it passes "" here together with a complete connection string as Mask.
                if (!string.IsNullOrEmpty(TheInitial_Catalog))
                {
                    chConnectString = chConnectString.Replace("INITIAL_CATALOG", TheInitial_Catalog);
                    chConnectString = chConnectString.Replace("CODESOCWB", TheCptCode);
                    UserWb = UserWb.Replace("WBUSER", WbUser);
                    UserWb = UserWb.Replace("WBPSWD", WbPswd);
                }

                string gstrSQLConnection = chConnectString;

                // UseCat picks between the company-prefixed table, where code ABC reads ABC_Param,
                // and a table named just Param.
                if (!UseCat)
                {
                    Yvda_Make_DisconectRecset4(gstrSQLConnection, "select * from " + TheCptCode + "_Param ", ref oRecSet, ref ret_msg, 0, 0, false);
                }
                else
                {
                    Yvda_Make_DisconectRecset4(gstrSQLConnection, "select * from Param ", ref oRecSet, ref ret_msg, 0, 0, false);
                }

                // A closed recordset means the Param query failed. The method then skips all
                // lookups and still returns true, with BBKY, Sbky, ActBKY, DbkNum and PeriodCpt
                // unchanged.
                if (oRecSet.State != (int)ObjectStateEnum.adStateClosed)
                {

                    // ADO Find searches forward from the current row. Right after loading, the
                    // cursor is on the first row, so this first lookup scans the whole table;
                    // later lookups call MoveFirst first whenever they must do the same.
                    oRecSet.Find(@"ID='BOOKYEAR1.Perdate'");

                    if (!oRecSet.EOF)
                    {
                        ParamValue = string.Format("{0}", oRecSet.Fields["Value"].Value);
                        // Characters 4–7 of the trimmed value are, in the ddMMyyyy layout
                        // described further down, the year of the first date. "01012020…" gives
                        // 2020, so Cpt and BBKY become 2019; Max keeps both at 0 or above.
                        ParamValue = ParamValue.Trim().Substring(4, 4);
                        Cpt = Max(0, System.Convert.ToInt32(ParamValue) - 1);
                        BBKY = Max(0, System.Convert.ToInt32(ParamValue) - 1);
                    }
                    else
                    {
                        // Fallback when no BOOKYEAR1.Perdate row exists. If BOOKYEARCOUNT is
                        // missing too, reading Value at EOF throws, and the outer catch returns
                        // false.
                        oRecSet.MoveFirst();

                        oRecSet.Find("ID='BOOKYEARCOUNT'");

                        BkyCount = System.Convert.ToInt32(oRecSet.Fields["Value"].Value.ToString().Trim());
                        // The label searched is that of year count minus one, e.g.
                        // BOOKYEAR4.LONGLABEL for a count of 5. This Find continues forward from
                        // the BOOKYEARCOUNT row, so a label row stored before it is not found; Cpt
                        // then stays 0 and BBKY keeps the caller's value.
                        LoopBkyCount = BkyCount - 1;

                        oRecSet.Find(string.Format("ID='BOOKYEAR{0}.LONGLABEL'", LoopBkyCount));

                        if (!(oRecSet.EOF))
                        {
                            ParamValue = oRecSet.Fields["Value"].Value.ToString().Trim().Substring(4, 4);
                            // Characters 4–7 of the label, read as a number, minus one and minus
                            // the year count, floored at 0. A value of 2024 with 5 years gives
                            // 2018.
                            Cpt = Max(0, System.Convert.ToInt32(ParamValue) - 1 - BkyCount);
                            BBKY = Max(0, Cpt);
                        }
                    }



                    // Rewinds so the BOOKYEARCOUNT lookup scans the whole table, whichever branch
                    // ran above and wherever it left the cursor.
                    oRecSet.MoveFirst();


                    oRecSet.Find("ID='BOOKYEARCOUNT'");

                    // Without a BOOKYEARCOUNT row, Sbky, ActBKY, DbkNum and PeriodCpt are left
                    // unchanged, yet the method still returns true.
                    if (!oRecSet.EOF)
                    {
                        BkyCount = System.Convert.ToInt32(oRecSet.Fields["Value"].Value.ToString().Trim());
                        // With 5 years, Sbky is "04", ActBKY is "05" and DbkNum is the company
                        // code followed by "_DBK_05". With one year, both Sbky and ActBKY are
                        // "01".
                        Sbky = string.Format("{0:00}", Max(1, BkyCount - 1));
                        ActBKY = string.Format("{0:00}", (Max(1, BkyCount)));
                        DbkNum = TheCptCode + "_DBK_" + ActBKY;

                        // Years are numbered from 1, so PeriodCpt[k] describes book year k+1.
                        // WB_Compose_Hst relies on this order when it indexes PeriodCpt with a DBK
                        // number minus one.
                        for (int i = 1; i <= BkyCount; i++)
                        {
                            // A new entry per year. It is added even when the year has no Perdate
                            // row; then only ShortLabel is set and the other fields keep the
                            // values a new instance holds.
                            PeriodCpt_Struc Info = new PeriodCpt_Struc();

                            oRecSet.MoveFirst();

                            oRecSet.Find(string.Format("ID='BOOKYEAR{0}.Perdate'", i));


                            if (!oRecSet.EOF)
                            {
                                ParamValue = oRecSet.Fields["Value"].Value.ToString().Trim();
                                Info.BOOKYEAR = i;
                                Info.BOOKYear_Str = string.Format("{0:00}", i);

                                DateTime TheBegin;

                                // The Perdate value is treated as back-to-back 8-character
                                // ddMMyyyy dates. Characters 8–15 hold the start date and the last
                                // 8 hold the end date. The text is rebuilt as dd/MM/yyyy and read
                                // in that order whatever the current culture.
                                TheBegin = DateTime.ParseExact(ParamValue.Substring(8, 2) + "/" + ParamValue.Substring(10, 2) + "/" + ParamValue.Substring(12, 4), "dd/MM/yyyy", CultureInfo.InvariantCulture);
                                Info.RealYear = TheBegin.Year;
                                Info.Begin = TheBegin;

                                // The end date is always taken from the last 8 characters. The
                                // start date above needs at least 16 characters; a shorter value
                                // makes Substring throw, and the method returns false.
                                DateTime TheEnd = DateTime.ParseExact(ParamValue.Substring(ParamValue.Length - 8, 2) + "/" + ParamValue.Substring(ParamValue.Length - 6, 2) + "/" + ParamValue.Substring(ParamValue.Length - 4, 4), "dd/MM/yyyy", CultureInfo.InvariantCulture);

                                Info.End = TheEnd;
                                // The cast truncates the day count before the integer division, so
                                // Duree counts whole 30-day blocks. 1 Jan to 31 Dec 2021 is 364
                                // days, giving 12; a 395-day year gives 13.
                                Info.Duree = (int)(TheEnd - TheBegin).TotalDays / 30;

                                Info.Mois_Begin = TheBegin.Month;
                                Info.Mois_End = TheEnd.Month;
                                Info.Year_Begin = TheBegin.Year;
                                Info.Year_End = TheEnd.Year;
                                // DureePrd is the number of 8-character dates minus 2, e.g. 12 for
                                // a 112-character value, and GapPrd is Duree divided by it: 12
                                // periods give 1, 4 periods give 3. A value of exactly 16
                                // characters gives 0 periods; the division then throws and the
                                // method returns false.
                                Info.GapPrd = Info.Duree / (((ParamValue.Length - 16) / 8));
                                Info.DureePrd = ((ParamValue.Length - 16) / 8);

                                // Single & evaluates every test. Both flags need a 1 January start
                                // and 12 blocks of duration. IsAn needs 12 periods and IsTrim
                                // needs 4; any other period count, or any other start, sets
                                // neither flag.
                                if (Info.Begin.Month.Equals(1) & Info.Begin.Day.Equals(1) & Info.Duree.Equals(12) & Info.DureePrd.Equals(12))
                                {
                                    Info.IsAn = true;
                                }
                                else if (Info.Begin.Month.Equals(1) & Info.Begin.Day.Equals(1) & Info.Duree.Equals(12) & Info.DureePrd.Equals(4))
                                {
                                    Info.IsTrim = true;
                                }
                            }

                            oRecSet.MoveFirst();
                            // If no ShortLabel row exists, the label falls back to "Year " and the
                            // two-digit number, e.g. "Year 03". SLBKY_Make_DBF builds the same
                            // fallback.
                            oRecSet.Find(string.Format("ID='BOOKYEAR{0}.ShortLabel'", i));

                            if (!oRecSet.EOF)
                            {
                                ParamValue = oRecSet.Fields["Value"].Value.ToString().Trim();
                                Info.ShortLabel = ParamValue;
                            }
                            else
                            {
                                Info.ShortLabel = "Year " + Info.BOOKYear_Str;
                            }


                            PeriodCpt.Add(Info);
                        }
                    }

                }


                oRecSet = null;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the larger of two ints, and l1 on ties. It is used to floor year numbers and
        /// counts at 0 or 1.
        /// </summary>
        public Int32 Max(Int32 l1, Int32 l2)
        {
            return l1 > l2 ? l1 : l2;
        }

        /// <summary>
        /// Runs TheSQL on a fresh connection and hands back a client-side recordset detached from
        /// it, so callers can Find, MoveFirst and count rows after the connection is closed. It
        /// returns true only when at least one row came back. An empty result gives false with "No
        /// Record" but leaves an open, empty recordset in retrecset. Any exception gives false with
        /// the exception text in Retmsg.
        /// </summary>
        public bool Yvda_Make_DisconectRecset4(string TheCnc, string TheSQL, ref ADODB.Recordset retrecset, ref string Retmsg, Int32 Top = 0, double Prc = 0, bool ForEdit = false)
        {
            try
            {
                // Top adds a row limit by text replacement. With Top 5, "SELECT x" becomes "SELECT
                // TOP 5 x" and "select DISTINCT x" becomes "select Distinct top 5 x". Every call
                // in this class passes Top 0, so no rewrite happens here.
                if (Top > 0)
                {

                    if ((TheSQL.IndexOf("Distinct", StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        TheSQL = TheSQL.Replace("DISTINCT", string.Format("Distinct top {0}", Top));
                    }
                    else
                    {
                        TheSQL = TheSQL.Replace("SELECT", string.Format("SELECT TOP {0}", Top));
                    }

                }

                // A new connection for each call, opened and closed within this method. Callers
                // only ever receive the recordset.
                ADODB.Connection oConn = new ADODB.Connection();

                oConn.Open(TheCnc);

                retrecset = new ADODB.Recordset();

                // A client-side cursor allows the recordset to be detached below and gives
                // RecordCount an exact value. WB_Compose_Hst sizes its arrays with that count.
                retrecset.CursorLocation = ADODB.CursorLocationEnum.adUseClient;

                // ForEdit selects a dynamic cursor with optimistic locking; otherwise the cursor
                // is static and read-only. Every call in this class passes false.
                if (ForEdit)
                {
                    retrecset.Open(TheSQL, oConn, ADODB.CursorTypeEnum.adOpenDynamic, ADODB.LockTypeEnum.adLockOptimistic);
                }
                else
                {
                    retrecset.Open(TheSQL, oConn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly);
                }

                // This must happen before oConn.Close. Closing a connection also closes the
                // recordsets still attached to it, which would leave the caller nothing to read.
                retrecset.ActiveConnection = null;
                // disconnected recordset

                oConn.Close();

                oConn = null;

                if (retrecset.EOF)
                {
                    Retmsg = "No Record";

                    return false;
                }
                else
                {

                    return true;
                }
            }
            catch (Exception ex)
            {
                // On failure, retrecset holds the caller's recordset if the connection failed to
                // open. Otherwise it holds the new one, which is closed because its Open threw.
                Retmsg = ex.Message;

                return false;
            }

        }

        /// <summary>
        /// Builds the history tables for company WBCodeIn inside DirData+WBCodeDir. It gathers the
        /// ACF and CSF balances of each book year from that folder and from sibling archive folders
        /// named WBCodeDir-*. MaxBky keeps only the newest years (0 keeps all), CurBkyFirst orders
        /// the per-year GLB columns, and ByMonth and PandL add the monthly and P&amp;L tables. It
        /// returns true if the folder is missing (nothing is done) or after all tables are written.
        /// On success, BigRetMsg may still hold a helper's last message such as "No Record".
        /// </summary>
        public bool WB_Compose_Hst(string DirData, string WBCodeDir, string WBCodeIn, System.Int32 MaxBky, ref string BigRetMsg, bool CurBkyFirst = true, bool Trace = false, bool ByMonth = false, bool PandL = false)
        {

            // p only receives progress text through Operation. The using block disposes of it on
            // every return path, including the catch.
            using (FrmWorking p = new FrmWorking(Trace))
            {
                try
                {
                    // DirWb carries WB_Analyse_Dir's result for one folder at a time. Its DbkNum
                    // decides which year slot that folder's data goes into.
                    Arr_Dir_WB_Struc DirWb = new Arr_Dir_WB_Struc();

                    List<PeriodCpt_Struc> PeriodCpt = new List<PeriodCpt_Struc>();
                    // Wb_Hist.Arr_Dir_WB, sized below, has one slot per book year, indexed by year
                    // number minus one. A slot stays null until some folder is found holding that
                    // year.
                    Wb_Hst_Struc Wb_Hist = new Wb_Hst_Struc();

                    string TheDir;

                    // TheDir and, later, each archive path are built by plain concatenation onto
                    // the DirData returned here.
                    DirData = DirData.Check_End_Directory(true);
                    TheDir = DirData + WBCodeDir;

                    if (Directory.Exists(TheDir))
                    {
                        string TheDirWB;

                        int Cpt = 0;
                        int BkyCpt;
                        int TheIndex;
                        string TheClient;
                        string ThePattern;

                        string gSbky = "";
                        string gActbky = "";
                        string gDbkcode = "";


                        // Connection to the current company folder. The Param read and every table
                        // dropped, created and filled later in this method use this string, so all
                        // output tables land in TheDir and never in an archive folder.
                        string gstrSQLConnection = "Provider=Advantage.OLEDB.1;Data Source=" + TheDir + ";Persist Security Info=False;Advantage Server Type=ADS_LOCAL_SERVER;Advantage Table Type=ADS_CDX;TrimTrailingSpaces=TRUE;";


                        // Get_Bky_WB_Infos returns true even when it read nothing. An empty
                        // PeriodCpt then reaches the next lines, where PeriodCpt[BkyCpt - 1]
                        // throws and the outer catch returns false.
                        if (Get_Bky_WB_Infos(gstrSQLConnection, "", "System", "", WBCodeIn, false, ref PeriodCpt, ref Cpt, ref gSbky, ref gActbky, ref gDbkcode))
                        {
                            BkyCpt = PeriodCpt.Count;
                            // ActBky is the year count as a Bky_Wb code: 5 years give "5", 11 give
                            // "B".
                            Wb_Hist.ActBky = Bky_Wb(BkyCpt);

                            // With one or two years the code is "1". Otherwise it is
                            // Get_Bky_WB_Infos's two-digit count minus one, e.g. "04" for 5 years.
                            // Single | evaluates both comparisons.
                            Wb_Hist.Sbky = BkyCpt == 1 | BkyCpt == 2 ? "1" : gSbky;
                            // The newest year's two-digit number, e.g. "05". It names the DBK file
                            // that the current folder is checked for.
                            Wb_Hist.Dbk = PeriodCpt[BkyCpt - 1].BOOKYear_Str;

                            Wb_Hist.Arr_Dir_WB = new Arr_Dir_WB_Struc[BkyCpt];

                            // ForcedDbk = Dbk makes WB_Analyse_Dir accept only
                            // <WBCodeIn>_DBK_<Dbk>.DBF. WB_Analyse_Dir returns false only on an
                            // exception such as an unreadable folder; a missing file is not a
                            // failure at this point.
                            if (WB_Analyse_Dir(TheDir, WBCodeIn, MaxBky, ref DirWb, ref BigRetMsg, Wb_Hist.Dbk))
                            {
                                int TheIndex1 = 0;

                                // When the current folder holds the newest year's DBK file, it
                                // supplies both the newest year (ExCpt 2) and the year before it
                                // (ExCpt 1). Example: 5 years with _DBK_05 present give TheIndex1
                                // = 4, filling slots 4 and 3, both pointing to TheDir.
                                if (DirWb.DbkNum.isInteger() && DirWb.DbkNum.Equals(Wb_Hist.Dbk))
                                {
                                    TheIndex1 = int.Parse(DirWb.DbkNum) - 1;
                                    Wb_Hist.Arr_Dir_WB[TheIndex1] = new Arr_Dir_WB_Struc();
                                    Wb_Hist.Arr_Dir_WB[TheIndex1].Bky = PeriodCpt[TheIndex1].BOOKYear_Str;
                                    Wb_Hist.Arr_Dir_WB[TheIndex1].Bky_Short = PeriodCpt[TheIndex1].ShortLabel;

                                    Wb_Hist.Arr_Dir_WB[TheIndex1].Dir = TheDir;
                                    Wb_Hist.Arr_Dir_WB[TheIndex1].DbkNum = DirWb.DbkNum;
                                    Wb_Hist.Arr_Dir_WB[TheIndex1].WBCodeArch = WBCodeIn;
                                    Wb_Hist.Arr_Dir_WB[TheIndex1].ExCpt = 2;

                                    if (TheIndex1 > 0)
                                    {
                                        Wb_Hist.Arr_Dir_WB[TheIndex1 - 1] = new Arr_Dir_WB_Struc();
                                        Wb_Hist.Arr_Dir_WB[TheIndex1 - 1].Bky = PeriodCpt[TheIndex1 - 1].BOOKYear_Str;
                                        Wb_Hist.Arr_Dir_WB[TheIndex1 - 1].Bky_Short = PeriodCpt[TheIndex1 - 1].ShortLabel;

                                        Wb_Hist.Arr_Dir_WB[TheIndex1 - 1].Dir = TheDir;
                                        Wb_Hist.Arr_Dir_WB[TheIndex1 - 1].DbkNum = DirWb.DbkNum;
                                        Wb_Hist.Arr_Dir_WB[TheIndex1 - 1].WBCodeArch = WBCodeIn;
                                        Wb_Hist.Arr_Dir_WB[TheIndex1 - 1].ExCpt = 1;
                                    }
                                    else
                                    {
                                    }
                                }
                                else
                                {
                                    // Otherwise only an empty slot 0 is created, since TheIndex1
                                    // is still 0 and the inner test cannot hold. Its empty
                                    // Bky_Short makes the scan below count slot 0 as a missing
                                    // year.
                                    Wb_Hist.Arr_Dir_WB[TheIndex1] = new Arr_Dir_WB_Struc();
                                    if (TheIndex1 > 0)
                                    {
                                        Wb_Hist.Arr_Dir_WB[TheIndex1 - 1] = new Arr_Dir_WB_Struc();
                                    }
                                }
                            }
                            else
                            {
                                BigRetMsg = "Error first Dbk";

                                return false;
                            }
                        }
                        else
                        {
                            BigRetMsg = "Error first Period";

                            return false;
                        }


                        // Archive folders sit directly in DirData and are matched by name:
                        // WBCodeDir followed by a hyphen and anything, e.g. ABC-2019 for WBCodeDir
                        // ABC.
                        ThePattern = WBCodeDir + "-*";

                        string[] ArchiveDirs = Directory.GetDirectories(DirData, ThePattern, SearchOption.TopDirectoryOnly);


                        for (int i = 0; i < ArchiveDirs.Length; i++)
                        {

                            TheDirWB = DirData + ArchiveDirs[i].GetChildDirectory();
                            // The table prefix inside an archive is WBCodeIn and a hyphen,
                            // followed by the child folder name with its first WBCodeDir.Length +
                            // 1 characters (the prefix and hyphen that ThePattern matched)
                            // removed. Folder ABC-2019 with WBCodeIn XYZ gives XYZ-2019.
                            TheClient = WBCodeIn + "-" + ArchiveDirs[i].GetChildDirectory().Substring(WBCodeDir.Length + 1);

                            // A fresh analysis, so an archive without a DBK file fills no slot
                            // with the DBK number of the folder before it.
                            DirWb = new Arr_Dir_WB_Struc();

                            // Without ForcedDbk, any <TheClient>_DBK_nn.DBF is accepted. Year nn
                            // fills slot nn-1 with ExCpt 1, replacing whatever the current folder
                            // or an earlier archive put there. A number above BkyCpt, or 00,
                            // indexes outside the array, and the catch returns false.
                            if (WB_Analyse_Dir(TheDirWB, TheClient, MaxBky, ref DirWb, ref BigRetMsg))
                            {
                                TheIndex = 0;

                                if (DirWb.DbkNum.isInteger())
                                {
                                    TheIndex = int.Parse(DirWb.DbkNum) - 1;
                                    Wb_Hist.Arr_Dir_WB[TheIndex] = new Arr_Dir_WB_Struc();
                                    Wb_Hist.Arr_Dir_WB[TheIndex].Bky = PeriodCpt[TheIndex].BOOKYear_Str;
                                    Wb_Hist.Arr_Dir_WB[TheIndex].Bky_Short = PeriodCpt[TheIndex].ShortLabel;

                                    Wb_Hist.Arr_Dir_WB[TheIndex].Dir = TheDirWB;
                                    Wb_Hist.Arr_Dir_WB[TheIndex].DbkNum = DirWb.DbkNum;
                                    Wb_Hist.Arr_Dir_WB[TheIndex].WBCodeArch = TheClient;
                                    Wb_Hist.Arr_Dir_WB[TheIndex].ExCpt = 1;

                                }
                                else
                                {
                                }
                            }
                            else
                            {
                            }


                        }

                        // DbkOrigine becomes the lowest slot of the unbroken run of found years
                        // ending at the newest one. Example: 6 years with slots 5, 4 and 2 filled;
                        // the downward scan stops at empty slot 3, giving 4, so only years 5 and 6
                        // are used even though slot 2 holds data. When no slot is empty,
                        // DbkOrigine stays 0.
                        int DbkOrigine = 0;

                        for (int i = BkyCpt - 1; i >= 0; i--)
                        {
                            if (Wb_Hist.Arr_Dir_WB[i] == null || string.IsNullOrEmpty(Wb_Hist.Arr_Dir_WB[i].Bky_Short))
                            {
                                DbkOrigine = i + 1;
                                break;
                            }
                        }

                        int FirstData;

                        // MaxBky keeps only the newest MaxBky years when that is fewer than the
                        // run found. Example: BkyCpt 5, MaxBky 2 and DbkOrigine 0 give FirstData
                        // 3, so slots 4 and 3 are used. MaxBky 0, or a MaxBky covering the whole
                        // run (BkyCpt - MaxBky may then be negative), keeps DbkOrigine.
                        if (((BkyCpt - MaxBky) <= DbkOrigine) | (MaxBky.Equals(0)))
                        {
                            FirstData = DbkOrigine;
                        }
                        else
                        {
                            FirstData = (BkyCpt - MaxBky);
                        }

                        DbkOrigine = FirstData;

                        string TheQuery = "";

                        string TheConnect = "";

                        // One recordset variable serves every source query; each
                        // Yvda_Make_DisconectRecset4 call replaces it through the ref.
                        Recordset RecLoad = new Recordset();

                        // Loads each kept year's balances from the folder its slot points to,
                        // newest year first. The DbkOrigine scan ensures every slot in this range
                        // is non-null with a non-empty label, and every such slot also has its Dir
                        // and WBCodeArch set.
                        for (int i = BkyCpt - 1; i >= DbkOrigine; i--)
                        {

                            p.Operation = "Processing " + Wb_Hist.Arr_Dir_WB[i].Bky_Short;

                            // This differs from the output connection only in Mode=Read and in the
                            // Data Source, which is the slot's folder.
                            TheConnect = "Provider=Advantage.OLEDB.1;Data Source=" + Wb_Hist.Arr_Dir_WB[i].Dir + ";Mode=Read;Persist Security Info=False;Advantage Server Type=ADS_LOCAL_SERVER;Advantage Table Type=ADS_CDX;TrimTrailingSpaces=TRUE;";



                            // The quotes keep a name such as XYZ-2019_ACF as a single table
                            // identifier.
                            TheQuery = "\"" + Wb_Hist.Arr_Dir_WB[i].WBCodeArch + "_ACF\"";
                            string TheWhere = "";

                            // Only the newest year (i == BkyCpt - 1) reads the second set of
                            // totals. There, TotDeb is TOTDEB1 + TotDeb2 for accounts whose Number
                            // sorts below "6" and TotDeb2 alone otherwise, credits likewise, and
                            // rows with all four totals zero are skipped. Older years read TOTDEB1
                            // and TOTCre1 only and skip rows where both are zero. Both keep TYPE
                            // '3' rows only.
                            if (i.Equals(BkyCpt - 1))
                            {
                                TheWhere = " Where  TYPE = '3' and not (TOTDEB1 =0 and TotDeb2 =0 and TotCre1=0 and TotCre2=0)";
                                TheQuery = "select iif (left(Number,1)<'6',TOTDEB1 + TotDeb2,TotDeb2) as TotDeb, iif (left(Number,1)<'6',TOTCre1 + TotCre2,TotCre2) as TotCre, Number from " + TheQuery + TheWhere;
                            }
                            else
                            {
                                TheWhere = " Where  TYPE = '3' and not (TOTDEB1=0 and TotCre1=0)";
                                TheQuery = "select TOTDEB1 as TotDeb, TOTCre1 as TotCre, Number from " + TheQuery + TheWhere;
                            }


                            if (Yvda_Make_DisconectRecset4(TheConnect, TheQuery, ref RecLoad, ref BigRetMsg, 0, 0, false))

                            {
                                // RecordCount is exact for the client-side recordset, so the array
                                // fits the rows read. ToArr starts at -1 so the first row lands at
                                // index 0.
                                Wb_Hist.Arr_Dir_WB[i].Arr_Acf = new Arr_Acf_Struc[RecLoad.RecordCount];

                                Int32 ToArr = -1;

                                while (!RecLoad.EOF)
                                {
                                    ToArr = ToArr + 1;

                                    Wb_Hist.Arr_Dir_WB[i].Arr_Acf[ToArr] = new Arr_Acf_Struc();
                                    Wb_Hist.Arr_Dir_WB[i].Arr_Acf[ToArr].Number = (RecLoad.Fields["Number"].Value).o();
                                    // double.Parse reads the field text with the current culture's
                                    // number format. Text it cannot read throws, and the outer
                                    // catch returns false.
                                    Wb_Hist.Arr_Dir_WB[i].Arr_Acf[ToArr].Debit = double.Parse((RecLoad.Fields["TotDeb"].Value).o());
                                    Wb_Hist.Arr_Dir_WB[i].Arr_Acf[ToArr].Credit = double.Parse((RecLoad.Fields["TotCre"].Value).o());
                                    // Solde is debit minus credit, rounded to 2 places: a debit of
                                    // 100.456 and a credit of 20 give 80.46.
                                    Wb_Hist.Arr_Dir_WB[i].Arr_Acf[ToArr].Solde = System.Math.Round(Wb_Hist.Arr_Dir_WB[i].Arr_Acf[ToArr].Debit - Wb_Hist.Arr_Dir_WB[i].Arr_Acf[ToArr].Credit, 2);

                                    RecLoad.MoveNext();

                                }
                            }
                            else

                            {
                                // A failed or empty query leaves an empty array, so the later copy
                                // loops write nothing for this year instead of meeting a null.
                                Wb_Hist.Arr_Dir_WB[i].Arr_Acf = new Arr_Acf_Struc[0];

                            }


                            //' Now CSF
                            TheQuery = "\"" + Wb_Hist.Arr_Dir_WB[i].WBCodeArch + "_CSF\"";


                            // CSF rows have TYPE below '3'. The newest year takes TotDeb2 and
                            // TotCre2 alone, without adding TOTDEB1, and skips rows with all four
                            // totals zero; older years use TOTDEB1 and TOTCre1, as for ACF.
                            if (i.Equals(BkyCpt - 1))
                            {
                                TheWhere = " Where  TYPE < '3' and not (TOTDEB1 =0 and TotDeb2 =0 and TotCre1=0 and TotCre2=0)";
                                TheQuery = "select TotDeb2 as TotDeb, TotCre2 as TotCre, Number,Type from " + TheQuery + TheWhere;
                            }
                            else
                            {
                                TheWhere = " Where  TYPE < '3' and not (TOTDEB1=0 and TotCre1=0)";
                                TheQuery = "select TOTDEB1 as TotDeb, TOTCre1 as TotCre, Number,Type from " + TheQuery + TheWhere;
                            }

                            if (Yvda_Make_DisconectRecset4(TheConnect, TheQuery, ref RecLoad, ref BigRetMsg, 0, 0, false))

                            {
                                Wb_Hist.Arr_Dir_WB[i].Arr_Csf = new Arr_Csf_Struc[RecLoad.RecordCount];

                                Int32 ToArr = -1;

                                while (!(RecLoad.EOF))
                                {
                                    ToArr = ToArr + 1;

                                    Wb_Hist.Arr_Dir_WB[i].Arr_Csf[ToArr] = new Arr_Csf_Struc();
                                    Wb_Hist.Arr_Dir_WB[i].Arr_Csf[ToArr].Number = (RecLoad.Fields["Number"].Value).o();
                                    Wb_Hist.Arr_Dir_WB[i].Arr_Csf[ToArr].Debit = double.Parse((RecLoad.Fields["TotDeb"].Value).o());
                                    Wb_Hist.Arr_Dir_WB[i].Arr_Csf[ToArr].Credit = double.Parse((RecLoad.Fields["TotCre"].Value).o());
                                    Wb_Hist.Arr_Dir_WB[i].Arr_Csf[ToArr].Type = (RecLoad.Fields["Type"].Value).o();
                                    Wb_Hist.Arr_Dir_WB[i].Arr_Csf[ToArr].Solde = System.Math.Round(Wb_Hist.Arr_Dir_WB[i].Arr_Csf[ToArr].Debit - Wb_Hist.Arr_Dir_WB[i].Arr_Csf[ToArr].Credit, 2);

                                    RecLoad.MoveNext();

                                }
                            }
                            else
                            {
                                Wb_Hist.Arr_Dir_WB[i].Arr_Csf = new Arr_Csf_Struc[0];
                            }
                        }

                        // Output connection, opened below with the same string used for the Param
                        // read, so every output table lives in the current company folder.
                        ADODB.Connection myADOAccessDB = new ADODB.Connection();
                        string stSQLQuery = "";

                        object RienLa = null;


                        try
                        {
                            p.Operation = "Dropping Tables";

                            myADOAccessDB.Open(gstrSQLConnection);

                            // All six output tables are dropped whatever ByMonth and PandL say.
                            // ADODBExecute swallows errors, so dropping a table that is not there
                            // does not stop the method. BigRetMsg only keeps the outcome of the
                            // last call.
                            ADODBExecute(myADOAccessDB, "DROP Table \"" + WBCodeIn + "_ACFHST\"", ref BigRetMsg);
                            ADODBExecute(myADOAccessDB, "DROP Table \"" + WBCodeIn + "_CSFHST\"", ref BigRetMsg);
                            ADODBExecute(myADOAccessDB, "DROP Table \"" + WBCodeIn + "_ACFGLB\"", ref BigRetMsg);
                            ADODBExecute(myADOAccessDB, "DROP Table \"" + WBCodeIn + "_CSFGLB\"", ref BigRetMsg);
                            ADODBExecute(myADOAccessDB, "DROP Table \"" + WBCodeIn + "_ACFMTH\"", ref BigRetMsg);
                            ADODBExecute(myADOAccessDB, "DROP Table \"" + WBCodeIn + "_PandL\"", ref BigRetMsg);
                            // ACFHST and CSFHST hold one row per account per kept year, tagged
                            // with BKY and BKYSHORT; both are recreated on every run.
                            stSQLQuery = "create table \"" + WBCodeIn + "_ACFHST\"  ( NUMBER Char( 8 ), BKY Char(2),BKYSHORT Char(20), CREDIT Numeric( 17 ,3 ), DEBIT Numeric( 17 ,3 ), SOLDE Numeric( 17 ,3 )); ";

                            ADODBExecute(myADOAccessDB, stSQLQuery, ref BigRetMsg);
                            stSQLQuery = "create table \"" + WBCodeIn + "_CSFHST\"  ( NUMBER Char( 10 ),TYPE Char(1), BKY Char(2),BKYSHORT Char(20), CREDIT Numeric( 17 ,3 ), DEBIT Numeric( 17 ,3 ), SOLDE Numeric( 17 ,3 )); ";
                            ADODBExecute(myADOAccessDB, stSQLQuery, ref BigRetMsg);

                            // ACFMTH and PandL are created only when asked for; their rows also
                            // carry a period code and a line count.
                            if (ByMonth)
                            {
                                stSQLQuery = "create table \"" + WBCodeIn + "_ACFMTH\"  (  NUMBER Char( 8 ), BKY Char(2),BKYSHORT Char(20),PRD Char(2), CREDIT Numeric( 17 ,3 ), DEBIT Numeric( 17 ,3 ), SOLDE Numeric( 17 ,3 ), TLines INTEGER); ";
                                ADODBExecute(myADOAccessDB, stSQLQuery, ref BigRetMsg);

                            }

                            if (PandL)
                            {
                                stSQLQuery = "create table \"" + WBCodeIn + "_PandL\"  (  BKY Char(2),BKYSHORT Char(20),PRD Char(2), TType Char(10), Third_Code Char(10), Account Char(10), CREDIT Numeric( 17 ,3 ), DEBIT Numeric( 17 ,3 ), SOLDE Numeric( 17 ,3 ), TLines INTEGER); ";

                                ADODBExecute(myADOAccessDB, stSQLQuery, ref BigRetMsg);

                            }


                            stSQLQuery = "";


                            // Each GLB table starts with its key columns and gets three Numeric
                            // columns per kept year appended below. The result is one row per
                            // account, with a Deb_, Cre_ and Sol_ column for each year.
                            string chsqlTable_ACF = "create table \"" + WBCodeIn + "_ACFGLB\" ( NUMBER Char( 8 )";
                            string chsqlTable_CSF = "create table \"" + WBCodeIn + "_CSFGLB\" ( NUMBER Char( 10 ), TYPE Char(1)";

                            // CurBkyFirst only sets the column order in the GLB tables: the newest
                            // year's columns come first when true, the oldest year's when false.
                            // Rows are later filled by column name, so both orders hold the same
                            // data.
                            if (CurBkyFirst)
                            {
                                for (int i = BkyCpt - 1; i >= DbkOrigine; i--)
                                {

                                    p.Operation = "Consolidate " + Wb_Hist.Arr_Dir_WB[i].Bky_Short;

                                    string ColSuffix = Wb_Hist.Arr_Dir_WB[i].Bky_Short.Replace(" ", "");

                                    // The column suffix is Right(4) of the label with its dots
                                    // removed. The fill loops below build it the same way so that
                                    // the names match.
                                    ColSuffix = Wb_Hist.Arr_Dir_WB[i].Bky_Short.Replace(".", "");

                                    ColSuffix = ColSuffix.Right(4);
                                    stSQLQuery = stSQLQuery + " , ";

                                    stSQLQuery = stSQLQuery + "Deb_" + ColSuffix + " Numeric( 17 ,3 )";
                                    stSQLQuery = stSQLQuery + " , Cre_" + ColSuffix + " Numeric( 17 ,3 )";
                                    stSQLQuery = stSQLQuery + " , Sol_" + ColSuffix + " Numeric( 17 ,3 )";
                                }
                            }
                            else
                            {
                                for (int i = DbkOrigine; i < BkyCpt; i++)
                                {

                                    p.Operation = "Consolidate " + Wb_Hist.Arr_Dir_WB[i].Bky_Short;

                                    string ColSuffix = Wb_Hist.Arr_Dir_WB[i].Bky_Short.Replace(" ", "");
                                    ColSuffix = Wb_Hist.Arr_Dir_WB[i].Bky_Short.Replace(".", "");
                                    ColSuffix = ColSuffix.Right(4);
                                    stSQLQuery = stSQLQuery + " , ";
                                    stSQLQuery = stSQLQuery + "Deb_" + ColSuffix + " Numeric( 17 ,3 )";
                                    stSQLQuery = stSQLQuery + " , Cre_" + ColSuffix + " Numeric( 17 ,3 )";
                                    stSQLQuery = stSQLQuery + " , Sol_" + ColSuffix + " Numeric( 17 ,3 )";

                                }
                            }



                            // The same column list completes both CREATE statements. For one year
                            // whose label ends in 2021 it reads " , Deb_2021 Numeric( 17 ,3 ) ,
                            // Cre_2021 … , Sol_2021 …".
                            chsqlTable_ACF = chsqlTable_ACF + stSQLQuery + ");";
                            chsqlTable_CSF = chsqlTable_CSF + stSQLQuery + ");";
                            ADODBExecute(myADOAccessDB, chsqlTable_ACF, ref BigRetMsg);
                            ADODBExecute(myADOAccessDB, chsqlTable_CSF, ref BigRetMsg);

                        }
                        catch (Exception ex)
                        {
                            // Only an exception raised directly here ends the method at this
                            // point, such as the output connection failing to open. Failing DDL
                            // statements do not, because ADODBExecute catches them.
                            BigRetMsg = ex.Message;
                            return false;
                        }



                        // Empties the tables just created. These Execute calls are not wrapped, so
                        // a table that is missing, for instance because its CREATE failed, throws
                        // to the outer catch.
                        stSQLQuery = "Delete from \"" + WBCodeIn + "_ACFHST\" ";

                        myADOAccessDB.Execute(stSQLQuery, out RienLa, -1);

                        stSQLQuery = "Delete from \"" + WBCodeIn + "_ACFGLB\" ";

                        myADOAccessDB.Execute(stSQLQuery, out RienLa, -1);

                        stSQLQuery = "Delete From \"" + WBCodeIn + "_CSFHST\" ";
                        myADOAccessDB.Execute(stSQLQuery, out RienLa, -1);

                        stSQLQuery = "Delete From \"" + WBCodeIn + "_CSFGLB\" ";

                        myADOAccessDB.Execute(stSQLQuery, out RienLa, -1);

                        if (ByMonth)
                        {
                            stSQLQuery = "Delete From \"" + WBCodeIn + "_ACFMTH\" ";

                            myADOAccessDB.Execute(stSQLQuery, out RienLa, -1);
                        }

                        if (PandL)
                        {
                            stSQLQuery = "Delete From \"" + WBCodeIn + "_Pandl\" ";

                            myADOAccessDB.Execute(stSQLQuery, out RienLa, -1);
                        }


                        // Open() without arguments reopens with the connection string kept from
                        // the first Open.
                        myADOAccessDB.Close();

                        myADOAccessDB.Open();

                        ADODB.Recordset recDst_DAC = new ADODB.Recordset();

                        // A keyset cursor with optimistic locking lets rows be added with AddNew
                        // and written one at a time by Update.
                        recDst_DAC.Open("select * from " + WBCodeIn + "_ACFHST", myADOAccessDB, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic, -1);

                        // ACFHST receives every loaded ACF row of each kept year, newest year
                        // first. BKY is the slot's two-digit year number and BKYSHORT its label.
                        for (int i = BkyCpt - 1; i >= DbkOrigine; i--)
                        {
                            int max = Wb_Hist.Arr_Dir_WB[i].Arr_Acf.Length;

                            for (int j = 0; j < max; j++)
                            {

                                recDst_DAC.AddNew(Type.Missing, Type.Missing);

                                recDst_DAC.Fields["Number"].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Acf[j].Number;
                                recDst_DAC.Fields["Credit"].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Acf[j].Credit;
                                recDst_DAC.Fields["Debit"].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Acf[j].Debit;
                                recDst_DAC.Fields["Solde"].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Acf[j].Solde;

                                recDst_DAC.Fields["BKY"].Value = Wb_Hist.Arr_Dir_WB[i].Bky;
                                recDst_DAC.Fields["BKYSHORT"].Value = Wb_Hist.Arr_Dir_WB[i].Bky_Short;


                                recDst_DAC.Update(Type.Missing, Type.Missing);

                            }
                        }


                        recDst_DAC.Close();

                        ADODB.Recordset recDst_SAC = new ADODB.Recordset();

                        // CSFHST is filled in the same way from the CSF arrays.
                        recDst_SAC.Open("select * from " + WBCodeIn + "_CSFHST", myADOAccessDB, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic, -1);

                        for (int i = BkyCpt - 1; i >= DbkOrigine; i--)
                        {
                            int max = Wb_Hist.Arr_Dir_WB[i].Arr_Csf.Length;

                            for (int j = 0; j < max; j++)
                            {

                                recDst_SAC.AddNew(Type.Missing, Type.Missing);

                                recDst_SAC.Fields["Number"].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Csf[j].Number;
                                recDst_SAC.Fields["Credit"].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Csf[j].Credit;
                                recDst_SAC.Fields["Debit"].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Csf[j].Debit;
                                recDst_SAC.Fields["Solde"].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Csf[j].Solde;

                                recDst_SAC.Fields["BKY"].Value = Wb_Hist.Arr_Dir_WB[i].Bky;
                                recDst_SAC.Fields["BKYSHORT"].Value = Wb_Hist.Arr_Dir_WB[i].Bky_Short;

                                recDst_SAC.Update(Type.Missing, Type.Missing);

                            }
                        }


                        recDst_SAC.Close();


                        ADODB.Recordset recDst_AFG = new ADODB.Recordset();

                        recDst_AFG.Open("select * from " + WBCodeIn + "_ACFGLB", myADOAccessDB, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic, -1);

                        // Merges the years into ACFGLB, newest year first. Each account either
                        // gets a new row or has this year's three columns set on the row that a
                        // newer year created. Example: account 400000, present in years 05 and 04,
                        // is added while handling 05 and updated while handling 04, ending with
                        // both years' columns on one row.
                        for (int i = BkyCpt - 1; i >= DbkOrigine; i--)
                        {
                            // The year's columns, named as in the CREATE above.
                            string ColSuffix = Wb_Hist.Arr_Dir_WB[i].Bky_Short.Replace(".", "").Right(4);
                            for (int j = 0; j < Wb_Hist.Arr_Dir_WB[i].Arr_Acf.Length; j++)
                            {

                                // Find searches forward from the current row. MoveFirst after each
                                // account resets the cursor to the top, so every lookup scans the
                                // whole table. The account number is placed between single quotes
                                // in the criterion.
                                recDst_AFG.Find("Number = '" + Wb_Hist.Arr_Dir_WB[i].Arr_Acf[j].Number + "'", 0, ADODB.SearchDirectionEnum.adSearchForward, System.Reflection.Missing.Value);

                                if (recDst_AFG.EOF)
                                {
                                    // An account with an empty Number gets no row.
                                    if (string.IsNullOrEmpty(Wb_Hist.Arr_Dir_WB[i].Arr_Acf[j].Number))
                                    {

                                    }
                                    else
                                    {


                                        recDst_AFG.AddNew(System.Reflection.Missing.Value, System.Reflection.Missing.Value);

                                        recDst_AFG.Fields["NUMBER"].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Acf[j].Number;

                                        recDst_AFG.Fields["Cre_" + ColSuffix].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Acf[j].Credit;
                                        recDst_AFG.Fields["Deb_" + ColSuffix].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Acf[j].Debit;
                                        recDst_AFG.Fields["Sol_" + ColSuffix].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Acf[j].Solde;

                                        recDst_AFG.Update(System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                                    }
                                }
                                else
                                {
                                    recDst_AFG.Fields["Cre_" + ColSuffix].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Acf[j].Credit;
                                    recDst_AFG.Fields["Deb_" + ColSuffix].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Acf[j].Debit;
                                    recDst_AFG.Fields["Sol_" + ColSuffix].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Acf[j].Solde;

                                    recDst_AFG.Update(System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                                }
                                recDst_AFG.MoveFirst();
                            }
                        }


                        recDst_AFG.Close();

                        ADODB.Recordset recDst_SFG = new ADODB.Recordset();

                        recDst_SFG.Open("select * from " + WBCodeIn + "_CSFGLB", myADOAccessDB, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic, -1);

                        // CSFGLB is merged the same way. TYPE is set only when a row is created,
                        // taken from the newest year that has the account.
                        for (int i = BkyCpt - 1; i >= DbkOrigine; i--)
                        {
                            string ColSuffix = Wb_Hist.Arr_Dir_WB[i].Bky_Short.Replace(".", "").Right(4);
                            for (int j = 0; j < Wb_Hist.Arr_Dir_WB[i].Arr_Csf.Length; j++)
                            {

                                recDst_SFG.Find("Number = '" + Wb_Hist.Arr_Dir_WB[i].Arr_Csf[j].Number + "'", 0, ADODB.SearchDirectionEnum.adSearchForward, System.Reflection.Missing.Value);

                                if (recDst_SFG.EOF)
                                {
                                    if (string.IsNullOrEmpty(Wb_Hist.Arr_Dir_WB[i].Arr_Csf[j].Number))
                                    {

                                    }
                                    else
                                    {


                                        recDst_SFG.AddNew(System.Reflection.Missing.Value, System.Reflection.Missing.Value);

                                        recDst_SFG.Fields["NUMBER"].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Csf[j].Number;

                                        recDst_SFG.Fields["Cre_" + ColSuffix].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Csf[j].Credit;
                                        recDst_SFG.Fields["Deb_" + ColSuffix].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Csf[j].Debit;
                                        recDst_SFG.Fields["Sol_" + ColSuffix].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Csf[j].Solde;
                                        recDst_SFG.Fields["TYPE"].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Csf[j].Type;

                                        recDst_SFG.Update(System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                                    }
                                }
                                else
                                {
                                    recDst_SFG.Fields["Cre_" + ColSuffix].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Csf[j].Credit;
                                    recDst_SFG.Fields["Deb_" + ColSuffix].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Csf[j].Debit;
                                    recDst_SFG.Fields["Sol_" + ColSuffix].Value = Wb_Hist.Arr_Dir_WB[i].Arr_Csf[j].Solde;

                                    recDst_SFG.Update(System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                                }
                                recDst_SFG.MoveFirst();
                            }
                        }


                        recDst_SFG.Close();

                        // maintenant on charge le mouvement mensuel 


                        if (ByMonth)
                        {
                            ADODB.Recordset recDst_MTH = new ADODB.Recordset();

                            stSQLQuery = "select * from \"" + WBCodeIn + "_ACFMTH\"";

                            recDst_MTH.Open(stSQLQuery, myADOAccessDB, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic, -1);

                            // Monthly movements come from each kept year's _ACT table in its own
                            // folder, grouped by period and account. Bky_Wb turns the slot's
                            // two-digit year into the Bookyear code: "05" becomes "5" and "12"
                            // becomes "C".
                            for (int i = BkyCpt - 1; i >= DbkOrigine; i--)
                            {
                                p.Operation = "Processing Monthly " + Wb_Hist.Arr_Dir_WB[i].Bky_Short;

                                TheConnect = "Provider=Advantage.OLEDB.1;Data Source=" + Wb_Hist.Arr_Dir_WB[i].Dir + ";Mode=Read;Persist Security Info=False;Advantage Server Type=ADS_LOCAL_SERVER;Advantage Table Type=ADS_CDX;TrimTrailingSpaces=TRUE;";


                                // Positive Amounteur values add up as Debit, negative ones are
                                // negated into Credit, and TLines counts rows with a Docnumber.
                                // Amounts 100, -30 and 50 in one group give Debit 150, Credit 30,
                                // TLines 3 and, below, Solde 120. Entries with an empty account or
                                // with dbkcode REOPEN are left out.
                                string TheRequest = "SELECT Sum(IIf([amounteur]>0,[Amounteur],0)) AS Debit, Sum(IIf([amounteur]<0,-[Amounteur],0)) AS Credit, Count(Docnumber) as TLines, period,Accountgl as Number";
                                string TheBkyWB = Bky_Wb(Wb_Hist.Arr_Dir_WB[i].Bky);
                                TheRequest = TheRequest + " from \"" + Wb_Hist.Arr_Dir_WB[i].WBCodeArch + "_ACT\" Where Bookyear='" + TheBkyWB + "' and accountgl<>'' and dbkcode<>'REOPEN'";
                                TheRequest = TheRequest + " GROUP BY bookyear, period,Accountgl;";

                                // A year whose query fails or returns no rows adds nothing, and
                                // the loop moves on to the next year.
                                if (Yvda_Make_DisconectRecset4(TheConnect, TheRequest, ref RecLoad, ref BigRetMsg, 0, 0, false))
                                {
                                    while (!(RecLoad.EOF))
                                    {
                                        recDst_MTH.AddNew(System.Reflection.Missing.Value, System.Reflection.Missing.Value);

                                        recDst_MTH.Fields["Number"].Value = RecLoad.Fields["Number"].Value;

                                        recDst_MTH.Fields["Prd"].Value = RecLoad.Fields["Period"].Value;
                                        recDst_MTH.Fields["Debit"].Value = RecLoad.Fields["Debit"].Value;
                                        recDst_MTH.Fields["Credit"].Value = RecLoad.Fields["Credit"].Value;
                                        // Same rounding as for the balances: debit minus credit to
                                        // 2 places.
                                        recDst_MTH.Fields["Solde"].Value = System.Math.Round(double.Parse((RecLoad.Fields["Debit"].Value).o()) - double.Parse((RecLoad.Fields["Credit"].Value).o()), 2);

                                        recDst_MTH.Fields["TLines"].Value = RecLoad.Fields["TLines"];
                                        recDst_MTH.Fields["BKY"].Value = Wb_Hist.Arr_Dir_WB[i].Bky;
                                        recDst_MTH.Fields["BKYSHORT"].Value = Wb_Hist.Arr_Dir_WB[i].Bky_Short;



                                        recDst_MTH.Update(System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                                        RecLoad.MoveNext();

                                    }
                                }
                                else
                                {

                                }
                            }

                            recDst_MTH.Close();
                        }

                        if (PandL)
                        {
                            ADODB.Recordset recDst_PanL = new ADODB.Recordset();

                            stSQLQuery = "select * from \"" + WBCodeIn + "_PandL\"";

                            recDst_PanL.Open(stSQLQuery, myADOAccessDB, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic, -1);

                            // P&L rows come from entries with accountgl from "6" up (a text
                            // comparison), a non-null AccountRp, doctype '3' and a dbkcode other
                            // than REOPEN. They are grouped by period, DbkType, AccountRp and
                            // Accountgl, with the same Debit, Credit and TLines sums as the
                            // monthly table.
                            for (int i = BkyCpt - 1; i >= DbkOrigine; i--)
                            {
                                p.Operation = "Processing P&L " + Wb_Hist.Arr_Dir_WB[i].Bky_Short;

                                TheConnect = "Provider=Advantage.OLEDB.1;Data Source=" + Wb_Hist.Arr_Dir_WB[i].Dir + ";Mode=Read;Persist Security Info=False;Advantage Server Type=ADS_LOCAL_SERVER;Advantage Table Type=ADS_CDX;TrimTrailingSpaces=TRUE;";


                                string TheRequest = "SELECT Sum(IIf([amounteur]>0,[Amounteur],0)) AS Debit, Sum(IIf([amounteur]<0,-[Amounteur],0)) AS Credit, Count(Docnumber) as TLines, period,DbkType, AccountRp , Accountgl";
                                string TheBkyWB = Bky_Wb(Wb_Hist.Arr_Dir_WB[i].Bky);
                                TheRequest = TheRequest + " from \"" + Wb_Hist.Arr_Dir_WB[i].WBCodeArch + "_ACT\" Where Bookyear='" + TheBkyWB + "' and accountgl>='6' and dbkcode<>'REOPEN' and not Accountrp is null and doctype='3'";
                                TheRequest = TheRequest + " GROUP BY bookyear, period,DbkType,AccountRp,Accountgl;";

                                if (Yvda_Make_DisconectRecset4(TheConnect, TheRequest, ref RecLoad, ref BigRetMsg, 0, 0, false))
                                {
                                    while (!(RecLoad.EOF))
                                    {
                                        recDst_PanL.AddNew(System.Reflection.Missing.Value, System.Reflection.Missing.Value);

                                        recDst_PanL.Fields["Third_Code"].Value = RecLoad.Fields["accountRp"].Value;
                                        // TType is "2" when DbkType reads as a number below 3 and
                                        // "1" otherwise. A DbkType that int.Parse cannot read
                                        // throws, and the method returns false.
                                        recDst_PanL.Fields["TType"].Value = int.Parse((RecLoad.Fields["DbkType"].Value).o()) < 3 ? "2" : "1"; // Achat 1 Vente

                                        recDst_PanL.Fields["Account"].Value = RecLoad.Fields["AccountGl"].Value;
                                        recDst_PanL.Fields["Prd"].Value = RecLoad.Fields["Period"].Value;
                                        recDst_PanL.Fields["Debit"].Value = RecLoad.Fields["Debit"].Value;
                                        recDst_PanL.Fields["Credit"].Value = RecLoad.Fields["Credit"].Value;
                                        recDst_PanL.Fields["Solde"].Value = System.Math.Round(double.Parse((RecLoad.Fields["Debit"].Value).o()) - double.Parse((RecLoad.Fields["Credit"].Value).o()), 2);

                                        recDst_PanL.Fields["TLines"].Value = RecLoad.Fields["TLines"];
                                        recDst_PanL.Fields["BKY"].Value = Wb_Hist.Arr_Dir_WB[i].Bky;
                                        recDst_PanL.Fields["BKYSHORT"].Value = Wb_Hist.Arr_Dir_WB[i].Bky_Short;



                                        recDst_PanL.Update(System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                                        RecLoad.MoveNext();

                                    }
                                }
                                else
                                {

                                }
                            }

                            recDst_PanL.Close();
                        }



                        // All output recordsets are closed by this point; closing the output
                        // connection ends a successful run.
                        myADOAccessDB.Close();

                        return true;
                    }
                    else
                    {

                        // A missing company folder is not an error: nothing is read or written,
                        // and true is returned.
                        return true;
                    }


                }

                catch (Exception ex)
                {

                    // Any other exception returns false with its text, e.g. a DBK number outside
                    // Arr_Dir_WB or a value that fails to parse.
                    BigRetMsg = ex.Message;

                    return false;
                }
            }

        }

        /// <summary>
        /// Runs one statement and reports failure through the return value and bigRetMsg instead of
        /// throwing. bigRetMsg is cleared first, so after a series of calls it only shows the last
        /// call's error, or "" if that call worked. The callers in this class ignore the return
        /// value.
        /// </summary>
        private bool ADODBExecute(Connection oConn, string cmd, ref string bigRetMsg)
        {
            bigRetMsg = "";

            object RienLa = null;

            try
            {
                oConn.Execute(cmd, out RienLa, -1);

                return true;
            }
            catch (Exception ex)
            {
                bigRetMsg = ex.Message;
                return false;
            }

        }


        /// <summary>
        /// Sets DirWb.DbkNum to the two digits of a &lt;WBCodeIn&gt;_DBK_nn.DBF file in DirIn. When
        /// ForcedDbk is given, only the file &lt;WBCodeIn&gt;_DBK_&lt;ForcedDbk&gt;.DBF counts.
        /// DbkNum is left untouched when no such file exists, and the method still returns true. It
        /// returns false only on an exception, such as a missing folder, with the text in
        /// BigRetMsg.
        /// </summary>
        public bool WB_Analyse_Dir(string DirIn, string WBCodeIn, int MaxBky, ref Arr_Dir_WB_Struc DirWb, ref string BigRetMsg, string ForcedDbk = "")
        {

            bool ACFFound = false;
            bool CSFFound = false;

            bool Dbkfound = false;

            try
            {
                DirIn = DirIn.Check_End_Directory(false);

                // The comparisons below assume GetFiles returns each path as DirIn, the platform's
                // separator and the file name.
                string mask = Path.Combine(DirIn, WBCodeIn);

                // Only files directly in DirIn whose names start with WBCodeIn and an underscore
                // are looked at.
                string[] Files = Directory.GetFiles(DirIn, WBCodeIn + "_*.dbf", SearchOption.TopDirectoryOnly);


                if (Files.Length > 0)
                {

                    for (int i = 0; i < Files.Length; i++)
                    {
                        // ACF and CSF files are recognised by a full-path comparison that ignores
                        // case. They only serve to end the scan early.
                        if (Files[i].Equals(mask + "_CSF.DBF", StringComparison.OrdinalIgnoreCase))
                        {
                            CSFFound = true;
                        }
                        else if (Files[i].Equals(mask + "_ACF.DBF", StringComparison.OrdinalIgnoreCase))
                        {
                            ACFFound = true;
                        }
                        else
                        {
                            // With no ForcedDbk, any two-digit DBK file is taken. When several
                            // exist, the last one met in GetFiles order wins, unless the loop has
                            // already stopped.
                            if (string.IsNullOrEmpty(ForcedDbk))
                            {
                                // Backslashes in the path are doubled so that the pattern reads
                                // them literally. The match is not anchored, so it may occur
                                // anywhere in the file path.
                                Match m = Regex.Match(Files[i], string.Format("{0}_DBK_[0-9][0-9].DBF", mask.Replace("\\", @"\\")), RegexOptions.IgnoreCase);

                                if (m.Success)
                                {
                                    Dbkfound = true;

                                    // The number starts 5 characters past the mask, after "_DBK_".
                                    // With mask C:\W\ABC (8 characters), C:\W\ABC_DBK_04.DBF gives
                                    // Substring(13, 2) = "04".
                                    DirWb.DbkNum = Files[i].Substring(mask.Length + 5, 2);

                                }


                            }
                            else
                            {
                                // Both sides are upper-cased and compared ignoring case, so only
                                // the exact forced file name matches.
                                string TestDbk = string.Format("{0}_DBK_{1}.DBF", mask.ToUpper(), ForcedDbk);

                                if (Files[i].ToUpper().Equals(TestDbk, StringComparison.OrdinalIgnoreCase))

                                {
                                    Dbkfound = true;

                                    DirWb.DbkNum = Files[i].Substring(mask.Length + 5, 2);
                                }


                            }
                        }

                        // The scan stops once all three files have been seen; otherwise it goes
                        // through every file.
                        if (ACFFound && CSFFound == true && Dbkfound)
                        {
                            break;
                        }

                    }

                }

                return true;

            }
            catch (Exception ex)
            {
                BigRetMsg = ex.Message;

                return false;
            }

        }


        /// <summary>
        /// Turns a year number into its one-character code. Values below 10, including 0, come back
        /// as their decimal text; 10 and up become letters counting from 'A' (55 + 10 = 65), so 10
        /// gives "A" and 12 gives "C". A string is first converted with Convert.ToInt32, so "05"
        /// gives "5" and a non-number throws. Any other type gives "", and null throws on GetType.
        /// </summary>
        public string Bky_Wb(object Bky)
        {

            int i;

            if (Bky.GetType() == typeof(string))
            {
                i = Convert.ToInt32(Bky);
                if (i < 10)
                {
                    return string.Format("{0}", i);
                }
                else
                {
                    return Convert.ToChar(55 + i).ToString();
                }
            }
            else if (Bky.GetType() == typeof(int))
            {
                i = (int)Bky;
                if (i < 10)
                {
                    return string.Format("{0}", i);
                }
                else
                {
                    return Convert.ToChar(55 + i).ToString();
                }
            }
            else
            {
                return "";

            }


        }

        /// <summary>
        /// Rebuilds _SLBKY, one row per book year, and _SLPRD, with rows per period, from the Param
        /// table. An error while building gives false, with its message in BigRetMsg.
        /// </summary>
        public bool SLBKY_Make_DBF(string WBDirDossier, string WBCodeIn, bool Trace, ref string BigRetMsg)
        {
            ADODB.Recordset oRecSet = new ADODB.Recordset();
            // Declared outside the try so the catch can close the connection if it is still open.
            ADODB.Connection oConn = new ADODB.Connection();
            string stSQLQuery = "";


            ADODB.Recordset rs = new ADODB.Recordset();

            try
            {
                using (FrmWorking p = new FrmWorking(Trace))
                {
                    // UseCat is fixed to false here, so only the company-prefixed <WBCodeIn>_Param
                    // table is read.
                    bool UseCat = false;
                    string RetMsg = "";

                    WBDirDossier = WBDirDossier.Check_End_Directory(false);

                    string gstrSQLConnection = "Provider=Advantage.OLEDB.1;Data Source=" + WBDirDossier + ";Persist Security Info=False;Advantage Server Type=ADS_LOCAL_SERVER;Advantage Table Type=ADS_CDX;TrimTrailingSpaces=TRUE;";

                    List<PeriodCpt_Struc> PeriodCpt = new List<PeriodCpt_Struc>();


                    if (!UseCat)
                    {
                        Yvda_Make_DisconectRecset4(gstrSQLConnection, "select * from " + WBCodeIn + "_Param ", ref oRecSet, ref RetMsg, 0, 0, false);
                    }
                    else
                    {
                        Yvda_Make_DisconectRecset4(gstrSQLConnection, "select * from Param ", ref oRecSet, ref RetMsg, 0, 0, false);
                    }

                    // If the Param query could not run, nothing is built; the method still reports
                    // "Done" and returns true.
                    if (oRecSet.State != (int)ObjectStateEnum.adStateClosed)
                    {

                        oRecSet.MoveFirst();

                        oRecSet.Find("ID='BOOKYEARCOUNT'");

                        // A missing BOOKYEARCOUNT row makes this read fail, and the catch returns
                        // false with the error text.
                        int BkyCount = int.Parse(oRecSet.Fields["Value"].Value.o());

                        oRecSet.MoveFirst();

                        p.Operation = "Dropping Tables";

                        oConn.Open(gstrSQLConnection);

                        // Each table is dropped, recreated and emptied. Errors in these steps are
                        // swallowed by ADODBExecute into the local RetMsg and never reach
                        // BigRetMsg, so a failed CREATE only shows when the table is opened below.
                        ADODBExecute(oConn, string.Format("DROP Table \"{0}_SLBKY\"", WBCodeIn), ref RetMsg);
                        string chsqlTable = string.Format("create table \"{0}_SLBKY\" ( Bookyear Char(1), Periods Char(2),Year_Begin Integer, Year_Cpt Char(40), Year_End Integer,Year_Short Char(40),Bky_Start Date,Bky_End Date )", WBCodeIn);
                        p.Operation = "Creation Tables";
                        ADODBExecute(oConn, chsqlTable, ref RetMsg);

                        ADODBExecute(oConn, "delete from  \"" + WBCodeIn + "_SLBKY\"", ref RetMsg);


                        ADODBExecute(oConn, string.Format("DROP Table \"{0}_SLPRD\"", WBCodeIn), ref RetMsg);
                        chsqlTable = string.Format("create table \"{0}_SLPRD\" ( Bookyear Char(1), Periods Char(2),RealMonth Integer, RealYear Integer, Snp_Period Char(8));", WBCodeIn);
                        p.Operation = "Creation Tables";
                        ADODBExecute(oConn, chsqlTable, ref RetMsg);

                        ADODBExecute(oConn, "delete from  \"" + WBCodeIn + "_SLPRD\"", ref RetMsg);

                        stSQLQuery = "\"" + WBCodeIn + "_SlBky\"";

                        // The table is opened by name (adCmdTable) with a forward-only, optimistic
                        // cursor, which allows rows to be appended with AddNew and Update.
                        rs.Open(stSQLQuery, oConn, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockOptimistic, (int)ADODB.CommandTypeEnum.adCmdTable);

                        // A book year without a Perdate row gets no _SLBKY row.
                        for (int i = 1; i <= BkyCount; i++)
                        {
                            oRecSet.MoveFirst();
                            oRecSet.Find(string.Format("ID='BOOKYEAR{0}.Perdate'", i));

                            if (!oRecSet.EOF)
                            {
                                string TheShortLabel = "";
                                string ParamValue = (oRecSet.Fields["Value"].Value).o().Trim();
                                // Same layout as in Get_Bky_WB_Infos, but built with the DateTime
                                // constructor: the start comes from characters 8–15, the end from
                                // the last 8. An impossible day or month throws, and the method
                                // returns false.
                                DateTime TheBegin = new DateTime(int.Parse(ParamValue.Substring(12, 4)), int.Parse(ParamValue.Substring(10, 2)), int.Parse(ParamValue.Substring(8, 2)));
                                DateTime TheEnd = new DateTime(int.Parse(ParamValue.Substring(ParamValue.Length - 4, 4)), int.Parse(ParamValue.Substring(ParamValue.Length - 6, 2)), int.Parse(ParamValue.Substring(ParamValue.Length - 8, 2)));

                                oRecSet.MoveFirst();
                                oRecSet.Find(string.Format("ID='BOOKYEAR{0}.ShortLabel'", i));

                                if (!oRecSet.EOF)
                                {
                                    TheShortLabel = (oRecSet.Fields["Value"].Value).o().Trim();

                                }
                                else
                                {
                                    // Same fallback label as Get_Bky_WB_Infos, e.g. "Year 03".
                                    TheShortLabel = string.Format("Year {0:00}", +i);
                                }


                                p.Operation = "+Processing " + TheShortLabel;

                                rs.AddNew(System.Reflection.Missing.Value, System.Reflection.Missing.Value);

                                // Same coding as Bky_Wb: 1–9 as digits, 10 and up as letters
                                // starting at 'A'.
                                if (i > 9)
                                {
                                    rs.Fields["BookYear"].Value = Convert.ToChar((55 + i)).ToString();
                                }
                                else
                                {
                                    rs.Fields["BookYear"].Value = i.ToString();
                                }


                                // Joins the two-digit year number and the label, e.g. "03-2021"
                                // for book year 3 labelled 2021.
                                rs.Fields["Year_Cpt"].Value = string.Format("{0:00}-{1}", i, TheShortLabel);

                                // ADODBInitField ignores a value that the field refuses, so the
                                // row is still written without that value.
                                ADODBInitField(ref rs, "Year_Short", TheShortLabel);

                                // The count of 8-character dates minus 2, e.g. 12 for a
                                // 112-character value.
                                ADODBInitField(ref rs, "Periods", ((ParamValue.Length - 16) / 8));
                                ADODBInitField(ref rs, "Year_Begin", TheBegin.Year);
                                ADODBInitField(ref rs, "Year_End", TheEnd.Year);
                                ADODBInitField(ref rs, "Bky_Start", TheBegin);
                                ADODBInitField(ref rs, "Bky_End", TheEnd);

                                rs.Update(System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                            }
                        }

                        rs.Close();

                        stSQLQuery = "\"" + WBCodeIn + "_Slprd\"";

                        rs.Open(stSQLQuery, oConn, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockOptimistic, (int)ADODB.CommandTypeEnum.adCmdTable);

                        // Writes one row per date slot of each year, from slot 0 up to the period
                        // count. A year with 12 periods gets 13 rows, numbered "00" to "12"; the
                        // final 8-character date is not used.
                        for (int i = 1; i <= BkyCount; i++)
                        {
                            oRecSet.MoveFirst();

                            oRecSet.Find(string.Format("ID='BOOKYEAR{0}.Perdate'", i));

                            if (!oRecSet.EOF)
                            {
                                string ParamValue = (oRecSet.Fields["Value"].Value).o().Trim();
                                DateTime TheBegin = new DateTime(int.Parse(ParamValue.Substring(12, 4)), int.Parse(ParamValue.Substring(10, 2)), int.Parse(ParamValue.Substring(8, 2)));
                                DateTime TheEnd = new DateTime(int.Parse(ParamValue.Substring(ParamValue.Length - 4, 4)), int.Parse(ParamValue.Substring(ParamValue.Length - 6, 2)), int.Parse(ParamValue.Substring(ParamValue.Length - 8, 2)));
                                int TheDuree = (ParamValue.Length - 16) / 8;

                                for (int j = 0; j < TheDuree + 1; j++)
                                {
                                    // Slot j is read at offset j*8 as ddMMyyyy. Slot 1 is the date
                                    // that Get_Bky_WB_Infos uses as the year's start.
                                    string TheCurYear = ParamValue.Substring((j * 8 + 4), 4);
                                    string TheCurMonth = ParamValue.Substring((j * 8 + 2), 2);
                                    string TheCurday = ParamValue.Substring((j * 8), 2);


                                    DateTime TheBeginPrd = new DateTime(int.Parse(TheCurYear), int.Parse(TheCurMonth), int.Parse(TheCurday));

                                    rs.AddNew(System.Reflection.Missing.Value, System.Reflection.Missing.Value);

                                    if (i > 9)
                                    {
                                        rs.Fields["BookYear"].Value = Convert.ToChar((55 + i)).ToString();
                                    }
                                    else
                                    {
                                        rs.Fields["BookYear"].Value = i.ToString();
                                    }

                                    if (j == TheDuree + 1)
                                    {
                                        rs.Fields["Periods"].Value = "99";
                                    }
                                    else
                                    {
                                        rs.Fields["Periods"].Value = string.Format("{0:00}", j);
                                    }

                                    rs.Fields["RealYear"].Value = TheBeginPrd.Year;
                                    rs.Fields["RealMonth"].Value = TheBeginPrd.Month;
                                    // Joins the slot's year and its period code, e.g. "2021-03".
                                    rs.Fields["Snp_Period"].Value = TheBeginPrd.Year + "-" + rs.Fields["Periods"].Value;
                                    rs.Update(System.Reflection.Missing.Value, System.Reflection.Missing.Value);
                                }
                            }


                        }

                        rs.Close();


                        oRecSet.Close();

                        oConn.Close();
                    }


                    rs = null;
                    oRecSet = null;
                    oConn = null;



                    p.Operation = "Done";

                    return true;

                }

            }
            catch (Exception ex)
            {
                // On failure the connection is closed if still open, and the exception text goes
                // to BigRetMsg.
                if (oConn != null && oConn.State == (int)ObjectStateEnum.adStateOpen)
                {
                    oConn.Close();
                }
                rs = null;
                oRecSet = null;
                oConn = null;

                BigRetMsg = ex.Message;

                return false;

            }

        }

        /// <summary>
        /// Assigns one field value and returns false instead of throwing when the field name is
        /// unknown or the value is refused. The calls in this class ignore the result.
        /// </summary>
        private bool ADODBInitField(ref Recordset oRecSet, string FieldName, object valeur)
        {
            try
            {
                oRecSet.Fields[FieldName].Value = valeur;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }


}
