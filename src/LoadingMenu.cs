/*
 * Waits two Update calls, then loads the scene named after Core's active level.
 */
using UnityEngine;

public class LoadingMenu : Menu
{
    private int		mCounter = 2;

	public override void Update()
	{
		base.Update();
		
		--mCounter;
		
		if (mCounter <= 0)
		{
			LoadLevel("Level_" + Core.Instance().ActiveLevel);
		}
	}
}
