/*
 * Junction between pieces: an input pin hands incoming calls to its owner, and an output pin
 * passes them on to its connected pieces. Each of the three passes (signal, sound-map build, ROM
 * times) has an enter method for the owner and an exit method. The exit method either targets one
 * connection by index or all of them, and it skips the piece the call came from so the call does
 * not go back to it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pin : MonoBehaviour 
{
	[HideInInspector]
	public Piece mOwner;
	
	[HideInInspector]
	public bool mIsInput = false;
	
	[HideInInspector]
	public List<Piece> mConnectedPieces = new List<Piece>();
	
	public void OnEnterSignal(Piece _piece)
	{
		mOwner.Activate(_piece);
	}

	public void OnExitSignal(Piece _piece, int _idx = -1)
	{
		// Multiple output
		if (_idx != -1)
		{
			// With an index, only that connection is called, and only if it is not the caller; an
			// index outside the list throws from the List indexer.
			if (mConnectedPieces[_idx] != _piece)
				mConnectedPieces[_idx].Activate(mOwner);
		}
		// Single output
		else
		{
			foreach (Piece p in mConnectedPieces)
			{
				if(p == _piece)
					continue;
				p.Activate(mOwner);
			}
		}
	}
	
	public void OnEnterBuildSoundMap(Piece _piece, SoundManager.SoundMapInfo _info)
	{
		mOwner.BuildSoundMap(_info, _piece);
	}

	public void OnExitBuildSoundMap(Piece _piece, SoundManager.SoundMapInfo _info, int _idx = -1)
	{
		// Multiple output
		if (_idx != -1)
		{
			if (mConnectedPieces[_idx] != _piece)
				mConnectedPieces[_idx].BuildSoundMap(_info, _piece);
		}
		// Single output
		else
		{
			foreach (Piece p in mConnectedPieces)
			{
				if(p == _piece)
					continue;
				p.BuildSoundMap(_info, _piece);
			}
		}
	}

	public void OnEnterSaveRomTimes(Piece _piece, float _start)
	{
		// The owner receives only the start time, so its duration argument takes its default of 0.
		mOwner.SaveRomTimes(_start);
	}
	
	public void OnExitSaveRomTimes(Piece _piece, float _start, float _duration, int _idx = -1)
	{
		// Multiple output
		if (_idx != -1)
		{
			if (mConnectedPieces[_idx] != _piece)
				mConnectedPieces[_idx].SaveRomTimes(_start, _duration);
		}
		// Single output
		else
		{
			foreach (Piece p in mConnectedPieces)
			{
				if(p == _piece)
					continue;
				p.SaveRomTimes(_start, _duration);
			}
		}
	}
}
