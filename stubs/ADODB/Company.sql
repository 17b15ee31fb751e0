-- Tables of an accounting company folder that the code reads, <CODE> being the company code, in the
-- SQLite file tables.sqlite of the folder (see ADODB.cs). The day-book files <CODE>_DBK_NN.dbf are
-- only listed by WinBooksUtils.WB_Analyse_Dir, never opened: empty files do.
create table "<CODE>_Param" (ID Char(40), Value Char(254));
create table "<CODE>_ACF" (Number Char(8), Type Char(1), TotDeb1 Numeric(17,3), TotCre1 Numeric(17,3), TotDeb2 Numeric(17,3), TotCre2 Numeric(17,3));
create table "<CODE>_CSF" (Number Char(10), Type Char(1), TotDeb1 Numeric(17,3), TotCre1 Numeric(17,3), TotDeb2 Numeric(17,3), TotCre2 Numeric(17,3));
create table "<CODE>_ACT" (Bookyear Char(1), Period Char(2), Accountgl Char(8), AccountRp Char(10), Amounteur Numeric(17,3), Docnumber Char(8), Dbkcode Char(6), DbkType Char(1), Doctype Char(1));
