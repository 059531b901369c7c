// Starts the service in the test process behind the licence check: the test hands Svc a demo
// licence (as the demo path of LoadLicense makes it) and listens for remoting calls as OnStart does.
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using FenvaLio.VelroRen;
using FenvaLio.VelroRen.WinService;
using Xunit;

namespace FenvaLio.Tests
{
	public class ServiceFixture
	{
		public const string GuiGuid = "D8D8C79B-0B11-4cec-A1D3-1CDAD6534A85";

		public ServiceFixture()
		{
			VelroRenLicense license = new VelroRenLicenseReader().ReadLicenseFile("no-licence-file-here");
			license.Mode = VelroRenLicenseMode.Demo;
			license.DemoExpirationDate = DateTime.UtcNow + license.InitialDemoPeriod;
			license.Timeout = DateTime.UtcNow + license.InitialDemoPeriod;
			Svc.Init(license);

			BinaryServerFormatterSinkProvider prov = new BinaryServerFormatterSinkProvider();
			prov.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
			IDictionary properties = new Hashtable();
			properties["port"] = Svc.ServerSettings.RemotingListenerPort;
			properties["rejectRemoteRequests"] = true;
			ChannelServices.RegisterChannel(new TcpChannel(properties, null, prov), false);
			RemotingConfiguration.RegisterActivatedServiceType(typeof(WebSvcMgr));
			RemotingConfiguration.RegisterActivatedServiceType(typeof(RemotedChatInterface));
		}
	}

	[CollectionDefinition("service")]
	public class ServiceCollection : ICollectionFixture<ServiceFixture>
	{
	}
}
