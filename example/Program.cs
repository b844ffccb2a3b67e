// The short example that does the COM client's part: it creates KNmHemba with new, which is what
// CreateObject("KNmHembaBD.KNmHemba") gives a COM client, and calls it through its interfaces.
namespace Example
{
    using System;
    using KNmHembaBD;
    using Midas;

    static class Program
    {
        /// <summary>
        /// Example.exe HOST PORT USER PASSWORD COMPANY
        /// </summary>
        static int Main(string[] args)
        {
            KNmHemba bridge = new KNmHemba();
            IKNmHemba hemba = bridge;
            IAppServer appServer = bridge;
            hemba.Set_Appserver(args[0], args[1]);
            object data;
            string error;
            if (hemba.ProgramLogin(new object[] { args[2], args[3] }, out data, out error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }
            hemba.AsignaEmpresa(new object[] { args[4] });
            Console.WriteLine(hemba.BuscarFechaServidor());
            hemba.Generic(new object[] { "Generic" }, out data);
            Console.WriteLine(string.Join(", ", (object[])data));
            object[] providers = (object[])appServer.AS_GetProviderNames();
            Console.WriteLine(string.Join(", ", providers));
            int recsOut;
            object parameters = DBNull.Value;
            object ownerData = null;
            object records = appServer.AS_GetRecords((string)providers[0], -1, out recsOut, 0, "SELECT *", ref parameters, ref ownerData);
            Console.WriteLine(string.Join(", ", (object[])records));
            hemba.ActualizarSalidas("Example");
            bridge.Dispose();
            return 0;
        }
    }
}
