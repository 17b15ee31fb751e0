// Stand-in for the Eview_Maker COM DLL behind EviewMaker._Eview_Maker, which can't be had here. It
// loads when the INI file it is handed exists and gives its own assembly's version.
using System.IO;

namespace EviewMaker
{
    public class Eview_Maker : _Eview_Maker
    {
        public string RetMsgObj { get; set; }

        public bool InitDllSRV(ref object ForThisUser, ref bool Force, ref string Gini, ref bool DoTraduc, ref string TradLng, ref bool SelEview)
        {
            if (File.Exists(Gini))
            {
                return true;
            }
            RetMsgObj = string.Format("INI file not found: {0}", Gini);
            return false;
        }

        public string GetVerSionDll(ref string dllVersion)
        {
            dllVersion = typeof(Eview_Maker).Assembly.GetName().Version.ToString();
            return dllVersion;
        }
    }
}
