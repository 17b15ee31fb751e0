#pragma warning disable 1591
namespace EviewMaker
{
    using System.Runtime.InteropServices;
    
    
    /// <summary>_Eview_Maker</summary>
    [System.Runtime.InteropServices.GuidAttribute("EC88F8D4-03CC-4E47-87FC-432EA9419D62")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [ComImport()]
    public interface _Eview_Maker
    {
        
        /// <summary>InitDllSRV(ByRef ForThisUser, ByRef Force, [Optional], [Optional], [Optional], [Optional])</summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809401)]
        bool InitDllSRV([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object ForThisUser, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref bool Force, [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string Gini, [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref bool DoTraduc, [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string TradLng, [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref bool SelEview);
        
        /// <summary>GetVerSionDll(ByRef dllVersion)</summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809454)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetVerSionDll([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string dllVersion);
        
        /// <summary>RetMsgObj</summary>
        string RetMsgObj {
            // The getter and the setter share one dispatch ID; COM tells a property get from a
            // property put by the kind of invoke, not by a separate ID.
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027095)]
            get;
            // The value given to the setter is passed in only and sent as a BSTR, so changes made
            // on the COM side do not reach the caller's string.
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027095)]
            set;
        }
    }
}
