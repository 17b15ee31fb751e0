using System;
using NorlaRex.Utilities.Extended;

namespace NorlaRex.Utilities.Utils
{
    /// <summary>
    /// Flash users: the Snapi users of the controller database, known by the token GestLogin hands out.
    /// </summary>
    public class FlashInfo
    {
        /// <summary>
        /// Checks a flash user's token; with Gest, the user must also hold the manager right. On
        /// success gives the user's name, level and manager right; otherwise false with the reason.
        /// </summary>
        public static bool Check_Flash_User(string Cnc, string Mode, string FlashUser, string FlashUserChk, ref string UserName, bool Gest, ref string BigRetMsg,
            ref int FlashLevel, ref bool IsAdmin, bool NotUsed)
        {
            ADODB.Connection oConn = new ADODB.Connection();
            ADODB.Recordset oRecSet = new ADODB.Recordset();
            try
            {
                oConn.Open(Cnc, "", "", -1);
                oRecSet.Open("Select * from Users where Snapi_User=True", oConn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, -1);

                while (!oRecSet.EOF && !string.Equals(oRecSet.Fields["Userlogin"].Value.o(), FlashUser, StringComparison.OrdinalIgnoreCase))
                {
                    oRecSet.MoveNext();
                }

                if (oRecSet.EOF)
                {
                    BigRetMsg = "Invalid Login";
                    return false;
                }
                if (FlashUserChk != string.Format("{0}", TheGlobal.YVDA_Checksum(FlashUser, oRecSet.Fields["Password"].Value.o(), "FLASH")))
                {
                    BigRetMsg = "Invalid Login or Password";
                    return false;
                }

                bool admin = Equals(oRecSet.Fields["IsAdmin"].Value, true);
                if (Gest && !admin)
                {
                    BigRetMsg = string.Format("{0} : no manager right", Mode);
                    return false;
                }

                UserName = (oRecSet.Fields["Name"].Value.o() + " " + oRecSet.Fields["FName"].Value.o()).Trim();
                int.TryParse(oRecSet.Fields["Level"].Value.o(), out FlashLevel);
                IsAdmin = admin;
                return true;
            }
            catch (Exception ex)
            {
                BigRetMsg = ex.Message;
                return false;
            }
            finally
            {
                if (oConn.State != (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    oConn.Close();
                }
            }
        }
    }
}
