-- The controller database (an Access file for the Snapi tools), as the jobs read it: SQL that SQLite
-- runs, for the ADODB stand-in. Yes/No fields are never null, as in Access.
create table Users (Userlogin Char(50), Password Char(50), Name Char(50), FName Char(50), Level INT,
  Snapi_User Boolean not null default 0, IsAdmin Boolean not null default 0,
  TabPlus Boolean not null default 0, TabPro Boolean not null default 0, TabLogi Boolean not null default 0, TabFlash Boolean not null default 0);
create table Mis_Director (TheSqlCode Char(50), Src Char(50), Posit INT, RestrictedTo Char(255), Level INT,
  Button_Title Char(100), Button_Title_FR Char(100), Button_Title_NL Char(100), Icone Char(100), RequestType Char(20), Explicat Text,
  Request Text, Request_FR Text, Request_NL Text, ConnectString Char(255), SubTotals Char(255), GroupOnRow Char(255), GroupOnCol Char(255));
