using UnityEngine;

public class RandomPosAnim : MonoBehaviour {
	
	
	public void Start () {
		
		if( base.animation != null )
		{
			foreach( AnimationState state in base.animation )
			{
				state.time = Random.Range( 0, state.length );
				// Only the first animation state gets a random start time.
				break;
			}
		}
		
	}
	
}
