// Stand-in for the MIDAS/DataSnap type library of Delphi's midas.dll, which a COM reference
// imports as an interop assembly on Windows: only the members that KSoRcvot implements.
namespace Midas
{
    public interface IAppServer
    {
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData);

        object AS_DataRequest(string ProviderName, object Data);

        object AS_GetProviderNames();

        object AS_GetParams(string ProviderName, ref object OwnerData);

        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
    }
}
