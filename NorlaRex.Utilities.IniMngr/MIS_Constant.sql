-- The MIS_Constant table of the SMART_WINBOOKS database, as MISConstants.Init reads it: SQL that
-- SQLite runs, for the ADODB stand-in.
create table MIS_Constant (Counter INT, Dossier Char(50), Constant Char(50), Value Char(255), MoreInfo Char(255));
