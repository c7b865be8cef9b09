// Stand-in for the application server, which is another program and is not rebuilt here.
// It serves the IKNmPr23mWCF contract over net.tcp from one in-memory SQLite database, so that
// KNmPr23m's jobs can run: mono AppServer.exe [port] (default 8523) serves until Enter or the
// end of its input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KactusDiscovery;
using KNmPr23mBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    // Mono sends a FaultException's own text to the client only with the exception details.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmPr23mWCF
    {
        const string Seed =
            "CREATE TABLE usuarios(usuario, clave); INSERT INTO usuarios VALUES ('admin', 'clave');" +
            "CREATE TABLE programas(codigo, ruta); INSERT INTO programas VALUES ('NM01', 'nomina.exe'), ('NM02', 'reportes.exe');" +
            "CREATE TABLE empleados(codigo INTEGER PRIMARY KEY, nombre); INSERT INTO empleados VALUES (1, 'Ana'), (2, 'Luis'), (3, 'Marta');" +
            "CREATE TABLE salidas(usuario, empresa, programa, fecha);" +
            "CREATE TABLE rmt(id INTEGER PRIMARY KEY, datos);";
        static readonly object Lock = new object();
        static SqliteConnection db;

        // The session's login and company: one instance serves one channel.
        string usuario;
        string empresa;

        static void Main(string[] args)
        {
            ServiceHost host = Start(args.Length > 0 ? int.Parse(args[0]) : 8523);
            Console.WriteLine("Serving " + host.Description.Endpoints[0].Address);
            Console.ReadLine();
            host.Close();
        }

        /// <summary>Opens the service on the port; the database is made on the first start.</summary>
        public static ServiceHost Start(int port)
        {
            lock (Lock)
            {
                if (db == null)
                {
                    db = new SqliteConnection("Data Source=:memory:");
                    db.Open();
                    Execute(Seed);
                }
            }
            ServiceHost host = new ServiceHost(typeof(AppServer));
            KnownTypesSerializerBehavior.Apply(host.AddServiceEndpoint(typeof(IKNmPr23mWCF),
                new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKNmPr23mWCF"));
            host.Open();
            return host;
        }

        static SqliteCommand Command(string sql, object[] values)
        {
            SqliteCommand command = new SqliteCommand(sql, db);
            for (int i = 0; values != null && i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return command;
        }

        static object[] Query(string sql, params object[] values)
        {
            lock (Lock)
            {
                using (SqliteCommand command = Command(sql, values))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    List<object> rows = new List<object>();
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(Array.ConvertAll(row, v => v is DBNull ? null : v));
                    }
                    return rows.ToArray();
                }
            }
        }

        static int Execute(string sql, params object[] values)
        {
            lock (Lock)
            {
                using (SqliteCommand command = Command(sql, values))
                {
                    return command.ExecuteNonQuery();
                }
            }
        }

        void CheckLogin()
        {
            if (usuario == null)
            {
                throw new FaultException("Debe ingresar primero con ProgramLogin");
            }
        }

        static object[] Columns(string ProviderName)
        {
            return Query("PRAGMA table_info(" + ProviderName + ")").Select(r => ((object[])r)[1]).ToArray();
        }

        static object FindRow(string ProviderName, object key)
        {
            object[] rows = Query("SELECT * FROM " + ProviderName + " WHERE " + Columns(ProviderName)[0] + " = @p0", key);
            return rows.Length > 0 ? rows[0] : null;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] rows = Query("SELECT usuario FROM usuarios WHERE usuario = @p0 AND clave = @p1", pDataIN);
            if (rows.Length == 0)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            usuario = (string)((object[])rows[0])[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(r => ((object[])r)[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            object[] rows = Query(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ProviderName : CommandText, Params);
            if (Count >= 0)
            {
                rows = rows.Take(Count).ToArray();
            }
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            List<object> errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Execute("INSERT OR REPLACE INTO " + ProviderName + " VALUES (" +
                        string.Join(", ", row.Select((v, i) => "@p" + i)) + ")", row);
                }
                catch (SqliteException ex)
                {
                    errors.Add(ex.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return Columns(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            return FindRow(ProviderName, Row);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data.Select(v => FindRow(ProviderName, v)).ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            Params = Execute(CommandText, Params as object[] ?? new[] { Params });
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataOUT.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Execute("INSERT INTO salidas VALUES (@p0, @p1, @p2, @p3)", usuario, empresa, pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(programa =>
            {
                object[] rows = Query("SELECT ruta FROM programas WHERE codigo = @p0", programa);
                return rows.Length == 0 ? "" : ((object[])rows[0])[0] + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams);
            }).ToArray<object>();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            lock (Lock)
            {
                Execute("INSERT INTO rmt(datos) VALUES (@p0)", string.Join("|", pDataIN));
                return Convert.ToInt32(((object[])Query("SELECT last_insert_rowid()")[0])[0]);
            }
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
