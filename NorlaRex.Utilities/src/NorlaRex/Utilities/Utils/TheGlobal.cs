/*
 * Static helpers for the application. They load the Eview_Maker component to report its version,
 * fold three text fields into an integer checksum, compute the next value of a text counter column
 * through ADODB, report process bitness, and read or write a property by name through reflection.
 * The methods share no state, and only GetNextCounterValue is an instance method.
 */
using EviewMaker;
using System;
using System.Windows;
using System.Windows.Forms;
using System.Configuration;

using System.Security.AccessControl;

using ADODB;

using NorlaRex.Utilities.Utils;
using System.Drawing;
using NorlaRex.Utilities.Extended;
using System.Reflection;

namespace NorlaRex.Utilities.Utils
{
    // Some method with C# application or C dll or VB dll
    public class TheGlobal
    {


        public static string GetEviewMakerVersion()
        {
            Eview_Maker cs = new Eview_Maker();

            object nomCompiled = "YVDA";
            bool fCompiled = true;
            // The ini path comes from the GreenWebIni app setting and falls back to a fixed
            // network path when the setting is missing or empty.
            var iniPath = ConfigurationManager.AppSettings["GreenWebIni"];
            if (String.IsNullOrEmpty(iniPath))
            {
                iniPath = @"\\10.0.0.210\Snpdir_DP\Snpdir_DPBis\SnapShot\IniDir\Green_Web.ini";
            }
            bool qM = false;
            string crypteUrlBDD = null;
            bool crypteLecture = false;

            // The version is requested only after InitDllSRV succeeds. Otherwise the result is
            // "DLLNotLoaded " followed by the component's RetMsgObj.
            if (cs.InitDllSRV(ref nomCompiled, ref fCompiled, ref iniPath, ref qM, ref crypteUrlBDD, ref crypteLecture))
            {
                crypteUrlBDD = "klklk";
                return cs.GetVerSionDll(ref crypteUrlBDD);
            }
            else
            {
                return "DLLNotLoaded " + cs.RetMsgObj;
            }


        }

      
        /// <summary>
        /// Each upper-cased string is folded separately, and the three results are XORed. A
        /// character maps to its low byte mod 27, with 0 replaced by 11, 13 or 17 depending on the
        /// string. So 'A' (65) gives 11, and 'Q' (81) gives 0, which becomes 11 in the first
        /// string.
        /// </summary>
        public static int YVDA_Checksum(string str1, string str2, string str3)
        {
            string nom = str1.ToUpper();
            string prenom = str2.ToUpper();
            string naissance = str3.ToUpper();
            int i;
            byte c;
            int res1 = 1;
            string flag;
            flag = "HAUT";
            for (i = 0; i < nom.Length; i++)
            {
                c = (byte)nom[i];
                c = (byte)(c % 27);
                if (c == 0x0) 
                    c = 11;
                // The value multiplies until it passes 10,000,000 and then divides through
                // DoubleEx.Arrondi until it falls under 100; between those bounds it keeps its
                // last mode. Multiplying only at or below 10,000,000 by at most 26 keeps it under
                // 260,000,001, within int range.
                if (res1 > 10000000)
                    flag = "BAS";
                else if (res1 < 100)
                    flag = "HAUT";
                if (flag == "HAUT")
                {
                    res1 = res1 * c;
                }
                else if (flag == "BAS")
                {
                    res1 = DoubleEx.Arrondi((double)res1 / c);
                }
            }

            int res2 = 1;
            flag = "HAUT";
            // Same folding as the first string, with 13 for a zero residue.
            for (i = 0; i < prenom.Length; i++)
            {
                c = (byte)prenom[i];
                c = (byte)(c % 27);
                if (c == 0x0) 
                    c = 13;
                if (res2 > 10000000)
                    flag = "BAS";
                else if (res2 < 100)
                    flag = "HAUT";

                if (flag == "HAUT")
                {
                    res2 = res2 * c;
                }
                else if (flag == "BAS")
                {
                    res2 = DoubleEx.Arrondi((double)res2 / c);
                }
            }

            int res3 = 1;
            flag = "HAUT";
            // Same folding again, with 17 for a zero residue.
            for (i = 0; i < naissance.Length; i++)
            {
                c = (byte)naissance[i];
                c = (byte)(c % 27);
                if (c == 0x0) 
                    c = 17;

                if (res3 > 10000000)
                    flag = "BAS";
                else if (res3 < 100)
                    flag = "HAUT";

                if (flag == "HAUT")
                {
                    res3 = res3 * c;
                }
                else if (flag == "BAS")
                {
                    res3 = DoubleEx.Arrondi((double)res3 / c);
                }

            }


            // An empty string leaves its partial result at 1.
            return ((res1 ^ res2) ^ res3);
        }


