/*
 * Runs a Windows service and the installer that registers it. Main hands a Service instance to the
 * service control manager, which then calls OnStart, OnStop and OnShutdown. OnStart calls Svc.Init
 * first, then opens a .NET Remoting TCP channel on the port from Svc.ServerSettings and registers
 * two client-activated types. MyServiceInstaller installs the service under the same "VelroRen"
 * name that Service sets. Every event log write is wrapped so that a failure is only traced.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.ServiceProcess;

using FenvaLio.VelroRen.WinService;

namespace FenvaLio.VelroRen.WinService
{
    public class EntryPoint 
    {
      static void Main(string[] args)
      {
          // ServiceBase.Run blocks until the service stops, and the service control manager drives
          // the lifecycle from here.
          ServiceBase.Run(new Service());
      }
    }

    /// <summary>
    /// RunInstaller(true) lets installer tooling find this class when it installs the assembly.
    /// </summary>
    [RunInstallerAttribute(true)]
    public class MyServiceInstaller : System.Configuration.Install.Installer
    {
        private ServiceProcessInstaller _serviceProcessInstaller;
        private ServiceInstaller _sweetCandyMonitorService;

        public MyServiceInstaller()
        {
            _serviceProcessInstaller = new ServiceProcessInstaller();
            _sweetCandyMonitorService = new ServiceInstaller();

            _serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            _sweetCandyMonitorService.DisplayName = "VelroRen WinSvc";
            // This must equal the ServiceName set in the Service constructor, or the installed
            // entry and the running service would not match.
            _sweetCandyMonitorService.ServiceName = "VelroRen";
            _sweetCandyMonitorService.StartType = ServiceStartMode.Automatic;

            Installers.AddRange(new Installer[2] { _serviceProcessInstaller, _sweetCandyMonitorService});
        } 
    }

    public class Service : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// The assembly version string is read once in the constructor and added to every event log
        /// message.
        /// </summary>
        string _version;

        public Service()
        {
            // AutoLog is off because the class writes its own start, stop and shutdown entries.
            this.AutoLog = false;
            this.CanHandlePowerEvent = false;
            this.CanPauseAndContinue = false;
            // Without CanShutdown, OnShutdown would not be called when the system shuts down.
            this.CanShutdown = true;
            this.CanStop = true;
            this.ServiceName = "VelroRen";

            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyName assemblyName = assembly.GetName();
            _version = assemblyName.Version.ToString();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Init must run before the channel is built, because the listener port is read
                // from Svc.ServerSettings.
                Svc.Init();
                //Enable listening of remote calls (to make the service accessible to clients)
                var prov = new BinaryServerFormatterSinkProvider();
                // Low limits the binary formatter to the basic set of types it will deserialize
                // from incoming calls.
                prov.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
                IDictionary properties = new Hashtable();
                properties["port"] = Svc.ServerSettings.RemotingListenerPort;
                // The channel then accepts connections only from the local machine.
                properties["rejectRemoteRequests"] = true;
                TcpChannel channel = new TcpChannel(properties, null, prov);
                ChannelServices.RegisterChannel(channel);

                // Passing true reports the custom-errors setting for local callers, and passing
                // false reports it for remote callers.
                Trace.WriteLine("CustomerErrors(LocalRequests) are turned on: " + RemotingConfiguration.CustomErrorsEnabled(true));
                Trace.WriteLine("CustomerErrors(RemoteRequests) are turned on: " + RemotingConfiguration.CustomErrorsEnabled(false));

                //Listen on a specific port for calls on user interface
                RemotingConfiguration.RegisterActivatedServiceType(typeof(WebSvcMgr));

                //Listen on a specific port for calls from a chat support program
                RemotingConfiguration.RegisterActivatedServiceType(typeof(RemotedChatInterface));

                // The inner try keeps an event log failure from turning a successful start into a
                // failed one.
                try
                {
                    EventLog.WriteEntry("VelroRen", "VelroRen Windows Service started - Version: " + _version + "\r\nUsing port: " + Svc.ServerSettings.RemotingListenerPort, EventLogEntryType.Information, 100);
                }
                catch (Exception exEventLog)
                {
                    System.Diagnostics.Trace.WriteLine("ERROR writing to EventLog:\r\n" + exEventLog.ToString());
                }
            }
            catch (Exception ex)
            {
                try
                {
                    EventLog.WriteEntry("VelroRen", "Error starting the VelroRen Windows Service - Version: " + _version + ":\r\n" + ex.ToString(), EventLogEntryType.Error, 200);
                }
                catch (Exception exEventLog)
                {
                    System.Diagnostics.Trace.WriteLine("ERROR writing to EventLog:\r\n" + exEventLog.ToString());
                }
                // The rethrow makes the service control manager treat the start as failed.
                throw;
            }
        }

        /// <summary>
        /// OnStop differs from OnShutdown only in its message and event ID, 101 against 102. Start
        /// uses 100 and errors use 200.
        /// </summary>
        protected override void OnStop()
        {
            //End threads opened by this service
            Svc.DataBaseAccessor.CloseThreadPool();

            try
            {
                EventLog.WriteEntry("VelroRen", "VelroRen Windows Service stopped - Version: " + _version, EventLogEntryType.Information, 101);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("ERROR writing to EventLog:\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// This runs on system shutdown because CanShutdown is true, and it does the same cleanup
        /// as OnStop.
        /// </summary>
        protected override void OnShutdown()
        {
            //End threads opened by this service
            Svc.DataBaseAccessor.CloseThreadPool();

            try
            {
                EventLog.WriteEntry("VelroRen", "VelroRen Windows Service shutdown - Version: " + _version, EventLogEntryType.Information, 102);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("ERROR writing to EventLog:\r\n" + ex.ToString());
            }
        }
    }
}
