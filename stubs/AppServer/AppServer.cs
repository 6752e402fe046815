// Stand-in for the remote app server behind IAppServerService: a plain in-memory service that
// lets the library's code run. Its answers are computed from what it is sent. Data lives for the
// life of the process and is shared by all sessions.
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using KactusDiscovery;
    using RemoteDataAccess.ServiceReference;

    // Mono sends a thrown FaultException's own message only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        private static readonly Dictionary<string, List<object>> Rows = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object> Params = new Dictionary<string, object>();

        public static void Main(string[] args)
        {
            ServiceHost host = Open(int.Parse(args[0]));
            Console.WriteLine("Listening at " + host.BaseAddresses[0] + "; press Enter to stop");
            if (Console.ReadLine() == null)
            {
                // No console to read from: run until killed.
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
            host.Close();
        }

        /// <summary>Opens the service at net.tcp://localhost:{port}/IAppServerService.</summary>
        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService), new Uri("net.tcp://localhost:" + port));
            var endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "IAppServerService");
            KnownTypesSerializerBehavior.Apply(endpoint.Contract);
            host.Open();
            return host;
        }

        private static void Log(string operation, params object[] arguments)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", arguments) + ")");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Log("AS_ApplyUpdates", ProviderName, Delta);
            lock (Rows)
            {
                if (!Rows.ContainsKey(ProviderName))
                {
                    Rows[ProviderName] = new List<object>();
                }
                Rows[ProviderName].Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Log("AS_GetRecords", ProviderName, Count, CommandText);
            if (string.IsNullOrEmpty(ProviderName))
            {
                throw new FaultException("AS_GetRecords: no provider name given");
            }
            object[] records;
            lock (Rows)
            {
                AppServerService.Params[ProviderName] = Params;
                List<object> rows;
                records = Rows.TryGetValue(ProviderName, out rows) ? rows.Take(Count < 0 ? rows.Count : Count).ToArray() : new object[0];
            }
            RecsOut = records.Length;
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Log("AS_DataRequest", ProviderName, Data.Length);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Log("AS_GetProviderNames");
            lock (Rows)
            {
                return string.Join(",", Rows.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Log("AS_GetParams", ProviderName);
            lock (Rows)
            {
                object found;
                return Params.TryGetValue(ProviderName, out found) ? found : null;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Log("AS_RowRequest", ProviderName, RequestType);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Log("AS_Execute", ProviderName, CommandText);
            lock (Rows)
            {
                AppServerService.Params[ProviderName] = Params;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            Log("ProgramLogin", user);
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(user))
            {
                pStError = "ProgramLogin: no user given";
                return 1;
            }
            pDataOUT = new object[] { user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Log("Generic", pDataIN.Length);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Log("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Log("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Log("BuscarPathProgramaArreglo", pArrPrograma.Length, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(code => (object)("programs/" + code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Log("GenerarRMT", pDataIN.Length);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Log("AsignaEmpresa", string.Join(", ", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sql = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            Log("EjecutarSQL", sql);
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(sql))
            {
                pStError = "EjecutarSQL: empty statement";
                return 1;
            }
            pDataOUT = pDataIN;
            return 0;
        }
    }
}
