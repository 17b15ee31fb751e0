using System;

namespace NorlaRex.Utilities.InterfaceDef
{
    public enum EIniDataErrID
    {
        eIDAE_DictionaryEmpty
    }

    /// <summary>
    /// An INI data error, with its cause.
    /// </summary>
    public class IniDataException : Exception
    {
        public IniDataException(string message, EIniDataErrID errID) : base(string.Format("{0} ({1})", message, errID))
        {
        }
    }
}
