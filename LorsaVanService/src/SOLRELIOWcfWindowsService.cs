using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Reflection;
using System.ServiceModel.Configuration;
using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using SOLRELIO.WCFCore;

namespace SOLRELIO.WCFService
{
    /// <summary>
    /// SOLRELIO WCF Service
    /// </summary>
    public class SOLRELIOWcfWindowsService : ServiceBase
    {
        #region Properties

        /// <summary>
        /// Null until OnStart finds the serviceModel section and builds the host; OnStop checks for
        /// null before closing it.
        /// </summary>
        public ServiceHost _ServiceHost;

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SOLRELIOWcfWindowsService" /> class
        /// </summary>
        public SOLRELIOWcfWindowsService()
        {
            // Must match the ServiceName set in ProjectInstaller, or the control manager cannot
            // pair the process with the installed entry.
            this.ServiceName = "LorsaVanService";
        }
        #endregion

        /// <summary>
        /// Entry Point
        /// </summary>
        public static void Main()
        {
            // Blocks for the life of the service, so the process has to be started by the service
            // control manager rather than run directly.
            ServiceBase.Run(new SOLRELIOWcfWindowsService());
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Start command is sent to the service by the Service Control Manager (SCM) or when the operating system starts (for a service that starts automatically). Specifies actions to take when the service starts.
        /// </summary>
        /// <param name="args">Data passed by the start command</param>
        protected override void OnStart(string[] args)
        {
            // Reads the serviceModel section from this executable's own .config file, not from the
            // machine or user configuration.
            ServiceModelSectionGroup serviceModelSectionGroup = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None));
            // When the section is absent, OnStart returns with no host and the service runs with
            // nothing listening.
            if (serviceModelSectionGroup != null)
            {
                // Only the first configured service and its first endpoint are used; an empty
                // services or endpoints collection makes this indexer fail before the host is
                // created.
                ServiceElement serviceElement = serviceModelSectionGroup.Services.Services[0];
                string baseAddress = serviceElement.Endpoints[0].Address.AbsoluteUri.Replace(serviceElement.Endpoints[0].Address.AbsolutePath, string.Empty);

                // Because an instance is passed, the service type has to allow single-instance
                // hosting, or the host refuses to open.
                var wcfSOLRELIOService = new SOLRELIOWcfService();
                // Passing an instance makes the host serve this single object to every call, which
                // is why OnStop can reach it through SingletonInstance.
                _ServiceHost = new ServiceHost(wcfSOLRELIOService, new Uri(baseAddress));
                _ServiceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>();
                // The binding follows the configured address: net.tcp gets a TCP binding, any
                // other address the local named pipe. A maximum receive timeout keeps idle
                // sessions from being closed by the host.
                Binding binding = serviceElement.Endpoints[0].Address.Scheme == Uri.UriSchemeNetTcp
                    ? (Binding)new NetTcpBinding { ReceiveTimeout = TimeSpan.MaxValue }
                    : new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue };

                // The relative path is resolved against the base address, so the endpoint ends up
                // at the configured address but with a binding built here rather than read from
                // configuration.
                _ServiceHost.AddServiceEndpoint(typeof(IDPIWcfService), binding, serviceElement.Endpoints[0].Address.AbsolutePath);
				
				// Open failures are logged and swallowed, so the service still reports as started
				// with no endpoint listening.
				try
				{
                    // Only the four exception types below are caught; any other failure from Open
                    // escapes OnStart, and the start command fails.
                    _ServiceHost.Open();
                }
				catch (CommunicationObjectFaultedException cofe)
				{
                    // The log source is built as assembly name, declaring type and method name,
                    // which resolves to this class and OnStart.
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, string.Format("Failed to Launch the service due to CommunicationObjectFaultedException {0}", cofe.Message));
				}
				catch (System.TimeoutException te)
				{
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, string.Format("Failed to Launch the service due to TimeoutException {0}", te.Message));
				}
				catch (ObjectDisposedException ode)
				{
                    // This overload and the one below log only the message, with no thread id and
                    // no source.
                    Log.Error(string.Format("Failed to Launch the service due to ObjectDisposedException {0}", ode.Message));
				}
				catch (InvalidOperationException ioe)
				{
                    Log.Error(string.Format("Failed to Launch the service due to InvalidOperationException {0}", ioe.Message));
				}
            }
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Stop command is sent to the service by the Service Control Manager (SCM). Specifies actions to take when a service stops running.
        /// </summary>
        protected override void OnStop()
        {
            // Null when the configuration section was absent and OnStart returned without creating
            // a host.
            if (_ServiceHost != null)
            {
                // SingletonInstance is null for a host built from a type, and the cast gives null
                // for any other type, so Dispose is skipped in both cases.
                var solrelioService = (_ServiceHost.SingletonInstance as SOLRELIOWcfService);
                if (solrelioService != null)
                {
                    solrelioService.Dispose();
                }
                _ServiceHost.Close();
            }
            base.OnStop();
        }
    }

    /// <summary>
    /// Makes installation tools such as InstallUtil run this installer when the assembly is
    /// installed.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        ServiceProcessInstaller process;
        ServiceInstaller service;



        public ProjectInstaller()
        {
            process = new ServiceProcessInstaller();
            // The service runs as LocalSystem, so installation never asks for an account or
            // password.
            process.Account = ServiceAccount.LocalSystem;
            service = new ServiceInstaller();
            service.Description = "LorsaVanService";
            service.DisplayName = "LorsaVanService";
            // Starts the service at system boot without a manual start.
            service.StartType = ServiceStartMode.Automatic;
            // Must stay equal to the ServiceName set in the service constructor.
            service.ServiceName = "LorsaVanService";




            Installers.Add(process);
            Installers.Add(service);
        }

      
    }


}
