// Stand-in for Unity's static services: Time, Input (set by the host), Application, Screen, Debug,
// SystemInfo, PlayerPrefs (kept in a file under Application.persistentDataPath) and Resources (read
// from the game's own Resources folder, copied beside the build as Unity bundles it).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime;
		public static float time;
		public static int frameCount;
	}

	public enum KeyCode
	{
		None = 0,
		Return = 13,
		Escape = 27,
		Space = 32
	}

	/// <summary>The host sets the mouse and keys (SetMousePosition, SetMouseButton, SetKey); Down means pressed this frame.</summary>
	public static class Input
	{
		static Vector3 sMousePosition;
		static bool[] sButtons = new bool[3], sPrevButtons = new bool[3], sButtonsDown = new bool[3], sButtonsUp = new bool[3];
		static HashSet<KeyCode> sKeys = new HashSet<KeyCode>(), sPrevKeys = new HashSet<KeyCode>(), sKeysDown = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get { return sMousePosition; } }
		public static bool GetMouseButton(int _button) { return sButtons[_button]; }
		public static bool GetMouseButtonDown(int _button) { return sButtonsDown[_button]; }
		public static bool GetMouseButtonUp(int _button) { return sButtonsUp[_button]; }
		public static bool GetKeyDown(KeyCode _key) { return sKeysDown.Contains(_key); }
		public static bool GetKey(KeyCode _key) { return sKeys.Contains(_key); }

		public static void SetMousePosition(Vector3 _position) { sMousePosition = _position; }
		public static void SetMouseButton(int _button, bool _held) { sButtons[_button] = _held; }

		public static void SetKey(KeyCode _key, bool _held)
		{
			if (_held) sKeys.Add(_key);
			else sKeys.Remove(_key);
		}

		internal static void BeginFrame()
		{
			for (int i = 0; i < sButtons.Length; ++i)
			{
				sButtonsDown[i] = sButtons[i] && !sPrevButtons[i];
				sButtonsUp[i] = !sButtons[i] && sPrevButtons[i];
			}
			sKeysDown.Clear();
			foreach (KeyCode k in sKeys) if (!sPrevKeys.Contains(k)) sKeysDown.Add(k);
		}

		internal static void EndFrame()
		{
			Array.Copy(sButtons, sPrevButtons, sButtons.Length);
			sPrevKeys = new HashSet<KeyCode>(sKeys);
		}

		internal static void Reset()
		{
			sMousePosition = Vector3.zero;
			for (int i = 0; i < sButtons.Length; ++i) sButtons[i] = sPrevButtons[i] = sButtonsDown[i] = sButtonsUp[i] = false;
			sKeys.Clear();
			sPrevKeys.Clear();
			sKeysDown.Clear();
		}
	}

	public static class Application
	{
		public static int targetFrameRate;
		public static bool isEditor { get { return false; } }
		public static string loadedLevelName = "";

		/// <summary>Where PlayerPrefs and saved files go; the host sets it.</summary>
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "game-data");

		/// <summary>No scene exists: the objects not kept by DontDestroyOnLoad go, and loadedLevelName is set, at the end of the frame.</summary>
		public static void LoadLevel(string _name) { Engine.LoadLevel(_name); }

		public static void Quit() { Engine.QuitRequested = true; }
	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;

		public static void SetResolution(int _width, int _height, bool _fullscreen)
		{
			width = _width;
			height = _height;
		}
	}

	public static class Debug
	{
		public static void Log(object _message) { Console.WriteLine(_message); }
		public static void LogError(object _message) { Console.WriteLine(_message); }
		public static void LogWarning(object _message) { Console.WriteLine(_message); }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return Utils.Hex(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName)); } }
	}

	static class Utils
	{
		internal static string Hex(byte[] _bytes)
		{
			return Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(_bytes)).ToLowerInvariant();
		}
	}

	/// <summary>
	/// Kept as "key=type:value" lines in Application.persistentDataPath/PlayerPrefs.txt; changes are
	/// written on Save, at the end of each frame and when the player stops, as Unity writes on quit.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> sValues;
		static string sPath;
		static bool sDirty;

		static PlayerPrefs() { AppDomain.CurrentDomain.ProcessExit += (_s, _e) => SaveIfChanged(); }

		internal static void SaveIfChanged()
		{
			if (sDirty) Save();
		}

		static Dictionary<string, string> Values()
		{
			string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
			if (sValues == null || path != sPath)
			{
				SaveIfChanged();
				sPath = path;
				sValues = new Dictionary<string, string>();
				if (File.Exists(path))
				{
					foreach (string line in File.ReadAllLines(path))
					{
						int eq = line.LastIndexOf('=');
						if (eq > 0) sValues[line.Substring(0, eq)] = line.Substring(eq + 1);
					}
				}
			}
			return sValues;
		}

		static void Set(string _key, string _value)
		{
			Values()[_key] = _value;
			sDirty = true;
		}

		static string Get(string _key, string _type)
		{
			string v;
			return Values().TryGetValue(_key, out v) && v.StartsWith(_type + ":") ? v.Substring(_type.Length + 1) : null;
		}

		public static void Save()
		{
			sDirty = false;
			if (sPath == null) return;
			Directory.CreateDirectory(Path.GetDirectoryName(sPath));
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in sValues) lines.Add(pair.Key + "=" + pair.Value);
			File.WriteAllLines(sPath, lines);
		}

		public static bool HasKey(string _key) { return Values().ContainsKey(_key); }
		public static void SetInt(string _key, int _value) { Set(_key, "i:" + _value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string _key, float _value) { Set(_key, "f:" + _value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string _key, string _value) { Set(_key, "s:" + _value); }

		public static int GetInt(string _key, int _default = 0)
		{
			string v = Get(_key, "i");
			return v == null ? _default : int.Parse(v, CultureInfo.InvariantCulture);
		}

		public static float GetFloat(string _key, float _default = 0f)
		{
			string v = Get(_key, "f");
			return v == null ? _default : float.Parse(v, CultureInfo.InvariantCulture);
		}

		public static string GetString(string _key, string _default = "") { return Get(_key, "s") ?? _default; }

		public static void DeleteKey(string _key)
		{
			if (Values().Remove(_key)) sDirty = true;
		}

		public static void DeleteAll()
		{
			Values().Clear();
			sDirty = true;
		}
	}

	/// <summary>
	/// Loads from the Resources folder beside the build: a ".prefab" file lists the component type
	/// names of a prefab's one object, a ".font" file is a Font, a ".png" a Texture2D, anything else
	/// a TextAsset. Null when no file has that path.
	/// </summary>
	public static class Resources
	{
		public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

		static Dictionary<string, Object> sLoaded = new Dictionary<string, Object>();

		public static Object Load(string _path)
		{
			Object asset;
			if (sLoaded.TryGetValue(_path, out asset) && asset != null) return asset;
			string dir = Path.Combine(root, Path.GetDirectoryName(_path) ?? "");
			if (!Directory.Exists(dir)) return null;
			string name = Path.GetFileName(_path);
			foreach (string file in Directory.GetFiles(dir, name + ".*"))
			{
				if (Path.GetFileNameWithoutExtension(file) != name) continue;
				asset = LoadFile(file, name);
				sLoaded[_path] = asset;
				return asset;
			}
			return null;
		}

		static Object LoadFile(string _file, string _name)
		{
			switch (Path.GetExtension(_file))
			{
				case ".prefab":
					GameObject prefab = new GameObject(_name, false);
					foreach (string line in File.ReadAllLines(_file))
					{
						if (line.Trim() != "") prefab.AddComponent(line.Trim());
					}
					return prefab;
				case ".font":
					return new Font(_name);
				case ".png":
					return new Texture2D(File.ReadAllBytes(_file)) { name = _name };
				default:
					return new TextAsset(_name, File.ReadAllBytes(_file));
			}
		}

		public static void UnloadUnusedAssets() { }
	}
}
