using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ZalraNia.Contract;

namespace ZalraNia.Infrastructure
{
    /// <summary>
    /// The start of the language server: the command line, then every hosted service on the standard streams until exit.
    /// </summary>
    internal class Program
    {
        internal static void Main(string[] args)
        {
            // The arguments are stored before anything below starts.
            InputProvider.SetArgs(args);
            CustomContextManager.Start(async () =>
            {
                // One communicator on the standard streams, with JSON messages encoded as UTF-8.
                CommunicationManager communicationManager = new CommunicationManager(Factory.GetCommunicator(TransportType.STD, MessageFormat.JSON, Encoding.UTF8));
                communicationManager.Initialize();
                // all registered before any is initialised: services look each other up in Initialize
                List<IHostedService> services = Factory.GetHostedServices<IHostedService>(typeof(Program).Assembly.GetName().Name);
                // The registry keys services by concrete type, so two services of the same type
                // leave only the last one registered.
                services.ForEach(LanguageServerHost.Instance.ServiceRegistry.RegisterService);
                services.ForEach(service => service.Initialize(communicationManager));
                await communicationManager.StartAsync();
                // the heartbeat ends when exit stops the communication
                await Task.Run(communicationManager.KeepThreadAlive);
            });
        }
    }
}
