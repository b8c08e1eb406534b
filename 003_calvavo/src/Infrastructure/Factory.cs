/*
 * Assembles the server's communication stack and its service set. GetCommunicator asks
 * GetReaderWriter for a reader and writer over standard input and output, built with the
 * serializer that GetSerializer picks for the message format, and wraps the pair in a
 * Communicator. The JSON serializer is cached in a static property after its first creation. The
 * service registry is created lazily once, and GetHostedServices builds a fresh fixed list of
 * service instances.
 */
using ZalraNia.Contract;
using ZalraNia.Services.AutonomousDBExplorer;
using ZalraNia.Services.CodeNavigation;
using ZalraNia.Services.ConnectionManager;
using ZalraNia.Services.DataExplorer;
using ZalraNia.Services.LanguageService;
using ZalraNia.Services.ScriptExecutionService;
using ZalraNia.Services.Workspace;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace ZalraNia.Infrastructure
{
    public class Factory
    {
        /// <summary>
        /// Lazy&lt;T&gt; built from a factory uses thread-safe execution-and-publication mode, so
        /// every GetServiceRegistry call returns one shared instance.
        /// </summary>
        private static readonly Lazy<ServiceRegistry> serviceRegistryInstance = new Lazy<ServiceRegistry>(() => new ServiceRegistry());

        public static ISerializer Serializer { get; private set; }

        /// <summary>
        /// Only MessageFormat.JSON is handled, and any other format returns null. The first JSON
        /// call creates the serializer, and later calls return that same instance.
        /// </summary>
        public static ISerializer GetSerializer(MessageFormat protocol)
        {
            ISerializer serializer = null;
            if (protocol.Equals(MessageFormat.JSON))
            {
                if (Serializer == null)
                {
                    Serializer = new JSONSerializerDeserializer();
                }
                serializer = Serializer;
            }
            return serializer;
        }

        /// <summary>
        /// Only TransportType.STD builds streams; any other transport returns (null, null). The
        /// reader uses STD_IN and the writer uses STD_OUT, both carrying the optional process.
        /// </summary>
        public static (IReader reader,IWriter writer) GetReaderWriter(TransportType transport, MessageFormat protocol, Encoding encoding, Process process = null)
        {
            IReader reader = null;
            IWriter writer = null;
          
            if (transport.Equals(TransportType.STD))
            {
                Logger.Log("Opening Input Ouput Streams...");

                var readStream = new StreamInfo
                {
                    StreamType = StreamType.STD_IN,
                    Process = process,
                };

                var writeStream = new StreamInfo
                {
                    StreamType = StreamType.STD_OUT,
                    Process = process
                };

                Logger.Log("Geting serializer ...");
                var serializer = GetSerializer(protocol);
                Logger.Log("Got serializer.");

                // Both ends share the one serializer and encoding passed in, so messages are
                // written and read in the same format.
                reader = new StreamReaderLSMsgs(readStream.OpenStream(), serializer, encoding);

                writer = new StreamWriterLsMsgs(writeStream.OpenStream(), serializer, encoding);

                Logger.Log("Opened Input Ouput Streams.");
            }

            return (reader, writer);
        }

        internal static IServiceRegistry GetServiceRegistry()
        {
            return serviceRegistryInstance.Value;
        }

        /// <summary>
        /// The Communicator receives whatever GetReaderWriter returned, including nulls for an
        /// unsupported transport.
        /// </summary>
        public static ICommunicator GetCommunicator(TransportType transport, MessageFormat messageFormat, Encoding messageEncoding, Process process=null)
        {
            Logger.Log("Initializing  Reader and Writer...");

            (IReader reader, IWriter writer) readerWriter = GetReaderWriter(transport, messageFormat, messageEncoding, process);
            IReader reader = readerWriter.reader;
            IWriter writer = readerWriter.writer;

            Logger.Log("Initialized  Reader and Writer.");

            Communicator c = new Communicator(reader,writer);
            return c;
        }

        #region

        /// <summary>
        /// Each call returns a new list of seven newly constructed services in a fixed order.
        /// </summary>
        internal static List<IHostedService> GetHostedServices<TInterface>(string assemblyName)
        {
            List<IHostedService> services = new List<IHostedService>();
            services.Add(new ConnectionServiceProvider());
            services.Add(new DataExplorerService());
            services.Add(new LanguageServiceProvider());
            services.Add(new ScriptExecutionService());
            services.Add(new WorkspaceService());
            services.Add(new CodeNavigationService());
            services.Add(new AutonomousDBExplorerService());

            return services;
        }

        #endregion
    }
}
