/*
 * Holds OGG text assets and, on the first lookup, decodes all of them into AudioBuffers keyed by
 * upper-cased name. The asset list is then emptied, so decoding happens only once.
 */
using UnityEngine;
using System.Collections.Generic;


public class ClipsStorage : MonoBehaviour {
	[HideInInspector]
	public List<TextAsset> mOGGFiles = new List<TextAsset>();
	
	private Dictionary<string, AudioBuffer> mAudioBuffers = new Dictionary<string, AudioBuffer>();
	private bool mAudioBuffersBuilded = false;
	
	public AudioBuffer GetAudioBuffer(string _name) {
		BuildAudioBuffers();
		
		string upperName = _name.ToUpper ();
		
		if (!mAudioBuffers.ContainsKey(upperName)) {
			// Lookups are case-insensitive; an unknown name is logged and returns null.
			Debug.Log("Error! clip " + upperName + " no encontrado en el storage.");
			return null;
		}
		
		return mAudioBuffers[upperName];
	}
	
	private void BuildAudioBuffers() {
		if (mAudioBuffersBuilded) {
			return;
		}
		
		foreach (TextAsset ta in mOGGFiles) {
			// Dictionary.Add throws if two assets share an upper-cased name.
			mAudioBuffers.Add(ta.name.ToUpper(), new AudioBuffer(ta));
		}

		mOGGFiles.Clear();
		Resources.UnloadUnusedAssets();
		mAudioBuffersBuilded = true;
	}
}
