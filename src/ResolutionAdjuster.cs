/*
 * Awake picks horizontal offset, collision-size and scale increments from the screen aspect ratio
 * and stores them in statics. The static helpers then add or subtract those increments on x values
 * only.
 */
using UnityEngine;

public class ResolutionAdjuster : MonoBehaviour {
	
	/// <summary>
	/// These stay zero until an Awake sees 16:9 or 16:10; while zero, the helpers return their
	/// inputs unchanged.
	/// </summary>
	static float mXOffset = 0;
	static float mXCollisionSize = 0;
	static float mXScale = 0;
	
	
	public void Awake() {
		float aspect = (float)Screen.width / (float)Screen.height;
		
		// The 0.01 tolerance accepts near matches, e.g. 1920x1080 gives about 1.7778.
		if(Mathf.Abs( aspect - (16.0f/9.0f) ) <= 0.01f ) { // 16:9
			mXOffset = 1.65f;
			mXCollisionSize = 3.3f;
			mXScale = 0.315f;
		}
		else if(Mathf.Abs( aspect - (16.0f/10.0f) ) <= 0.01f ) { // 16:10
			mXOffset = 1.0f;
			mXCollisionSize = 2.0f;
			mXScale = 0.185f;
		}
	}
	
	
	// position
	
	public static float AdjustXPositionToLeft(float _x) {
		return _x - mXOffset;
	}
	
	public static float AdjustXPositionToRight(float _x) {
		return _x + mXOffset;
	}
	
	public static Vector3 AdjustPositionToLeft(Vector3 _pos) {
		return new Vector3(_pos.x - mXOffset, _pos.y, _pos.z);
	}

	public static Vector3 AdjustPositionToRight(Vector3 _pos) {
		return new Vector3(_pos.x + mXOffset, _pos.y, _pos.z);
	}
	
	
	// scale
	
	public static float AdjustXCollisionSize(float _x) {
		return _x + mXCollisionSize;
	}
	
	/// <summary>
	/// The scale increment is added, not multiplied, so 1.0 becomes 1.315 on 16:9.
	/// </summary>
	public static float AdjustXScale(float _x) {
		return _x + mXScale;
	}
	
	public static Vector3 AdjustScale(Vector3 _scale) {
		return new Vector3(_scale.x + mXScale, _scale.y, _scale.z);
	}
	
}
