using System;
using System.IO;
using UnityEngine;
using Xunit;

// The stand-in engine is one static scene: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the player afresh: an empty scene, a 1280x720 screen and its own saved-data folder.</summary>
public abstract class GameTest : IDisposable
{
	protected GameTest()
	{
		Engine.Reset();
		Screen.SetResolution(1280, 720, false);
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	}

	public virtual void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(Application.persistentDataPath)) Directory.Delete(Application.persistentDataPath, true);
	}

	/// <summary>A committed OGG file of tests/data as the TextAsset a scene would hold.</summary>
	protected static TextAsset Ogg(string _name)
	{
		return new TextAsset(_name, File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", _name + ".ogg")));
	}
}
