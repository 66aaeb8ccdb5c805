using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// One launch of the game as the start makes it, in an assembly context of its own, so that every launch starts
// with the game's statics fresh, as a new process would. Its data folder is its device's storage.
public sealed class GameClient : IDisposable
{
	static readonly string[] Own = { "UnityEngine", "Plugins", "Game", "Example" };
	static int count;

	sealed class Context : AssemblyLoadContext
	{
		public Context() : base("game" + Interlocked.Increment(ref count), true) { }

		protected override Assembly Load(AssemblyName name)
		{
			return Array.IndexOf(Own, name.Name) >= 0 ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
		}
	}

	readonly Context context = new Context();
	readonly MethodInfo execute, frame;
	public readonly string DataDir;
	// The exceptions the game logged (Unity logs one thrown in a frame or a coroutine and goes on).
	public readonly List<string> Exceptions = new List<string>();

	public GameClient(string dataDir = null)
	{
		DataDir = dataDir ?? Directory.CreateTempSubdirectory("game").FullName;
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		Assembly engine = context.LoadFromAssemblyName(new AssemblyName("UnityEngine"));
		execute = engine.GetType("StandIn.Device").GetMethod("Execute");
		frame = engine.GetType("StandIn.Host").GetMethod("Frame");
		FieldInfo logged = engine.GetType("StandIn.Host").GetField("Logged");
		logged.SetValue(null, Delegate.Combine((Delegate)logged.GetValue(null), (Action<string, string>)((level, text) => { if (level == "Exception") Exceptions.Add(text); })));
		Assembly example = context.LoadFromAssemblyName(new AssemblyName("Example"));
		example.GetType("Scenes").GetMethod("Register").Invoke(null, null);
		engine.GetType("UnityEngine.SceneManagement.SceneManager").GetMethod("LoadScene", new[] { typeof(int) }).Invoke(null, new object[] { 0 });
	}

	// A device command, as typed on the start's console.
	public string Do(string command)
	{
		return (string)execute.Invoke(null, new object[] { command });
	}

	// Runs frames until the screen shows the text; fails the test when it doesn't within the time.
	public string WaitFor(string text, double seconds = 20)
	{
		return WaitUntil(screen => screen.Contains(text), "\"" + text + "\"", seconds);
	}

	// Runs frames until the screen matches the pattern: for lines that the game fills some frames apart.
	public string WaitForMatch(string pattern, double seconds = 20)
	{
		return WaitUntil(screen => Regex.IsMatch(screen, pattern), "/" + pattern + "/", seconds);
	}

	// Runs frames until the screen is as the condition asks; what names it in the failure.
	public string WaitUntil(Func<string, bool> shown, string what, double seconds = 20)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		string screen;
		do
		{
			for (int i = 0; i < 5; i++)
				frame.Invoke(null, null);
			screen = Do("screen");
			if (shown(screen))
				return screen;
			Thread.Sleep(5);
		} while (DateTime.UtcNow < end);
		Assert.Fail("the screen never showed " + what + ":\n" + screen);
		return screen;
	}

	// Runs frames until the screen no longer shows the text; fails if it still does after that many seconds.
	public void WaitGone(string text, double seconds = 20)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		string screen;
		while ((screen = Do("screen")).Contains(text))
		{
			Assert.True(DateTime.UtcNow < end, "the screen still shows \"" + text + "\":\n" + screen);
			for (int i = 0; i < 5; i++)
				frame.Invoke(null, null);
		}
	}

	// Whether an active object of that name is in the game now: for what the screen can't show, world objects with no
	// UI, such as the coins that fly to the HUD.
	public bool HasObject(string name)
	{
		Assembly engine = context.LoadFromAssemblyName(new AssemblyName("UnityEngine"));
		return engine.GetType("UnityEngine.GameObject").GetMethod("Find").Invoke(null, new object[] { name }) != null;
	}

	// The launch ends as its process would: its connection to the server closes.
	public void Dispose()
	{
		Assembly game = context.LoadFromAssemblyName(new AssemblyName("Game"));
		Type type = game.GetType("ConnectionManager");
		object manager = type.GetProperty("Instance").GetValue(null);
		if (manager != null && type.GetField("mainConnection", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager) != null)
			type.GetMethod("StopConnection").Invoke(manager, null);
		context.Unload();
	}
}
