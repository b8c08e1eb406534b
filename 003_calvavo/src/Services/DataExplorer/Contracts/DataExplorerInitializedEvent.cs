/*
 * Event that carries a storage directory to the client when the data explorer is initialized.
 */
using ZalraNia.Contract;

namespace ZalraNia.Services.DataExplorer.Contracts
{
    public class DataExplorerInitializedEventParams
    {
        public string StorageDirectory;
    }

    public class DataExplorerInitializedEvent
    {
        public static readonly EventStronglyTyped<DataExplorerInitializedEventParams> Type =
            EventStronglyTyped<DataExplorerInitializedEventParams>.GetInstance("dataExplorer/initialized");
    }
}
