// Stand-in for Unity's built-in components and assets: Animation (named states with a length,
// advanced by the frames), Renderer, Material, textures, meshes, TextMesh, Font, TextAsset,
// ParticleEmitter, colliders with world bounds, and the orthographic Camera. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length;
		public WrapMode wrapMode;
	}

	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	public class AnimationState
	{
		public string name;
		public float time;
		public float speed = 1f;
		public float length;
		public bool enabled;
		public WrapMode wrapMode;

		public float normalizedTime { get { return length > 0 ? time / length : 0; } set { time = value * length; } }
	}

	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> mStates = new List<AnimationState>();
		public AnimationClip clip;

		/// <summary>Adds a state named _name with the clip's length (the scenes' animations are given this way).</summary>
		public void AddClip(AnimationClip _clip, string _name)
		{
			AnimationState s = this[_name];
			if (s == null)
			{
				s = new AnimationState();
				s.name = _name;
				mStates.Add(s);
			}
			s.length = _clip.length;
			s.wrapMode = _clip.wrapMode;
			if (clip == null) clip = _clip;
			if (clip.name == "") clip.name = _name;
		}

		public AnimationState this[string _name]
		{
			get { return mStates.Find(s => s.name == _name); }
		}

		public int GetClipCount() { return mStates.Count; }
		public IEnumerator GetEnumerator() { return mStates.ToArray().GetEnumerator(); }

		/// <summary>True while a state plays: until its length has passed (or, played backwards, until it is back at 0).</summary>
		public bool isPlaying { get { return mStates.Exists(s => s.enabled); } }
		public bool IsPlaying(string _name) { AnimationState s = this[_name]; return s != null && s.enabled; }

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		public bool Play(string _name)
		{
			AnimationState state = this[_name];
			if (state == null) return false;
			foreach (AnimationState s in mStates)
			{
				if (s != state) { s.enabled = false; s.time = 0; }
			}
			if (!state.enabled && (state.speed >= 0 ? state.time >= state.length : state.time <= 0)) state.time = state.speed >= 0 ? 0 : state.length;
			state.enabled = true;
			return true;
		}

		public void Stop()
		{
			foreach (AnimationState s in mStates) { s.enabled = false; s.time = 0; }
		}

		public void Stop(string _name)
		{
			AnimationState s = this[_name];
			if (s != null) { s.enabled = false; s.time = 0; }
		}

		internal void Advance(float _deltaTime)
		{
			if (!enabled) return;
			foreach (AnimationState s in mStates)
			{
				if (!s.enabled) continue;
				s.time += _deltaTime * s.speed;
				bool looping = s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong;
				if (s.speed >= 0 && s.time >= s.length)
				{
					if (looping && s.length > 0) s.time %= s.length;
					else { s.time = s.length; s.enabled = s.wrapMode == WrapMode.ClampForever; }
				}
				else if (s.speed < 0 && s.time <= 0)
				{
					if (looping && s.length > 0) s.time = s.length + s.time % s.length;
					else { s.time = 0; s.enabled = false; }
				}
			}
		}

		internal override void CopyTo(Component _copy, Dictionary<Object, Object> _map)
		{
			Animation a = (Animation)_copy;
			a.clip = clip;
			a.enabled = enabled;
			foreach (AnimationState s in mStates)
			{
				AnimationState c = new AnimationState { name = s.name, time = s.time, speed = s.speed, length = s.length, enabled = s.enabled, wrapMode = s.wrapMode };
				a.mStates.Add(c);
			}
		}
	}

	public class Texture : Object
	{
		public int width;
		public int height;
	}

	public class Texture2D : Texture
	{
		byte[] mImage;

		public Texture2D(int _width, int _height) { width = _width; height = _height; mImage = new byte[0]; }

		/// <summary>A texture of the given image file bytes (the stand-in keeps them as they are).</summary>
		public Texture2D(byte[] _image) { mImage = _image; ReadSize(); }

		public bool LoadImage(byte[] _data) { mImage = _data; ReadSize(); return true; }

		public byte[] EncodeToPNG() { return mImage; }

		void ReadSize()
		{
			// A PNG's IHDR holds the size at bytes 16 to 23, big-endian.
			if (mImage.Length >= 24 && mImage[1] == 'P' && mImage[2] == 'N' && mImage[3] == 'G')
			{
				width = (mImage[16] << 24) | (mImage[17] << 16) | (mImage[18] << 8) | mImage[19];
				height = (mImage[20] << 24) | (mImage[21] << 16) | (mImage[22] << 8) | mImage[23];
			}
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
		public Vector2 mainTextureOffset;
		public Vector2 mainTextureScale = Vector2.one;
		Dictionary<string, Vector2> mOffsets = new Dictionary<string, Vector2>();

		public Material() { }

		public Material(Material _source)
		{
			name = _source.name;
			color = _source.color;
			mainTexture = _source.mainTexture;
			mainTextureOffset = _source.mainTextureOffset;
			mainTextureScale = _source.mainTextureScale;
			mOffsets = new Dictionary<string, Vector2>(_source.mOffsets);
		}

		/// <summary>The stand-in's one shader has a color and a main texture.</summary>
		public bool HasProperty(string _name) { return _name == "_Color" || _name == "_MainTex"; }

		public void SetTextureOffset(string _name, Vector2 _offset)
		{
			if (_name == "_MainTex") mainTextureOffset = _offset;
			else mOffsets[_name] = _offset;
		}

		public Vector2 GetTextureOffset(string _name)
		{
			Vector2 v;
			return _name == "_MainTex" ? mainTextureOffset : (mOffsets.TryGetValue(_name, out v) ? v : Vector2.zero);
		}

		internal override Object CloneObject() { return new Material(this); }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		Material mOwnMaterial;

		/// <summary>
		/// This renderer's own material: the shared one, or one assigned to it (a font's, another
		/// renderer's), is copied on first access, as in Unity; only a copy made here is its own.
		/// </summary>
		public Material material
		{
			get
			{
				if (sharedMaterial == null || !ReferenceEquals(sharedMaterial, mOwnMaterial))
				{
					sharedMaterial = sharedMaterial == null ? new Material() : new Material(sharedMaterial);
					mOwnMaterial = sharedMaterial;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; }
		}

		public Bounds bounds
		{
			get { return new Bounds(transform.position, transform.lossyScale); }
		}

		internal override void CopyTo(Component _copy, Dictionary<Object, Object> _map)
		{
			Renderer r = (Renderer)_copy;
			r.enabled = enabled;
			r.sharedMaterial = sharedMaterial;
		}
	}

	public class MeshRenderer : Renderer { }

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		Vector2[] mUV = new Vector2[0];
		/// <summary>A copy each way, as in Unity: changing the array read changes nothing until it is set back.</summary>
		public Vector2[] uv { get { return (Vector2[])mUV.Clone(); } set { mUV = (Vector2[])value.Clone(); } }
		public int[] triangles = new int[0];

		internal override Object CloneObject()
		{
			Mesh m = new Mesh();
			m.name = name;
			m.vertices = (Vector3[])vertices.Clone();
			m.uv = (Vector2[])uv.Clone();
			m.triangles = (int[])triangles.Clone();
			return m;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		bool mOwnMesh;

		/// <summary>This filter's own mesh: the shared one is copied on first access, as in Unity.</summary>
		public Mesh mesh
		{
			get
			{
				if (!mOwnMesh)
				{
					sharedMesh = sharedMesh == null ? new Mesh() : (Mesh)sharedMesh.CloneObject();
					mOwnMesh = true;
				}
				return sharedMesh;
			}
			set { sharedMesh = value; mOwnMesh = true; }
		}

		internal override void CopyTo(Component _copy, Dictionary<Object, Object> _map)
		{
			((MeshFilter)_copy).sharedMesh = sharedMesh;
		}
	}

	public class Font : Object
	{
		public Material material;

		public Font() { material = new Material(); }
		public Font(string _name) { name = _name; material = new Material { name = _name }; }
	}

	public class TextMesh : Component
	{
		public string text = "";
		public Font font;
		public Color color = Color.white;

		internal override void CopyTo(Component _copy, Dictionary<Object, Object> _map)
		{
			TextMesh t = (TextMesh)_copy;
			t.text = text;
			t.font = font;
			t.color = color;
		}
	}

	public class TextAsset : Object
	{
		byte[] mBytes;

		public TextAsset() { mBytes = new byte[0]; }

		/// <summary>An asset of the given file bytes.</summary>
		public TextAsset(string _name, byte[] _bytes) { name = _name; mBytes = _bytes; }

		public byte[] bytes { get { return mBytes; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(mBytes); } }
	}

	public class ParticleEmitter : Component
	{
		public bool emit;
		public bool enabled = true;

		internal override void CopyTo(Component _copy, Dictionary<Object, Object> _map)
		{
			((ParticleEmitter)_copy).emit = emit;
			((ParticleEmitter)_copy).enabled = enabled;
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		/// <summary>World bounds: the centre moved with the transform, the radius scaled by the largest axis of the scale.</summary>
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
				return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
			}
		}

		internal override void CopyTo(Component _copy, Dictionary<Object, Object> _map)
		{
			((SphereCollider)_copy).center = center;
			((SphereCollider)_copy).radius = radius;
			((SphereCollider)_copy).enabled = enabled;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		/// <summary>World bounds: the centre moved with the transform, the size scaled by it (rotation is not applied).</summary>
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)));
			}
		}

		internal override void CopyTo(Component _copy, Dictionary<Object, Object> _map)
		{
			((BoxCollider)_copy).center = center;
			((BoxCollider)_copy).size = size;
			((BoxCollider)_copy).enabled = enabled;
		}
	}

	/// <summary>An orthographic camera: orthographicSize is half the view's height in world units.</summary>
	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5f;

		/// <summary>The first active camera of the scene.</summary>
		public static Camera main
		{
			get
			{
				Object[] all = FindObjectsOfType(typeof(Camera));
				foreach (Camera c in all) if (c.enabled) return c;
				return null;
			}
		}

		float HalfWidth { get { return orthographicSize * Screen.width / Screen.height; } }

		public Vector3 WorldToScreenPoint(Vector3 _position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (_position - transform.position);
			return new Vector3((p.x / HalfWidth + 1f) * 0.5f * Screen.width, (p.y / orthographicSize + 1f) * 0.5f * Screen.height, p.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 _position)
		{
			Vector3 p = new Vector3((_position.x / Screen.width * 2f - 1f) * HalfWidth, (_position.y / Screen.height * 2f - 1f) * orthographicSize, _position.z);
			return transform.position + transform.rotation * p;
		}

		/// <summary>A ray from the screen point, starting on the camera's plane, along its forward axis.</summary>
		public Ray ScreenPointToRay(Vector3 _position)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(_position.x, _position.y, 0)), transform.forward);
		}

		internal override void CopyTo(Component _copy, Dictionary<Object, Object> _map)
		{
			((Camera)_copy).orthographic = orthographic;
			((Camera)_copy).orthographicSize = orthographicSize;
		}
	}
}
