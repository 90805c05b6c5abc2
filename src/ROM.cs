/*
 * Shows a playable clip as a timeline bar with a play/stop button and a moving vertical line.
 * Start fits the collider to the screen resolution and takes the bar's left edge and width from
 * it. Update then advances a timer while the clip plays and the world is not paused, moves the
 * line and reports the time to the World. The play hooks reset the timer, count plays and swap the
 * button icons.
 */
using UnityEngine;

public class ROM : Playable
{
	[HideInInspector]
	public AudioClip mAudio;
	
	float mInitialXPos;
	float mZoneLength;
	float mTimer;
	GameObject mVerticalLine;
	GameObject mPlay;
	GameObject mStop;
	GameObject mTimeline;
	
	public override void Awake()
	{
		base.Awake();
		mVerticalLine = transform.Find("HUD_barraplane_linea").gameObject;
		mPlay = transform.Find("HUD_barraplane_bola").gameObject;
		mStop = transform.Find("HUD_barraplane_bola_pause").gameObject;
	}
		
	public override void Start()
	{
		base.Start();
		
		Vector3 newPos = transform.localPosition;
		newPos.x = ResolutionAdjuster.AdjustXPositionToLeft(newPos.x);
		transform.localPosition = newPos;
		
		BoxCollider collider = GetComponent<BoxCollider>();

		float origXSize = collider.size.x;
		collider.size = new Vector3(ResolutionAdjuster.AdjustXCollisionSize(collider.size.x), collider.size.y , collider.size.z);
		
		// Resizing a box about its center would grow both sides, so the center shifts by half the
		// growth to keep the left edge fixed, e.g. a size change from 4 to 6 moves the center by
		// 1.
		collider.center = new Vector3(
			collider.center.x + 
			(collider.size.x - origXSize)/2,
			collider.center.y,
			collider.center.z);
		
		Bounds bounds = collider.bounds;
		// Left world edge and width of the adjusted collider; SetBarPosition maps 0 to 1 across
		// this range.
		mInitialXPos = bounds.center.x - bounds.extents.x;
		mZoneLength = bounds.size.x;
		
		SetBarPosition(0);
	}

	public override void Update()
	{
		if(IsPlaying && !World.Instance().IsPaused())
		{
			mTimer += Time.deltaTime;
			// Once the timer passes the clip length, the position stays at 1, the right end.
			float normPos = 1;
			
			if(mTimer < mAudio.length)
				normPos = mTimer / mAudio.length;
			
			SetBarPosition(normPos);
			World.Instance().OnRomTimelinePosChanged(normPos * Clip.length);
		}
	}
	
	public void   SetTimelinePos(float _normPos)
	{
		if(!IsPlaying)
			return;
		
		AudioSource source = Core.Instance().SoundManager.GetAudioSource(mPlayIdx);		
		// Seeks the audio source and copies its time into the timer so Update continues from
		// there, e.g. 0.5 on a 10 s clip gives 5 s.
		source.time = mAudio.length * _normPos;
		mTimer = source.time;
		SetBarPosition(_normPos);
	}
	
	public AudioClip Clip
	{
		get { return mAudio; }
	}
	
	public GameObject Button
	{
		get { return (IsPlaying ? mStop : mPlay); }
	}
	
	public GameObject Timeline
	{
		get { return gameObject; }
	}
	
	protected override void OnPlayBegins()
	{
		mTimer = 0;
		// This works because Play stores the handle before calling this hook, so IsPlaying is
		// already true.
		SetTimelinePos(0);
		World.Instance().LevelStatistics.RomPlayCount += 1;
		World.Instance().OnRomPlay();
		mPlay.SetActive(false);
		mStop.SetActive(true);
    }

	protected override void OnPlayEnds()
	{
		SetBarPosition(0);
		World.Instance().OnRomPlayStopped();
		mPlay.SetActive(true);
		mStop.SetActive(false);
	}
	
	void SetBarPosition(float _normPos)
	{
		Vector3 newPos = mVerticalLine.transform.position;
		// 0 puts the line at the left edge and 1 at the right edge.
		newPos.x = mInitialXPos + mZoneLength * _normPos;
		mVerticalLine.transform.position = newPos;
	}
}
