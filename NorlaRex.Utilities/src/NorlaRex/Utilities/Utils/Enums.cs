namespace NorlaRex.Utilities.Utils
{
    /// <summary>
    /// Enum definissant l'etat d'un fichier 
    /// </summary>
    public enum ErsState
    {  
            /// <summary>
            /// Open is 1 and Close is 0, so a default-initialised value reads as Close.
            /// </summary>
            Open = 1,   
            Close = 0,
    }

    /// <summary>
    /// Enum definissant le type de compilation d'une application 
    /// 32 ou 64 bits ou Inconnu
    /// </summary>
    public enum EAppBitCompilation
    {
        /// <summary>
        /// Zero is _Unknown, so an unset value means the build is not known.
        /// </summary>
        _Unknown = 0, 
        _32_bits = 1, 
        _64_bits = 2
    }
}
