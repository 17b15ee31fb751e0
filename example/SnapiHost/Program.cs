// The host's part: what the spreadsheet macro does through COM, from a console.
//   SnapiHost <Method> [args...]                   a public method of ODBC_SNP
//   SnapiHost <Namespace.Type>.<Method> [args...]  a public method of a class of the two libraries
// Arguments are converted to the parameters' types (string, Int32, Boolean; string[,] as rows joined
// by ';' and cells by '|', filled from 1); missing ones take their defaults. Prints the returned value
// and the final value of every ref/out parameter.
using System;
using System.Linq;
using System.Reflection;

namespace SnapiHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("SnapiHost <Method> [args...]");
                return 2;
            }
            Type type = typeof(ODBC_SNP_Prj.ODBC_SNP);
            string name = args[0];
            int dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                string typeName = name.Substring(0, dot);
                name = name.Substring(dot + 1);
                // Looks for the full type name in the assembly of IniReader first and then in that
                // of TheGlobal, and keeps the first public match. The last dot splits the name, so
                // "NorlaRex.Utilities.IniMngr.IniReader.GetValue" gives that type and GetValue,
                // and a name that starts with a dot stays a plain method name.
                type = new[] { typeof(NorlaRex.Utilities.IniMngr.IniReader), typeof(NorlaRex.Utilities.Utils.TheGlobal) }
                    .Select(t => t.Assembly.GetType(typeName)).FirstOrDefault(t => t != null && t.IsPublic);
                if (type == null)
                {
                    Console.Error.WriteLine("No public class " + typeName);
                    return 2;
                }
            }
            // Overloads are not told apart by their types: the first method of that name, in the
            // order reflection lists them, that has at least as many parameters as there are
            // arguments is taken.
            MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length >= args.Length - 1);
            if (method == null)
            {
                Console.Error.WriteLine("No public method " + name + " taking " + (args.Length - 1) + " arguments");
                return 2;
            }

            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                // A ref or out parameter's type is T&, so the argument is parsed to the element
                // type T; Invoke then writes the method's final value back into the same slot of
                // values.
                Type parameterType = parameters[i].ParameterType.IsByRef ? parameters[i].ParameterType.GetElementType() : parameters[i].ParameterType;
                if (i + 1 < args.Length)
                {
                    values[i] = Parse(args[i + 1], parameterType);
                }
                else if (parameters[i].IsOptional)
                {
                    // Type.Missing makes Invoke use the parameter's declared default.
                    values[i] = Type.Missing;
                }
                else if (parameterType == typeof(string))
                {
                    values[i] = string.Empty;
                }
                else
                {
                    // A missing value-type argument gets its default (0, false); a class with a
                    // parameterless constructor gets a new instance, any other class gets null.
                    values[i] = parameterType.IsValueType || parameterType.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(parameterType) : null;
                }
            }

            // An instance method is called on a new object made with the type's parameterless
            // constructor.
            object target = method.IsStatic ? null : Activator.CreateInstance(type);
            Console.WriteLine("Return: " + Show(method.Invoke(target, values)));
            // Only by-ref slots are printed, because Invoke has written the method's final values
            // into them.
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].ParameterType.IsByRef)
                {
                    Console.WriteLine(parameters[i].Name + ": " + Show(values[i]));
                }
            }
            // Exit code 0 means only that the call ran; a false return or a failure message shows
            // in the printed output.
            return 0;
        }

        private static object Parse(string text, Type type)
        {
            if (type == typeof(string[,]))
            {
                // For "a|b;c" this gives rows {a,b} and {c}, a 3 by 3 table, and cells [1,1]=a,
                // [1,2]=b, [2,1]=c; row 0, column 0 and [2,2] stay null.
                string[][] rows = text.Split(';').Select(r => r.Split('|')).ToArray();
                string[,] table = new string[rows.Length + 1, rows.Max(r => r.Length) + 1];
                for (int r = 0; r < rows.Length; r++)
                {
                    for (int c = 0; c < rows[r].Length; c++)
                    {
                        table[r + 1, c + 1] = rows[r][c];
                    }
                }
                return table;
            }
            // Convert.ChangeType parses with the current culture; text that does not fit the type
            // throws, and nothing catches it.
            return Convert.ChangeType(text, type);
        }

        private static string Show(object value)
        {
            string[,] table = value as string[,];
            if (table == null)
            {
                return value == null ? "(null)" : value.ToString();
            }
            // This is the reverse of Parse: index 0 is skipped, and a null cell prints as empty
            // because string.Join does so.
            return string.Join(";", Enumerable.Range(1, table.GetLength(0) - 1)
                .Select(r => string.Join("|", Enumerable.Range(1, table.GetLength(1) - 1).Select(c => table[r, c]))));
        }
    }
}
