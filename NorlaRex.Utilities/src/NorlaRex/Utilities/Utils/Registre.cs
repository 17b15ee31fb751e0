using System;
using Microsoft.Win32;

namespace NorlaRex.Utilities.Utils
{
/// <summary>
/// Static helpers around Microsoft.Win32 registry keys; failures come back as a false result plus a
/// message in bigRetMsg rather than as exceptions.
/// </summary>
public class Registre
{
/// <summary>
/// Recupere une valeur dans une KEY depuis la BASE de Registre
/// </summary>
/// <param name="rk">la base de registre</param>
/// <param name="subKey">la cle</param>
/// <param name="valueName">la valeur a modifier ou creer</param>
/// <param name="valeur">la valeur retourné</param>
/// <param name="bigRetMsg">le big Message d'erreur</param>
/// <param name="defaultValue">la valeur par defaut retourné</param>
/// <returns></returns>
public static bool GetRegValue(RegistryKey rk, string subKey, string valueName, ref dynamic valeur, ref string bigRetMsg, dynamic defaultValue = null)
{
bool iRet = false;
bigRetMsg = string.Empty;
RegistryKey oKhey = null;
try
{
// Opened read-only; a missing subkey yields null, so the method returns false with an empty
// message.
oKhey = rk.OpenSubKey(subKey, false);
if (oKhey != null)
{
// defaultValue is returned when valueName is absent, and that still counts as success.
valeur = oKhey.GetValue(valueName, (dynamic)defaultValue);
iRet = true;
}
}
catch (Exception es)
{
bigRetMsg = es.Message;
// The finally block still closes the key before this return takes effect.
return iRet;
}
finally
{
if (oKhey != null)
{
oKhey.Close();
}
}
return iRet;
}

/// <summary>
/// Ecrit une valeur a une Key si elle n'Existe pas on la creer
/// </summary>
/// <param name="rk">la base de registre</param>
/// <param name="subKey">la cle</param>
/// <param name="valueName">la valeur a modifier ou creer</param>
/// <param name="valeur">la valeur a ecrire</param>
/// <param name="bigRetMsg">le big Message d'erreur</param>
/// <param name="rvk">le type de valeur si elle n'existe pas : DWORD / STRING ....</param>
/// <returns></returns>
public static bool SetRegValue(RegistryKey rk, string subKey, string valueName, dynamic valeur, ref string bigRetMsg, RegistryValueKind rvk = RegistryValueKind.Unknown)
{
bool iRet = false;
bigRetMsg = string.Empty;
RegistryKey oKhey = null;
try
{
oKhey = rk.OpenSubKey(subKey, true);
if (oKhey != null)
{
// Mono rejects the Unknown kind; without a kind, SetValue infers it.
if (rvk == RegistryValueKind.Unknown) oKhey.SetValue(valueName, valeur); else oKhey.SetValue(valueName, valeur, rvk);
}
else
{
// CreateSubKey's handle is closed, and the key is reopened writable below.
rk.CreateSubKey(subKey)?.Close();
oKhey = rk.OpenSubKey(subKey, true);
if (oKhey != null)
{
if (rvk == RegistryValueKind.Unknown) oKhey.SetValue(valueName, valeur); else oKhey.SetValue(valueName, valeur, rvk);
}
}
// Reached even when the reopen gave null and nothing was written.
iRet = true;
}
catch (Exception es)
{
bigRetMsg = es.Message;
return iRet;
}
finally
{
if (oKhey != null)
{
oKhey.Close();
}
else if (string.IsNullOrEmpty(bigRetMsg))
{
// Set when no key handle was held; the text of a caught exception is kept.
bigRetMsg = string.Format("Key : {0} not Found", subKey);
}
}
return iRet;
}
}
}
