using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

static class Loopback {

	// the server replacement on a free loopback port, with SBPreferences pointed at it
	static public PrefsServer Start(string secret = "SECRET")
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		SBPreferences.ServerName = "http://127.0.0.1:" + port + "/DBPortal/SBPreferences.php";
		return new PrefsServer(port, secret);
	}

	// frames, as the engine runs them, until no coroutine runs
	static public void Frames()
	{
		while (MonoBehaviour.RunFrame()) Thread.Sleep(2);
	}
}
