/*
 * Starts only the first animation state at a random time within its length.
 */
using UnityEngine;

public class RandomPosAnim : MonoBehaviour {
	
	
	public void Start () {
		
		if( animation != null )
		{
			foreach( AnimationState state in animation )
			{
				state.time = Random.Range( 0, state.length );
				break;
			}
		}
		
	}
	
}
