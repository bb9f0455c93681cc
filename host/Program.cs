// The start: does the Unity player's part and no more. It opens the first scene, puts in it what that scene holds
// (the game's root object QuateVia.Ekapeli, the game's QuateVia.Game; the SponsorScreen, which moves on to the login or
// the player selector; the AutoUpdater, which checks for updates), and runs the frame loop.
// Arguments: --frames N (default 600) or --seconds S (game time) bound the run; the log and scene switches are printed.
using System;
using QuateVia;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

static class Program
{
	static int Main(string[] args)
	{
		int frames = 600;
		float seconds = 0;
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--frames") frames = int.Parse(args[i + 1]);
			if (args[i] == "--seconds") seconds = float.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
		}

		PlayerLoop.Reset(SceneName.LaunchScreen.ToString());
		SceneManager.activeSceneChanged += (from, to) => Console.WriteLine("[scene] " + from.name + " -> " + to.name);

		GameObject root = new GameObject("Game");
		root.AddComponent<Ekapeli>();
		new GameObject("SponsorScreen").AddComponent<SponsorScreen>();
		new GameObject("AutoUpdater").AddComponent<AutoUpdater>();

		int ran = seconds > 0 ? PlayerLoop.RunSeconds(seconds) : PlayerLoop.Run(frames);
		Console.WriteLine("[host] ran " + ran + " frames, scene " + SceneManager.GetActiveScene().name
			+ (PlayerLoop.QuitRequested ? ", the game quit" : ""));
		// The run is over: the player window closes, as when the user quits.
		if (!PlayerLoop.QuitRequested)
			Application.Quit();
		return 0;
	}
}
