/*
 * Draws buttons that load scenes level_1 through level_21, one per 70-pixel row.
 */
using UnityEngine;

public class SelectLevel : MonoBehaviour {

	void Start () {
		
	}
	
	void Update () {
		
	}
	
	void OnGUI() {
		
		for(int i=0; i<=20; ++i) {
			if(GUI.Button( new Rect(300, 100 + i*70, 100, 40), "Nivel "+(i+1).ToString() )) {
				Application.LoadLevel("level_"+(i+1).ToString());
			}
		}
		
	}
}
