/*
 * Event that tells the client an editor was opened for a data explorer object, linking the
 * connection OwnerUri to the editor's FileUri.
 */
using ZalraNia.Contract;

namespace ZalraNia.Services.DataExplorer.Contracts
{
    public class DataExplorerEditorOpenedEventParams
    {
        public string OwnerUri;

        public string FileUri;
    }

    public class DataExplorerEditorOpenedEvent
    {
        public static readonly EventStronglyTyped<DataExplorerEditorOpenedEventParams> Type =
            EventStronglyTyped<DataExplorerEditorOpenedEventParams>.GetInstance("dataExplorer/editorOpened");
    }
}
