// Stand-in for the Vectrosity line-drawing library (a renderer: nothing is drawn). A line keeps
// the points it is given, computes the points of MakeRect and MakeCircle, and has its GameObject
// "Vector " + name in the scene, as the library creates it.
using UnityEngine;

namespace Vectrosity
{
	public enum LineType
	{
		Continuous,
		Discrete
	}

	public class VectorLine
	{
		public Vector2[] points2;
		public GameObject vectorObject;
		public Color color;
		public float lineWidth;
		public LineType lineType;
		public string text;
		public int drawCount;

		public VectorLine(string _name, Vector2[] _points, Color _color, Material _material, float _width, LineType _lineType = LineType.Discrete)
		{
			points2 = _points;
			color = _color;
			lineWidth = _width;
			lineType = _lineType;
			vectorObject = new GameObject("Vector " + _name);
		}

		public void Draw() { drawCount++; }
		public void SetColor(Color _color) { color = _color; }

		/// <summary>The array becomes the line's points (filled afterwards by the caller).</summary>
		public void Resize(Vector2[] _points) { points2 = _points; }

		/// <summary>The rectangle's four sides: pairs of points for a discrete line, a closed run for a continuous one.
		/// As in the library, (x, y) is the top left corner and the height runs down (screen y grows upward).</summary>
		public void MakeRect(Rect _rect)
		{
			Vector2 a = new Vector2(_rect.x, _rect.y);
			Vector2 b = new Vector2(_rect.x + _rect.width, _rect.y);
			Vector2 c = new Vector2(_rect.x + _rect.width, _rect.y - _rect.height);
			Vector2 d = new Vector2(_rect.x, _rect.y - _rect.height);
			Vector2[] corners = lineType == LineType.Discrete ? new Vector2[] { a, b, b, c, c, d, d, a } : new Vector2[] { a, b, c, d, a };
			System.Array.Copy(corners, points2, System.Math.Min(corners.Length, points2.Length));
		}

		/// <summary>Spreads the circle over the line's points: segments in pairs for a discrete line, a closed run for a continuous one.</summary>
		public void MakeCircle(Vector2 _origin, float _radius)
		{
			bool discrete = lineType == LineType.Discrete;
			int segments = discrete ? points2.Length / 2 : points2.Length - 1;
			for (int i = 0; i < segments; ++i)
			{
				Vector2 p0 = Around(_origin, _radius, i, segments);
				Vector2 p1 = Around(_origin, _radius, i + 1, segments);
				if (discrete) { points2[i * 2] = p0; points2[i * 2 + 1] = p1; }
				else { points2[i] = p0; points2[i + 1] = p1; }
			}
		}

		static Vector2 Around(Vector2 _origin, float _radius, int _i, int _count)
		{
			float angle = 2f * Mathf.PI * _i / _count;
			return _origin + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * _radius;
		}

		/// <summary>Keeps the text; the glyphs' strokes are not built.</summary>
		public void MakeText(string _text, Vector2 _position, float _size)
		{
			text = _text;
			for (int i = 0; i < points2.Length; ++i) points2[i] = _position;
		}
	}

	public class VectorPoints : VectorLine
	{
		public VectorPoints(string _name, Vector2[] _points, Color _color, Material _material, float _width)
			: base(_name, _points, _color, _material, _width, LineType.Discrete)
		{
		}
	}
}
