// Stand-in for the application server behind the contract ServiceReference.IRemoteAppService, which
// can't be had here. It keeps text records by provider name in memory, shared by all sessions, and
// prints one line for each call it receives. Start: RemoteAppService.exe PORT
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmPreacBD.ServiceReference;

namespace RemoteAppService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class RemoteAppService : IRemoteAppService
    {
        private static readonly Dictionary<string, List<string>> store = new Dictionary<string, List<string>>();
        private string user;
        private string company;
        private readonly List<string> exits = new List<string>();

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("Listening on net.tcp://localhost:" + args[0] + "/KNmPreacWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Start(int port)
        {
            ServiceHost host = new ServiceHost(typeof(RemoteAppService));
            host.AddServiceEndpoint(typeof(IRemoteAppService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/KNmPreacWCF");
            host.Open();
            return host;
        }

        /// <summary>Prints the call and refuses it when the session has not logged in.</summary>
        private void Call(string name, params object[] args)
        {
            Console.WriteLine(name + "(" + string.Join(", ", args.Select(Show)) + ")");
            if (user == null && name != "ProgramLogin")
            {
                throw new FaultException("No se ha iniciado sesión");
            }
        }

        private static string Show(object value)
        {
            if (value is object[])
            {
                return "{" + string.Join(", ", ((object[])value).Select(Show)) + "}";
            }
            if (value is byte[])
            {
                return "b" + Show(Encoding.UTF8.GetString((byte[])value).Replace("\n", "\\n"));
            }
            return value is string ? "\"" + value + "\"" : value == null ? "null" : value.ToString();
        }

        private static List<string> Provider(string name)
        {
            List<string> records;
            if (!store.TryGetValue(name ?? "", out records))
            {
                throw new FaultException("El proveedor " + name + " no existe");
            }
            return records;
        }

        private static byte[] Packet(IEnumerable<string> records)
        {
            return Encoding.UTF8.GetBytes(string.Concat(records.Select(r => r + "\n")));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", pDataIN);
            pDataOUT = null;
            string name = pDataIN == null || pDataIN.Length == 0 ? "" : Convert.ToString(pDataIN[0]);
            if (name == "")
            {
                pStError = "El usuario es obligatorio";
                return 1;
            }
            user = name;
            pStError = "";
            pDataOUT = new object[] { user, OperationContext.Current.SessionId };
            return 0;
        }

        /// <summary>Adds the packet's lines to the provider; a line that it already holds is rejected.</summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            List<string> rejected = new List<string>();
            lock (store)
            {
                List<string> records;
                if (!store.TryGetValue(ProviderName, out records))
                {
                    records = store[ProviderName] = new List<string>();
                }
                foreach (string record in Encoding.UTF8.GetString((byte[])Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (records.Contains(record))
                    {
                        rejected.Add(record);
                    }
                    else
                    {
                        records.Add(record);
                    }
                }
            }
            ErrorCount = rejected.Count;
            return rejected.Count == 0 ? null : Packet(rejected);
        }

        /// <summary>Returns up to Count records (-1: all) that contain CommandText.</summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            lock (store)
            {
                List<string> records = Provider(ProviderName).Where(r => r.Contains(CommandText)).Take(Count < 0 ? int.MaxValue : Count).ToList();
                RecsOut = records.Count;
                return Packet(records);
            }
        }

        /// <summary>Returns the position of each of Data's items in the provider, a line each, -1 when it is not held.</summary>
        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            lock (store)
            {
                return Packet(Data.Select(d => Provider(ProviderName).IndexOf(Convert.ToString(d)).ToString()));
            }
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (store)
            {
                return Packet(store.Keys);
            }
        }

        /// <summary>Returns the number of records the provider holds.</summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName, OwnerData);
            lock (store)
            {
                return Provider(ProviderName).Count;
            }
        }

        /// <summary>Returns the position of the record Row in the provider, -1 when it is not held.</summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            lock (store)
            {
                return Provider(ProviderName).IndexOf(Convert.ToString(Row));
            }
        }

        /// <summary>Removes the records that contain CommandText and returns their number in Params.</summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            lock (store)
            {
                Params = Provider(ProviderName).RemoveAll(r => r.Contains(CommandText));
            }
        }

        /// <summary>Returns the input in reverse order and its length.</summary>
        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN);
            pDataOUT = pDataIN.Reverse().ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        /// <summary>Records that the session left the program.</summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
            exits.Add(pStCodProg);
        }

        /// <summary>Gives each program a path made of the user and the program, with the number of times the session left it.</summary>
        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)("/" + pStTipUsua + "/" + pStCodUsua + "/" + p + " " + pStParams
                + " " + exits.Count(e => e == Convert.ToString(p)))).ToArray();
        }

        /// <summary>Returns 1 when no company was assigned to the session, else 0.</summary>
        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN);
            return company == null ? 1 : 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
            company = Convert.ToString(pDataIN[0]);
        }

        /// <summary>An empty statement is refused; any other returns the session's user, company and statement.</summary>
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN);
            pDataOUT = null;
            string statement = pDataIN.Length == 0 ? "" : Convert.ToString(pDataIN[0]);
            if (statement.Trim() == "")
            {
                pStError = "La sentencia SQL está vacía";
                return 1;
            }
            pStError = "";
            pDataOUT = new object[] { user, company ?? "", statement };
            return 0;
        }
    }
}
