using System.Threading;

namespace ZalraNia.Services.DataExplorer
{
    // Stands for the DebugSessionProps of DataExplorerService.cs (issue 6), which Queries and Query take;
    // that file is out of the build until the data explorer comes in: delete this file then.
    public class DebugSessionProps
    {
        public CancellationTokenSource CancelTokenSource = new CancellationTokenSource();
        public ManualResetEvent BlockExecutionStartSignal = new ManualResetEvent(false);
    }
}
