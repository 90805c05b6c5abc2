/*
 * Shared helpers: screen-space hit tests against a game object's sphere or box collider, 2D bounds
 * and segment geometry, a SHA-256 hex digest, recursive activation and alpha changes over a
 * hierarchy, a rectangle test and an in-place array shuffle. The hit tests project world bounds
 * through Camera.main, so they expect screen coordinates such as Input.mousePosition.
 */
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class Utils
{
	public enum Platform
	{
		Unknown,
		iPhone,
		iPad,
		Android
	}


	public static bool		IsGameObjectUnderPos( GameObject _gameObject, Vector2 _pos )
	{
		if ( _gameObject == null )
		{
			return false;
		}

		bool ret = false;

		SphereCollider sphere = _gameObject.GetComponent<SphereCollider>();
		if ( sphere != null )
		{
			// A sphere hit compares the distance from the projected centre with the projected
			// length of sphere.radius along world x.
			Vector3 center = _gameObject.collider.bounds.center;

			Vector3 centerScreenPos = Camera.main.WorldToScreenPoint( center );
			Vector3 sidePos = Camera.main.WorldToScreenPoint( center + new Vector3( sphere.radius, 0.0f, 0.0f ) );

			ret = ( new Vector2( centerScreenPos.x, centerScreenPos.y ) - _pos ).magnitude <= sidePos.x - centerScreenPos.x;
		}
		else
		{
			BoxCollider box = _gameObject.GetComponent<BoxCollider>();
			if ( box != null )
			{
				var bounds = box.bounds;

				// A box hit projects two opposite corners and checks the point against the screen
				// rectangle between them.
				Vector3 min = Camera.main.WorldToScreenPoint( bounds.center - bounds.extents );
				Vector3 max = Camera.main.WorldToScreenPoint( bounds.center + bounds.extents );

				ret = _pos.x >= min.x && _pos.x <= max.x && _pos.y >= min.y && _pos.y <= max.y;
			}
			else
			{
				Debug.Log( "GameObject " + _gameObject + " sin collider!" );
			}
		}

		return ret;
	}

	public static bool	BoundsIntersect2D( GameObject _obj1, GameObject _obj2 )
	{
		Bounds bounds1 = _obj1.collider.bounds;
		Bounds bounds2 = _obj2.collider.bounds;

		// Both centres are moved to z 0, so only x and y overlap decides the result.
		bounds1.center = new Vector3( bounds1.center.x, bounds1.center.y, 0 );
		bounds2.center = new Vector3( bounds2.center.x, bounds2.center.y, 0 );

		return bounds1.Intersects( bounds2 );
	}

	public static bool	DistanceFromSegment( Vector2 _point, Vector2 _startLine, Vector2 _endLine, out float _length )
	{
		_length = 0.0f;

		Vector2 pline = _point - _startLine;
		Vector2 line = _endLine - _startLine;

		// t is the point's projection onto the line as a fraction of its length, and the result is
		// false when t falls outside the segment. Point (5,3) on (0,0)-(10,0) gives t 0.5 and
		// length 3. A zero-length segment gives NaN and returns false.
		float t = Vector2.Dot( pline, line ) / ( line.magnitude * line.magnitude );
		if ( t >= 0.0f && t <= 1.0f )
		{
			Vector2 closestPoint = _startLine + line * t;

			_length = ( _point - closestPoint ).magnitude;

			return true;
		}

		return false;
	}

	public static string sha256 (string _text)
	{
		SHA256 crypt = SHA256.Create();
		string hash = string.Empty;
		byte[] crypto = crypt.ComputeHash (Encoding.UTF8.GetBytes(_text), 0, Encoding.UTF8.GetByteCount(_text));
		// Each byte becomes two lowercase hex digits, giving 64 characters in all.
		foreach (byte bit in crypto)
		{
			hash += bit.ToString ("x2");
		}
		return hash;
	}

	public static int	GetPlatformID()
	{
		return 9;
	}

	public static Platform GetPlatform()
	{
		return Platform.Unknown;
	}

	public static void SetObjectHierarchyActive( GameObject _object, bool _active )
	{
		if ( _object == null )
		{
			return;
		}

		_object.SetActive( _active );

		foreach( Transform child in _object.transform )
		{
			SetObjectHierarchyActive( child.gameObject, _active );
		}
	}

	public static void SetObjectHierarchyAlpha( GameObject _object, float _alpha, bool _includeChildren = true )
	{
		if ( _object == null )
		{
			return;
		}

		Renderer renderer = _object.renderer;
		if ( _object.activeSelf && renderer != null )
		{
			// Alpha 0 or below disables the renderer, and only materials with a _Color property
			// get the new alpha. Inactive objects are skipped, but their children are still
			// visited.
			renderer.enabled = _alpha > 0.0f;

			if ( renderer.enabled && renderer.material.HasProperty("_Color") )
			{
				Color color = renderer.material.color;
				color.a = _alpha;

				renderer.material.color = color;
			}
		}

		if ( _includeChildren )
		{
			foreach( Transform child in _object.transform )
			{
				SetObjectHierarchyAlpha( child.gameObject, _alpha, true );
			}
		}
	}

	public static bool		PointInRect2D( Vector2 _point, Vector2 _start, Vector2 _end )
	{
		// _start is the top-left corner and _end the bottom-right, with y growing upward: (5,5) is
		// inside for start (0,10) and end (10,0).
		if ( _point.x < _start.x ) return false;
		if ( _point.x > _end.x ) return false;
		if ( _point.y < _end.y ) return false;
		if ( _point.y > _start.y ) return false;

		return true;
	}

	#region Shuffle Array
	public static void Shuffle<T>(ref T[] _array)
	{
		var r = new System.Random();

		int n = _array.Length;
		// Fisher–Yates: each pass swaps the last unshuffled slot with a random one at or below it.
		while (n > 1) 
		{
			int k = r.Next(n);
			n--;
			T temp = _array[n];
			_array[n] = _array[k];
			_array[k] = temp;
		}
	}
	#endregion
}
