// The host's part, as Unity does it for the game: set the stand-in engine up, create the Core as
// every scene of the game does, run a few frames and print what the services report.
using System;
using System.IO;
using UnityEngine;

static class Program
{
	static void Main()
	{
		Screen.SetResolution(1280, 720, false);
		Application.persistentDataPath = Environment.GetEnvironmentVariable("GAME_DATA")
			?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Core.mGameName);

		Core.Create();
		Engine.Frames(3);

		Core core = Core.Instance();
		LanguageManager languages = core.LanguageManager;
		Console.WriteLine("Saved data: " + Application.persistentDataPath);
		Console.WriteLine("Language: " + languages.GetActiveLanguage());
		foreach (string id in new string[] { "ID_PLAY", "ID_OPTIONS", "ID_CREDITS", "ID_LOADING", "ID_LEVEL_TITLE_1_2" })
		{
			Console.WriteLine("  " + id + ": " + languages.GetString(id));
		}
		Console.WriteLine("Levels finished: " + core.LevelsManager.GetNumFinishedLevels() + " of " + LevelsManager.mNumLevels);
		for (int i = 0; i < LevelsManager.mNumLevels; ++i)
		{
			LevelsManager.LevelInfo info = core.LevelsManager.GetLevelInfoByIdx(i);
			Console.WriteLine("  Level " + (i + 1) + ": " + info.state + (info.skipped ? " (skipped)" : ""));
		}
		Engine.Reset();
	}
}