        /// <summary>
        /// Reads MAX(field), optionally filtered, and increments its trailing digits while keeping
        /// the prefix and zero-padded width. On success it sets NextValue and returns true.
        /// Otherwise NextValue is untouched, BigRetMsg gives the reason and the result is false.
        /// </summary>
        public bool GetNextCounterValue(string cnc, string table, string field, ref string NextValue, ref string BigRetMsg, int LengthPadding, string filter = null, string prefix = null)
        {
            bool Retour = false;
            dynamic maximum;
            string stMaximum = string.Empty;
            string requete;
            string partieNum;
            if (string.IsNullOrEmpty(filter))
            {
                requete = string.Format("select Max({0}) as Maximum from {1}", field, table);
            }
            else
            {
                requete = string.Format("select Max({0}) as Maximum from {1} where {2} ", field, table, filter);
            }
            ADODB.Recordset rs = new ADODB.Recordset();
            ADODB.Connection cn = new ADODB.ConnectionClass();
            try
            {
                cn.Open(cnc, "", "", -1);
                rs.Open(requete, cn, CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, -1);
                if (!rs.EOF)
                {
                    if (rs.RecordCount == 1)
                    {
                        maximum = rs.Fields["Maximum"].Value;
                        // Only a text maximum or NULL is accepted; any other type ends in "No
                        // string record.".
                        if (maximum.GetType() == typeof(string) || (object)maximum == DBNull.Value)
                        {
                            stMaximum = StringEx.o(maximum);
                            if (string.IsNullOrEmpty(stMaximum))
                            {
                                // With no existing value the counter is seeded at zero.
                                // LengthPadding 5 builds "{0}{1:D5}", so prefix "AB" gives
                                // "AB00000", and no prefix gives "00000", which is then
                                // incremented.
                                requete = string.Format("{{0}}{{1:D{0}}}", LengthPadding);
                                stMaximum = string.Format(requete, prefix, 0);
                            }
                            // The text after the prefix must parse as an int, and its length fixes
                            // the width, so "INV0099" with prefix "INV" gives "INV0100". A value
                            // that outgrows the width, such as 9999 + 1, is written with more
                            // digits.
                            if (!string.IsNullOrEmpty(prefix))
                            {
                                requete = stMaximum.Substring(prefix.Length);
                                
                                int Inc = 0;
                                if (Int32.TryParse(requete, out Inc))
                                {
                                    requete = string.Format("{{0}}{{1:D{0}}}", requete.Length);
                                    NextValue = string.Format(requete, prefix, Inc + 1);
                                    Retour = true;
                                }
                                else
                                {
                                    BigRetMsg = "String après préfix non numérique";
                                }

                            }
                            else
                            {

                                // The scan runs from the end to the first non-digit, and
                                // everything up to it becomes the prefix, so "AB0099" yields
                                // "AB0100". A non-digit last character fails, and an all-digit
                                // value is incremented whole.
                                for (int i = stMaximum.Length - 1; i >= 0; i--)
                                {

                                    if (!Char.IsNumber(stMaximum[i]))
                                    {
                                        if (i == stMaximum.Length - 1)
                                        {
                                            BigRetMsg = "Last caract is not a number.";
                                            break;
                                        }
                                        else
                                        {
                                            partieNum = stMaximum.Substring(i + 1, stMaximum.Length - i - 1);
                                            prefix = stMaximum.Substring(0, i + 1);
                                            requete = string.Format("{{0}}{{1:D{0}}}", stMaximum.Length - i - 1);
                                            NextValue = string.Format(requete, prefix, int.Parse(partieNum) + 1);
                                            Retour = true;
                                            break;
                                        }
                                    }
                                    if (i == 0)
                                    {
                                        partieNum = stMaximum;
                                        prefix = string.Empty;
                                        requete = string.Format("{{0}}{{1:D{0}}}", stMaximum.Length);
                                        NextValue = string.Format(requete, prefix, int.Parse(partieNum) + 1);
                                        Retour = true;
                                        break;
                                    }

                                }
                            }
                        }
                        else
                        {
                            BigRetMsg = "No string record.";


                        }
                    }
                    else
                    {

                        BigRetMsg = "No unique record on GetNextCounterValue.";
                    }

                }
                rs.Close();
                cn.Close();

            }
            catch (Exception ex)
            {
                // The connection is closed only if Open left it open.
                if (cn.State != (int)ObjectStateEnum.adStateClosed)
                    cn.Close();
                BigRetMsg = ex.Message;
            }
            return Retour;
        }

        public static EAppBitCompilation GetAppBitsCompilation()
        {
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one; any other size gives
            // _Unknown.
            if(IntPtr.Size == 4)
            {
                return EAppBitCompilation._32_bits;
            }
            else if(IntPtr.Size == 8)
            {
                return EAppBitCompilation._64_bits;
            }

            return EAppBitCompilation._Unknown;
        }
        public static object GetProperty(object MonObject, string MonMembre)

        {

            // The property is found by exact name among the public properties of the runtime type.
            // An unknown name makes GetProperty return null, and GetValue then throws.
            Type MaClasse = MonObject.GetType();

            System.Reflection.PropertyInfo MaPropriete = MaClasse.GetProperty(MonMembre);

            object UneValeur = MaPropriete.GetValue(MonObject,null);

            return UneValeur;

        }
        public static void SetProperty(object MonObject, string MonMembre, object valeur)

        {

            Type MaClasse = MonObject.GetType();
            // For a DBNull target, the property is looked up on the value's type instead.
            if(MaClasse==DBNull.Value.GetType())
            {
                MaClasse = valeur.GetType();
            }

            System.Reflection.PropertyInfo MaPropriete = MaClasse.GetProperty(MonMembre);

             MaPropriete.SetValue(MonObject, valeur, null);

         
        }
    }
}
