// Does a COM client's part: creates KPnPcinf (here with new, as CreateObject would), points it at
// the back end, logs in and makes a few calls. Usage: dotnet run --project example -- HOST PORT USER
using System;
using KPnPcinfBD;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            var server = new KPnPcinf();
            server.Set_Appserver(args[0], args[1]);

            object dataOut, ownerData = null;
            string error;
            int login = server.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);

            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());

            int errorCount, recsOut;
            server.AS_ApplyUpdates("clientes", new object[] { "Ana", "Luis" }, 0, out errorCount, ref ownerData);
            object parameters = DBNull.Value;
            var records = (object[])server.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " records: " + string.Join(", ", records));

            int length = server.Generic(new object[] { "hola", 1 }, out dataOut);
            Console.WriteLine("Generic: " + length + " echoed: " + string.Join(", ", (object[])dataOut));

            server.Dispose();
        }
    }
}
