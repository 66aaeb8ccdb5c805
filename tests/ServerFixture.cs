using System;
using System.Linq;
using GameServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game server stand-in, started once for the test run; the proxy setting points the address that the game
// names at it, as the README's start command does.
public sealed class ServerFixture : IDisposable
{
	public readonly GameServer Server = GameServer.Start(0, 0);

	public ServerFixture()
	{
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Server.HttpPort);
		Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:" + Server.HttpPort);
	}

	// The newest player of that name: test classes may reuse a name.
	public Player Find(string name)
	{
		lock (Server.Lock)
			return Server.Players.Last(p => p.Name == name);
	}

	public void Dispose()
	{
		Server.Stop();
	}
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<ServerFixture> { }
