/*
 * Drives CircuitsEditor through mouse, key and GUI clicks on a 1024x768 screen and records each
 * event it hands to its delegate. Editor builds the component on an inactive object, sets the
 * camera, saved lists and delegate, then activates it and runs one frame, whose update replays the
 * saved circuit. Mouse, Click and Tool each run their own frames, so every assertion after them
 * sees the editor's next state.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using E = CircuitsEditor;

/// <summary>The level designers' editor on a 1024x768 screen; the test is the inspector that hands in the delegate.</summary>
public class CircuitsEditorTests : GameTest
{
	/// <summary>
	/// Each delegate call as { event, first parameter, second parameter }, in call order; Last
	/// reads the newest and throws when none was recorded.
	/// </summary>
	readonly List<object[]> mEvents = new List<object[]>();

	/// <summary>The editor as a scene holds it: built size set by SetCamera in edit mode, saved lists filled by _fill.</summary>
	E Editor(bool _delegate, System.Action<E> _fill = null)
	{
		Screen.SetResolution(1024, 768, false);
		new GameObject("Main Camera").AddComponent<Camera>();
		GameObject go = new GameObject("CircuitsEditor");
		// Inactive while the component is added and filled, so it is only enabled once the test's
		// lists and delegate are in place.
		go.SetActive(false);
		E editor = go.AddComponent<E>();
		editor.SetCamera();
		if (_fill != null) _fill(editor);
		if (_delegate) editor.SetOnEventDelegate((_e, _p, _p2) => mEvents.Add(new object[] { _e, _p, _p2 }));
		go.SetActive(true);
		// The first update happens here and replays the saved lists, so tests that want only their
		// own events clear mEvents after this.
		Engine.Frame(0.02f);
		return editor;
	}

	/// <summary>Moves the mouse a few pixels off grid point _point (20 pixels a step), as a hand would.</summary>
	static void Mouse(Vector2 _point) { Input.SetMousePosition(new Vector3(_point.x * 20 + 4, _point.y * 20 - 3, 0)); Engine.Frame(0.02f); }

	/// <summary>Presses and releases a mouse button over grid point (_x, _y).</summary>
	static void Click(float _x, float _y, int _button = 0)
	{
		// Mouse runs one frame, then one frame has the button held and one released, so the press
		// and the release each fall in a frame of their own.
		Mouse(new Vector2(_x, _y));
		Input.SetMouseButton(_button, true);
		Engine.Frame(0.02f);
		Input.SetMouseButton(_button, false);
		Engine.Frame(0.02f);
	}

	/// <summary>Clicks the GUI entries _labels; the next frame shows the result.</summary>
	static void Tool(params string[] _labels)
	{
		foreach (string label in _labels) GUI.QueueClick(label);
		// The first frame takes the queued clicks; the second shows in GUI.Shown the state they
		// led to.
		Engine.Frame(0.02f);
		Engine.Frame(0.02f);
	}

	object[] Last { get { return mEvents[mEvents.Count - 1]; } }

	[Fact]
	public void FirstUpdateReplaysTheSavedCircuitDrawsItAndShowsTheTools()
	{
		E.Wire wire = new E.Wire(new Vector2(2, 2), new Vector2(6, 2));
		E.Node node = new E.Node(new Vector2(10, 10), E.NodeType.Start);
		E.EditorClip clip = new E.EditorClip(new Vector2(8, 8), E.ClipType.Bass);
		E.Zone zone = new E.Zone(new Vector2(300, 300), new Vector2(400, 200));
		E editor = Editor(true, _e => { _e.mWires.Add(wire); _e.mNodes.Add(node); _e.mClips.Add(clip); _e.mZones.Add(zone); _e.mClipIdx = 2; });

		Assert.Equal(new object[] { E.Event.DeleteAll, E.Event.OnLoad, E.Event.OnWireCreated, E.Event.OnNodeCreated, E.Event.OnClipCreated, E.Event.OnZoneCreated }, mEvents.ConvertAll(_a => _a[0]));
		// OnLoad carries the clip counter, 2 here, and each created event carries its own element.
		Assert.Equal(new object[] { null, 2, wire, node, clip, zone }, mEvents.ConvertAll(_a => _a[1]));
		// Each element's visual holds one child per line, named "Vector " plus the line name, as
		// the VectorLine constructor names them.
		Assert.Equal(new[] { "Vector line", "Vector base", "Vector punta" }, Names(wire.visual));
		Assert.Equal(new[] { "Vector circle", "Vector triangle" }, Names(node.visual));
		Assert.Equal(new[] { "Vector circle", "Vector text" }, Names(clip.visual));
		Assert.Equal(new[] { "Vector rect" }, Names(zone.visual));
		Assert.NotNull(GameObject.Find("Vector GridPoints"));

		// SetCamera's camera sees a grid point's world position at the grid point's pixel.
		Vector3 seen = Camera.main.WorldToScreenPoint(editor.GridToWorldPos(new Vector2(7, 30)));
		Vector2 pixel = editor.GetScreenPos(new Vector2(7, 30));
		Assert.Equal(pixel.x, seen.x, 3);
		Assert.Equal(pixel.y, seen.y, 3);
		Assert.Equal(new Vector3(2, 1, 0), editor.ScreenToWorld(new Vector2(200, 768), 1));

		Mouse(new Vector2(2, 3));
		// The mouse sits a few pixels off, yet the point reads (2, 3) and the pixel is 2*20 = 40
		// and 768 - 3*20 = 708.
		Assert.Equal(new[] { "Point: 2,3", "Pixel: 40, 708", "Selected: " }, GUI.Shown.GetRange(0, 3));
		Assert.Contains("DeleteAll", GUI.Shown);
		Tool("CreateNode");
		Assert.Contains("Switcher", GUI.Shown);
		Tool("CreateClip");
		Assert.Equal(new[] { "Melody", "Rythm", "Bass" }, GUI.Shown.GetRange(GUI.Shown.Count - 3, 3));
	}

	[Fact]
	public void EachToolEditsTheGridAndSendsItsEvent()
	{
		E editor = Editor(true);
		// Drops the replay's events so Last reads only those of this test.
		mEvents.Clear();

		Tool("CreateWire");
		Click(10, 10);
		Click(15, 10);
		E.Wire wire = editor.mWires[0];
		Assert.Equal(new object[] { E.Event.OnWireCreated, wire, null }, Last);
		Assert.Equal(new[] { new Vector2(10, 10), new Vector2(15, 10) }, new[] { wire.startPoint, wire.endPoint });
		Click(20, 20);
		// After the right click, the click at (25, 20) makes no second wire, so only one remains.
		Click(20, 20, 1);
		Click(25, 20);
		Assert.Single(editor.mWires);

		Tool("CreateNode", "Switcher");
		Click(12, 10);
		E.Node node = editor.mNodes[0];
		Assert.Equal(new object[] { E.Event.OnNodeCreated, node, null }, Last);
		Assert.Equal(E.NodeType.Switcher, node.type);

		Tool("CreateClip", "Melody");
		Click(14, 10);
		E.EditorClip clip = editor.mClips[0];
		// The counter of a fresh editor gives this first clip the number 2.
		Assert.Equal(new object[] { E.Event.OnClipCreated, clip, 2 }, Last);
		Assert.Equal(E.ClipType.Melody, clip.type);

		Tool("Pointer");
		// (12, 10) lies on the wire as well, yet the node is chosen; at (14, 10) the wire is
		// chosen over the clip lying there.
		Click(12, 10);
		Assert.Same(node, editor.mElementSelected);
		Assert.NotNull(GameObject.Find("Vector ElementSelectedRect"));
		Click(14, 10);
		Assert.Same(wire, editor.mElementSelected);
		Click(30, 30);
		Assert.Null(editor.mElementSelected);
		Assert.Null(GameObject.Find("Vector ElementSelectedRect"));

		Tool("MoveClip");
		int events = mEvents.Count;
		Click(14, 10);
		Mouse(new Vector2(16, 12));
		Click(16, 12);
		Mouse(new Vector2(20, 20));
		// The second click drops the clip, later mouse moves leave it at (16, 12), and moving it
		// sends no event.
		Assert.Equal(new Vector2(16, 12), clip.pos);
		Assert.Equal(events, mEvents.Count);
		Tool("Pointer");
		Click(16, 12);
		Assert.Same(clip, editor.mElementSelected);

		Tool("DeleteWire");
		Click(11, 10);
		Assert.Equal(new object[] { E.Event.OnWireDeleted, wire, null }, Last);
		Tool("DeleteNode");
		Click(12, 10);
		Assert.Equal(new object[] { E.Event.OnNodeDeleted, node, null }, Last);
		Tool("DeleteClip");
		Click(16, 12);
		Assert.Equal(new object[] { E.Event.OnClipDeleted, clip, null }, Last);
		Assert.Empty(editor.mWires);
		Assert.Empty(editor.mNodes);
		Assert.Empty(editor.mClips);

		// A click on the tool window is not taken by the grid, until Escape hides the menu.
		Tool("CreateNode");
		Click(3, 20);
		Assert.Empty(editor.mNodes);
		Input.SetKey(KeyCode.Escape, true);
		Engine.Frame(0.02f);
		Input.SetKey(KeyCode.Escape, false);
		Assert.DoesNotContain("Pointer", GUI.Shown);
		Click(3, 20);
		Assert.Equal(new Vector2(3, 20), editor.mNodes[0].pos);
	}

	[Fact]
	public void ClipsAreNumberedFromTheCounterWhichOnlyDeleteAllResets()
	{
		E editor = Editor(true, _e => _e.mClipIdx = 5);
		Tool("CreateClip");
		Click(10, 10);
		Assert.Equal(new object[] { E.Event.OnClipCreated, editor.mClips[0], 6 }, Last);
		Tool("DeleteClip");
		Click(10, 10);
		Tool("CreateClip");
		Click(11, 10);
		// A clip made after deleting clip 6 is numbered 6 again; only DeleteAll, confirmed with
		// Si, starts the numbering over at 1.
		Assert.Equal(6, editor.mClips[0].idx);

		Tool("DeleteAll");
		Assert.Contains("Quieres borrar todo el circuito?", GUI.Shown);
		// No leaves the circuit as it was and brings the tool window back.
		Tool("No");
		Assert.Single(editor.mClips);
		Assert.Contains("Pointer", GUI.Shown);
		Tool("DeleteAll");
		Tool("Si");
		Assert.Empty(editor.mClips);
		Assert.Equal(new object[] { E.Event.DeleteAll, null, null }, Last);
		Tool("CreateClip");
		Click(10, 10);
		Assert.Equal(1, editor.mClips[0].idx);
	}

	[Fact]
	public void WithoutADelegateTheEditorShowsItsErrorAndChangesNothing()
	{
		E.Wire wire = new E.Wire(new Vector2(2, 2), new Vector2(6, 2));
		E editor = Editor(false, _e => _e.mWires.Add(wire));
		// Without a delegate the replay builds no visual for the saved wire, clicks create nothing
		// and the only GUI line is the error.
		Assert.Null(wire.visual);
		Tool("CreateNode");
		Click(10, 10);
		Assert.Empty(editor.mNodes);
		Assert.Single(GUI.Shown);
		Assert.StartsWith("  ERROR!!", GUI.Shown[0]);
	}

	/// <summary>
	/// Rows are wire start, wire end, click point and expected hit. On the diagonal from (10, 2) to
	/// (20, 7) y rises 0.5 a step, so (14, 4) and the end (20, 7) hit, (14, 5) is one step off and
	/// (22, 8) lies on its line past the end; (16, 10) and (8, 4) also miss past an end.
	/// </summary>
	[Theory]
	[InlineData(15, 10, 10, 10, 12, 10, true)]
	[InlineData(10, 10, 15, 10, 16, 10, false)]
	[InlineData(8, 15, 8, 5, 8, 8, true)]
	[InlineData(8, 5, 8, 15, 8, 4, false)]
	[InlineData(10, 2, 20, 7, 14, 4, true)]
	[InlineData(10, 2, 20, 7, 20, 7, true)]
	[InlineData(10, 2, 20, 7, 14, 5, false)]
	[InlineData(10, 2, 20, 7, 22, 8, false)]
	public void PointerHitsAWireOnlyAlongIt(int _sx, int _sy, int _ex, int _ey, int _x, int _y, bool _hit)
	{
		E.Wire wire = new E.Wire(new Vector2(_sx, _sy), new Vector2(_ex, _ey));
		E editor = Editor(true, _e => _e.mWires.Add(wire));
		Click(_x, _y);
		Assert.Equal(_hit ? wire : null, editor.mElementSelected);
	}

	static string[] Names(GameObject _go)
	{
		List<string> names = new List<string>();
		foreach (Transform child in _go.transform) names.Add(child.gameObject.name);
		return names.ToArray();
	}
}
