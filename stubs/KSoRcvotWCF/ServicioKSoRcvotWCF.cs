// Stand-in for the KSoRcvotWCF app server, the maker's back end with its database, which can't be had here.
// It hosts the project's own contract IKSoRcvotWCF over net.tcp and computes every answer from what it is sent:
// per session the user and the company, shared by all sessions the providers, each a named list of text records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KSoRcvotBD.ServiceReference;

namespace KSoRcvotWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServicioKSoRcvotWCF : IKSoRcvotWCF
    {
        static readonly Dictionary<string, List<string>> Proveedores = new Dictionary<string, List<string>>();

        string usuario;
        string empresa;

        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            Abrir(puerto);
            Console.WriteLine("KSoRcvotWCF escuchando en net.tcp://localhost:" + puerto + "/KSoRcvotWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServicioKSoRcvotWCF));
            host.AddServiceEndpoint(typeof(IKSoRcvotWCF), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + puerto + "/KSoRcvotWCF");
            host.Open();
            return host;
        }

        void Validar()
        {
            if (usuario == null)
                throw new FaultException("Debe ingresar primero con ProgramLogin");
        }

        List<string> Proveedor(string nombre, bool crear)
        {
            Validar();
            List<string> registros;
            if (!Proveedores.TryGetValue(nombre, out registros))
            {
                if (!crear)
                    throw new FaultException("El proveedor " + nombre + " no existe");
                Proveedores[nombre] = registros = new List<string>();
            }
            return registros;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string nombre = pDataIN == null || pDataIN.Length == 0 ? null : Convert.ToString(pDataIN[0]);
            if (string.IsNullOrEmpty(nombre))
            {
                pDataOUT = new object[0];
                pStError = "Usuario no valido";
                return 1;
            }
            usuario = nombre;
            pDataOUT = new object[] { usuario, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Validar();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = new object[] { empresa, usuario }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Validar();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Validar();
            Console.WriteLine("El usuario " + usuario + " salio del programa " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = pArrPrograma.Select(programa => (object)(Path.Combine(Environment.CurrentDirectory, programa + ".exe") + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Validar();
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Validar();
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (Proveedores)
                Proveedor(ProviderName, true).AddRange(Encoding.UTF8.GetString((byte[])Delta).Split('\n'));
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (Proveedores)
            {
                List<string> registros = Proveedor(ProviderName, false);
                registros = registros.Take(Count == -1 ? registros.Count : Count).ToList();
                RecsOut = registros.Count;
                return Encoding.UTF8.GetBytes(string.Join("\n", registros));
            }
        }

        public object AS_GetProviderNames()
        {
            Validar();
            lock (Proveedores)
                return string.Join("\n", Proveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Proveedores)
                return Proveedor(ProviderName, false).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (Proveedores)
                return Proveedor(ProviderName, false)[Convert.ToInt32(Row)];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Validar();
            return string.Join(",", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (Proveedores)
            {
                List<string> registros = Proveedor(ProviderName, true);
                registros.Add(CommandText);
                Params = registros.Count;
            }
        }
    }
}
