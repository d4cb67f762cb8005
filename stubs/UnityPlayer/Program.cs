// Stand-in for the Unity player's executable: runs the game about 30 frames a second and reads typed commands.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace UnityPlayer
{
	public static class Program
	{
		const string Usage = "commands: tap NAME|A/B|NAME#N [X Y], type TEXT (\\n = return, \\b = backspace), back, wait SECONDS, show, push JSON, link URL, quit";

		public static int Main(string[] args)
		{
			string dataPath = null;
			for (int i = 0; i + 1 < args.Length; i++)
				if (args[i] == "--data")
					dataPath = args[i + 1];
			var player = new Player(dataPath);
			var commands = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
					commands.Add(line);
				commands.Add("quit");
			}) { IsBackground = true }.Start();
			Console.WriteLine(Usage);
			player.Start();
			while (!Application.QuitRequested)
			{
				player.Frame();
				ShowOpened();
				string command;
				if (commands.TryTake(out command) && !Run(player, command.Trim()))
					break;
			}
			Application.Quit();
			PlayerLoop.RunFrame();
			return 0;
		}

		static int activitiesShown, urlsShown;

		// What the device opens for the user, as it opens: an activity (a share's chooser, with the intent it offers) or a URL.
		static void ShowOpened()
		{
			for (; activitiesShown < AndroidJavaObject.StartedActivities.Count; activitiesShown++)
				Console.WriteLine("> device starts " + Describe(AndroidJavaObject.StartedActivities[activitiesShown]));
			for (; urlsShown < Application.OpenedUrls.Count; urlsShown++)
				Console.WriteLine("> device opens " + Application.OpenedUrls[urlsShown]);
		}

		static string Describe(AndroidJavaObject intent) => intent.Action + string.Concat(intent.Extras.Select(extra =>
			", " + extra.Key + ": " + (extra.Value is AndroidJavaObject inner ? "(" + Describe(inner) + ")" : extra.Value)));

		static bool Run(Player player, string command)
		{
			int space = command.IndexOf(' ');
			string verb = space < 0 ? command : command.Substring(0, space);
			string argument = space < 0 ? "" : command.Substring(space + 1);
			switch (verb)
			{
				case "": break;
				case "tap":
					// "tap NAME 0.25 0.5": at those fractions of the object's width and height
					var words = argument.Split(' ');
					float x = 0.5f, y = 0.5f;
					bool at = words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
						&& float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
					if (!(at ? player.Tap(words[0], x, y) : player.Tap(argument)))
						Console.WriteLine("> no active object " + argument);
					break;
				case "type": player.Type(argument); break;
				case "back": player.Back(); break;
				case "wait": player.Wait(float.Parse(argument, CultureInfo.InvariantCulture)); break;
				case "show": Console.Write(player.Show()); break;
				case "push": player.Push(argument); break;
				case "link":
					if (!player.FollowLink(argument))
						Console.WriteLine("> no webview on screen");
					break;
				case "quit": return false;
				default: Console.WriteLine("> " + Usage); break;
			}
			return true;
		}
	}
}
