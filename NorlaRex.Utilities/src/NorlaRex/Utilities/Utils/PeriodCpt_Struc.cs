/*
 * Holds the values describing one period: a book year as number and as string, a real year, a
 * short label, begin and end dates with their month and year parts, two durations, a gap value and
 * two period-kind flags. Every property only reads and writes its own private field, with no
 * checks or conversions, so the class keeps no rules between its values and callers fill and read
 * it directly.
 */
using System;
using System.Runtime.CompilerServices;

namespace NorlaRex.Utilities.Utils
{
    /// <summary>
    /// Until set, the int properties are 0, the strings are null, Begin and End are
    /// DateTime.MinValue, and both flags are false.
    /// </summary>
    public class PeriodCpt_Struc
    {
        // Année de début de la période ou id period, ou Year

        private int __BOOKYEAR;

        /// <summary>
        /// BOOKYEAR and BOOKYear_Str are stored separately, so setting one does not update the
        /// other.
        /// </summary>
        public int BOOKYEAR
        {
            get { return __BOOKYEAR; }
            set { __BOOKYEAR = value; }
        }

        private string __BOOKYear_Str;

        public string BOOKYear_Str
        {
            get { return __BOOKYear_Str; }
            set { __BOOKYear_Str = value; }
        }

        private int __RealYear;

        public int RealYear
        {
            get { return __RealYear; }
            set { __RealYear = value; }
        }

        private string __ShortLabel;

        public string ShortLabel
        {
            get { return __ShortLabel; }
            set { __ShortLabel = value; }
        }

        private DateTime __Begin;

        /// <summary>
        /// Begin and End are not compared with each other, and Mois_Begin, Year_Begin, Mois_End and
        /// Year_End are not derived from them.
        /// </summary>
        public DateTime Begin
        {
            get { return __Begin; }
            set { __Begin = value; }
        }

        private DateTime __End;

        public DateTime End
        {
            get { return __End; }
            set { __End = value; }
        }

        private int __Duree;

        /// <summary>
        /// Duree and DureePrd are separate fields, and neither one is computed from the other or
        /// from Begin and End.
        /// </summary>
        public int Duree
        {
            get { return __Duree; }
            set { __Duree = value; }
        }

        private int __Mois_Begin;

        public int Mois_Begin
        {
            get { return __Mois_Begin; }
            set { __Mois_Begin = value; }
        }

        private int __Year_Begin;

        public int Year_Begin
        {
            get { return __Year_Begin; }
            set { __Year_Begin = value; }
        }

        private int __Mois_End;

        public int Mois_End
        {
            get { return __Mois_End; }
            set { __Mois_End = value; }
        }

        private int __Year_End;

        public int Year_End
        {
            get { return __Year_End; }
            set { __Year_End = value; }
        }

        private int __GapPrd;

        public int GapPrd
        {
            get { return __GapPrd; }
            set { __GapPrd = value; }
        }

        // Durée de la période en mois
        private int __DureePrd;

        public int DureePrd
        {
            get { return __DureePrd; }
            set { __DureePrd = value; }
        }

        // Est ce une période annuelle ou pas ???
        //----------------------------------------
        private bool __IsAn;

        /// <summary>
        /// IsAn and IsTrim are independent, so both can be true, or both false, at the same time.
        /// </summary>
        public bool IsAn
        {
            get { return __IsAn; }
            set { __IsAn = value; }
        }


        // Est ce une période trimestrielle ou pas ???
        //--------------------------------------------
        private bool __IsTrim;

        public bool IsTrim
        {
            get { return __IsTrim; }
            set { __IsTrim = value; }
        }
    }
}
