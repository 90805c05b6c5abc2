/*
 * Tests that Core.Create reads the STORE_LANGUAGE environment variable to choose the active
 * language and its font. They also check that Text writes its ID's string and that font into its
 * TextMesh on the next frame or on SetID. StoreSetting sets the variable only around the
 * Core.Create call.
 */
using System;
using UnityEngine;
using Xunit;
using Language = LanguageManager.SupportedLanguage;

public class LanguageTests : GameTest
{
	/// <summary>A scene's text object: a TextMesh, its renderer and a Text showing _id.</summary>
	static Text NewText(string _id)
	{
		GameObject go = new GameObject("Title");
		go.AddComponent<MeshRenderer>();
		go.AddComponent<TextMesh>().text = "before";
		Text text = go.AddComponent<Text>();
		text.mTextID = _id;
		return text;
	}

	[Fact]
	public void CoreBootsInTheStoreLanguageAndTextShowsItsStringsInIt()
	{
		// The using block restores the variable right after Core.Create, so only the boot reads
		// it.
		using (new StoreSetting("STORE_LANGUAGE", "spanish")) Core.Create();
		Text text = NewText("ID_PLAY");
		Engine.Frame(1f / 60f);

		TextMesh mesh = text.GetComponent<TextMesh>();
		Font font = (Font)Resources.Load("Fonts/Spanish");
		Assert.Equal("Jugar", mesh.text);
		Assert.Same(font, mesh.font);
		Assert.Same(font.material, text.renderer.sharedMaterial);

		// A later language changes later lookups; the font stays the one taken on the first Set.
		Core.Instance().LanguageManager.SetActiveLanguage(Language.Russian);
		// SetID applies the Russian string at once, without waiting for a frame.
		text.SetID("ID_BACK");
		Assert.Equal("Назад", mesh.text);
		Assert.Same(font, mesh.font);
	}

	/// <summary>
	/// Only the exact lowercase names map to a language: "Spanish" and "german" both fall back to
	/// English, and "schinese" gives Chinese.
	/// </summary>
	[Theory]
	[InlineData("spanish", Language.Spanish)]
	[InlineData("russian", Language.Russian)]
	[InlineData("schinese", Language.Chinese)]
	[InlineData("Spanish", Language.English)]
	[InlineData("german", Language.English)]
	public void StoreLanguageNamesPickTheLanguageAndItsFont(string _storeLanguage, Language _expected)
	{
		using (new StoreSetting("STORE_LANGUAGE", _storeLanguage)) Core.Create();
		LanguageManager languages = Core.Instance().LanguageManager;
		Assert.Equal(_expected, languages.GetActiveLanguage());
		Assert.Equal(_expected.ToString(), languages.GetFont().name);
	}

	[Fact]
	public void NoCoreOrEmptyIdLeavesTheTextAndAnUnknownIdShowsInvalidKey()
	{
		// No Core exists yet, so the frame leaves "before" in place.
		Text text = NewText("ID_PLAY");
		Engine.Frame(1f / 60f);
		TextMesh mesh = text.GetComponent<TextMesh>();
		Assert.Equal("before", mesh.text);

		Core.Create();
		text.SetID("");
		Assert.Equal("before", mesh.text);
		text.SetID("ID_NOT_THERE");
		Assert.Equal("invalid_key", mesh.text);
	}
}

/// <summary>Sets one of the store stand-in's settings (an environment variable) and restores it on Dispose.</summary>
sealed class StoreSetting : IDisposable
{
	readonly string mName, mOld;

	public StoreSetting(string _name, string _value)
	{
		mName = _name;
		// Keeps the prior value, null when the variable was unset, for Dispose to put back.
		mOld = Environment.GetEnvironmentVariable(_name);
		Environment.SetEnvironmentVariable(_name, _value);
	}

	public void Dispose() { Environment.SetEnvironmentVariable(mName, mOld); }
}
