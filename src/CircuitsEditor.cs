/*
 * Runs a grid-based circuit editor in a Unity scene: the mouse position is snapped to a 20-pixel
 * grid, and the tool chosen in a left-hand IMGUI panel decides whether clicks select, create, move
 * or delete wires, nodes and clips. Each element is kept in a public list and owns a visual
 * GameObject built from Vectrosity lines. Creates and deletes report to the one delegate set
 * through SetOnEventDelegate, unless a delete is told not to. That delegate must be set before the
 * first Update, which then redraws all stored elements through LoadCircuit; without it the GUI
 * shows only an error label. SetCamera, ScreenToWorld and GridToWorldPos map the same grid and
 * pixel coordinates into a top-down world view at 100 pixels per unit.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public class CircuitsEditor : MonoBehaviour
{	
	/// <summary>
	/// Notifications sent to the delegate. OnLoad carries mClipIdx, each created or deleted event
	/// carries the element itself, OnClipCreated from CreateClip also passes the next clip index as
	/// the second argument, and DeleteAll carries null.
	/// </summary>
	public enum Event
    {
    	OnLoad,
    	OnWireCreated,
    	OnWireDeleted,
    	OnNodeCreated,
    	OnNodeDeleted,
    	OnClipCreated,
    	OnClipDeleted,
        OnZoneCreated,
        OnZoneDeleted,
    	DeleteAll
    };

    /// <summary>
    /// Count is a sentinel that sizes mNodesNames and is not a real node type; the other values
    /// double as indexes into the panel's selection grid.
    /// </summary>
    public enum NodeType
    {
        Start,
        Stop,
        Melody,
        Rythm,
        Bass,
        Switcher,
        ROM,
        Count
    };

    public enum ClipType
    {
        Melody,
        Rythm,
        Bass,
        Count
    };

    /// <summary>
    /// Tool modes for the panel. Choosing DeleteAll opens a confirmation box instead of becoming
    /// the active action, and Count only sizes mActionsNames.
    /// </summary>
    private enum Action
    {
        Pointer,
        CreateWire,
        DeleteWire,
        CreateNode,
        DeleteNode,
        CreateClip,
        DeleteClip,
        MoveClip,
        DeleteAll,
        Count
    };

    /// <summary>
    /// _param2 defaults to null and is filled only when a new clip reports its following index.
    /// </summary>
    public delegate void OnEventDelegate(Event _event, object _param, object _param2 = null);

    public GameObject mLineaPrefab;
    public GameObject mPuntoLineaPrefab;
    public GameObject mCirculoPrefab;
    public GameObject mCirculoGrandePrefab;
    public GameObject mBackgroundPrefab;
    public GameObject mClipPrefab;
    public GameObject mNodesLooperPrefab;
    public GameObject mSwitcherPrefab;
    public GameObject mROMPrefab;
    /// <summary>
    /// Canvas size in pixels that is actually used for the grid and for coordinate conversion;
    /// SetCamera copies mWidth and mHeight into these two fields.
    /// </summary>
    public float mBuildedWidth;
    public float mBuildedHeight;
    /// <summary>
    /// Public, so Unity serializes these lists with the component; LoadCircuit rebuilds each
    /// element's visual on the first frame.
    /// </summary>
    public List<Wire> mWires = new List<Wire>();
    public List<Node> mNodes = new List<Node>();
    public List<Zone> mZones = new List<Zone>();
    public List<EditorClip> mClips = new List<EditorClip>();
	public float mWidth = 1024;
	public float mHeight = 768;
	/// <summary>
	/// Index handed to the next clip created. It starts at 1, and DeleteAll resets it to 1.
	/// </summary>
	public int mClipIdx = 1;
	/// <summary>
	/// Element last clicked in Pointer mode, or null. SetAction clears it when Pointer mode is
	/// left.
	/// </summary>
	public CircuitElement mElementSelected;
    public TextAsset mTimes;
    public const int NumAudiosPerClip = 8;
    public Vector2 mOffset = Vector2.zero;
    public int mNumComodinesMostrarError;
    public int mNumComodinesColocaBien;
    public bool mRandomizeClipsPositions = true;
    public bool mDisableAutomaticLocation = false;

    private const float mPointSize = 3f;
    private const float mToolWndWidth = 100f;
    /// <summary>
    /// Pixels per grid cell. GetPointUnderMouse divides by it and GetScreenPos multiplies by it, so
    /// changing it rescales every stored grid coordinate on screen.
    /// </summary>
    private int mGridOffset = 20;
    private VectorLine mFirstGridPoint;
    private GameObject mFirstGridPointObject;
    private VectorLine mGridPointSelected;
	private bool mMenuVisible = true;
	/// <summary>
	/// (-1,-1) lies off the grid, so the first Update always sees a different point and places the
	/// cursor marker.
	/// </summary>
	private Vector2 mSelectedPoint = new Vector2(-1, -1);
	private string[] mActionsNames = new string[(int)Action.Count];
    private string[] mNodesNames = new string[(int)NodeType.Count];
    private string[] mClipNames = new string[(int)ClipType.Count];
	private VectorLine mGridPoints;
	private VectorLine mCreatingWire;
	private VectorLine mElementSelectedRect;
	private GameObject mElementSelectedRectObject;
	private GameObject mCreatingWireObject;
	private VectorLine mCreatingZone;
	private GameObject mCreatingZoneObject;
	private bool mFirstUpdate = true;
	private Action mActiveAction;
	private NodeType mActiveNodeType;
    private ClipType mActiveClipType;
	private MsgBox mMsgBox = new MsgBox();
	/// <summary>
	/// Per-frame GetMouseButtonDown results for buttons 0 to 2, forced to false for clicks over the
	/// tool panel.
	/// </summary>
	private bool[] mMouseButtonsDown = new bool[3];
	/// <summary>
	/// Start point of a wire being drawn. It counts only while mFirstPointValid is true, which
	/// lasts from the first click until the wire is made, a right click cancels it, or the action
	/// changes.
	/// </summary>
	private Vector2 mFirstPoint;
	private bool mFirstPointValid;
	private OnEventDelegate mOnEventDelegate;
	private Color mBassColor = Color.red;
	private Color mMelodyColor = Color.green;
    private Color mRythmColor = Color.yellow;
    /// <summary>
    /// Set when no delegate was attached by the first Update; OnGUI then draws only the error text.
    /// </summary>
    private bool mInvalid;
    private Vector2 mZoneFirstPoint = Vector2.zero;
    private bool mFirstZonePointValid = false;
    /// <summary>
    /// Clip being dragged in MoveClip mode; null when none is held.
    /// </summary>
    private EditorClip mMovingClip = null;
    
	public void Awake()
	{
		// Cursor marker: a small red square that SetRectPos moves whenever the grid point under
		// the mouse changes.
		mGridPointSelected = new VectorLine("GridPointSelected", new Vector2[2*4], Color.red, null, 2.0f);
		mGridPointSelected.MakeRect(new Rect(0, 0, 4, -4));
		mGridPointSelected.Draw();

		mFirstGridPoint = new VectorLine("FirstGridPoint", new Vector2[2*4], Color.green, null, 2.0f);
		// Find relies on the line's object being named "Vector " plus the line name. If the two
		// names drift apart, Find returns null and SetActive throws; the preview objects below
		// follow the same pattern and start hidden.
		mFirstGridPointObject = GameObject.Find("Vector FirstGridPoint");
		mFirstGridPointObject.SetActive(false);

		mGridPoints = new VectorPoints("GridPoints", new Vector2[1], Color.grey, null, mPointSize);
		// Builds the grid from mBuildedWidth and mBuildedHeight as they stand at Awake; SetCamera
		// changes those fields later but does not call MakeGrid.
		MakeGrid(mGridOffset);

		mCreatingWire = new VectorLine("CreatingWire", new Vector2[2], Color.red, null, 1.0f);
		mCreatingWireObject = GameObject.Find("Vector CreatingWire");
		mCreatingWireObject.SetActive(false);

		mElementSelectedRect = new VectorLine("ElementSelectedRect", new Vector2[4*2], Color.white, null, 1.0f);
		mElementSelectedRectObject = GameObject.Find("Vector ElementSelectedRect");
		mElementSelectedRectObject.SetActive(false);

		mCreatingZone = new VectorLine("CreatingZoneRect", new Vector2[4 * 2], Color.yellow, null, 1.0f);
		mCreatingZoneObject = GameObject.Find("Vector CreatingZoneRect");
		mCreatingZoneObject.SetActive(false);

		// These arrays feed GUILayout.SelectionGrid. Entry i is the name of enum value i, so the
		// returned index casts straight back to the enum.
		for (int idx = 0; idx < (int)Action.Count; ++idx)
		{
			mActionsNames[idx] = ((Action)idx).ToString();
		}

        for (int idx = 0; idx < (int)NodeType.Count; ++idx)
		{
            mNodesNames[idx] = ((NodeType)idx).ToString();
		}

        for (int idx = 0; idx < (int)ClipType.Count; ++idx)
        {
            mClipNames[idx] = ((ClipType)idx).ToString();
        }
	}

    public void Start()
    {
        // Hides the scene objects named Circuit and Intro when they exist, so only the editor
        // drawing is visible.
        GameObject circuit = GameObject.Find("Circuit");

        if( circuit != null )
        {
           circuit.SetActive(false);
        }

        GameObject intro = GameObject.Find("Intro");

        if ( intro != null )
        {
            intro.SetActive(false);
        }

    }

	public void Update()
	{
		// The check runs on the first frame rather than in Awake, so SetOnEventDelegate may be
		// called any time before then. LoadCircuit runs at most once, and only with a delegate.
		if (mFirstUpdate)
		{
			if ( mOnEventDelegate == null)
			{
				Debug.Log("ERROR!! No hay comunicacion entre el editor y el inspector. Solucion: para el juego, selecciona el objeto CircuitsEditor en el hierarchy y dale a jugar");
				mInvalid = true;
			}
			else
			{
				LoadCircuit();
			}
			mFirstUpdate = false;
		}

        // While the confirmation box is up, no input is processed here; OnGUI handles its buttons.
        if (mMsgBox.active)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            mMenuVisible = !mMenuVisible;
        }

        for (int btn = 0; btn < 3; ++btn)
        {
            // Clicks over the visible panel are masked. For example, a mouse at (50,400) has x ≤
            // 100 and y ≥ 284 and counts as no click, while (50,200) or (150,400) pass through.
            // Mouse y is measured from the bottom.
            mMouseButtonsDown[btn] = mMenuVisible && Input.mousePosition.x <= mToolWndWidth && Input.mousePosition.y >= 284 ? false : Input.GetMouseButtonDown(btn);
		}

		Vector2 point = GetPointUnderMouse();
		// The marker is redrawn only when the snapped point changes, not on every frame.
		if (point != mSelectedPoint)
		{
			SetRectPos(mGridPointSelected, point);
			mSelectedPoint = point;
		}

		// One tool handler runs per frame. DeleteAll and Count fall to the default case and do
		// nothing.
		switch (mActiveAction)
		{
			case Action.Pointer:
				UpdatePointer();
				break;
			case Action.CreateWire:
				UpdateCreateWire();
				break;
			case Action.DeleteWire:
				UpdateDeleteWire();
				break;
			case Action.CreateNode:
				UpdateCreateNode();
				break;
			case Action.DeleteNode:
				UpdateDeleteNode();
				break;
			case Action.CreateClip:
				UpdateCreateClip();
				break;
			case Action.DeleteClip:
				UpdateDeleteClip();
				break;
            case Action.MoveClip:
                UpdateMoveClip();
                break;
			default:
				break;
		}
	}

    public void OnGUI()
    {
		if (mInvalid)
		{
			GUILayout.Label("  ERROR!! No hay comunicacion entre el editor y el inspector. Solucion: para el juego, selecciona el objeto CircuitsEditor en el hierarchy y dale a jugar");
			return;
		}

		if (mMsgBox.active)
		{
			// The fixed 400-by-200 box sits at pixel (312,284) in GUI space, which has its origin
			// at the top left.
			GUILayout.BeginArea(new Rect(312, 284, 200*2, 100*2));
			GUILayout.BeginVertical("Box");
			{
				GUILayout.Label(mMsgBox.text);
				GUILayout.BeginHorizontal();
				{
                    // No only returns to Pointer. Si clears everything through DeleteAll and then
                    // also returns to Pointer; both hide the box, so Update resumes.
                    if( GUILayout.Button("No") ) 
					{
						SetAction(Action.Pointer);
						mMsgBox.Hide();
					}
					else if (GUILayout.Button("Si"))
					{
                        DeleteAll();
						SetAction(Action.Pointer);
						mMsgBox.Hide();
					}
				}
				GUILayout.EndHorizontal();
			}
			GUILayout.EndVertical();
			GUILayout.EndArea();
		}
		else
		{
			// The panel area is mToolWndWidth wide and always laid out. Escape toggles
			// mMenuVisible, which empties the panel and also lifts the click mask in Update.
			GUILayout.BeginArea(new Rect(0, 0, mToolWndWidth, 768));
			GUILayout.BeginVertical();
			if (mMenuVisible)
			{
				OnGUIInfo();
				OnGUIActions();
				switch (mActiveAction)
				{
					case Action.CreateWire:
						OnGUICreateWire();
						break;
					case Action.CreateNode:
						OnGUICreateNode();
						break;
					case Action.CreateClip:
						OnGUICreateClip();
						break;
					default:
						break;
				}
			}
			GUILayout.EndVertical();
			GUILayout.EndArea();
		}
	}

	public void SetOnEventDelegate(OnEventDelegate _delegate)
	{
		// Only the first delegate is kept; later calls are ignored.
		if (mOnEventDelegate != null)
			return;
		mOnEventDelegate = _delegate;
	}

	private void UpdatePointer()
	{
		if (mMouseButtonsDown[0])
		{
			CircuitElement circuitElement = GetElementUnderMouse();

			// Clicking empty space hides the highlight, and mElementSelected becomes null below in
			// any case.
			if (circuitElement == null && mElementSelected != null)
            {
				mElementSelectedRectObject.SetActive(false);
			}

			if (circuitElement != null)
			{
				// The highlight is the element's screen bounds shrunk by 1 pixel on each side,
				// with the height negated. Example: a wire from grid (2,3) to (5,3) is at screen
				// (40,60) to (100,60), giving Rect(41, 61, 58, 2).
				if (circuitElement as Wire != null)
				{
					Wire wire = circuitElement as Wire;
					Vector2 startPos = GetScreenPos(wire.startPoint); 
					Vector2 endPos = GetScreenPos(wire.endPoint);
					mElementSelectedRect.MakeRect(new Rect(startPos.x + 1, startPos.y + 1, endPos.x - startPos.x - 2, -(endPos.y - startPos.y - 2)));
					mElementSelectedRect.Draw();
				}
				else if (circuitElement as Node != null)
				{
					Node node = circuitElement as Node;
					// Nodes use GetScreenRadius, so a Start or Stop node (34) gets a 68-pixel box
					// and other nodes (24) a 48-pixel box, before the 1-pixel inset.
					Vector2 startPos = GetScreenPos(node.pos) - new Vector2(node.GetScreenRadius(), node.GetScreenRadius());
					Vector2 endPos = GetScreenPos(node.pos) + new Vector2(node.GetScreenRadius(), node.GetScreenRadius());
					mElementSelectedRect.MakeRect(new Rect(startPos.x + 1, startPos.y + 1, endPos.x - startPos.x - 2, -(endPos.y - startPos.y - 2)));
					mElementSelectedRect.Draw();
				}
				else if (circuitElement as EditorClip != null)
				{
					EditorClip clip = circuitElement as EditorClip;
					// Clips use a fixed 14-pixel half size around their centre, slightly larger
					// than their 10-pixel circle.
					Vector2 startPos = GetScreenPos(clip.pos) - new Vector2(14, 14);
					Vector2 endPos = GetScreenPos(clip.pos) + new Vector2(14, 14);
					mElementSelectedRect.MakeRect(new Rect(startPos.x + 1, startPos.y + 1, endPos.x - startPos.x - 2, -(endPos.y - startPos.y - 2)));
					mElementSelectedRect.Draw();
				}
				else
				{
					Debug.Log("Elemento desconocido");
				}

				mElementSelectedRectObject.SetActive(true);
			}

			mElementSelected = circuitElement;
		}	
    }

    private void UpdateDeleteZone()
    {
        if (mMouseButtonsDown[0])
        {
            DeleteZone(GetZoneUnderMouse());
        }
    }

    private void UpdateCreateZone()
    {
        Vector2 screenPos = GetScreenPos(GetPointUnderMouse());
        Vector2 topLeft = new Vector2(Mathf.Min(mZoneFirstPoint.x, screenPos.x), Mathf.Max(mZoneFirstPoint.y, screenPos.y));
        Vector2 bottomRight = new Vector2(Mathf.Max(mZoneFirstPoint.x, screenPos.x), Mathf.Min(mZoneFirstPoint.y, screenPos.y));

        if (mMouseButtonsDown[0])
        {
            if (!mFirstZonePointValid)
            {
                mZoneFirstPoint = GetScreenPos(GetPointUnderMouse());
                mFirstZonePointValid = true;
            }
            else
            { 
                CreateZone(topLeft, bottomRight);
                mFirstZonePointValid = false;
                mCreatingZoneObject.SetActive(false);
            }
        }
        else if (mFirstZonePointValid)
        {
            mCreatingZone.MakeRect(new Rect(topLeft.x, topLeft.y, bottomRight.x - topLeft.x, topLeft.y - bottomRight.y));
            mCreatingZone.Draw();
            mCreatingZoneObject.SetActive(true);
        }
    }

    private void UpdateDeleteNode()
    {
        if (mMouseButtonsDown[0])
        {
            DeleteNode(GetNodeUnderMouse());
        }
    }

    private void UpdateCreateNode()
    {
        if (mMouseButtonsDown[0])
        {
            // CreateNode does not check for an element already at this point. Later hit tests
            // return the first match in list order.
            Vector2 point = GetPointUnderMouse();
            CreateNode(point, mActiveNodeType);
        }
    }

    private void UpdateCreateClip()
    {
        if (mMouseButtonsDown[0])
        {
            Vector2 point = GetPointUnderMouse();
            CreateClip(point, mActiveClipType);
        }
    }

    private void UpdateDeleteClip()
    {
        if (mMouseButtonsDown[0])
        {
            DeleteClip(GetClipUnderMouse());
        }
    }

    private void UpdateMoveClip()
    {
        // A first click picks up the clip under the mouse, and a second click drops it where it
        // is. A pick-up click on empty space leaves mMovingClip null, so nothing moves.
        if (mMouseButtonsDown[0])
        {
            if (mMovingClip == null)
            {
                mMovingClip = GetClipUnderMouse();
            }
            else
            {
                mMovingClip = null;
            }
        }
        else if(mMovingClip != null)
        {
            Vector2 point = GetPointUnderMouse();
            // The visual holds fixed pixel coordinates, so it is destroyed and rebuilt whenever
            // the grid point changes. A move sends no event to the delegate.
            if (mMovingClip.pos != point)
            {
                Object.Destroy(mMovingClip.visual);
                mMovingClip.pos = point;
                mMovingClip.visual = CreateVisualClip(mMovingClip.pos, mMovingClip.type);
            }
        }
    }

    private void UpdateDeleteWire()
	{
		if (mMouseButtonsDown[0])
		{
			DeleteWire(GetWireUnderMouse());
		}
	}

	// Creacion de lineas
	private void UpdateCreateWire()
	{
		if (mMouseButtonsDown[0])
		{
			// A second left click on a different grid point creates the wire. Clicking the start
			// point again is ignored, so no zero-length wire, whose arrow direction would be
			// undefined, is created.
			if (mFirstPointValid)
			{
				if (mFirstPoint != mSelectedPoint)
				{
					HideFirstPoint();
					CreateWire(mFirstPoint, mSelectedPoint);
					mCreatingWireObject.SetActive(false);
				}
			}
			else 
			{
				ShowFirstPoint(mSelectedPoint);
				// The preview line is anchored at the start in pixels. Its end follows the cursor
				// below on every frame while a start is pending.
				mCreatingWire.points2[0] = GetScreenPos(mSelectedPoint);
				mCreatingWire.SetColor(new Color(0, 0, 0));
				mCreatingWireObject.SetActive(true);
			}	
		}
		else if(mMouseButtonsDown[1])
		{
			// A right click drops the pending start without creating anything.
			if (mFirstPointValid)
			{
				HideFirstPoint();
				mCreatingWireObject.SetActive(false);
			}
		}

		if (mFirstPointValid)
		{
			mCreatingWire.points2[1] = GetScreenPos(mSelectedPoint);
			mCreatingWire.Draw();
		}
	}

	private void DeleteAll()
	{
		foreach (Node node in mNodes)
		{
			DestroyObject(node.visual);
		}
		mNodes.Clear();

		foreach (Wire wire in mWires)
		{
			DestroyObject(wire.visual);
		}
		mWires.Clear();

		foreach (EditorClip clip in mClips)
		{
			DestroyObject(clip.visual);
		}
		mClips.Clear();

        // Clip numbering restarts at 1 once all clips are gone.
        mClipIdx = 1;

        foreach (Zone zone in mZones)
        {
            DestroyObject(zone.visual);
        }
        mZones.Clear();

        // The delegate receives DeleteAll after the lists are already empty.
        mOnEventDelegate(Event.DeleteAll, null);
    }

	private void DeleteWire(Wire _wire, bool _sendEvent = true)
	{
		// A null argument, as when the click hits nothing, returns without destroying anything or
		// notifying. Otherwise the event carries the element after it has left the list; with
		// _sendEvent false the removal is silent. The other Delete methods follow the same
		// pattern.
		if (_wire == null)
			return;
		DestroyObject(_wire.visual);
		mWires.Remove(_wire);

		if (_sendEvent)
			mOnEventDelegate(Event.OnWireDeleted, _wire);
	}

	private void DeleteNode(Node _node, bool _sendEvent = true)
	{
		if (_node == null)
			return;
		DestroyObject(_node.visual);
		mNodes.Remove(_node);

		if (_sendEvent)
			mOnEventDelegate(Event.OnNodeDeleted, _node);
    }

    private void DeleteZone(Zone _zone, bool _sendEvent = true)
    {
        if (_zone == null)
            return;
        DestroyObject(_zone.visual);
        mZones.Remove(_zone);

        if (_sendEvent)
            mOnEventDelegate(Event.OnZoneDeleted, _zone);
    }

    private void DeleteClip(EditorClip _clip, bool _sendEvent = true)
	{
		if (_clip == null)
			return;
		DestroyObject(_clip.visual);
		mClips.Remove(_clip);

		if (_sendEvent)
			mOnEventDelegate(Event.OnClipDeleted, _clip);
	}

	private void LoadCircuit()
	{
		// The delegate is first told to clear, then receives OnLoad with the current mClipIdx,
		// then one created event per stored element, in the order wires, nodes, clips, zones.
		mOnEventDelegate(Event.DeleteAll, null);
		mOnEventDelegate(Event.OnLoad, mClipIdx);
		foreach (Wire wire in mWires)
		{
			// Only element data is stored, so visuals are rebuilt here. Clips are re-announced
			// without the second index argument that CreateClip sends.
			wire.visual = CreateVisualLine(wire.startPoint, wire.endPoint);
			mOnEventDelegate(Event.OnWireCreated, wire);
		}

		foreach (Node node in mNodes)
		{
			node.visual = CreateVisualNode(node.pos, node.type);
			mOnEventDelegate(Event.OnNodeCreated, node);
		}

		foreach(EditorClip clip in mClips )
		{
			clip.visual = CreateVisualClip(clip.pos, clip.type);
			mOnEventDelegate(Event.OnClipCreated, clip);
		}

        foreach(Zone zone in mZones )
        {
            zone.visual = CreateVisualZone(zone.startPoint, zone.endPoint);
            mOnEventDelegate(Event.OnZoneCreated, zone);
        }

    }

	private void CreateWire(Vector2 _startPoint, Vector2 _endPoint)
	{		
		Wire wire = new Wire(_startPoint, _endPoint);
		wire.visual = CreateVisualLine(_startPoint, _endPoint);
		mWires.Add(wire);
		mOnEventDelegate(Event.OnWireCreated, wire);
	}

    private GameObject CreateVisualZone(Vector2 _start, Vector2 _end)
    {
        GameObject visual = new GameObject("Zone_" + mZones.Count);
        visual.transform.position = Vector3.zero;
        // Zone corners are used as pixel coordinates directly, unlike wires and nodes, which pass
        // through GetScreenPos. The fifth point repeats the first to close the continuous outline.
        VectorLine line = new VectorLine("rect", new Vector2[4 + 1], Color.yellow, null, 2, LineType.Continuous);
        line.points2[0] = _start;
        line.points2[1] = new Vector2(_end.x, _start.y);
        line.points2[2] = _end;
        line.points2[3] = new Vector2(_start.x, _end.y);
        line.points2[4] = _start;
        line.Draw();
        line.vectorObject.transform.parent = visual.transform;

        return visual;
    }

    private GameObject CreateVisualLine(Vector2 _start, Vector2 _end)
	{
		GameObject visual = new GameObject("Wire_" + mWires.Count);
		visual.transform.position = Vector3.zero;
		Color lineColor = new Color(0, 0, 0);

		Vector2 start = GetScreenPos(_start);
		Vector2 end = GetScreenPos(_end);
		Vector2[] points = { start, end };
		VectorLine line = new VectorLine("line", points, lineColor, null, 1);
		line.Draw();
		line.vectorObject.transform.parent = visual.transform;

		// right is dir turned 90 degrees. It gives a 10-pixel bar across the start and an
		// arrowhead 5 pixels back from the end. Example: start (40,60) and end (100,60) give dir
		// (1,0) and right (0,1), a base from (40,55) to (40,65), and a tip through (95,55),
		// (100,60) and (95,65).
		Vector2 dir = (end - start).normalized;
		Vector2 right = new Vector2(-dir.y, dir.x);
		Vector2[] basePoints = { start - right * 5, start + right * 5 };
		line = new VectorLine("base", basePoints, lineColor, null, 1);
		line.Draw();
		line.vectorObject.transform.parent = visual.transform;

		Vector2[] tipPoints = { end - right * 5 - dir * 5, end, end + right * 5 - dir * 5 };
		line = new VectorLine("punta", tipPoints, lineColor, null, 1, LineType.Continuous);
		line.Draw();
		line.vectorObject.transform.parent = visual.transform;

		return visual;
	}

	private GameObject CreateVisualClip(Vector2 _point, ClipType _type)
	{
		GameObject visual = new GameObject("Clip_" + _type + "_" + mClips.Count);
		visual.transform.position = Vector3.zero;
		Vector2 pos = GetScreenPos(_point);

		VectorLine circle;
        VectorLine text;

        switch (_type)
        {
            case ClipType.Melody:
				// Every clip type draws a 20-point circle of radius 10 in its colour and a single
				// letter placed at (x-4, y+6) from the centre. The three cases differ only in
				// colour and letter.
				circle = new VectorLine("circle", new Vector2[20], mMelodyColor, null, 1);
				circle.MakeCircle(pos, 10);
				circle.Draw();
				circle.vectorObject.transform.parent = visual.transform;

				text = new VectorLine("text", new Vector2[2], mMelodyColor, null, 1);
				text.MakeText("m", pos - new Vector2(+4, -6), 10.0f);
				text.Draw();
				text.vectorObject.transform.parent = visual.transform;
                break;

            case ClipType.Rythm:
                circle = new VectorLine("circle", new Vector2[20], mRythmColor, null, 1);
                circle.MakeCircle(pos, 10);
                circle.Draw();
                circle.vectorObject.transform.parent = visual.transform;

                text = new VectorLine("text", new Vector2[2], mRythmColor, null, 1);
                text.MakeText("r", pos - new Vector2(+4, -6), 10.0f);
                text.Draw();
                text.vectorObject.transform.parent = visual.transform;
                break;

            case ClipType.Bass:
                circle = new VectorLine("circle", new Vector2[20], mBassColor, null, 1);
                circle.MakeCircle(pos, 10);
                circle.Draw();
                circle.vectorObject.transform.parent = visual.transform;

                text = new VectorLine("text", new Vector2[2], mBassColor, null, 1);
                text.MakeText("b", pos - new Vector2(+4, -6), 10.0f);
                text.Draw();
                text.vectorObject.transform.parent = visual.transform;
                break;
        }

		return visual;
	}

	private GameObject CreateVisualNode(Vector2 _point, NodeType _type)
	{
		GameObject visual = new GameObject("Node_" + _type + "_" + mNodes.Count);
		visual.transform.position = Vector3.zero;
		Vector2 pos = GetScreenPos(_point);

		VectorLine circle;
		switch (_type)
		{
			// Start and Stop get a radius-30 circle and the other round nodes radius 20, while ROM
			// draws only a rectangle with its label.
			case NodeType.Start:
				circle = new VectorLine("circle", new Vector2[20], Color.blue, null, 2.0f);
				circle.MakeCircle(pos, 30);
				circle.Draw();
				circle.vectorObject.transform.parent = visual.transform;
				// size, rect and text are declared in one switch section and reused by later ones.
				// This is legal because the switch body is a single scope in C# and each section
				// assigns these variables before reading them.
				float size = 10;
				VectorLine triangle = new VectorLine("triangle", new Vector2[3 + 1], Color.blue, null, 2.0f, LineType.Continuous);
				// The points (x-10,y+10), (x+10,y) and (x-10,y-10), closed back to the first, form
				// a triangle pointing right.
				triangle.points2[0] = new Vector2(pos.x - size, pos.y + size);
				triangle.points2[1] = new Vector2(pos.x + size, pos.y);
				triangle.points2[2] = new Vector2(pos.x - size, pos.y - size);
				triangle.points2[3] = new Vector2(pos.x - size, pos.y + size);
				triangle.Draw();
				triangle.vectorObject.transform.parent = visual.transform;
				break;

			case NodeType.Stop:
				circle = new VectorLine("circle", new Vector2[20], Color.blue, null, 2);
				circle.MakeCircle(pos, 30);
				circle.Draw();
				circle.vectorObject.transform.parent = visual.transform;
				size = 10;
				// A 20-by-20 square centred on the node, closed by repeating its first corner.
				VectorLine rect = new VectorLine("rect", new Vector2[4 + 1], Color.blue, null, 2, LineType.Continuous);
				rect.points2[0] = new Vector2(pos.x - size, pos.y + size);
				rect.points2[1] = new Vector2(pos.x + size, pos.y + size);
				rect.points2[2] = new Vector2(pos.x + size, pos.y - size);
				rect.points2[3] = new Vector2(pos.x - size, pos.y - size);
				rect.points2[4] = new Vector2(pos.x - size, pos.y + size);
				rect.Draw();
				rect.vectorObject.transform.parent = visual.transform;
				break;

			case NodeType.Melody:
                circle = new VectorLine("circle", new Vector2[20], mMelodyColor, null, 2);
                circle.MakeCircle(pos, 20);
                circle.Draw();
                circle.vectorObject.transform.parent = visual.transform;

                VectorLine text = new VectorLine("text", new Vector2[2], mMelodyColor, null, 1);
                text.MakeText("M", pos - new Vector2(+4, -6), 15.0f);
                text.Draw();
                text.vectorObject.transform.parent = visual.transform;
                break;

            case NodeType.Rythm:
                circle = new VectorLine("circle", new Vector2[20], mRythmColor, null, 2);
                circle.MakeCircle(pos, 20);
                circle.Draw();
                circle.vectorObject.transform.parent = visual.transform;

                text = new VectorLine("text", new Vector2[2], mRythmColor, null, 1);
                text.MakeText("R", pos - new Vector2(+4, -6), 15.0f);
                text.Draw();
                text.vectorObject.transform.parent = visual.transform;
                break;

            case NodeType.Bass:
                circle = new VectorLine("circle", new Vector2[20], mBassColor, null, 2);
                circle.MakeCircle(pos, 20);
                circle.Draw();
                circle.vectorObject.transform.parent = visual.transform;

                text = new VectorLine("text", new Vector2[2], mBassColor, null, 1);
                text.MakeText("B", pos - new Vector2(+4, -6), 15.0f);
                text.Draw();
                text.vectorObject.transform.parent = visual.transform;
                break;

            case NodeType.Switcher:
                circle = new VectorLine("circle", new Vector2[20], Color.blue, null, 2);
                circle.MakeCircle(pos, 20);
                circle.Draw();
                circle.vectorObject.transform.parent = visual.transform;

                // A 4-pixel-thick horizontal bar from 3 pixels left of the centre to 17 pixels
                // right of it.
                VectorLine line = new VectorLine("line", new Vector2[2], Color.blue, null, 4);
                line.points2[0] = pos - new Vector2(+3, 0);
                line.points2[1] = pos + new Vector2(+17, 0);
                line.Draw();
                line.vectorObject.transform.parent = visual.transform;
                break;

            case NodeType.ROM:
                rect = new VectorLine("rect", new Vector2[4 * 2], Color.blue, null, 2);
                rect.MakeRect(new Rect(pos.x - 50, pos.y -25, 100, -50));
                rect.Draw();
                rect.vectorObject.transform.parent = visual.transform;

                text = new VectorLine("text", new Vector2[2], Color.blue, null, 1);
                text.MakeText("ROM", pos - new Vector2(+30, -10), 25.0f);
                text.Draw();
                text.vectorObject.transform.parent = visual.transform;
                break;
        }

		return visual;
	}
	
	private void CreateClip(Vector2 _point, ClipType _type)
	{
		EditorClip clip = new EditorClip(_point, _type);
		clip.visual = CreateVisualClip(_point, _type);
		// The post-increment gives the clip the current index, and the event then reports the next
		// one. For example, with mClipIdx at 1 the clip gets idx 1 and the delegate receives 2.
		clip.idx = mClipIdx++;
		mClips.Add(clip);
		mOnEventDelegate(Event.OnClipCreated, clip, mClipIdx);
	}

	private void CreateNode(Vector2 _point, NodeType _type)
	{
		Node node = new Node(_point, _type);
		node.visual = CreateVisualNode(_point, _type);
		mNodes.Add(node);
		mOnEventDelegate(Event.OnNodeCreated, node);
	}

    private void CreateZone(Vector2 _start, Vector2 _end)
    {
        Zone zone = new Zone(_start, _end);
        zone.visual = CreateVisualZone(_start, _end);
        mZones.Add(zone);
        mOnEventDelegate(Event.OnZoneCreated, zone);
    }

    private void SetRectPos(VectorLine _rect, Vector2 _pos)
	{
		// The int cast applies to _pos.x before the multiply. Grid (3,4) anchors a 5-pixel square
		// at pixel (58,78), around the grid point at (60,80).
		int x = (int)_pos.x * mGridOffset - 2;
		int y = (int)_pos.y * mGridOffset - 2;
		_rect.MakeRect(new Rect(x, y, 5, -5));
		_rect.Draw();
	}

	private void ShowFirstPoint(Vector2 _point)
	{
		mFirstGridPointObject.SetActive(true);
		SetRectPos(mFirstGridPoint, _point);
		mFirstPointValid = true;
		mFirstPoint = _point;
	}

	private void HideFirstPoint()
	{
		// Only the marker and the flag are cleared; mFirstPoint keeps its old value but is ignored
		// while the flag is false.
		mFirstGridPointObject.SetActive(false);
		mFirstPointValid = false;
	}

	private void OnGUICreateWire()
	{

	}

	private void OnGUICreateNode()
	{
		GUILayout.BeginVertical("Box");
		{
			// The choice only updates mActiveNodeType, which UpdateCreateNode reads on the next
			// click.
			NodeType activeType = (NodeType)GUILayout.SelectionGrid((int)mActiveNodeType, mNodesNames, 1);
			if (activeType != mActiveNodeType)
			{
				mActiveNodeType = activeType;
			}

		}
		GUILayout.EndVertical();
	}

    private void OnGUICreateClip()
    {
        GUILayout.BeginVertical("Box");
        {
            // The choice only updates mActiveClipType, which UpdateCreateClip reads on the next
            // click.
            ClipType activeType = (ClipType)GUILayout.SelectionGrid((int)mActiveClipType, mClipNames, 1);
            if (activeType != mActiveClipType)
            {
                mActiveClipType = activeType;
            }

        }
        GUILayout.EndVertical();
    }

    /// <summary>
    /// Choosing DeleteAll does not switch action; it opens the confirmation box instead. Any
    /// pending wire start point, with its marker and preview line, is dropped on every action change.
    /// </summary>
    private void OnGUIActions()
	{
		GUILayout.BeginVertical("Box");
		Action activeAction = (Action)GUILayout.SelectionGrid((int)mActiveAction, mActionsNames, 1);
		if (activeAction != mActiveAction)
		{
			if (activeAction == Action.DeleteAll)
			{
				mMsgBox.Show("Quieres borrar todo el circuito?");
			}
			else
			{
				SetAction(activeAction);
			}
			HideFirstPoint();
			mCreatingWireObject.SetActive(false);
		}
		GUILayout.EndVertical();
	}
	private void OnGUIInfo()
	{
		GUILayout.BeginVertical("Box");
		GUILayout.Label(string.Format("Point: {0},{1}", mSelectedPoint.x, mSelectedPoint.y));
		Vector2 pixel = GetScreenPos(mSelectedPoint);
		// The y value is flipped to a top-left origin. With a height of 768, grid y 5 is pixel 100
		// and is shown as 668.
		GUILayout.Label(string.Format("Pixel: {0}, {1}", pixel.x, mBuildedHeight - pixel.y));
		GUILayout.Label(string.Format("Selected: {0}", mElementSelected));
		GUILayout.EndVertical();
	}

	//rejilla
	private void MakeGrid(int _offset)
	{
		// One point sits on each multiple of _offset, including both edges. A 1024 by 768 canvas
		// at 20 pixels gives 52 columns by 39 rows, or 2028 points, filled row by row from the
		// origin.
		int columns = ((int)mBuildedWidth / _offset) + 1;
		int rows = ((int)mBuildedHeight / _offset) + 1;

		int count = (rows * columns);
		Vector2[] points = new Vector2[count];
		mGridPoints.Resize(points);

		int posX = 0;
		int posY = 0;
		for (int i = 0; i < count; ++i)
		{
			points[i] = new Vector2(posX * _offset, posY * _offset);
			++posX;
			if (posX >= columns)
			{
				posX = 0;
				++posY;
			}
		}
		mGridPoints.Draw();

		// The reset forces the next Update to reposition the cursor marker.
		mSelectedPoint = new Vector2(-1, -1);
	}

	private CircuitElement GetElementUnderMouse()
	{
		// Lookup priority is node, then wire, then clip, so a node hides any wire or clip on the
		// same grid point.
		CircuitElement circuitElement = GetNodeUnderMouse();
		if (circuitElement == null)
		{
			circuitElement = GetWireUnderMouse();
		}
		if (circuitElement == null)
		{
			circuitElement = GetClipUnderMouse();
		}
		return circuitElement;
	}

	private EditorClip GetClipUnderMouse()
	{
		Vector2 point = GetPointUnderMouse();
		foreach (EditorClip clip in mClips)	
		{
			// Exact equality of snapped grid coordinates; the first clip in list order at that
			// point wins.
			if (point == clip.pos)
			{
				return clip;
			}
		}
		return null;
	}

	private Node GetNodeUnderMouse()
	{
		Vector2 point = GetPointUnderMouse();
		foreach (Node node in mNodes)
		{
			if (point == node.pos)
			{
				return node;
			}
		}
		return null;
	}

    private Zone GetZoneUnderMouse()
    {
        foreach (Zone zone in mZones)
        {
            if(Utils.PointInRect2D(Input.mousePosition, zone.startPoint, zone.endPoint))
            {
                return zone;
            }
        }
        return null;
    }

	private Wire GetWireUnderMouse()
	{
		Vector2 point = GetPointUnderMouse();
		foreach(Wire wire in mWires)
		{
			// Vertical and horizontal wires match any grid point between their ends inclusive,
			// whichever end is larger.
			if (wire.startPoint.x == point.x && wire.endPoint.x == point.x)
			{
				if (wire.startPoint.y < wire.endPoint.y)
				{
					if (point.y >= wire.startPoint.y && point.y <= wire.endPoint.y)
						return wire;
				}
				else
				{
					if (point.y <= wire.startPoint.y && point.y >= wire.endPoint.y)
						return wire;
				}
			}
			else if (wire.startPoint.y == point.y && wire.endPoint.y == point.y)
			{
				if (wire.startPoint.x < wire.endPoint.x)
				{
					if (point.x >= wire.startPoint.x && point.x <= wire.endPoint.x)
						return wire;
				}
				else
				{
					if (point.x <= wire.startPoint.x && point.x >= wire.endPoint.x)
						return wire;
				}
			}
			else
			{
				// Diagonal wires match their ends, or a point in nearly the same direction from
				// the start and no farther than the end. Example: for a wire from (0,0) to (4,2),
				// point (2,1) gives a dot product of 1 and length 2.24 ≤ 4.47, so it hits; point
				// (2,0) gives a dot product of 0.894 and misses.
				if (wire.startPoint == point || wire.endPoint == point)
					return wire;

				Vector2 a = wire.endPoint - wire.startPoint;
				Vector2 b = point - wire.startPoint;
				// 0.999 allows about 2.6 degrees of angular deviation from the wire's direction.
				if (Vector2.Dot(a.normalized, b.normalized) >= 0.999 && 
					b.magnitude <= a.magnitude)
				{
					return wire;
				}
			}
		}
		return null;
	}

	private Vector2 GetPointUnderMouse()
	{
		Vector3 p = Input.mousePosition;
		// Adding 0.5 before truncating rounds to the nearest grid point. A mouse at (47,93) gives
		// 2.35 and 4.65, which become grid (2,5).
		return new Vector2((int)(p.x / mGridOffset + 0.5f), (int)(p.y / mGridOffset + 0.5f));
	}

	private void SetAction(Action _action)
	{
		// Cleanup depends on the action being left: leaving Pointer hides the highlight and drops
		// the selection.
		switch (mActiveAction)
		{
			case Action.Pointer:
				mElementSelectedRectObject.SetActive(false);
				mElementSelected = null;
				break;
			default:
				break;
		}
		mActiveAction = _action;
	}

	public Vector2 GetScreenPos(Vector2 _point)
	{
		return new Vector2(_point.x * mGridOffset, _point.y * mGridOffset);
	}

	public Vector3 ScreenToWorld(Vector2 _pos, float _y = 0f)
	{
		// 100 pixels per world unit, with pixel y measured up from the bottom turned into negative
		// z measured from the top. With a height of 768, pixel (40,100) maps to (0.4, _y, -6.68).
		return new Vector3(_pos.x / 100, _y, (mBuildedHeight - _pos.y) / -100);
	}

	public Vector3 GridToWorldPos(Vector2 _point, float _y = 0f)
	{
		return (ScreenToWorld(GetScreenPos(_point), _y));
	}

	public void SetCamera()
	{
		mBuildedWidth = mWidth;
		mBuildedHeight = mHeight;

		Camera camera = Camera.main;
		// The camera looks straight down from above the canvas centre, and its orthographic
		// half-height is H/200. It therefore frames x from 0 to W/100 and z from -H/100 to 0, the
		// range ScreenToWorld produces. For 1024 by 768, the position is (5.12,10,-3.84) and the
		// size is 3.84.
		camera.transform.position = new Vector3(mBuildedWidth / 200.0f, 10, mBuildedHeight / -200.0f);
		camera.transform.rotation = Quaternion.Euler(90, 0, 0);
		camera.orthographic = true;
		camera.orthographicSize = mBuildedHeight / 200.0f;
	}

    #region class

    /// <summary>
    /// Common base that lets mElementSelected and GetElementUnderMouse hold any element;
    /// UpdatePointer tells the concrete kind apart with as casts.
    /// </summary>
    [System.Serializable]
    public class CircuitElement
    {
        public bool inSwitcherPath = false;
        public bool inSwitcherPathPuntoInicial = true;
        public bool inSwitcherPathPuntoFinal = true;
    }

    [System.Serializable]
    public class Zone : CircuitElement
    {
        public Vector2 startPoint;
        public Vector2 endPoint;
        public GameObject visual;

        public Zone(Vector2 _start, Vector2 _end)
        {
            startPoint = _start;
            endPoint = _end;
        }
    }

    [System.Serializable]
    public class Wire : CircuitElement
    {
        public Vector2 startPoint;
        public Vector2 endPoint;
        public GameObject visual;
        public float time;
        public int loopTimes;
		public bool connectedToMainWire;

        public Wire(Vector2 _start, Vector2 _end)
        {
            startPoint = _start;
            endPoint = _end;
        }
    }

    [System.Serializable]
    public class Node : CircuitElement
    {
        public Vector2 pos;
        public NodeType type;
        public GameObject visual;

        public int clipIdx;       
        public int clipIdxValid;
        public TextAsset oggAudio;
        public float   playTime;
        public float   bpm = 60f;
        public int     loop = 1;
        public int		loopDefine = 1;
        public int     switchValid;
        public bool    pulsable = false;
        public bool    locked = false;
		public bool pasable = false;
		public int switcherHierarchy;


        public Node(Vector2 _pos, NodeType _type)
        {
            pos = _pos;
            type = _type;
        }

        public bool IsStartOrEnd()
        {
            return type == NodeType.Start || type == NodeType.Stop;
        }

        public float GetRadius()
        {
            // World radius in units beside GetScreenRadius in pixels. At 100 pixels per unit, 0.35
            // and 0.24 match 35 and 24 pixels, close to the 34 and 24 used for on-screen boxes.
            return IsStartOrEnd() ? 0.35f : 0.24f;
        }
        public float GetScreenRadius()
        {
            return IsStartOrEnd() ? 34f : 24f;
        }
    }

    [System.Serializable]
    public class EditorClip: CircuitElement
    {
        public Vector2 pos;
        public ClipType type;
        public GameObject visual;
        public int idx;
        /// <summary>
        /// NumAudiosPerClip (8) slots, created with null entries for every clip.
        /// </summary>
        public TextAsset[] oggAudios = new TextAsset[NumAudiosPerClip];
		public int numInstances = 1;

		public EditorClip(Vector2 _pos, ClipType _type)
        {
            pos = _pos;
            type = _type;
        }
    }

	/// <summary>
	/// While active, Update skips all input and OnGUI draws only this box.
	/// </summary>
	private class MsgBox
	{
		public string text;
		public bool active;

		public void Show(string _text)
		{
			text = _text;
			active = true;
		}

		public void Hide()
		{
			active = false;
		}
	};

	#endregion
}
