// The start: does the host's part - builds in code the objects that the game's Unity scenes hold, and runs the
// engine stand-in's frame loop with the device stand-in reading typed commands from standard input.
using System;
using StandIn;
using UnityEngine.SceneManagement;

public static class Program
{
	public static int Main(string[] args)
	{
		Scenes.Register();
		SceneManager.LoadScene(0);
		Console.WriteLine("Game started; type 'help' for the device commands.");
		Host.Run(Device.StartConsole(Console.In, Console.Out));
		return 0;
	}
}
