/*
 * Keeps the GameObject it is on alive across scene loads.
 */
using UnityEngine;

public class SoundObject : MonoBehaviour
{
	public void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
}
