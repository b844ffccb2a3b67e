namespace KNmHembaBD
{
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using Midas;

    /// <summary>
    /// COM interface for the bridge's own operations. The AS_* members come from IAppServer
    /// instead.
    /// </summary>
    [ComVisible(true), Guid("FA534817-C3BB-4FD1-B9FF-F2273462A275")]
    public interface IKNmHemba
    {
        /// <summary>
        /// Must be the first call. It creates the channel that every other member uses. valueA is
        /// the server's host and valueB its port.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }


}
