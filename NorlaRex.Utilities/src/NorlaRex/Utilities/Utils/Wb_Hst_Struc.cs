namespace NorlaRex.Utilities.Utils
{
    /// <summary>
    /// The history of one company: its book years, one slot per year.
    /// </summary>
    public class Wb_Hst_Struc
    {
        public string ActBky { get; set; }
        public string Sbky { get; set; }
        public string Dbk { get; set; }
        public Arr_Dir_WB_Struc[] Arr_Dir_WB { get; set; }
    }

    /// <summary>
    /// One book year: the folder and file prefix it is read from, and its balances.
    /// </summary>
    public class Arr_Dir_WB_Struc
    {
        public string Bky { get; set; }
        public string Bky_Short { get; set; }
        public string Dir { get; set; }
        public string DbkNum { get; set; }
        public string WBCodeArch { get; set; }
        public int ExCpt { get; set; }
        public Arr_Acf_Struc[] Arr_Acf { get; set; }
        public Arr_Csf_Struc[] Arr_Csf { get; set; }
    }

    /// <summary>
    /// Balance of one account.
    /// </summary>
    public class Arr_Acf_Struc
    {
        public string Number { get; set; }
        public double Debit { get; set; }
        public double Credit { get; set; }
        public double Solde { get; set; }
    }

    /// <summary>
    /// Balance of one third party, with its type.
    /// </summary>
    public class Arr_Csf_Struc : Arr_Acf_Struc
    {
        public string Type { get; set; }
    }
}
