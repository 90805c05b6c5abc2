using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The level intro (the title card) and the tutorials, driven like a player.</summary>
public class IntroAndTutorialTests : LevelScene
{
	readonly GameObject mIntro, mTitle;
	readonly AudioClip[] mStartSounds = new AudioClip[3];

	/// <summary>Every level scene holds its title card under "Intro", the black fade playing as it loads, and the three start sounds.</summary>
	public IntroAndTutorialTests()
	{
		Anim(Fade, 0.5f, "fade_entrada").GetComponent<Animation>().Play();
		mIntro = NewRoot("Intro");
		mTitle = Label(mIntro, "titulo_level");
		mTitle.GetComponent<Text>().mTextID = "ID_LEVEL_TITLE_1_1";
		for (int i = 0; i < 3; ++i) mStartSounds[i] = AudioClip.Create("start_" + i, 4410, 2, 44100, false, false);
		World.mStartLevelA = mStartSounds[0];
		World.mStartLevelB = mStartSounds[1];
		World.mStartLevelC = mStartSounds[2];
	}

	static float Alpha(GameObject _go)
	{
		return _go.renderer.material.color.a;
	}

	[Fact]
	public void IntroFadesTheTitleInAndOutThenShowsTheCircuitAndTakesInput()
	{
		Load();
		Assert.Equal(1, mStartSounds.Count(Heard));
		Assert.Equal(World.State.Intro, World.GetState());
		GameObject nodes = Root.transform.Find("Nodes").gameObject, hud = Shown(HUD);
		Assert.False(nodes.activeSelf || hud.activeSelf || mIntro.activeSelf);

		// The title waits for the black fade, then fades in for a second.
		Assert.True(RunUntil(() => mIntro.activeSelf, 1f));
		float shown = Time.time;
		Assert.InRange(shown, 0.5f, 0.6f);
		Assert.False(Fade.activeSelf);
		Engine.Frames(30);
		Assert.InRange(Alpha(mTitle), 0.45f, 0.55f);
		Assert.Equal(Core.Instance().LanguageManager.GetString("ID_LEVEL_TITLE_1_1"), mTitle.GetComponent<TextMesh>().text);

		// Two seconds on show, then the title fades out while the circuit and HUD fade in.
		GameObject wire = WireIn.transform.Find("recta_negra_puntos").gameObject;
		Assert.True(RunUntil(() => nodes.activeSelf, 3f));
		Assert.InRange(Time.time - shown, 3f, 3.07f);
		Assert.True(hud.activeSelf);
		Assert.Equal(0f, Alpha(wire));
		Engine.Frames(20);
		Assert.Equal(1f, Alpha(mTitle) + Alpha(wire), 3);
		Assert.InRange(Alpha(wire), 0.3f, 0.4f);

		Assert.True(RunUntil(() => World.GetState() == World.State.Editing, 1f));
		Assert.InRange(Time.time - shown, 4f, 4.07f);
		Assert.False(mIntro.activeSelf);
		Assert.Equal(1f, Alpha(wire));
		Click(Snare.gameObject);
		Assert.True(Heard(Snare.Audio));
	}
}
