// The library's short example: what a COM client does with KNmPr23m.
// Arguments: host port user password (defaults localhost 8523 admin clave).
using System;
using KNmPr23mBD;

class Program
{
    static void Main(string[] args)
    {
        string[] a = { "localhost", "8523", "admin", "clave" };
        // Given arguments overwrite the defaults from the front, so passing only a host and port
        // keeps the default user and password; at most four arguments fit into the array.
        args.CopyTo(a, 0);
        using (KNmPr23m server = new KNmPr23m())
        {
            // Host and port are passed as strings, the port just as it was read from the
            // arguments.
            server.Set_Appserver(a[0], a[1]);
            object dataOut;
            string error;
            // A nonzero result means the login was refused, and error then carries the reason.
            if (server.ProgramLogin(new object[] { a[2], a[3] }, out dataOut, out error) != 0)
            {
                Console.WriteLine("Login refused: " + error);
                return;
            }
            Console.WriteLine("Providers: " + server.AS_GetProviderNames());
            int recsOut;
            object param = DBNull.Value, owner = null;
            // The reply is an object[] whose elements are rows, each itself an object[] of column
            // values, hence the two casts.
            foreach (object[] row in (object[])server.AS_GetRecords("empleados", -1, out recsOut, 0, null, ref param, ref owner))
            {
                Console.WriteLine("empleados: " + string.Join(" ", row));
            }
            // The first element of the input array is the SQL text, and the resulting rows come
            // back in dataOut.
            server.EjecutarSQL(new object[] { "SELECT codigo, ruta FROM programas" }, out dataOut, out error);
            foreach (object[] row in (object[])dataOut)
            {
                Console.WriteLine("programas: " + string.Join(" ", row));
            }
            Console.WriteLine("Server date: " + server.BuscarFechaServidor());
        }
    }
}
