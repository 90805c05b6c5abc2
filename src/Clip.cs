/*
 * A draggable sound piece that sits in the HUD, grows while being moved, and is either dropped
 * into a ClipContainer or slides back to its initial position. Awake fixes its depth, picks the
 * glow object by sound type and caches the particles and animations. Start builds a ClipMixer from
 * the first audio name. Update finishes the glow animation, stops the particle emitters and steps
 * the slide back home. The drag callbacks and GenerateInstances share one ClipCounter across this
 * piece and its clones. Awake reads mType and mGlowTextures, so these must already hold their
 * values when it runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class Clip : Playable {
	
	// Atributos
	private const string CLIP_SOLTADO_ANIM = "Glow_animacion_soltado";
	private const float mInHUDScale = 0.75f;
	private const float mMovingScale = 1.2f;
	private const float mInContainerScale = 1.0f;
	private const float mGoingInitialPositionSpeed = 20.0f;
	
	[HideInInspector]public int mClipIdx;
	[HideInInspector]public GameObject mCarcasa;
	/// <summary>
	/// Names looked up in World's ClipsStorage; Start and Length always read entry 0, so the list
	/// must not be empty.
	/// </summary>
	[HideInInspector]public List<string> mOGGAudios = new List<string>();
	[HideInInspector]public Circuit.SoundType mType = Circuit.SoundType.Melody;
	[HideInInspector]public int mNumInstances = 1;
	/// <summary>
	/// Indexed by the integer value of mType in Awake, so that value must be below 3.
	/// </summary>
	[HideInInspector]public Texture[] mGlowTextures = new Texture[3];
	
	private ClipContainer mContainer;
	private Vector3 mInitialPosition;
	private Vector3 mStarterPosition;
	private bool mClipsDecoded = false;
	
	private GameObject mGlow;
	private GameObject mGlowGlow;
	private Animation mGlowAnimation;
	private Animation mParentAnimation;
	private bool mPlayingGlowAnim;
	
	private ParticleEmitter mOnPlayParticles;
	/// <summary>
	/// Used as a flag here: set to 2 on play and cleared once playback stops.
	/// </summary>
	private int mEmittingOnPlayParticles;
	private ParticleEmitter mOnDesplazamientoParticles;
	/// <summary>
	/// Frames left before the displacement particles stop; OnClipStopMove sets it to 2.
	/// </summary>
	private int mEmittingOnDesplazamientoParticles;
	
	private ClipMixer mClip;
	private ClipCounter mClipCounter;
	
	private Vector3 mDir;
	private bool mGoingToInitialPosition;
	private float mLengthToInitialPosition;
	
	// Funciones
	public override void Awake() {
		base.Awake();
			
		Vector3 trans = Position;
		// Both the initial and the starter position take this depth, so later distance checks
		// between them ignore z differences from the scene.
		trans.z = -7.4f;
		Position = trans;
		mInitialPosition = Position;
		mStarterPosition = Position;
		
		// Inicializo el glow type en funcion del tipo
		mGlowGlow = transform.Find("Parent/Glow_clip").gameObject;
		switch(mType) {
			case Circuit.SoundType.Melody:
				mGlow = transform.Find("Parent/circuits_piezas_melodia_glow").gameObject;
				break;
			case Circuit.SoundType.Rythm:
				mGlow = transform.Find("Parent/circuits_piezas_ritmo_glow").gameObject;	
				break;
			case Circuit.SoundType.Bass:
				mGlow = transform.Find("Parent/circuits_piezas_bajo_glow").gameObject;	
				break;
		}
		
		mGlowGlow.renderer.material.mainTexture = mGlowTextures[(int)mType];
		
		mGlowAnimation = mGlow.animation;
		
		mOnPlayParticles = transform.Find("Parent/Particles_encajado").particleEmitter;
		mOnDesplazamientoParticles = transform.Find("Parent/Particles_desplazamiento").particleEmitter;
		
		mParentAnimation = transform.Find("Parent").animation;
		
		SetScale(mInHUDScale);
	}
	
	public override void Start() {
		
		base.Start();
		mClip = new ClipMixer();
		mClip.AddAudioBuffer(World.Instance().ClipsStorage.GetAudioBuffer(mOGGAudios[0]), 0.0f, true);
		
	}
	
	public override void Update () {

		base.Update();
		
		// OnPlayEnds leaves the glow on while this animation runs, so the glow is hidden here once
		// the animation is over, unless playback has started again.
		if(mPlayingGlowAnim && !mGlowAnimation.isPlaying) {
			if(!IsPlaying) {
				mGlow.SetActive(false);	
				mGlowGlow.SetActive(false);
			}
			mPlayingGlowAnim = false;
		}
		
		if(mEmittingOnPlayParticles > 0 && !IsPlaying) {
			mEmittingOnPlayParticles = 0;
			mOnPlayParticles.emit = false;
		}
		
		// Counts down one per Update, so a drop emits displacement particles for two frames.
		if(mEmittingOnDesplazamientoParticles > 0) {
			mEmittingOnDesplazamientoParticles--;
			if(mEmittingOnDesplazamientoParticles <= 0) {
				mOnDesplazamientoParticles.emit = false;
			}
		}
		
		// Voy recolocando la posición si vuelve a la inicial
		if(mGoingToInitialPosition) {
			Vector3 desp = mDir * mGoingInitialPositionSpeed * Time.deltaTime;
			float len = mLengthToInitialPosition - desp.magnitude;
			// Snaps to the exact initial position when the step would reach it. Example: 0.5 left,
			// speed 20, deltaTime 0.02 gives a 0.4 step and 0.1 left; the next step leaves -0.3,
			// so the position snaps.
			if(len <= 0.01f || len > mLengthToInitialPosition) {
				Position = mInitialPosition;
				mGoingToInitialPosition = false;
			}
			else {
				Position += desp;
				mLengthToInitialPosition = len;
			}
		}		
	}
	
	// Getters y setters
	#region public functions
	public GameObject Carcasa {
		get { return mCarcasa; }
	}
	
	public float Length {
		get { return World.Instance().ClipsStorage.GetAudioBuffer(mOGGAudios[0]).Length; }
	}
	
	public Vector3 InitialPosition {
		get { return mInitialPosition; }
		set { mInitialPosition = value; }
	}
	
	public Vector3 StarterPosition {
		get { return mStarterPosition; }
		set { mStarterPosition = value; }
	}
	
	public void GrabToMove() {
		SetScale(mMovingScale);
	}
	
	/// <summary>
	/// The slide direction drops y, so the piece moves only in x and z, and the final snap restores
	/// the exact initial height.
	/// </summary>
	public void GoToInitialPosition(bool _immediately=false) {
		SetScale(mInHUDScale);
		if(_immediately) {
			Position = mInitialPosition;
		}
		else {
			mGoingToInitialPosition = true;
			mDir = (mInitialPosition - Position);
			mDir.y = 0;
			mLengthToInitialPosition = mDir.magnitude;
			mDir.Normalize();
		}
	}
	
	public bool IsGoingToInitialPosition() {
		return mGoingToInitialPosition;
	}
		
	/// <summary>
	/// An index past the end falls back to the last audio entry; GetAudioBuffer and GetAudioLength
	/// below do the same.
	/// </summary>
	public string GetAudioName(int _idx=0) {
		if(_idx < mOGGAudios.Count) {
			return World.Instance().ClipsStorage.GetAudioBuffer(mOGGAudios[_idx]).Name;
		}
		return World.Instance().ClipsStorage.GetAudioBuffer(mOGGAudios[mOGGAudios.Count-1]).Name;
	}
	
	public AudioBuffer GetAudioBuffer(int _idx=0) {
		if(_idx < mOGGAudios.Count) {
			return World.Instance().ClipsStorage.GetAudioBuffer(mOGGAudios[_idx]);
		}
		return World.Instance().ClipsStorage.GetAudioBuffer(mOGGAudios[mOGGAudios.Count-1]);
	}	

	public AudioClip Audio {
		get { return mClip.Clip; }
	}
	
	public float GetAudioLength(int _idx=0) {
		if(_idx < mOGGAudios.Count) {
			return World.Instance().ClipsStorage.GetAudioBuffer(mOGGAudios[_idx]).Length;
		}
		return World.Instance().ClipsStorage.GetAudioBuffer(mOGGAudios[mOGGAudios.Count-1]).Length;
	}
	
	/// <summary>
	/// A non-null container plays the drop glow animation and sets full scale; setting null leaves
	/// the scale as it was.
	/// </summary>
	public ClipContainer Container {
		get { return mContainer; }
		set {
			mContainer = value;
			if(mContainer != null) {
				PlayGlowAnim(CLIP_SOLTADO_ANIM);
			}
			if(mContainer != null) {
				SetScale(mInContainerScale);	
			}
		}
	}
	
	public void ResetClipCounter() {
		if(mClipCounter != null) {
			mClipCounter.Reset();
		}
	}
		
	public void OnClipMove() {
		if(mClipCounter != null) {
			mClipCounter.OnClipRemoved();
		}
	}
	
	/// <summary>
	/// The counter loses a piece only when the drag starts from the starter position, that is, when
	/// the piece leaves the stack.
	/// </summary>
	public void OnClipStartMove() {
		if(mClipCounter != null) {
			Vector3 dist = (Position-mStarterPosition);
			if((dist).magnitude <= 0.01f) {
				mClipCounter.OnClipRemoved();			
			}
		}
		mOnDesplazamientoParticles.emit = false;
		mEmittingOnDesplazamientoParticles = 0;
	}
	
	/// <summary>
	/// The counter gains a piece only when it is dropped outside a container and its home is the
	/// stack position.
	/// </summary>
	public void OnClipStopMove() {
		if(Container == null && mClipCounter != null) {	
			Vector3 dist = (mInitialPosition-mStarterPosition);
			if((dist).magnitude <= 0.01f) {
				mClipCounter.OnClipAdded();						
			}
		}
		
		// The drop animation and particles play only when the piece stays loose and is not sliding
		// back.
		if(Container == null && !IsGoingToInitialPosition()) {
			mParentAnimation.Play();
			mOnDesplazamientoParticles.emit = true;
			mEmittingOnDesplazamientoParticles = 2;
		}
	}
	
	public void PlaySoltadoAnim() {
		mParentAnimation.Play();
	}
	
	public Circuit.SoundType SoundType {
		get { return mType; }
		set { mType = value; }
	}
	
	public int ClipIdx {
		get { return mClipIdx; }
		set { mClipIdx = value; }
	}
		
	public void ShowGlow(bool _show) { 	
		mGlow.SetActive(_show);
		mGlowGlow.SetActive(_show);
	}
	
	/// <summary>
	/// mNumInstances is read before being reset to 1, so clones made with Instantiate copy a count
	/// of 1 and do not spawn more clones. Example: 3 gives 2 clones and three OnClipAdded calls,
	/// one for the original and one for each clone.
	/// </summary>
	public void GenerateInstances(Circuit _circuit) {
		
		// Muevo la carcasa delantera (que no tiene instancias)
		mCarcasa.transform.position = new Vector3(gameObject.transform.position.x, mCarcasa.transform.position.y, gameObject.transform.position.z);
		
		// Genero el generador del contador
		int numClones = mNumInstances - 1;
		mNumInstances = 1;
		if(numClones <= 0) {
			return;
		}
		
		// The counter is placed slightly above and in front of the piece and then moved under the
		// same parent.
		mClipCounter = (Instantiate(World.Instance().mClipCounterPrefab, Position+new Vector3(0f,0.5f,-0.12f), Quaternion.identity) as GameObject).GetComponent<ClipCounter>();
		mClipCounter.OnClipAdded();
		mClipCounter.transform.parent = gameObject.transform.parent.transform;
		
		// Genero los clips
		for(int i=0; i<numClones; i++) {
			GameObject cloneObject = (Instantiate(gameObject, Position, Quaternion.identity) as GameObject);		
			cloneObject.transform.parent = transform.parent;
			
			Clip clone = cloneObject.GetComponent<Clip>();
			mClipCounter.OnClipAdded();
			// Every clone shares this one counter, so moves of any clone update the same count.
			clone.ClipCounter = mClipCounter;
			
			_circuit.AddClip(clone);
		}
		
		// Lanzo la animación de fin de suma de instancias
		mClipCounter.AllClipsAdded();
	}
	
	public ClipCounter ClipCounter {
		get { return mClipCounter; }
		set { mClipCounter = value; }
	}
	
	/// <summary>
	/// A loose piece counts as active; once it is placed, the container decides.
	/// </summary>
	public bool TrackSwitchActive {
		get { 
			if(Container == null) {
				return true;
			}
			return Container.TrackSwitchActive; 
		}
	}
	
	public bool Enabled {
		get { 
			if(Container == null) {
				return true;
			}
			return Container.Enabled; 
		}
	}
	#endregion // functions

	// Callbacks
#region callbacks
	protected override void OnPlayBegins() {
		ShowGlow(true);
		mOnPlayParticles.emit = true;
		mEmittingOnPlayParticles = 2;
	}
	
	/// <summary>
	/// While the glow animation runs, hiding is left to Update.
	/// </summary>
	protected override void OnPlayEnds() {
		if(!mPlayingGlowAnim) {
			ShowGlow(false);
		}
	}
#endregion

	/// <summary>
	/// Stop before Play makes the named animation restart from its first frame.
	/// </summary>
	private void PlayGlowAnim(string _anim) {
		if(!mGlow.activeSelf) {
			ShowGlow(true);
		}
		mGlowAnimation.Stop();
		mGlowAnimation.Play(_anim);
		mPlayingGlowAnim = true;
	}
	
	/// <summary>
	/// Showing respects the container's track switch, but hiding is unconditional, and the counter
	/// object follows the piece either way.
	/// </summary>
	public void Show(bool _show) {
		
		if(_show) {
			if(mContainer == null || mContainer.TrackSwitchActive) {
				gameObject.SetActive(true);
				if(mClipCounter != null) {
					mClipCounter.gameObject.SetActive(true);
				}
			}
		}
		else {
			gameObject.SetActive(false);
			if(mClipCounter != null) {
				mClipCounter.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Only x and z are scaled. The HUD scale 0.75 gets the larger 0.8 collider, while the moving
	/// scale 1.2 and the container scale 1.0 get 0.6.
	/// </summary>
	private void SetScale(float _scale) {
		Scale = new Vector3(_scale, 1.0f, _scale);
		if(_scale < 0.8f) {
			GetComponent<BoxCollider>().size = new Vector3(0.8f, 1.0f, 0.8f);
		}
		else {
			GetComponent<BoxCollider>().size = new Vector3(0.6f, 1.0f, 0.6f);
		}
	}
}
