// Stand-in for the application server, which is not to be had: it hosts the contract
// KNmHembaBD.ServiceReference.IKNmHembaWCF on net.tcp so the bridge's code can run. Every answer is
// built from the call's own arguments and the session; it has no data of its own.
namespace AppServer
{
    using System;
    using System.Linq;
    using System.ServiceModel;
    using KactusDiscovery;
    using KNmHembaBD.ServiceReference;

    /// <summary>
    /// One instance a session: it remembers the user who logged in and the company assigned.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmHembaWCF
    {
        /// <summary>
        /// The providers this server serves, set when the host opens.
        /// </summary>
        public static string[] Providers = new string[0];

        string user;
        string company;

        void CheckLogin()
        {
            if (user == null)
                throw new FaultException("The session has not logged in");
        }

        void CheckProvider(string ProviderName)
        {
            CheckLogin();
            if (!Providers.Contains(ProviderName))
                throw new FaultException("Provider " + ProviderName + " is not served");
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckProvider(ProviderName);
            object[] refused = ((object[])Delta).Where(change => string.IsNullOrEmpty(change as string)).ToArray();
            ErrorCount = refused.Length;
            return refused.Length == 0 ? null : refused;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckProvider(ProviderName);
            object[] records = new object[] { ProviderName, CommandText }.Concat(Params).ToArray();
            RecsOut = records.Length;
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckProvider(ProviderName);
            return new object[] { ProviderName }.Concat(Data).ToArray();
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return Providers.Cast<object>().ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckProvider(ProviderName);
            return new object[] { ProviderName, OwnerData };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckProvider(ProviderName);
            return new object[] { ProviderName, Row, RequestType };
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckProvider(ProviderName);
            Params = new object[] { ProviderName, CommandText };
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            string password = pDataIN.Length > 1 ? pDataIN[1] as string : null;
            pDataOUT = new object[0];
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
            {
                pStError = "User and password are required";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("The program code is empty");
            Console.WriteLine("Exit of " + user + " from " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(code => (object)(pStParams + "/" + code)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            if (pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
                throw new FaultException("The company is empty");
            company = (string)pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            string statement = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            pDataOUT = new object[0];
            if (string.IsNullOrEmpty(statement))
            {
                pStError = "The statement is empty";
                return 1;
            }
            pDataOUT = new object[] { company, statement };
            pStError = "";
            return 0;
        }
    }

    public static class Program
    {
        /// <summary>
        /// Opens the host at net.tcp://localhost:port/IKNmHembaWCF, serving the given providers.
        /// </summary>
        public static ServiceHost Open(int port, params string[] providers)
        {
            AppServerService.Providers = providers;
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IKNmHembaWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKNmHembaWCF");
            KnownTypesSerializerBehavior.ApplyTo(host.Description.Endpoints[0].Contract);
            host.Open();
            return host;
        }

        /// <summary>
        /// AppServer.exe PORT [PROVIDER...]: listens until its standard input ends.
        /// </summary>
        static void Main(string[] args)
        {
            ServiceHost host = Open(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("Listening on net.tcp://localhost:" + args[0] + "/IKNmHembaWCF");
            Console.In.ReadToEnd();
            host.Close();
        }
    }
}
