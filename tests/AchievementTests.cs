/*
 * Checks that SocialManager records achievements in PlayerPrefs and in the store, skips the store
 * for one already held, and falls back to PlayerPrefs and English when the store is not running.
 */
using ManagedSteam;
using UnityEngine;
using Xunit;

public class AchievementTests : GameTest
{
	[Fact]
	public void AchievementsGoToPlayerPrefsAndTheStoreWhichCoreUpdatesAndEnds()
	{
		Core.Create();
		SocialManager social = Core.Instance().SocialManager;
		Steam store = Steam.Last;

		Assert.True(social.SetAchievement("ACH_CIR_11"));
		Assert.Equal(1, PlayerPrefs.GetInt("ACHIEVEMENT_ACH_CIR_11"));
		Assert.True(store.Stats.GetAchievement("ACH_CIR_11"));
		Assert.True(social.HasAchievement("ACH_CIR_11"));

		social.ClearAchievement("ACH_CIR_11");
		Assert.False(social.HasAchievement("ACH_CIR_11"));
		Assert.False(store.Stats.GetAchievement("ACH_CIR_11"));

		Engine.Frames(2);
		Assert.Equal(2, store.UpdateCount);
		// Object.Destroy in Unity takes effect at the end of the frame, so one more frame runs
		// before the store is checked as stopped.
		Object.Destroy(Core.Instance().gameObject);
		Engine.Frame(1f / 60f);
		Assert.False(store.Running);
	}

	[Fact]
	public void AnAchievementAlreadyHeldAnswersTrueWithoutTheStore()
	{
		// Set before Core.Create so the achievement is already held; SetAchievement then answers
		// true while the store's flag stays unset.
		PlayerPrefs.SetInt("ACHIEVEMENT_ACH_CIR_1", 1);
		Core.Create();

		Assert.True(Core.Instance().SocialManager.SetAchievement("ACH_CIR_1"));
		Assert.False(Steam.Last.Stats.GetAchievement("ACH_CIR_1"));
	}

	[Fact]
	public void WithoutTheStoreTheGameRunsInEnglishAndKeepsAchievementsInPlayerPrefs()
	{
		// Both settings are undone once Create returns, so they only need to hold while Core is
		// built.
		using (new StoreSetting("STORE_LANGUAGE", "spanish"))
		using (new StoreSetting("STORE_RUNNING", "0"))
			Core.Create();
		Core core = Core.Instance();
		Assert.Equal(LanguageManager.SupportedLanguage.English, core.LanguageManager.GetActiveLanguage());

		Assert.False(core.SocialManager.SetAchievement("ACH_CIR_2"));
		Assert.True(core.SocialManager.HasAchievement("ACH_CIR_2"));
		core.SocialManager.ClearAchievement("ACH_CIR_2");
		Assert.False(core.SocialManager.HasAchievement("ACH_CIR_2"));
		Engine.Frame(1f / 60f); // Core.Update, and End on Dispose, run without a store

	}
}
