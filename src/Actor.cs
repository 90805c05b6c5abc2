/*
 * Unity base component that caches its transform in Awake and reads and writes local position,
 * rotation and scale through it, treating local -X as forward. Update calls OnFirstUpdate on the
 * first frame and OnSecondUpdate on the second. A subclass that overrides Update must call the
 * base method to keep those two hooks running.
 */
using UnityEngine;

public class Actor : MonoBehaviour {
	
	protected Transform mTransform;
	protected Animation mAnimation;

	private bool mFirstUpdate = true;
	private bool mSecondUpdate = true;
	
	
	/// <summary>
	/// mTransform is set only here, so the transform properties below fail if they are used before
	/// Awake has run.
	/// </summary>
	public virtual void Awake() {
		// Remember transform upon Awake
		mTransform = transform;
	}
	
	// Use this for initialization
	public virtual void Start () {
		
	}
	
	// Update is called once per frame
	public virtual void Update () {
		if(mFirstUpdate) {
			OnFirstUpdate();
			mFirstUpdate = false;
		}
		else if(mSecondUpdate) {
			OnSecondUpdate();
			mSecondUpdate = false;
		}
	}
	
	public virtual void LateUpdate() {

	}

	public Vector3 Position {
		get { return mTransform.localPosition; }
		set { mTransform.localPosition = value; }
	}

	public Quaternion Rotation {
		get { return mTransform.localRotation; }
		set { mTransform.localRotation = value; }
	}

	public Vector3 Scale { 
		get { return mTransform.localScale; } 
		set { mTransform.localScale = value; } 
	}
	
	/// <summary>
	/// Local -X counts as this actor's forward and local +Z as its right.
	/// </summary>
	public Vector3 Forward {
		get {		
			return -mTransform.right;
		}
	}
	
	public Vector3 Right {
		get {
			return mTransform.forward;
		}
	}

	// Nombrecito que se ve en la jerarquia del editor
	public string Name {
		get { return this.gameObject.name; }
		set { this.gameObject.name = value; }
	}
	
	public void FacePosition (Vector3 _position) {
		FaceDir((_position - Position).normalized);
	}
	
	public void FaceDir(Vector3 _dir) {		
		Vector3 rot = Rotation.eulerAngles;
		// The yaw is chosen so that -right points along _dir. For _dir (-1,0,0), atan2(0,1) gives
		// 0 degrees. The X and Z Euler angles are kept.
		rot.y = Mathf.Atan2(_dir.z, -_dir.x)*Mathf.Rad2Deg;

		Rotation = Quaternion.Euler(rot);
	}

	public virtual string GetDebugStringInfo() {
		return string.Empty;
	}
	
	/// <summary>
	/// Returns the shared mesh asset, or null when there is no MeshFilter.
	/// </summary>
	public Mesh GetMesh() {
		MeshFilter mf = GetComponent<MeshFilter>();
		
		if(mf != null) {
			return mf.sharedMesh;
		}
		
		return null;
	}
	
	protected virtual void OnFirstUpdate() {
		
	}
	
	protected virtual void OnSecondUpdate() {
		
	}
	
	public static Actor GetAsActor(GameObject _gameObject) {
		return _gameObject.GetComponent<Actor>();
	}
}
