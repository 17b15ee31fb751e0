using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The libraries keep singletons, the registry and the working folder: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorlaRex.Tests
{
    /// <summary>
    /// Data made by the tests in temp folders, and the shipped schemas.
    /// </summary>
    internal static class TestData
    {
        private static string workDir;

        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "norlarex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// One working folder for the tests that use relative paths (the GreenWebIni setting).
        /// </summary>
        public static string UseWorkDir()
        {
            workDir = workDir ?? NewDir();
            Environment.CurrentDirectory = workDir;
            return workDir;
        }

        public static string Schema(string name)
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
        }

        /// <summary>
        /// Runs SQL on a SQLite file, made when missing.
        /// </summary>
        public static void Sql(string file, params string[] sql)
        {
            if (!File.Exists(file))
            {
                File.WriteAllBytes(file, new byte[0]);
            }
            ADODB.Connection connection = new ADODB.Connection();
            connection.Open("Data Source=" + file);
            object count;
            connection.Execute(string.Join(";\n", sql), out count);
            connection.Close();
        }

        /// <summary>
        /// The rows of a query of one column named r.
        /// </summary>
        public static List<string> Rows(string file, string sql)
        {
            ADODB.Recordset rs = new ADODB.Recordset();
            rs.Open(sql, "Data Source=" + file, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly);
            List<string> rows = new List<string>();
            for (; !rs.EOF; rs.MoveNext())
            {
                rows.Add(rs.Fields["r"].Value.ToString());
            }
            rs.Close();
            return rows;
        }

        /// <summary>
        /// A company folder: the tables of Company.sql, the given SQL (&lt;CODE&gt; for the code), and
        /// the .dbf files its folder analysis lists.
        /// </summary>
        public static string Company(string parent, string folder, string code, int dbk, params string[] sql)
        {
            string dir = Path.Combine(parent, folder);
            Directory.CreateDirectory(dir);
            Sql(Path.Combine(dir, ADODB.Connection.FolderDatabase), new[] { Schema("Company.sql") }.Concat(sql).Select(s => s.Replace("<CODE>", code)).ToArray());
            foreach (string file in new[] { "ACF", "CSF", string.Format("DBK_{0:00}", dbk) })
            {
                File.WriteAllText(Path.Combine(dir, code + "_" + file + ".dbf"), "");
            }
            return dir;
        }

        /// <summary>
        /// The Param rows of book years starting at firstYear, 12 periods each, labelled "Ex.yyyy".
        /// </summary>
        public static string[] Years(int count, int firstYear)
        {
            List<string> sql = new List<string> { "insert into \"<CODE>_Param\" values ('BOOKYEARCOUNT', '" + count + "')" };
            for (int i = 1; i <= count; i++)
            {
                sql.Add(string.Format("insert into \"<CODE>_Param\" values ('BOOKYEAR{0}.Perdate', '{1}'), ('BOOKYEAR{0}.ShortLabel', 'Ex.{2}')", i, Perdate(firstYear + i - 1), firstYear + i - 1));
            }
            return sql.ToArray();
        }

        /// <summary>
        /// A calendar year in 12 periods as the accounting package writes it: back-to-back ddMMyyyy
        /// dates, the opening one, the starts of the 12 periods, the closing one.
        /// </summary>
        public static string Perdate(int year)
        {
            return "0101" + year + string.Concat(Enumerable.Range(1, 12).Select(m => string.Format("01{0:00}{1}", m, year))) + "3112" + year;
        }

        /// <summary>
        /// An executable script that writes its arguments to the file marker beside it.
        /// </summary>
        public static string Script(string dir)
        {
            string script = Path.Combine(dir, "manager.sh");
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/marker\"\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            return script;
        }

        /// <summary>
        /// Waits for the file the script writes, and gives its text.
        /// </summary>
        public static string Marker(string dir)
        {
            string marker = Path.Combine(dir, "marker");
            for (int i = 0; i < 100 && !File.Exists(marker); i++)
            {
                Thread.Sleep(50);
            }
            Thread.Sleep(50);
            string text = File.ReadAllText(marker).Trim();
            File.Delete(marker);
            return text;
        }
    }

    /// <summary>
    /// The licence-server stand-in, on a free loopback port.
    /// </summary>
    internal sealed class LicenceServerProcess : IDisposable
    {
        public readonly int Port;
        private readonly Process process;

        public LicenceServerProcess()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenceServer.exe");
            process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", exe, Port)) { UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
