using System;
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

	public void Dispose()
	{
		Server.Stop();
	}
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<ServerFixture> { }
