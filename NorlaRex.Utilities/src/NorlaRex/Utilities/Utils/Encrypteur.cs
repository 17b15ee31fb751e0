/*
 * Reverses a hex-and-XOR text encoding. A 64-character check key is cut from the middle of the
 * input and XOR-decoded with a cycling pass phrase; its leading length field selects the key
 * segment. The remaining hex pairs are XOR-decoded with a cycling key, and the text is rebuilt by
 * reversing chunks of 10, 9, … 1 characters.
 */
using NorlaRex.Utilities.Extended;
using System;
using System.Linq;
using System.Text;


namespace NorlaRex.Utilities.Utils
{
    class Encrypteur
    {
        static public string Decrypttxt(string Strg, string Password, string InsidePass, bool AutoExtract, string AutoPass, bool IsBigSql = true)
        {
            string Ch, Ascii, PassLock, PasswordH, CheckKey, Textened, Temp;
            long bcl = 0;
            long R, I, I2;
            int C, L, iTemp;
            int bci = 0;
            // Null or empty input, or a missing password while AutoExtract is false, is returned
            // unchanged.
            if (Strg == null || Strg == "" || (string.IsNullOrEmpty(Password) && AutoExtract == false))
            {

                return Strg;
            }
            else
            {

                PassLock = StringEx.StringToHex(Password);
                int i;
                string Chain1 = "1473301473";

                int Xtermin;

                PasswordH = StringEx.StringToHex(Chain1);
                // The check key sits centred. For a 100-character input, Xtermin is 19, so
                // characters 18 to 81 are the key and the 36 around them are the payload.
                Xtermin = (Strg.Length - 64) / 2 + 1;
                CheckKey = Strg.Substring(Xtermin - 1, 64);
                Strg = StringEx.Left(Strg, Xtermin - 1) + Strg.Substring(Xtermin + 63);
                Textened = string.Empty;
                if (string.IsNullOrEmpty(AutoPass))
                    AutoPass = "GREENWAY";

                // Each hex pair is XORed with the next AutoPass character, wrapping to its start,
                // so 64 hex characters decode to 32.
                for ( i = 0; i < CheckKey.Length; i+=2)
                {
                    R = Convert.ToChar(AutoPass.Substring((int)bcl, 1));
                    bcl++;
                    if (bcl > AutoPass.Length - 1)
                    {
                        bcl = 0;
                    }

                    Ch = CheckKey.Substring(i, 2);
                    I2 = Convert.ToInt64(Ch, 16);
                    I = R ^ I2;
                    Textened += Convert.ToChar( I);

                }
                CheckKey = Textened;
                // A leading "40" gives L = (100 − 40) / 3 = 20, and the 20 characters after it
                // form Temp. A non-numeric start counts as 0, which gives 33.
                if (!int.TryParse(StringEx.Left(CheckKey, 2), out L))
                    L = 0;
                    L = (100 - L) / 3 - bci;
                Temp = CheckKey.Substring(2, L);

                InsidePass = string.Empty;

                for (int i1 = 0; i1 < Temp.Length; i1 += 2)
                {
                    InsidePass += Convert.ToChar(Convert.ToInt32(Temp.Substring(i1, 2), 16));
                }

                // The payload key is Temp when auto-extracting or when Temp equals the hex form of
                // Chain1. Otherwise it stays the hex form of Password.
                if (AutoExtract)
                    PassLock = Temp;
                else
                if ((Temp) == PasswordH)
                {
                    IsBigSql = true;
                    PassLock = Temp;
                }

                Textened = string.Empty;
                bcl = 0;

                for (i = 0; i < Strg.Length; i += 2)
                {
                    R = Convert.ToChar(PassLock.Substring((int)bcl, 1));
                    bcl++;
                    if (bcl > PassLock.Length - 1)
                    {
                        bcl = 0;
                    }
                    Ch = Strg.Substring(i, 2);
                    I2 = Convert.ToInt64(Ch, 16);
                    I = R ^ I2;
                    Textened += Convert.ToChar(I);
                }

                // Each chunk is reversed in place, and the size restarts at 10 after 1. For
                // example, "abcdefghijklm" becomes "jihgfedcba" + "mlk".
                iTemp = 10;
                C = 0;
                string BigTextEnd = "";
                do
                {
                    if (Textened.Length - C < iTemp)
                        Ch = Textened.Substring(C);
                    else
                        Ch = Textened.Substring(C, iTemp);

                    Ascii = string.Empty;
                    Ascii = new string(Ch.Reverse().ToArray());
                    BigTextEnd = BigTextEnd + Ascii;
                    C = C + iTemp;
                    iTemp -= 1;
                    if (iTemp < 1)
                        iTemp = 10;

                } while (C <= Textened.Length);
 
                return BigTextEnd;
            
       }
        }

    }
}
