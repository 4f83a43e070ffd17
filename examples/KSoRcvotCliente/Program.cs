// Does the part of the Delphi host that creates KSoRcvot through COM and calls it: connects, logs in,
// then reads one call a line from standard input, "Metodo|arg|arg...", and prints what comes back.
// An empty field is passed as Null (DBNull, or null for a string); a field left out as Unassigned (null).
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using KSoRcvotBD;

namespace KSoRcvotCliente
{
    class Program
    {
        /// <summary>
        /// Parameters with these names take their field as a list: the text is split on ';' and
        /// each piece becomes one element, so "a;b" gives { "a", "b" }.
        /// </summary>
        static readonly string[] Arreglos = { "p_data_in", "pDataIN", "pArrPrograma", "Data" };

        static void Main(string[] args)
        {
            // args[0] and args[1] give server and port, and args[2] and args[3] are the two login
            // values, sent together in one array.
            KSoRcvot bridge = new KSoRcvot();
            bridge.Set_Appserver(args[0], args[1]);
            int resultado = bridge.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error);
            Console.WriteLine("ProgramLogin: " + resultado + " " + Mostrar(datos) + " " + error);

            string linea;
            // Reads until standard input ends; a failing line prints its error and the loop goes
            // on with the next one.
            while ((linea = Console.ReadLine()) != null)
            {
                try
                {
                    Llamar(bridge, linea.Split('|'));
                }
                catch (Exception ex)
                {
                    // MethodInfo.Invoke wraps what the called method throws in a
                    // TargetInvocationException, so the inner exception carries the real message;
                    // errors raised while converting fields have no inner one.
                    Console.WriteLine("Error: " + (ex.InnerException ?? ex).Message);
                }
            }
            bridge.Dispose();
        }

        static void Llamar(KSoRcvot bridge, string[] campos)
        {
            MethodInfo metodo = typeof(IAppServerBridge).GetMethod(campos[0]) ?? typeof(Midas.IAppServer).GetMethod(campos[0]);
            if (metodo == null)
                throw new ArgumentException("Metodo desconocido: " + campos[0]);
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] valores = new object[parametros.Length];
            // Fields are matched in order to the parameters that are not out, so out parameters
            // take no field, and a parameter with no field left stays null.
            int campo = 1;
            for (int i = 0; i < parametros.Length; i++)
            {
                if (parametros[i].IsOut)
                    continue;
                string texto = campo < campos.Length ? campos[campo] : null;
                campo++;
                // A ref parameter has a ByRef type, so its element type decides the conversion;
                // ref int is then parsed like int.
                Type tipo = parametros[i].ParameterType.IsByRef ? parametros[i].ParameterType.GetElementType() : parametros[i].ParameterType;
                // Order matters: an int field is parsed before the empty test, so an empty int
                // field throws FormatException instead of becoming DBNull.
                if (texto == null)
                    valores[i] = null;
                else if (tipo == typeof(int))
                    valores[i] = int.Parse(texto);
                else if (texto == "")
                    valores[i] = tipo == typeof(string) ? null : (object)DBNull.Value;
                else if (parametros[i].Name == "Delta")
                    valores[i] = Encoding.UTF8.GetBytes(texto.Replace(';', '\n'));
                else if (Arreglos.Contains(parametros[i].Name))
                    valores[i] = texto.Split(';').Cast<object>().ToArray();
                else
                    valores[i] = texto;
            }

            // Invoke writes ref and out results back into valores, which is what the loop below
            // prints.
            object resultado = metodo.Invoke(bridge, valores);
            Console.WriteLine(metodo.Name + ": " + (metodo.ReturnType == typeof(void) ? "hecho" : Mostrar(resultado)));
            for (int i = 0; i < parametros.Length; i++)
                if (parametros[i].ParameterType.IsByRef)
                    Console.WriteLine("  " + parametros[i].Name + " = " + Mostrar(valores[i]));
        }

        /// <summary>
        /// Arrays are shown recursively and byte arrays as UTF-8 text, so null, DBNull and an empty
        /// string each print differently.
        /// </summary>
        static string Mostrar(object valor)
        {
            if (valor == null)
                return "null";
            if (valor is DBNull)
                return "DBNull";
            if (valor is byte[])
                return Encoding.UTF8.GetString((byte[])valor);
            if (valor is object[])
                return "[" + string.Join("; ", ((object[])valor).Select(Mostrar)) + "]";
            return valor.ToString();
        }
    }
}
