/*
 * Runs xUnit tests that host the in-memory SQLite service, connect a KBpBanel to it over net.tcp
 * and check what each call returns or throws. Every test object opens its own host in a field
 * initializer and aborts it in Dispose. Most tests log in first, because the server faults on any
 * call before ProgramLogin succeeds. Reiniciar drops and reopens the host to break the client's
 * channel, and Esperar shortens the channel's call timeout. The SQLite database and the Salidas
 * list are static on the server, so tables created by one test stay in the process for later
 * tests.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using AppServer;
using Midas;
using Xunit;

namespace KBpBanelBD.Tests
{
    /// <summary>
    /// Each test hosts the stand-in server at one local address and drives it through KBpBanel,
    /// connected as a COM client would. The tests share that address, so they run one at a time.
    /// </summary>
    public class KBpBanelTests : IDisposable
    {
        private const string Direccion = "net.tcp://localhost:8531/KBpBanelWCF";
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Reassigned by Reiniciar, so it is not readonly; Dispose aborts whichever host is
        /// current.
        /// </summary>
        private ServiceHost host = ServidorAplicacion.Abrir(Direccion);
        private readonly KBpBanel banel = new KBpBanel();
        private object datos;
        private string error;
        /// <summary>
        /// Passed by ref as OwnerData to every provider call, so one value carries across the calls
        /// of a test.
        /// </summary>
        private object owner;
        private int filas;

        public KBpBanelTests()
        {
            banel.Set_Appserver(Direccion, "netTcpBinding");
        }

        public void Dispose()
        {
            host.Abort();
        }

        private void Ingresar()
        {
            // The server accepts any non-empty user name, marks the session as logged in and
            // returns the name as the only element of datos.
            Assert.Equal(0, banel.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
        }

        private void Reiniciar()
        {
            // Aborting ends the server session that held the login, and the client's channel
            // becomes unusable, so the next call must find a lost connection.
            host.Abort();
            host = ServidorAplicacion.Abrir(Direccion);
        }

        /// <summary>
        /// Makes the current channel give up on a call after the given seconds.
        /// </summary>
        private void Esperar(int segundos)
        {
            ((IContextChannel)typeof(KBpBanel).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(banel)).OperationTimeout = TimeSpan.FromSeconds(segundos);
        }

        /// <summary>
        /// Builds the same UTF-8 XML-with-schema packet that the server reads in AS_ApplyUpdates
        /// and writes in AS_GetRecords.
        /// </summary>
        private static byte[] Paquete(DataTable delta)
        {
            StringWriter xml = new StringWriter();
            delta.WriteXml(xml, XmlWriteMode.WriteSchema);
            return Encoding.UTF8.GetBytes(xml.ToString());
        }

        private static DataTable Leer(object paquete)
        {
            DataTable tabla = new DataTable();
            tabla.ReadXml(new StringReader(Encoding.UTF8.GetString((byte[])paquete)));
            return tabla;
        }

        [Fact]
        public void CallBeforeSetAppserverIsReportedAsComException()
        {
            // This KBpBanel never got Set_Appserver.
            Assert.Throws<COMException>(() => new KBpBanel().BuscarFechaServidor());
        }

        [Fact]
        public void ProgramLoginReturnsTheServersAnswer()
        {
            Ingresar();
            Assert.Equal(new object[] { "ana" }, datos);
            // An empty user name takes the server's failure path: return code 1 and the text in
            // error.
            Assert.Equal(1, banel.ProgramLogin(new object[] { "", "clave" }, out datos, out error));
            Assert.Equal("Usuario no valido", error);
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServersClock()
        {
            Ingresar();
            Assert.InRange(banel.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSqlReturnsRowsOrTheError()
        {
            Ingresar();
            // The server skips the SQL text and binds 4 and "ab" in order, so SQLite gives 4 + 1 =
            // 5 as a long and "AB".
            Assert.Equal(0, banel.EjecutarSQL(new object[] { "select ? + 1, upper(?)", 4, "ab" }, out datos, out error));
            Assert.Equal(new object[] { new object[] { 5L, "AB" } }, datos);
            // The misspelt keyword raises a SqliteException, which the server catches and turns
            // into return code 1 and its message.
            Assert.Equal(1, banel.EjecutarSQL(new object[] { "selec 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void GenericReturnsTheCompanyWithTheItems()
        {
            Ingresar();
            banel.AsignaEmpresa(new object[] { "E1" });
            // The server returns the item count, 2, and prepends the company set just before,
            // giving three elements.
            Assert.Equal(2, banel.Generic(new object[] { "a", 3 }, out datos));
            Assert.Equal(new object[] { "E1", "a", 3 }, datos);
        }

        [Fact]
        public void BuscarPathProgramaArregloReturnsOnePathPerProgram()
        {
            Ingresar();
            banel.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "-x", "T", "U", out datos);
            // Each path is type/user/program.exe followed by the parameters, one per program in
            // the same order.
            Assert.Equal(new object[] { "T/U/P1.exe -x", "T/U/P2.exe -x" }, datos);
        }

        [Fact]
        public void ActualizarSalidasReachesTheServer()
        {
            Ingresar();
            banel.ActualizarSalidas("P9");
            // Salidas is static on the server, so the code is seen here even though the call came
            // through the client.
            Assert.Contains("P9", ServidorAplicacion.Salidas);
        }

        [Fact]
        public void GenerarRmtReturnsTheServersCount()
        {
            Ingresar();
            Assert.Equal(3, banel.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void ProviderCallsAnswerThroughIAppServer()
        {
            Ingresar();
            // KBpBanel converts implicitly, so it implements IAppServer.
            IAppServer servidor = banel;
            object parametros = null;
            // A null Params reaches the server's AS_Execute as an empty parameter list.
            servidor.AS_Execute("clientes", "create table clientes (id integer, nombre text)", ref parametros, ref owner);
            DataTable delta = new DataTable("clientes");
            delta.Columns.Add("id", typeof(long));
            delta.Columns.Add("nombre", typeof(string));
            delta.Rows.Add(1L, "ana");
            delta.Rows.Add(2L, "luis");
            int errores;
            // A null result of the service reaches the caller as DBNull.Value.
            Assert.Same(DBNull.Value, servidor.AS_ApplyUpdates("clientes", Paquete(delta), -1, out errores, ref owner));
            Assert.Equal(0, errores);
            // A scalar is bound as the single parameter, so only row 2 is changed.
            parametros = 2L;
            servidor.AS_Execute("clientes", "update clientes set nombre = upper(nombre) where id = ?", ref parametros, ref owner);
            parametros = DBNull.Value;
            DataTable tabla = Leer(servidor.AS_GetRecords("clientes", -1, out filas, 0, null, ref parametros, ref owner));
            Assert.Equal(2, filas);
            // Row 1 is id 2, uppercased by the earlier update from luis to LUIS.
            Assert.Equal("LUIS", tabla.Rows[1]["nombre"]);
            Assert.Contains("clientes", ((string)servidor.AS_GetProviderNames()).Split(','));
            // The server reads these names from the columns of a limit 0 query on the table.
            Assert.Equal("id,nombre", servidor.AS_GetParams("clientes", ref owner));
            Assert.Equal("fila", servidor.AS_RowRequest("clientes", "fila", 0, ref owner));
            // The server joins the array's items with commas, so "a" and 1 give "a,1".
            Assert.Equal("a,1", servidor.AS_DataRequest("clientes", new object[] { "a", 1 }));
        }

        [Fact]
        public void CallAfterDisposeIsReportedAsComException()
        {
            Ingresar();
            banel.Dispose();
            // After Dispose the same object must still answer with a COMException, not another
            // exception type.
            Assert.Throws<COMException>(() => banel.BuscarFechaServidor());
        }

        [Fact]
        public void EjecutarSqlAndGetRecordsReconnectAndLogInAgain()
        {
            Ingresar();
            Reiniciar();
            // Mono reports the first call on a lost net.tcp channel as a timeout, after which
            // EjecutarSQL reconnects but does not run the SQL again.
            Assert.Equal("System.TimeoutException  " + Inactividad, Assert.Throws<COMException>(() => banel.EjecutarSQL(new object[] { "select 7" }, out datos, out error)).Message);
            // Success here shows the session logged in again, since the server rejects SQL from a
            // session without login.
            Assert.Equal(0, banel.EjecutarSQL(new object[] { "select 7" }, out datos, out error));
            Assert.Equal(new object[] { new object[] { 7L } }, datos);
            Reiniciar();
            object parametros = DBNull.Value;
            // A second break is followed by no failed call, so AS_GetRecords itself has to
            // reconnect and return the row.
            Assert.Equal(7L, Leer(banel.AS_GetRecords("x", -1, out filas, 0, "select 7", ref parametros, ref owner)).Rows[0][0]);
        }

        [Fact]
        public void EjecutarSqlAndApplyUpdatesAreNotRepeatedAfterATimeout()
        {
            Ingresar();
            // Each row inserted into lentos takes seconds, longer than the client waits here.
            banel.EjecutarSQL(new object[] { "create table lentos (id integer)" }, out datos, out error);
            banel.EjecutarSQL(new object[] { "create trigger lento after insert on lentos begin select max(x) from (with recursive c(x) as (select 1 union all select x + 1 from c where x < 20000000) select x from c); end" }, out datos, out error);
            // One second is far below the time the trigger needs, so the insert outlives the
            // client's wait.
            Esperar(1);
            Assert.Equal("System.TimeoutException  " + Inactividad, Assert.Throws<COMException>(() => banel.EjecutarSQL(new object[] { "insert into lentos values (1)" }, out datos, out error)).Message);
            DataTable delta = new DataTable("lentos");
            delta.Columns.Add("id", typeof(long));
            delta.Rows.Add(2L);
            int errores;
            Esperar(1);
            Assert.Equal("System.TimeoutException" + Inactividad, Assert.Throws<COMException>(() => banel.AS_ApplyUpdates("lentos", Paquete(delta), -1, out errores, ref owner)).Message);
            // The server has applied each change once, and the session has logged in again.
            Assert.Equal(0, banel.EjecutarSQL(new object[] { "select id from lentos" }, out datos, out error));
            // A repeated insert would add a second 1 or 2; exactly one row each is expected.
            Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, datos);
        }

        [Fact]
        public void GenericAndAsExecuteDoNotReconnect()
        {
            Ingresar();
            Reiniciar();
            // Mono reports the first call on a lost net.tcp channel as a timeout.
            Assert.Equal("System.TimeoutException" + Inactividad, Assert.Throws<COMException>(() => banel.Generic(new object[0], out datos)).Message);
            object parametros = null;
            // The message lacks the inactivity text, which is what tells this failure apart from
            // one that reconnected.
            Assert.DoesNotContain(Inactividad, Assert.Throws<COMException>(() => banel.AS_Execute("x", "select 1", ref parametros, ref owner)).Message);
        }

        [Fact]
        public void ServiceFaultIsReportedWithItsText()
        {
            // No login was made, so the server's fault text must reach the caller as the
            // exception's message.
            Assert.Equal("La sesion no ha ingresado", Assert.Throws<COMException>(() => banel.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void GetRecordsSendsScalarAndDBNullParamsAsOneElementArrays()
        {
            Ingresar();
            object parametros = 21;
            // The scalar 21 is bound as the only parameter, so 21 * 2 gives the long 42.
            Assert.Equal(42L, Leer(banel.AS_GetRecords("x", -1, out filas, 0, "select ? * 2", ref parametros, ref owner)).Rows[0][0]);
            // The call overwrites the by-ref Params, and the caller sees an empty string
            // afterwards.
            Assert.Equal("", parametros);
            parametros = DBNull.Value;
            // DBNull.Value is also sent as one parameter, and the returned cell comes back from
            // the XML packet as an empty string.
            Assert.Equal("", Leer(banel.AS_GetRecords("x", -1, out filas, 0, "select ?", ref parametros, ref owner)).Rows[0][0]);
        }

        [Fact]
        public void InputThatIsNotAnArrayIsReportedAsComException()
        {
            // The input is a string, not an object array, so the call must fail as a COMException.
            Assert.Throws<COMException>(() => banel.ProgramLogin("ana", out datos, out error));
            Ingresar();
            Assert.Throws<COMException>(() => banel.AS_DataRequest("x", "a"));
        }
    }
}
