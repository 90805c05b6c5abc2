// Stand-in for Unity's GameObject and Transform: the hierarchy with names, parents, local and world
// position, rotation and scale; Find by name or path; components added by type or type name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> mComponents = new List<Component>();
		internal bool mActiveSelf = true;
		internal bool mInScene;
		internal bool mKeepOnLoad;
		Transform mTransform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string _name) : this(_name, true) { }

		/// <summary>With _inScene false the object is a prefab: Find does not see it and nothing runs on it.</summary>
		internal GameObject(string _name, bool _inScene)
		{
			name = _name;
			mInScene = _inScene;
			mTransform = new Transform();
			mTransform.mGameObject = this;
			mComponents.Add(mTransform);
			if (_inScene) Engine.Register(this);
		}

		public Transform transform { get { return mTransform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return mActiveSelf; } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		/// <summary>
		/// Starts null in this stub and accepts any string, while Unity gives a new object the tag
		/// "Untagged" and throws when a tag not defined in the project is set.
		/// </summary>
		public string tag { get; set; }

		public bool activeInHierarchy
		{
			get { return mActiveSelf && (mTransform.parent == null || mTransform.parent.gameObject.activeInHierarchy); }
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public void SetActive(bool _active)
		{
			if (_active == mActiveSelf) return;
			bool wasActive = activeInHierarchy;
			mActiveSelf = _active;
			if (wasActive && !activeInHierarchy) ForHierarchy(go => { foreach (Component c in go.mComponents.ToArray()) c.OnDeactivated(); });
			if (!wasActive && activeInHierarchy) Engine.AwakeHierarchy(this);
		}

		internal void ForHierarchy(Action<GameObject> _action)
		{
			_action(this);
			foreach (Transform child in mTransform.mChildren.ToArray()) child.gameObject.ForHierarchy(_action);
		}

		public Component GetComponent(Type _type)
		{
			foreach (Component c in mComponents)
			{
				if (_type.IsInstanceOfType(c) && !c.mDestroyed) return c;
			}
			return null;
		}

		public T GetComponent<T>() where T : Component { return GetComponent(typeof(T)) as T; }
		public Component GetComponent(string _type) { Type t = Engine.FindType(_type); return t == null ? null : GetComponent(t); }

		public T GetComponentInChildren<T>() where T : Component
		{
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> found = new List<T>();
			// Inactive descendants are walked too, so their components are returned as well,
			// whereas Unity's GetComponentsInChildren<T>() and GetComponentInChildren<T>() without
			// an includeInactive argument skip objects that are inactive in the hierarchy.
			ForHierarchy(go => { foreach (Component c in go.mComponents) if (c is T && !c.mDestroyed) found.Add((T)c); });
			return found.ToArray();
		}

		public Component AddComponent(Type _type)
		{
			Component c = (Component)Activator.CreateInstance(_type);
			c.mGameObject = this;
			if (c is MonoBehaviour) ((MonoBehaviour)c).InitSerializedFields();
			mComponents.Add(c);
			if (mInScene && activeInHierarchy) Engine.Awake(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>By the type's name, as Unity 4 allowed; an unknown name adds nothing.</summary>
		public Component AddComponent(string _type)
		{
			Type t = Engine.FindType(_type);
			if (t == null)
			{
				Debug.Log("AddComponent: no type named " + _type);
				return null;
			}
			return AddComponent(t);
		}

		/// <summary>Active scene objects only: by name, or by a path of names from an object down its children.</summary>
		public static GameObject Find(string _name)
		{
			string[] parts = _name.TrimStart('/').Split(new char[] { '/' }, 2);
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (go.name != parts[0] || !go.activeInHierarchy) continue;
				if (_name.StartsWith("/") && go.transform.parent != null) continue;
				if (parts.Length == 1) return go;
				Transform t = go.transform.Find(parts[1]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		internal override Object CloneObject() { return Clone(null, null); }

		internal GameObject Clone(Vector3? _position, Quaternion? _rotation)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CloneHierarchy(null, map, true);
			foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
			{
				if (pair.Key is Component) ((Component)pair.Key).CopyTo((Component)pair.Value, map);
			}
			if (_position.HasValue) copy.transform.position = _position.Value;
			if (_rotation.HasValue) copy.transform.rotation = _rotation.Value;
			if (copy.mInScene)
			{
				copy.ForHierarchy(Engine.Register);
				if (copy.activeInHierarchy) Engine.AwakeHierarchy(copy);
			}
			return copy;
		}

		GameObject CloneHierarchy(Transform _parent, Dictionary<Object, Object> _map, bool _root)
		{
			GameObject copy = new GameObject(_root ? name + "(Clone)" : name, false);
			copy.mInScene = true;
			copy.mActiveSelf = mActiveSelf;
			copy.tag = tag;
			_map[this] = copy;
			_map[mTransform] = copy.mTransform;
			foreach (Component c in mComponents)
			{
				if (c is Transform || c.mDestroyed) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType());
				cc.mGameObject = copy;
				copy.mComponents.Add(cc);
				_map[c] = cc;
			}
			if (_parent != null) copy.mTransform.SetParentRaw(_parent);
			foreach (Transform child in mTransform.mChildren) child.gameObject.CloneHierarchy(copy.mTransform, _map, false);
			return copy;
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal List<Transform> mChildren = new List<Transform>();
		Transform mParent;

		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return mParent; }
			set
			{
				// Keeps the world position, rotation and scale, as Unity does.
				Vector3 pos = position;
				Quaternion rot = rotation;
				Vector3 scale = lossyScale;
				SetParentRaw(value);
				position = pos;
				rotation = rot;
				Vector3 ps = mParent == null ? Vector3.one : mParent.lossyScale;
				localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
			}
		}

		internal void SetParentRaw(Transform _parent)
		{
			if (mParent != null) mParent.mChildren.Remove(this);
			mParent = _parent;
			if (mParent != null) mParent.mChildren.Add(this);
		}

		public void SetParent(Transform _parent) { parent = _parent; }

		public Transform root { get { return mParent == null ? this : mParent.root; } }
		public int childCount { get { return mChildren.Count; } }
		public Transform GetChild(int _index) { return mChildren[_index]; }
		public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }

		public Vector3 position
		{
			get { return mParent == null ? localPosition : mParent.TransformPoint(localPosition); }
			set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return mParent == null ? localRotation : mParent.rotation * localRotation; }
			set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return mParent == null ? localScale : Vector3.Scale(mParent.lossyScale, localScale); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 _point)
		{
			Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, _point);
			return mParent == null ? p : mParent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 _point)
		{
			Vector3 p = mParent == null ? _point : mParent.InverseTransformPoint(_point);
			p = Quaternion.Inverse(localRotation) * (p - localPosition);
			return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
		}

		/// <summary>
		/// Adds the vector to localPosition without turning it by localRotation, while Unity's
		/// Translate(Vector3) moves along the object's own axes, so a rotated object moves in a
		/// different direction here than in Unity.
		/// </summary>
		public void Translate(Vector3 _translation) { localPosition += _translation; }
		public void Rotate(Vector3 _eulers) { localRotation = localRotation * Quaternion.Euler(_eulers); }

		/// <summary>A child by name or path ("a/b"), inactive ones included; null when absent.</summary>
		public Transform Find(string _path)
		{
			Transform t = this;
			foreach (string part in _path.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t.mChildren)
				{
					if (child.name == part && !child.mGameObject.mDestroyed) { next = child; break; }
				}
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string _name) { return Find(_name); }

		internal override void CopyTo(Component _copy, Dictionary<Object, Object> _map)
		{
			Transform t = (Transform)_copy;
			t.localPosition = localPosition;
			t.localRotation = localRotation;
			t.localScale = localScale;
		}
	}
}
