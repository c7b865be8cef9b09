/*
 * Runs the KNmPr23m client against an app server started in this process on a fixed local port,
 * and checks what its calls return through return values and out and ref parameters. Most tests
 * first call Login, which points the client at localhost and the port and signs in as admin. Drop
 * closes the shared host and starts a new one, so the next call finds its connection gone. The
 * fields owner, dataOut and error are reused as the ref and out targets of every call.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmPr23mBD.Tests
{
    // All tests stand in one class, so xunit runs them one at a time against one in-process stand-in.
    public class KNmPr23mTests : IDisposable
    {
        const int Port = 18523;
        /// <summary>
        /// Static, so it starts once for the whole class and is shared by all tests; Drop replaces
        /// it with a fresh host.
        /// </summary>
        static ServiceHost host = AppServer.AppServer.Start(Port);
        /// <summary>
        /// xunit builds a new class instance for each test, so each test gets its own client, which
        /// Dispose closes afterwards.
        /// </summary>
        readonly KNmPr23m server = new KNmPr23m();
        /// <summary>
        /// Never assigned here, so provider calls receive it as null unless a call writes it back
        /// by ref.
        /// </summary>
        object owner;
        object dataOut;
        string error;

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// Returns ProgramLogin's code, which is 0 when the password is accepted and 1 when it is
        /// refused.
        /// </summary>
        int Login(string clave)
        {
            server.Set_Appserver("localhost", Port.ToString());
            return server.ProgramLogin(new object[] { "admin", clave }, out dataOut, out error);
        }

        void Drop()
        {
            host.Close();
            host = AppServer.AppServer.Start(Port);
        }

        /// <summary>
        /// Every read checked here hands param back as an empty string, so the assertion covers
        /// each caller; a count of 1 limits the result to one row and -1 returns them all.
        /// </summary>
        object Records(string provider, int count, string sql, object param, out int recsOut)
        {
            object result = server.AS_GetRecords(provider, count, out recsOut, 0, sql, ref param, ref owner);
            Assert.Equal("", param);
            return result;
        }

        object Employees(object codigo)
        {
            int recsOut;
            return Records("empleados", -1, "SELECT nombre FROM empleados WHERE codigo = @p0", codigo, out recsOut);
        }

        [Fact]
        public void ProgramLogin_AcceptsTheUserAndRefusesAWrongPassword()
        {
            Assert.Equal(0, Login("clave"));
            Assert.Equal(new object[] { "admin" }, dataOut);
            Assert.Equal(1, Login("mala"));
            Assert.Equal("Usuario o clave incorrectos", error);
            // After the host restarts, this same client's next login reports 1.
            Drop();
            Assert.Equal(1, server.ProgramLogin(new object[] { "admin", "clave" }, out dataOut, out error));
        }

        [Fact]
        public void AS_GetProviderNames_ListsTheTables()
        {
            Login("clave");
            Assert.Equal("empleados,programas,rmt,salidas,usuarios", server.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords_LimitsRowsAndSendsParams()
        {
            Login("clave");
            int recsOut;
            Assert.Single((object[])Records("programas", 1, null, DBNull.Value, out recsOut));
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { new object[] { "admin", "clave" } }, Records("usuarios", -1, null, DBNull.Value, out recsOut));
            Assert.Equal(new object[] { new object[] { "Luis" } }, Employees(2));
        }

        [Fact]
        public void AS_ApplyUpdates_WritesRowsAndCountsFailures()
        {
            Login("clave");
            int errors;
            object delta = new object[] { new object[] { 10, "Pedro" }, new object[] { 11, "Sofia" } };
            // DBNull.Value comes back when no row fails; below, the row with three values against
            // two columns fails and yields a one-element result with errors at 1.
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("empleados", delta, 0, out errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal(new object[] { new object[] { "Sofia" } }, Employees(11));
            delta = new object[] { new object[] { 12, "Eva" }, new object[] { 13, "Eva", "de sobra" } };
            Assert.Single((object[])server.AS_ApplyUpdates("empleados", delta, 0, out errors, ref owner));
            Assert.Equal(1, errors);
        }

        [Fact]
        public void ProviderRequests_FindColumnsAndRows()
        {
            Login("clave");
            Assert.Equal(new object[] { "codigo", "nombre" }, server.AS_GetParams("empleados", ref owner));
            // Codes are sent as int but come back as long.
            Assert.Equal(new object[] { 3L, "Marta" }, server.AS_RowRequest("empleados", 3, 0, ref owner));
            // A key with no row, here 99, gives null in its slot.
            Assert.Equal(new object[] { new object[] { 1L, "Ana" }, null }, server.AS_DataRequest("empleados", new object[] { 1, 99 }));
            Assert.Equal(new object[] { null }, server.AS_DataRequest("programas", DBNull.Value));
        }

        [Fact]
        public void AS_Execute_ReturnsTheRowsAffected()
        {
            Login("clave");
            object param = new object[] { 30, "Rosa" };
            // On return, param holds the number of rows affected instead of the values sent, which
            // is 1 for one insert.
            server.AS_Execute("empleados", "INSERT INTO empleados VALUES (@p0, @p1)", ref param, ref owner);
            Assert.Equal(1, param);
            Assert.Equal(new object[] { new object[] { "Rosa" } }, Employees(30));
        }

        [Fact]
        public void Generic_ReturnsTheSessionAndTheInput()
        {
            Login("clave");
            // The output holds the user, null for the company that was never assigned, and the two
            // inputs, so the count is 4.
            Assert.Equal(4, server.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "admin", null, "a", 1 }, dataOut);
            Assert.Equal(3, server.Generic(DBNull.Value, out dataOut));
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersDate()
        {
            Login("clave");
            // A one-minute window on each side absorbs clock and timing differences between the
            // two ends.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RecordsUserCompanyAndProgram()
        {
            Login("clave");
            server.AsignaEmpresa(new object[] { "E01" });
            server.ActualizarSalidas("NM02");
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT usuario, empresa FROM salidas WHERE programa = @p0", "NM02" }, out dataOut, out error));
            Assert.Equal(new object[] { new object[] { "admin", "E01" } }, dataOut);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsEachPathWithItsParams()
        {
            Login("clave");
            server.BuscarPathProgramaArreglo(new object[] { "NM01", "NM99" }, "/s", "U", "admin", out dataOut);
            // The path and the extra argument are joined by a space; NM99 has no path and gives an
            // empty string.
            Assert.Equal(new object[] { "nomina.exe /s", "" }, dataOut);
        }

        [Fact]
        public void GenerarRMT_ReturnsGrowingIds()
        {
            Login("clave");
            int first = server.GenerarRMT(new object[] { "a", 1 });
            // Only the order of the ids is checked, not their step.
            Assert.True(server.GenerarRMT(new object[] { "b" }) > first);
        }

        [Fact]
        public void EjecutarSQL_ReturnsRowsOrTheDatabaseError()
        {
            Login("clave");
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT nombre FROM empleados WHERE codigo = @p0", 1 }, out dataOut, out error));
            Assert.Equal(new object[] { new object[] { "Ana" } }, dataOut);
            // Malformed SQL returns 1 and puts the database's message in error instead of
            // throwing.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "SELEC nombre" }, out dataOut, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void DroppedConnection_LogsInAgainAndRepeatsOnlyReads()
        {
            Login("clave");
            Drop();
            // This read succeeds after the host was dropped, because the client logs in again and
            // repeats it.
            Assert.Equal(new object[] { new object[] { "Ana" } }, Employees(1));
            Drop();
            int errors;
            // Writes are not repeated after a lost connection, so the failure reaches the caller
            // as a COMException.
            Assert.Throws<COMException>(() => server.AS_ApplyUpdates("empleados", new object[] { new object[] { 40, "Luz" } }, 0, out errors, ref owner));
            Drop();
            Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "INSERT INTO empleados VALUES (41, 'Noe')" }, out dataOut, out error));
            // This SELECT succeeds even though the connection was dropped before the failed
            // insert.
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT nombre FROM empleados WHERE codigo = @p0", 2 }, out dataOut, out error));
            Assert.Equal(new object[] { new object[] { "Luis" } }, dataOut);
        }

        [Fact]
        public void Errors_ReachTheCallerAsCOMException()
        {
            server.Set_Appserver("localhost", Port.ToString());
            // A plain string where the array of user and password is expected fails with a
            // COMException.
            Assert.Throws<COMException>(() => server.ProgramLogin("admin", out dataOut, out error));
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            // Disposing a client that never connected does not throw.
            new KNmPr23m().Dispose();
            Login("clave");
            server.Dispose();
            // After Dispose, calls fail with a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => server.AS_GetProviderNames()).Message);
        }
    }
}
