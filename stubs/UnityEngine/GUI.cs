// Stand-in for Unity's immediate-mode GUI and WWW. GUI draws nothing: each frame it records what
// the scripts show (GUI.Shown), and a button or selection grid answers a click that the host queued
// for its label (GUI.QueueClick). WWW makes a real HTTP GET of its URL (or reads a file:// or plain
// path).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class GUI
	{
		static List<string> sShown = new List<string>();
		static List<string> sLastShown = new List<string>();
		static List<string> sQueued = new List<string>();

		/// <summary>What the last frame's OnGUI calls showed, in order: labels, button texts, grid entries.</summary>
		public static List<string> Shown { get { return sLastShown; } }

		/// <summary>The next button (or selection grid entry) showing _label answers as clicked.</summary>
		public static void QueueClick(string _label) { sQueued.Add(_label); }

		internal static void Show(string _text) { sShown.Add(_text); }

		internal static bool TakeClick(string _label)
		{
			return sQueued.Remove(_label);
		}

		internal static void BeginFrame() { sShown = new List<string>(); }
		internal static void EndFrame() { sLastShown = sShown; }

		internal static void Reset()
		{
			sShown = new List<string>();
			sLastShown = new List<string>();
			sQueued.Clear();
		}

		public static bool Button(Rect _position, string _text)
		{
			Show(_text);
			return TakeClick(_text);
		}

		public static void Label(Rect _position, string _text) { Show(_text); }
	}

	public class GUILayoutOption { }

	public static class GUILayout
	{
		public static void BeginArea(Rect _screenRect) { }
		public static void BeginArea(Rect _screenRect, string _text) { GUI.Show(_text); }
		public static void EndArea() { }
		public static void BeginVertical(params GUILayoutOption[] _options) { }
		public static void BeginVertical(string _style, params GUILayoutOption[] _options) { }
		public static void EndVertical() { }
		public static void BeginHorizontal(params GUILayoutOption[] _options) { }
		public static void EndHorizontal() { }
		public static void Label(string _text, params GUILayoutOption[] _options) { GUI.Show(_text); }

		public static bool Button(string _text, params GUILayoutOption[] _options)
		{
			GUI.Show(_text);
			return GUI.TakeClick(_text);
		}

		/// <summary>Returns the index of an entry whose click was queued, else _selected.</summary>
		public static int SelectionGrid(int _selected, string[] _texts, int _xCount, params GUILayoutOption[] _options)
		{
			int result = _selected;
			for (int i = 0; i < _texts.Length; ++i)
			{
				GUI.Show(_texts[i]);
				if (result == _selected && GUI.TakeClick(_texts[i])) result = i;
			}
			return result;
		}
	}

	public class WWW
	{
		static readonly HttpClient sClient = new HttpClient();

		Task mTask;
		byte[] mBytes = new byte[0];
		string mError;

		public WWW(string _url)
		{
			url = _url;
			if (_url.StartsWith("http://") || _url.StartsWith("https://")) mTask = Fetch(_url);
			else
			{
				string path = _url.StartsWith("file://") ? _url.Substring(7) : _url;
				if (File.Exists(path)) mBytes = File.ReadAllBytes(path);
				else mError = "Couldn't open file " + path;
			}
		}

		async Task Fetch(string _url)
		{
			try
			{
				HttpResponseMessage response = await sClient.GetAsync(_url).ConfigureAwait(false);
				mBytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				if (!response.IsSuccessStatusCode) mError = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				mError = e.Message;
			}
		}

		public string url { get; private set; }
		public bool isDone { get { return mTask == null || mTask.IsCompleted; } }
		public string error { get { return isDone ? mError : null; } }
		public byte[] bytes { get { return isDone ? mBytes : new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture { get { return new Texture2D(bytes); } }
	}
}
