// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour and
// the attributes the scripts use. Objects live in one scene (Engine.Scene); a prefab is an object
// kept outside it. A destroyed object compares equal to null, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	public class Object
	{
		string mName = "";
		internal bool mDestroyed;

		public virtual string name { get { return mName; } set { mName = value; } }

		static bool IsNull(Object _o) { return ReferenceEquals(_o, null) || _o.mDestroyed; }

		public static bool operator ==(Object _a, Object _b)
		{
			bool an = IsNull(_a), bn = IsNull(_b);
			if (an || bn) return an && bn;
			return ReferenceEquals(_a, _b);
		}

		public static bool operator !=(Object _a, Object _b) { return !(_a == _b); }
		public static implicit operator bool(Object _o) { return !IsNull(_o); }
		public override bool Equals(object _o) { return _o is Object ? this == (Object)_o : _o == null && IsNull(this); }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>A shallow copy; GameObject and Component override it to copy a whole hierarchy.</summary>
		internal virtual Object CloneObject() { Object copy = (Object)MemberwiseClone(); copy.mDestroyed = false; return copy; }

		public static Object Instantiate(Object _original)
		{
			Object copy = _original.CloneObject();
			if (!(copy is GameObject) && !(copy is Component)) copy.name = _original.name + "(Clone)";
			return copy;
		}

		/// <summary>The copy of an object is placed before its scripts awake, as in Unity.</summary>
		public static Object Instantiate(Object _original, Vector3 _position, Quaternion _rotation)
		{
			GameObject go = _original is Component ? ((Component)_original).gameObject : _original as GameObject;
			if (go == null) return Instantiate(_original);
			GameObject copy = go.Clone(_position, _rotation);
			return _original is Component ? (Object)copy.GetComponent(_original.GetType()) : copy;
		}

		/// <summary>Destroyed at the end of the current frame, or at once outside a frame.</summary>
		public static void Destroy(Object _obj) { Engine.Destroy(_obj); }
		public static void Destroy(Object _obj, float _delay) { Engine.Destroy(_obj); }
		public static void DestroyObject(Object _obj) { Engine.Destroy(_obj); }
		public static void DestroyImmediate(Object _obj) { Engine.DestroyNow(_obj); }

		public static void DontDestroyOnLoad(Object _obj)
		{
			GameObject go = _obj is Component ? ((Component)_obj).gameObject : _obj as GameObject;
			if (go != null) go.transform.root.gameObject.mKeepOnLoad = true;
		}

		/// <summary>The active objects of the scene with a component of the type, as an array of that type.</summary>
		public static Object[] FindObjectsOfType(Type _type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (_type.IsAssignableFrom(typeof(GameObject))) { found.Add(go); continue; }
				foreach (Component c in go.mComponents)
				{
					if (_type.IsInstanceOfType(c)) found.Add(c);
				}
			}
			Object[] result = (Object[])Array.CreateInstance(_type, found.Count);
			found.CopyTo(result);
			return result;
		}

		public static Object FindObjectOfType(Type _type)
		{
			Object[] all = FindObjectsOfType(_type);
			return all.Length > 0 ? all[0] : null;
		}
	}

	public class Component : Object
	{
		internal GameObject mGameObject;

		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject.transform; } }
		public override string name { get { return mGameObject.name; } set { mGameObject.name = value; } }
		public Renderer renderer { get { return mGameObject.renderer; } }
		public Collider collider { get { return mGameObject.collider; } }
		public Animation animation { get { return mGameObject.animation; } }
		public ParticleEmitter particleEmitter { get { return mGameObject.particleEmitter; } }
		public AudioSource audio { get { return mGameObject.audio; } }
		public Camera camera { get { return mGameObject.camera; } }

		public T GetComponent<T>() where T : Component { return mGameObject.GetComponent<T>(); }
		public Component GetComponent(Type _type) { return mGameObject.GetComponent(_type); }
		public Component GetComponent(string _type) { return mGameObject.GetComponent(_type); }
		public T GetComponentInChildren<T>() where T : Component { return mGameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return mGameObject.GetComponentsInChildren<T>(); }

		internal override Object CloneObject() { return ((GameObject)mGameObject.CloneObject()).GetComponent(GetType()); }

		/// <summary>Copies this component's state onto _copy, a fresh component of the same type on the cloned object.</summary>
		internal virtual void CopyTo(Component _copy, Dictionary<Object, Object> _map) { }

		/// <summary>Called when the object stops being active in the hierarchy.</summary>
		internal virtual void OnDeactivated() { }
	}

	public class Behaviour : Component
	{
		bool mEnabled = true;

		public bool enabled { get { return mEnabled; } set { mEnabled = value; } }
	}

	/// <summary>
	/// Script base: its messages (Awake, Start, Update, LateUpdate, OnGUI, OnDestroy,
	/// OnApplicationPause) are found by name and called by Engine, private ones too.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool mAwoken;
		internal bool mStarted;

		/// <summary>As Unity's serializer leaves them: no serialized string, array or list is null.</summary>
		internal void InitSerializedFields()
		{
			for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || f.GetValue(this) != null) continue;
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (f.FieldType == typeof(string)) f.SetValue(this, "");
					else if (f.FieldType.IsArray) f.SetValue(this, Array.CreateInstance(f.FieldType.GetElementType(), 0));
					else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(this, Activator.CreateInstance(f.FieldType));
				}
			}
		}

		internal override void CopyTo(Component _copy, Dictionary<Object, Object> _map)
		{
			// As Unity serializes: public fields and [SerializeField] ones; the copy's other fields
			// keep the values its constructor gave them.
			for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					f.SetValue(_copy, Engine.CopyValue(f.GetValue(this), _map));
				}
			}
		}
	}
}
