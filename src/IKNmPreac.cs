/*
 * Declares the COM-visible contract, under a fixed interface GUID, that KNmPreac implements:
 * setting the service endpoint, the login call and the other service operations, which take and
 * return untyped object values so COM clients can pass variants.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPreacBD
{
    [ComVisible(true),
    Guid("5632E1D8-136C-4484-A12A-188FE837ECE4")]
    public interface IKNmPreac
    {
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
