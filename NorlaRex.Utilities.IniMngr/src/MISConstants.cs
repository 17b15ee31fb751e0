/*
 * Loads the MIS_Constant database table into memory and substitutes its values into text.
 * MISConstant holds one row. The MISConstants singleton keys rows by constant name followed by
 * dossier, and fills "<[Name]>" tokens for one dossier at a time. ReplaceConstant loads the table
 * on demand through IniDataAccess.CNCSmartWB, and IniReader calls it for each value it parses when
 * substitution is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace NorlaRex.Utilities.IniMngr
{
    public class MISConstant
    {
        private int counter;
        private string dossier;
        private string constant;
        private string value;
        private string moreInfo;

        public int Counter
        {
            get { return counter; }
        }

        public string Dossier { get => dossier; set => dossier = value; }
        public string ConstantName { get => constant; set => constant = value; }
        public string Value { get => value; set => this.value = value; }
        public string MoreInfo { get => moreInfo; set => moreInfo = value; }

        public MISConstant(int counter, string dossier, string constant, string value, string moreInfo)
        {
            this.counter = counter;
            this.Dossier = dossier;
            this.ConstantName = constant;
            this.Value = value;
            this.MoreInfo = moreInfo;
        }
        public MISConstant()
        {
        }
    }

    public class MISConstants
    {
        private static MISConstants instance = null;
        private static readonly object padlock = new object();

        /// <summary>
        /// Keyed by ConstantName and Dossier run together: PATH with dossier 01 gives "PATH01", and
        /// PATH with no dossier gives just "PATH".
        /// </summary>
        Dictionary<string, MISConstant> ConstantList;

        public static MISConstants Inst
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new MISConstants();
                    }
                    return instance;
                }
            }
        }

        private MISConstants()
        {
            ConstantList = new Dictionary<string, MISConstant>();
        }

        public bool Init(string CNCSmartWinbooks)
        {
            if (ConstantList != null)
            {
                // Each load starts from an empty table; if a load fails partway, the rows already
                // read stay in it.
                ConstantList.Clear();
            }

            try
            {
                ADODB.Recordset rs = new ADODB.Recordset();
                rs.Open("select * from MIS_Constant", CNCSmartWinbooks, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, -1);

                MISConstant mCst = null;

                while (rs.EOF != true)
                {
                    // Null text columns become "" through ToString, while a null Counter fails the
                    // int cast and ends the load with false.
                    mCst = new MISConstant( (int)rs.Fields["Counter"].Value, rs.Fields["Dossier"].Value.ToString(), rs.Fields["Constant"].Value.ToString(), rs.Fields["Value"].Value.ToString(), rs.Fields["MoreInfo"].Value.ToString());
                    // A row whose combined key is already present is skipped, so the first row
                    // read wins.
                    if (mCst != null && !ConstantList.ContainsKey(mCst.ConstantName + mCst.Dossier))
                        ConstantList.Add(mCst.ConstantName + mCst.Dossier, mCst);
                    rs.MoveNext();
                }
                rs.Close();
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as an unreachable database or an unusable connect string, only
                // yields false.
                return false;
            }
        }

        public string GetValue(string constantName, string dossier = "")
        {
            // The default dossier "" looks up the plain name; unknown keys answer "key not found".
            if (ConstantList.ContainsKey(constantName + dossier))
            {
                return ConstantList[constantName + dossier].Value;
            }
            else
            {
                return "key not found";
            }
        }

        public string ReplaceConstant(string StringToScan, string dossier = "")
        {
            string tmp;

            // Loads the table lazily on first use; an empty table is retried on every call. When
            // it can't be loaded, the text comes back unchanged.
            if (ConstantList.Count == 0)
            {
                // This reads CNCSmartWB, which loads GREENCONFIG first if needed.
                if (!Init(IniDataAccess.Instance.CNCSmartWB))
                {
                    return StringToScan;
                }
            }
            
            tmp = StringToScan;
            
            // Only constants whose Dossier equals the argument exactly are used. For example, with
            // ROOT=D:\data under dossier "", "<[ROOT]>\in" becomes "D:\data\in".
            foreach (KeyValuePair<string, MISConstant> cst in ConstantList.Where(p => p.Value.Dossier == dossier))
            {
                tmp = tmp.Replace(string.Format("<[{0}]>", cst.Value.ConstantName), cst.Value.Value);
            }
            return tmp;
        }
        
    }
}
