// Plays the host program's part: Example.exe HOST PORT USER
using System;
using System.Text;
using KNmPreacBD;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // KNmPreac is disposed when this block ends, including on the early return after a
            // refused login.
            using (KNmPreac server = new KNmPreac())
            {
                server.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                if (server.ProgramLogin(new object[] { args[2] }, out dataOut, out error) != 0)
                {
                    Console.WriteLine("Login refused: " + error);
                    return 1;
                }
                Console.WriteLine("Logged in: " + string.Join(", ", (object[])dataOut));

                Midas.IAppServer appServer = server;
                int errorCount;
                object ownerData = "";
                // MaxErrors -1 puts no limit on rejections. A line the provider already holds is
                // rejected, so a second run against the same server rejects both lines.
                object result = appServer.AS_ApplyUpdates("Example", Encoding.UTF8.GetBytes("first record\nsecond record\n"), -1, out errorCount, ref ownerData);
                // The result is DBNull when nothing was rejected; otherwise it is a UTF-8 packet
                // of the rejected lines.
                Console.WriteLine("AS_ApplyUpdates: " + errorCount + " rejected, result " + (result is DBNull ? "DBNull" : Encoding.UTF8.GetString((byte[])result)));

                int recsOut;
                object parameters = DBNull.Value;
                byte[] records = (byte[])appServer.AS_GetRecords("Example", -1, out recsOut, 0, null, ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + recsOut + " records\n" + Encoding.UTF8.GetString(records));

                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            }
            return 0;
        }
    }
}
