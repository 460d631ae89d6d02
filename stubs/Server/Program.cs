// Plain stand-in for the application server behind IKGnNotasWCF, not a rebuild of it: each call
// is answered from its own input, and printed as one line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using KactusDiscovery;
using KGnNotasBD.ServiceReference;

namespace StandInServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKGnNotasWCF
    {
        private string user;
        private readonly List<string> named = new List<string>();

        public static ServiceHost Start(string address)
        {
            var host = new ServiceHost(typeof(AppServer));
            KnownTypesBehavior.Apply(host.AddServiceEndpoint(typeof(IKGnNotasWCF), new CustomBinding(new TextMessageEncodingBindingElement(), new TcpTransportBindingElement()), address).Contract);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "net.tcp://localhost:8523/KGnNotasWCF";
            Start(address);
            Console.WriteLine("Stand-in application server at " + address + "; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }

        private static string Show(object value)
        {
            var array = value as object[];
            return array == null ? (value ?? "null").ToString() : "{" + string.Join(", ", array.Select(Show)) + "}";
        }

        /// <summary>
        /// Prints the call, refuses it in a session that has not logged in, and returns its input.
        /// </summary>
        private object[] Call(string operation, params object[] input)
        {
            Console.WriteLine(operation + " " + Show(input));
            if (user == null)
                throw new FaultException(operation + ": the session has not logged in");
            if (operation.StartsWith("AS_") && input.Length > 0)
                named.Add((string)input[0]);
            return input;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + Show(pDataIN));
            string name = Convert.ToString(pDataIN[0]), password = Convert.ToString(pDataIN[1]);
            pDataOUT = null;
            pStError = "";
            if (name == "" || password == "")
            {
                pStError = "User and password are required";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { name };
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Count;
            return Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Call("AS_DataRequest", ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(",", named.Distinct());
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Call("AS_GetParams", ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        // The calls below pass their one array as Call's own input, so it comes back as it is.
        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = Call("Generic", pDataIN);
            return pDataOUT.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Call("GenerarRMT", pDataIN).Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            pDataOUT = Call("EjecutarSQL", pDataIN);
            return pDataOUT.Length;
        }
    }
}
