// Stand-in for the application server behind IKBpBanelWCF, which can't be had here. It keeps one
// in-memory SQLite database for the whole server and computes every answer from its input, so the
// library's code can run against it.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KBpBanelBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// One instance per session: it holds whether the session has logged in and its company.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorAplicacion : IKBpBanelWCF
    {
        private static readonly SqliteConnection BaseDatos = new SqliteConnection("Data Source=:memory:");

        /// <summary>
        /// Program codes received by ActualizarSalidas, in the order they came.
        /// </summary>
        public static readonly List<string> Salidas = new List<string>();

        private bool conectado;
        private object empresa = "";

        static ServidorAplicacion()
        {
            BaseDatos.Open();
        }

        /// <summary>
        /// Opens a host of this service with NetTcpBinding at the given address.
        /// </summary>
        public static ServiceHost Abrir(string direccion)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorAplicacion));
            host.AddServiceEndpoint(typeof(IKBpBanelWCF), new NetTcpBinding(), direccion);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            string direccion = args.Length > 0 ? args[0] : "net.tcp://localhost:8523/KBpBanelWCF";
            using (ServiceHost host = Abrir(direccion))
            {
                Console.WriteLine("Escuchando en " + direccion + " (Enter para terminar)");
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Every operation but ProgramLogin needs a session that has logged in.
        /// </summary>
        private void Verificar()
        {
            if (!conectado)
            {
                throw new FaultException("La sesion no ha ingresado");
            }
        }

        /// <summary>
        /// Runs the SQL with the values as its positional parameters and returns its rows.
        /// </summary>
        private static DataTable Consultar(string sql, object[] valores)
        {
            lock (BaseDatos)
            {
                using (SqliteCommand comando = new SqliteCommand(sql, BaseDatos))
                {
                    foreach (object valor in valores)
                    {
                        comando.Parameters.Add(new SqliteParameter { Value = valor });
                    }
                    DataTable tabla = new DataTable("Datos");
                    using (IDataReader lector = comando.ExecuteReader())
                    {
                        tabla.Load(lector);
                    }
                    return tabla;
                }
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Usuario no valido";
                return 1;
            }
            conectado = true;
            pDataOUT = new object[] { pDataIN[0] };
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Verificar();
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                DataTable tabla = Consultar((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pDataOUT = tabla.Rows.Cast<DataRow>()
                    .Select(fila => (object)fila.ItemArray.Select(v => v is DBNull ? null : v).ToArray()).ToArray();
                return 0;
            }
            catch (SqliteException exc)
            {
                pStError = exc.Message;
                return 1;
            }
        }

        public DateTime BuscarFechaServidor()
        {
            Verificar();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Verificar();
            empresa = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = new[] { empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Verificar();
            lock (Salidas)
            {
                Salidas.Add(pStCodProg);
            }
            Console.WriteLine("Salida del programa " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = pArrPrograma.Select(programa => (object)(pStTipUsua + "/" + pStCodUsua + "/" + programa + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Verificar();
            return pDataIN.Length;
        }

        public object AS_GetProviderNames()
        {
            Verificar();
            DataTable tabla = Consultar("select name from sqlite_master where type = 'table'", new object[0]);
            return string.Join(",", tabla.Rows.Cast<DataRow>().Select(fila => fila[0]));
        }

        /// <summary>
        /// Returns the rows as a data packet: the UTF-8 bytes of the DataTable's XML with its schema.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Verificar();
            DataTable tabla = Consultar(CommandText == "" ? "select * from " + ProviderName : CommandText, Params);
            RecsOut = tabla.Rows.Count;
            StringWriter xml = new StringWriter();
            tabla.WriteXml(xml, XmlWriteMode.WriteSchema);
            return Encoding.UTF8.GetBytes(xml.ToString());
        }

        /// <summary>
        /// Inserts the rows of a data packet into the provider's table. Returns null when every row
        /// went in, else the error texts of the rows that failed.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Verificar();
            DataTable delta = new DataTable();
            delta.ReadXml(new StringReader(Encoding.UTF8.GetString((byte[])Delta)));
            string insercion = "insert into " + ProviderName
                + " (" + string.Join(",", delta.Columns.Cast<DataColumn>().Select(c => c.ColumnName))
                + ") values (" + string.Join(",", delta.Columns.Cast<DataColumn>().Select(c => "?")) + ")";
            List<string> errores = new List<string>();
            foreach (DataRow fila in delta.Rows)
            {
                try { Consultar(insercion, fila.ItemArray); }
                catch (SqliteException exc) { errores.Add(exc.Message); }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Verificar();
            Consultar(CommandText, Params == null ? new object[0] : Params as object[] ?? new[] { Params });
        }

        /// <summary>
        /// Returns the provider's column names, comma-separated.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Verificar();
            DataTable tabla = Consultar("select * from " + ProviderName + " limit 0", new object[0]);
            return string.Join(",", tabla.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Verificar();
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Verificar();
            return string.Join(",", Data);
        }
    }
}
