// Does what the COM caller (a MIDAS client program) does with KAcPlanH, and no more.
// Caller.exe HOST PORT USER PROVIDER
using System;
using KAcPlanHBD;

namespace Caller
{
    public static class Program
    {
        /// <summary>
        /// Needs four arguments, HOST PORT USER PROVIDER; with fewer, indexing args throws
        /// IndexOutOfRangeException before any output.
        /// </summary>
        public static void Main(string[] args)
        {
            KAcPlanH server = new KAcPlanH();
            server.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            // The user is the only element sent, and the calls below run only when the login
            // answers 0.
            int login = server.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + Text(dataOut) + " " + error);
            if (login == 0)
            {
                int recsOut;
                object parms = new object[] { args[2] };
                object ownerData = null;
                // parms and ownerData go by ref, so they may come back changed.
                object records = server.AS_GetRecords(args[3], 10, out recsOut, 0, "SELECT * FROM " + args[3], ref parms, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + records + " (" + recsOut + ")");

                int rows = server.EjecutarSQL(new object[] { "UPDATE " + args[3], args[2] }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + rows + " " + Text(dataOut) + " " + error);

                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            }
            // Reached when the login fails too, but skipped if a call throws.
            server.Dispose();
        }

        private static string Text(object value)
        {
            object[] items = value as object[];
            // Null prints as an empty string, and an array prints its elements as "[a, b]".
            return items == null ? Convert.ToString(value) : "[" + string.Join(", ", items) + "]";
        }
    }
}
