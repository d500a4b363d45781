// The start: a console host that does the engine's part for src/ and no more. It builds the scene, calls Awake, Start
// and OnGUI, runs the coroutines, prints what the screen drew and hands typed commands to it:
//   type N TEXT, click LABEL, pause, resume, speed X, quit
// Its argument is the preferences server's address, e.g. http://127.0.0.1:8080/DBPortal/SBPreferences.php
using System;
using System.Globalization;
using System.Threading;
using UnityEngine;

public class Program {

	static public void Main(string[] args)
	{
		SBPreferences.ServerName = args[0];

		GameObject controller = new GameObject("GameController");
		controller.tag = "GameController";
		((SBGC)controller.AddComponent(typeof(SBGC))).Awake();
		SBPreferencesGUI screen = (SBPreferencesGUI)new GameObject("Preferences").AddComponent(typeof(SBPreferencesGUI));
		screen.Start();
		Frames(screen);

		string line;
		while ((line = Console.ReadLine()) != null && line != "quit") {
			string[] words = line.Split(' ', 3);
			switch (words[0]) {
				case "type": GUI.typed[int.Parse(words[1])] = words.Length > 2 ? words[2] : String.Empty; break;
				case "click": GUI.click = line.Substring(6); break;
				case "pause": SBGC.i.Pause(true); break;
				case "resume": SBGC.i.Pause(false); break;
				case "speed": SBGC.deltaSpeed = float.Parse(words[1], CultureInfo.InvariantCulture); break;
				default: Console.WriteLine("commands: type N TEXT, click LABEL, pause, resume, speed X, quit"); continue;
			}
			Frames(screen);
		}
	}

	// frames a few milliseconds apart until the input is taken and no coroutine runs, then what the last OnGUI drew
	static private void Frames(SBPreferencesGUI screen)
	{
		bool more = true;
		while (more) {
			more = MonoBehaviour.RunFrame() || GUI.click != null || GUI.typed.Count > 0;
			for (int guiEvent = 0; guiEvent < 2; guiEvent++) {	// as in the engine, OnGUI runs for the layout, then for the repaint
				GUI.drawn.Clear();
				screen.OnGUI();
			}
			GUI.click = null;	// a click or text that nothing on the screen took is dropped
			GUI.typed.Clear();
			Thread.Sleep(5);
		}
		Console.WriteLine(String.Join("\n", GUI.drawn));
		Console.WriteLine("deltaSpeed " + SBGC.deltaSpeed + ", deltaTime " + SBGC.deltaTime);
		Console.WriteLine("----");
	}
}
