/*
 * Checks visual helpers that change a quad's mesh UVs or material: sprite-sheet animation, UV
 * rotation and scrolling. It also covers a random animation start, aspect-ratio position and scale
 * adjustments, repeat marks, and the clip counter. Quad builds the test object, and FirstCell,
 * CellUVs and UnitSquare give expected UVs. AssertUVs compares UVs to four decimal places.
 * Engine.Frame advances time so components update.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class VisualHelpersTests : GameTest
{
	/// <summary>
	/// A 256 x 128 sheet with 64-pixel cells has 4 columns and 2 rows, so a cell spans 0.25 of U
	/// and 0.5 of V.
	/// </summary>
	const float TexW = 256, TexH = 128, Cell = 64;

	// A scene's quad: a mesh with the given UVs and a material with a TexW x TexH sheet.
	static GameObject Quad(Vector2[] _uvs)
	{
		GameObject go = new GameObject("Quad");
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh { uv = _uvs };
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material { mainTexture = new Texture2D((int)TexW, (int)TexH) };
		return go;
	}

	// UVs spanning the sheet's first cell (top-left, top-right, bottom-right, bottom-left).
	static Vector2[] FirstCell()
	{
		// The bottom-right corner is (0.25, 0.5).
		return new[] { new Vector2(0, 1), new Vector2(Cell / TexW, 1), new Vector2(Cell / TexW, 1 - Cell / TexH), new Vector2(0, 1 - Cell / TexH) };
	}

	static Vector2[] UnitSquare()
	{
		return new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
	}

	// The sheet cell with index _idx (4 columns), as the UVs of the quad moved onto it.
	static Vector2[] CellUVs(int _idx)
	{
		// Column _idx % 4 moves right and row _idx / 4 moves down, so y shifts negative. Index 6
		// is column 2, row 1, a shift of (0.5, -0.5).
		Vector2 shift = new Vector2(_idx % 4 * Cell / TexW, -(_idx / 4) * Cell / TexH);
		return FirstCell().Select(uv => uv + shift).ToArray();
	}

	static void AssertUVs(Vector2[] _expected, Vector2[] _actual)
	{
		Assert.Equal(_expected.Length, _actual.Length);
		for (int i = 0; i < _expected.Length; ++i)
		{
			Assert.Equal(_expected[i].x, _actual[i].x, 4);
			Assert.Equal(_expected[i].y, _actual[i].y, 4);
		}
	}

	// A quarter turn about the centre moves each corner of the unit square onto the next one
	// (_step 1, anticlockwise) or the previous one (_step 3, clockwise).
	static void AssertQuarterTurn(GameObject _quad, int _step)
	{
		Vector2[] square = UnitSquare();
		// With _step 1 corner 0 expects (1,0) and corner 3 expects (0,0); with _step 3 corner 0
		// expects (0,1).
		AssertUVs(square.Select((uv, i) => square[(i + _step) % 4]).ToArray(), _quad.GetComponent<MeshFilter>().mesh.uv);
	}

	[Fact]
	public void SpriteMovesTheQuadOntoEachCellInTurnAndHoldsTheLastOne()
	{
		GameObject quad = Quad(FirstCell());
		Sprite sprite = new Sprite(quad, 0, 0, Cell, Cell, 2, 4);
		int anim = sprite.AddAnimation("open", false);
		Vector2[] atEvent = null;
		sprite.AddAnimationFrame(anim, 0.25f, null, 1);
		sprite.AddAnimationFrame(anim, 0.5f, _s => atEvent = _s.GetOwner().GetComponent<MeshFilter>().mesh.uv, 6);
		Mesh mesh = quad.GetComponent<MeshFilter>().mesh;

		sprite.PlayAnim("open");
		// Playing shows the first frame's cell at once.
		AssertUVs(CellUVs(1), mesh.uv);
		sprite.Update(0.25f);
		AssertUVs(CellUVs(6), mesh.uv);
		// The frame event sees the UVs already moved onto cell 6.
		AssertUVs(CellUVs(6), atEvent);
		sprite.Update(0.25f);
		Assert.True(sprite.IsPlaying());
		// The frames last 0.25 + 0.5 = 0.75 s in all; the animation is still playing at 0.5 s and
		// stops at 0.75 s, holding its last cell.
		sprite.Update(0.25f);
		Assert.False(sprite.IsPlaying());
		AssertUVs(CellUVs(6), mesh.uv);

		sprite.End();
		// Compared with ==, Unity's equality reports the destroyed mesh as null.
		Assert.True(mesh == null);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ASpriteAnimationLoopsOrStopsAtItsEnd(bool _loop)
	{
		GameObject quad = Quad(FirstCell());
		Sprite sprite = new Sprite(quad, 0, 0, Cell, Cell, 2, 4);
		sprite.AddAnimation("spin", _loop, 0.5f, 2, 7);
		sprite.PlayAnim("spin");
		sprite.Update(0.5f);
		sprite.Update(0.5f);

		// Past the last frame: a loop starts again at the first, otherwise the last is held.
		Assert.Equal(_loop, sprite.IsPlaying());
		AssertUVs(CellUVs(_loop ? 2 : 7), quad.GetComponent<MeshFilter>().mesh.uv);

		// Played again, it runs from its first frame.
		sprite.PlayAnim("spin");
		Assert.True(sprite.IsPlaying());
		AssertUVs(CellUVs(2), quad.GetComponent<MeshFilter>().mesh.uv);
	}

	[Fact]
	public void MaterialRotatorTurnsTheUVsAroundTheirCentre()
	{
		GameObject quad = Quad(UnitSquare());
		quad.AddComponent<MaterialRotator>().mDegreesPerSecond = 90;
		// Two half-second frames at 90 degrees per second make one quarter turn anticlockwise.
		Engine.Frame(0.5f);
		Engine.Frame(0.5f);
		AssertQuarterTurn(quad, 1);
	}

	[Fact]
	public void MaterialScrollerMovesTheOffsetAndRotateSetsAnAbsoluteAngle()
	{
		GameObject quad = Quad(UnitSquare());
		MaterialScroller scroller = quad.AddComponent<MaterialScroller>();
		scroller.mHorizontalSpeed = 0.75f;
		scroller.mVerticalSpeed = 0.5f;
		Engine.Frame(1);
		Engine.Frame(1);
		Vector2 offset = quad.renderer.material.mainTextureOffset;
		// After 2 s x has moved by -1.5 and is expected as -0.5, one whole texture width back; y's
		// -1 is expected as is.
		Assert.Equal(-2 * scroller.mHorizontalSpeed + 1, offset.x, 4);
		Assert.Equal(-2 * scroller.mVerticalSpeed, offset.y, 4);

		// Two calls of 90 give one clockwise quarter turn, not a half turn, because each call sets
		// the angle.
		scroller.Rotate(90);
		scroller.Rotate(90);
		AssertQuarterTurn(quad, 3);
	}

	[Fact]
	public void RandomPosAnimStartsTheFirstStateWithinItsLength()
	{
		GameObject go = new GameObject("Light");
		Animation anim = go.AddComponent<Animation>();
		anim.AddClip(new AnimationClip { length = 2 }, "blink");
		anim.AddClip(new AnimationClip { length = 3 }, "fade");
		go.AddComponent<RandomPosAnim>();
		// A frame of zero time lets the component act without the clock advancing the animation.
		Engine.Frame(0);

		// The lower bound float.Epsilon demands a strictly positive start time.
		Assert.InRange(anim["blink"].time, float.Epsilon, anim["blink"].length);
		Assert.Equal(0, anim["fade"].time);
	}

	// Each aspect after another one: 16:9 and 16:10 set their amounts, any other keeps the last.
	[Theory]
	[InlineData(1280, 800, 1280, 720, 1.65f, 3.3f, 0.315f)]
	[InlineData(1280, 720, 1920, 1200, 1f, 2f, 0.185f)]
	[InlineData(1280, 800, 1024, 768, 1f, 2f, 0.185f)]
	public void ResolutionAdjusterShiftsAndWidensByTheScreensAspect(int _w0, int _h0, int _w, int _h, float _offset, float _collision, float _scale)
	{
		Screen.SetResolution(_w0, _h0, true);
		new GameObject("Adjuster").AddComponent<ResolutionAdjuster>();
		Screen.SetResolution(_w, _h, true);
		// The second adjuster sees the target resolution. In the first row, 16:9 after 16:10 gives
		// 1.65, 3.3 and 0.315. The 4:3 row keeps the 16:10 values of 1, 2 and 0.185.
		new GameObject("Adjuster").AddComponent<ResolutionAdjuster>();

		Vector3 pos = new Vector3(2, 3, 4);
		// Left subtracts the offset and right adds it, and y and z are left untouched.
		Assert.Equal(pos.x - _offset, ResolutionAdjuster.AdjustXPositionToLeft(pos.x), 4);
		Assert.Equal(pos.x + _offset, ResolutionAdjuster.AdjustXPositionToRight(pos.x), 4);
		Assert.Equal(new Vector3(pos.x - _offset, pos.y, pos.z), ResolutionAdjuster.AdjustPositionToLeft(pos));
		Assert.Equal(new Vector3(pos.x + _offset, pos.y, pos.z), ResolutionAdjuster.AdjustPositionToRight(pos));
		Assert.Equal(pos.x + _collision, ResolutionAdjuster.AdjustXCollisionSize(pos.x), 4);
		Assert.Equal(pos.x + _scale, ResolutionAdjuster.AdjustXScale(pos.x), 4);
		Assert.Equal(new Vector3(pos.x + _scale, pos.y, pos.z), ResolutionAdjuster.AdjustScale(pos));
	}

	[Fact]
	public void RepeatMarkShowsAsManyMarksAsItsTimes()
	{
		GameObject go = new GameObject("Repeat");
		GameObject[] marks = Enumerable.Range(1, 4).Select(i => new GameObject(i.ToString())).ToArray();
		foreach (GameObject m in marks) m.transform.parent = go.transform;
		RepeatMark repeat = go.AddComponent<RepeatMark>();

		foreach (int times in new[] { 3, 1 })
		{
			repeat.Times = times;
			// Only the first times children are active, in order; going from 3 to 1 checks that
			// marks are hidden again.
			Assert.Equal(marks.Take(times), marks.Where(m => m.activeSelf));
		}
	}

	[Fact]
	public void ClipCounterCountsPiecesLeftAndResetGivesBackTheTotal()
	{
		Core.Create();
		GameObject go = new GameObject("ClipCounter");
		GameObject number = new GameObject("Numero");
		number.transform.parent = go.transform;
		number.AddComponent<TextMesh>();
		number.AddComponent<MeshRenderer>();
		number.AddComponent<Text>();
		new GameObject("Fondo").transform.parent = go.transform;
		ClipCounter counter = go.AddComponent<ClipCounter>();

		int pieces = 3;
		for (int i = 0; i < pieces; ++i) counter.OnClipAdded();
		// Once all pieces are added, the counter shows the total and is active.
		counter.AllClipsAdded();
		Assert.True(go.activeSelf);
		Assert.Equal(pieces.ToString(), number.GetComponent<TextMesh>().text);

		counter.OnClipRemoved();
		Assert.Equal((pieces - 1).ToString(), number.GetComponent<TextMesh>().text);
		counter.OnClipRemoved();
		// With one piece left, the whole counter is hidden.
		Assert.False(go.activeSelf);

		counter.Reset();
		Assert.True(go.activeSelf);
		// Reset shows the counter again with the original total.
		Assert.Equal(pieces.ToString(), number.GetComponent<TextMesh>().text);
	}
}
