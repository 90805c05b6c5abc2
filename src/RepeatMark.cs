/*
 * Shows up to four child marks named 1 to 4, activating the first Times marks and hiding the rest.
 */
using UnityEngine;

public class RepeatMark : Actor {
	
	const int mMaxNumMarks = 4;
	int mTimes;
	GameObject[] mMarks = new GameObject[mMaxNumMarks];
	
	
	public override void Awake() {
		base.Awake();
		
		for(int i = 0; i < mMaxNumMarks; ++i) {
			mMarks[i] = transform.Find((i+1).ToString()).gameObject;
			mMarks[i].SetActive(false);
		}
		
	}
	
	public int Times {
		get {
			return mTimes;
		}
		// For example, setting 2 activates marks 1 and 2 and hides 3 and 4.
		set {
			mTimes = value;
			
			for(int i = 0; i < mTimes; ++i)
				mMarks[i].SetActive(true);
			
			for(int i = mTimes; i < mMaxNumMarks; ++i)
				mMarks[i].SetActive(false);
		}
	}
	
}
