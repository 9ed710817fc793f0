// Plain stand-in for the application server behind IKAcPlanHWCF. It holds no providers, database
// or reports: it logs a session in, knows the provider names that it is given, and answers each
// call with what arrived, so that a caller sees that its input crossed.
using System;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KAcPlanHBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        /// <summary>AppServer.exe PORT [PROVIDER ...]: serves until it is killed.</summary>
        public static void Main(string[] args)
        {
            ServiceHost host = Open(args[0], args.Skip(1).ToArray());
            Console.WriteLine("listening on " + host.Description.Endpoints[0].Address.Uri);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Hosts KAcPlanHWCF at net.tcp://localhost:PORT/IKAcPlanHWCF.</summary>
        public static ServiceHost Open(string port, string[] providers)
        {
            KAcPlanHWCF.Providers = providers;
            ServiceHost host = new ServiceHost(typeof(KAcPlanHWCF));
            host.AddServiceEndpoint(typeof(IKAcPlanHWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKAcPlanHWCF");
            host.Open();
            return host;
        }
    }

    // Mono's dispatcher sends a FaultException's own text only with exception detail switched on.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KAcPlanHWCF : IKAcPlanHWCF
    {
        public static string[] Providers = new string[0];

        /// <summary>The user that logged this session in; null before ProgramLogin.</summary>
        private string user;

        /// <summary>Prints the operation and what arrived on one line, and returns that line.</summary>
        private static string Served(string operation, params object[] args)
        {
            string line = operation + " " + string.Join(" ", args.Select(Text));
            Console.WriteLine(line);
            return line;
        }

        private static string Text(object value)
        {
            if (value == null)
                return "null";
            if (value is string)
                return "'" + value + "'";
            object[] items = value as object[];
            if (items != null)
                return "[" + string.Join(",", items.Select(Text)) + "]";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static int Count(object[] items)
        {
            return items == null ? 0 : items.Length;
        }

        private void LoggedIn()
        {
            if (user == null)
                throw new FaultException("La sesion no ha iniciado: llame a ProgramLogin");
        }

        private void Provider(string name)
        {
            LoggedIn();
            if (!Providers.Contains(name))
                throw new FaultException("Proveedor desconocido: " + name);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Provider(ProviderName);
            Served("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = MaxErrors;
            return Delta;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Provider(ProviderName);
            RecsOut = Count;
            return Served("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Provider(ProviderName);
            return Served("AS_DataRequest", ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            Served("AS_GetProviderNames");
            return string.Join(",", Providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Provider(ProviderName);
            return Served("AS_GetParams", ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Provider(ProviderName);
            return Served("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Provider(ProviderName);
            Params = Served("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        /// <summary>The first element of pDataIN is the user; an empty user is refused with 1.</summary>
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Served("ProgramLogin", new object[] { pDataIN });
            string name = Count(pDataIN) == 0 ? null : pDataIN[0] as string;
            if (string.IsNullOrEmpty(name))
            {
                pDataOUT = null;
                pStError = "Usuario vacio: indique el usuario";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user, DateTime.Now };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            Served("Generic", new object[] { pDataIN });
            pDataOUT = pDataIN;
            return Count(pDataIN);
        }

        public DateTime BuscarFechaServidor()
        {
            Served("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            Served("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = new object[] { Served("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua) };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            Served("GenerarRMT", new object[] { pDataIN });
            return Count(pDataIN);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            Served("AsignaEmpresa", new object[] { pDataIN });
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return Echo("EjecutarSQL", pDataIN, out pDataOUT, out pStError);
        }

        public int GenerarHistorico(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Echo("GenerarHistorico", pDataIn, out pDataOut, out pStError);
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Echo("Progreso", pDataIn, out pDataOut, out pStError);
        }

        /// <summary>Answers with the input's elements and their count, and no error.</summary>
        private int Echo(string operation, object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            LoggedIn();
            Served(operation, new object[] { pDataIn });
            pDataOut = pDataIn;
            pStError = "";
            return Count(pDataIn);
        }
    }
}
