/*
 * xUnit tests that drive a KSoRcvot bridge against an in-process ServicioKSoRcvotWCF host. The
 * constructor opens a new host on a free loopback port for each test, and Dispose aborts it. Most
 * tests log in first through Ingresar, because the server rejects calls from a session without a
 * user. Records go in through Aplicar and come back through Leer as "count:text", so a single
 * string checks both. VencerTiempo swaps the bridge's inner channel for a proxy that delivers each
 * call and then reports a timeout, which tests how such failures reach the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.Text;
using KSoRcvotBD;
using KSoRcvotWCF;
using Xunit;

namespace KSoRcvotBD.Tests
{
    public class KSoRcvotTests : IDisposable
    {
        readonly int puerto;
        ServiceHost host;
        readonly KSoRcvot bridge = new KSoRcvot();
        /// <summary>
        /// The server keeps providers in a static dictionary shared by every host in the process,
        /// so a GUID name keeps each test's records apart.
        /// </summary>
        readonly string proveedor = "prov" + Guid.NewGuid().ToString("N");

        public KSoRcvotTests()
        {
            // Binding port 0 makes the OS choose a free port, which is read and released for the
            // host to open.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = ServicioKSoRcvotWCF.Abrir(puerto);
            bridge.Set_Appserver("localhost", puerto.ToString());
        }

        public void Dispose()
        {
            // Abort shuts the host down at once, without waiting for open sessions to close.
            host.Abort();
        }

        object[] Ingresar()
        {
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out object datos, out string error));
            return (object[])datos;
        }

        void Aplicar(params string[] registros)
        {
            object owner = null;
            // The server returns null here, and the test expects the bridge to hand it back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates(proveedor, Encoding.UTF8.GetBytes(string.Join("\n", registros)), -1, out int errores, ref owner));
            Assert.Equal(0, errores);
        }

        string Leer(int cantidad, string comando, object parametros)
        {
            object owner = null;
            object paquete = bridge.AS_GetRecords(proveedor, cantidad, out int leidos, 0, comando, ref parametros, ref owner);
            // Whatever Params was sent, whether an array, "" or DBNull, the test expects it back
            // as "". Reading 2 of "uno","dos","tres" gives "2:uno\ndos".
            Assert.Equal("", parametros);
            return leidos + ":" + Encoding.UTF8.GetString((byte[])paquete);
        }

        // Canal que entrega la llamada al servidor y luego la da por vencida, como un TimeoutException tras aplicarla.
        class CanalVencido : RealProxy
        {
            readonly object canal;

            public CanalVencido(Type tipo, object canal) : base(tipo)
            {
                this.canal = canal;
            }

            /// <summary>
            /// The call is made on the real channel first, so the server applies it, and only then
            /// is the result replaced by a TimeoutException; out values from the real call are
            /// dropped.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage llamada = (IMethodCallMessage)msg;
                llamada.MethodBase.Invoke(canal, llamada.Args);
                return new ReturnMessage(new TimeoutException(), llamada);
            }
        }

        void VencerTiempo()
        {
            // Replaces the bridge's private field com by reflection; the transparent proxy takes
            // the field's declared type, which RealProxy needs to be an interface or a
            // MarshalByRefObject.
            FieldInfo com = typeof(KSoRcvot).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance);
            com.SetValue(bridge, new CanalVencido(com.FieldType, com.GetValue(bridge)).GetTransparentProxy());
        }

        [Fact]
        public void ProgramLogin_devuelve_usuario_y_sesion()
        {
            object[] datos = Ingresar();
            Assert.Equal("ana", datos[0]);
            Assert.False(string.IsNullOrEmpty((string)datos[1]));
        }

        [Fact]
        public void AsignaEmpresa_y_Generic()
        {
            Ingresar();
            bridge.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Equal(2, bridge.Generic(new object[] { "a", "b" }, out object datos));
            Assert.Equal(new object[] { "EMP01", "ana", "a", "b" }, (object[])datos);
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_hora()
        {
            Ingresar();
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_llega_al_servidor()
        {
            Ingresar();
            TextWriter consola = Console.Out;
            StringWriter salida = new StringWriter();
            Console.SetOut(salida);
            try
            {
                bridge.ActualizarSalidas("NM001");
            }
            finally
            {
                Console.SetOut(consola);
            }
            Assert.Contains("El usuario ana salio del programa NM001", salida.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_devuelve_un_path_por_programa()
        {
            Ingresar();
            bridge.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-x", "A", "ana", out object datos);
            Assert.Equal(new object[] { Path.Combine(Environment.CurrentDirectory, "NM001.exe") + " -x", Path.Combine(Environment.CurrentDirectory, "NM002.exe") + " -x" }, (object[])datos);
        }

        [Fact]
        public void GenerarRMT_devuelve_el_numero_de_datos()
        {
            Ingresar();
            Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_devuelve_los_datos()
        {
            Ingresar();
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1", 7 }, out object datos, out string error));
            Assert.Equal(new object[] { "SELECT 1", 7 }, (object[])datos);
            VencerTiempo();
            // After the channel is swapped, the timeout must reach the caller as a COMException.
            Assert.Throws<COMException>(() => bridge.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
        }

        [Fact]
        public void AS_ApplyUpdates_y_AS_GetRecords()
        {
            Ingresar();
            Aplicar("uno", "dos", "tres");
            Assert.Equal("2:uno\ndos", Leer(2, "", new object[] { "p" }));
            VencerTiempo();
            // The server still stores "cuatro" even though the caller sees a COMException.
            Assert.Throws<COMException>(() => Aplicar("cuatro"));
            // Every call through CanalVencido ends in a timeout, so this read only succeeds if the
            // bridge no longer uses that channel. Exactly 4 records means "cuatro" was stored once
            // and not applied again.
            Assert.Equal("4:uno\ndos\ntres\ncuatro", Leer(-1, "", ""));
        }

        [Fact]
        public void AS_GetProviderNames_AS_GetParams_y_AS_RowRequest()
        {
            Ingresar();
            Aplicar("uno", "dos");
            object owner = null;
            Assert.Contains(proveedor, ((string)bridge.AS_GetProviderNames()).Split('\n'));
            // The test server's AS_GetParams answers with the provider's record count, and
            // AS_RowRequest with the record at that zero-based index, so 1 gives "dos".
            Assert.Equal(2, bridge.AS_GetParams(proveedor, ref owner));
            Assert.Equal("dos", bridge.AS_RowRequest(proveedor, 1, 0, ref owner));
        }

        [Fact]
        public void AS_DataRequest_une_los_datos()
        {
            Ingresar();
            Assert.Equal("a,b", bridge.AS_DataRequest(proveedor, new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_Execute_agrega_el_comando()
        {
            Ingresar();
            object parametros = null, owner = null;
            bridge.AS_Execute(proveedor, "UPDATE x", ref parametros, ref owner);
            // The test server sets Params to the record count after adding the command, which here
            // is 1.
            Assert.Equal(1, parametros);
            Assert.Equal("1:UPDATE x", Leer(-1, "", ""));
        }

        [Fact]
        public void Ingreso_fallido_devuelve_1_y_el_texto()
        {
            // An empty user name fails with result 1 and the server's text, and no exception is
            // raised.
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "", "clave" }, out object datos, out string error));
            Assert.Equal("Usuario no valido", error);
        }

        [Fact]
        public void Llamadas_antes_del_ingreso_fallan_con_el_texto_del_servidor()
        {
            // The server's FaultException text from Validar has to appear inside the COMException
            // message.
            Assert.Contains("Debe ingresar primero", Assert.Throws<COMException>(() => bridge.GenerarRMT(new object[] { 1 })).Message);
        }

        [Fact]
        public void DBNull_y_null_se_envian_como_vacio()
        {
            Ingresar();
            // Generic returns the length of the array it received and prepends empresa and
            // usuario, so 1 and datos[2] == "" show that DBNull arrived as a one-element array
            // holding "".
            Assert.Equal(1, bridge.Generic(DBNull.Value, out object datos));
            Assert.Equal("", ((object[])datos)[2]);
            Assert.Equal("", bridge.AS_DataRequest(proveedor, DBNull.Value));
            Aplicar("uno");
            // A null CommandText and DBNull Params must still give a normal read.
            Assert.Equal("1:uno", Leer(-1, null, DBNull.Value));
        }

        [Fact]
        public void Tras_reiniciar_el_servidor_ingresa_de_nuevo()
        {
            Ingresar();
            Aplicar("uno");
            // The restarted host has new sessions with no user, but the static provider store
            // keeps "uno". The read passes the server's login check only if the bridge logs in
            // again by itself.
            host.Close();
            host = ServicioKSoRcvotWCF.Abrir(puerto);
            Assert.Equal("1:uno", Leer(-1, "", ""));
            Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out object datos, out string error));
        }

        [Fact]
        public void Tras_Dispose_Generic_falla()
        {
            Ingresar();
            bridge.Dispose();
            // After Dispose, calls are expected to fail with a COMException.
            Assert.Throws<COMException>(() => bridge.Generic(new object[] { "a" }, out object datos));
        }
    }
}
