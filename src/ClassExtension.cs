using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ClassExtension {
	public static Vector2 To2(this Vector3 v) {
		return new Vector2(v.x, v.y);
	}

	public static Vector3 To3(this Vector2 v) {
		return new Vector3(v.x, v.y, 0);
	}

	public static Vector3 SetX(this Vector3 v, float x) {
		return new Vector3(x, v.y, v.z);
	}

	public static Vector3 SetY(this Vector3 v, float y) {
		return new Vector3(v.x, y, v.z);
	}

	public static Vector2 SetY(this Vector2 v, float y) {
		return new Vector2(v.x, y);
	}

	public static Vector3 SetZ(this Vector3 v, float z) {
		return new Vector3(v.x, v.y, z);
	}

	public static Vector3 ZeroZ(this Vector3 v) {
		return new Vector3(v.x, v.y, 0);
	}

	public static Vector3 Abs(this Vector3 v) {
		return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
	}

	public static Color SetA(this Color c, float a) {
		return new Color(c.r, c.g, c.b, a);
	}

	public static Color ZeroA(this Color c) {
		return new Color(c.r, c.g, c.b, 0);
	}

	/// <summary>
	/// Euler z in degrees that turns local +y to point against v, so a line sprite rotated by
	/// Angle2D(start - end) with its pivot at start runs toward end.
	/// </summary>
	public static float Angle2D(this Vector2 v) {
		return Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg + 90;
	}

	public static float Angle2D(this Vector3 v) {
		return Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg + 90;
	}

	/// <summary>
	/// Unit vector of an Angle2D angle: AngleTo2(v.Angle2D()) points along v.
	/// </summary>
	public static Vector2 AngleTo2(float angle) {
		float radians = angle * Mathf.Deg2Rad;
		return new Vector2(Mathf.Sin(radians), -Mathf.Cos(radians));
	}

	public static Vector3 PositionWorld(Touch t) {
		return Camera.main.ScreenToWorldPoint(t.position);
	}

	public static float NextFloat(System.Random random) {
		return (float)random.NextDouble();
	}

	/// <summary>
	/// Both bounds included.
	/// </summary>
	public static int Range(System.Random random, int min, int max) {
		return random.Next(min, max + 1);
	}

	/// <summary>
	/// Direct children in order, inactive ones included.
	/// </summary>
	public static Transform[] GetChilds(this Transform t) {
		Transform[] r = new Transform[t.childCount];
		for (int i = 0; i < r.Length; i++) {
			r[i] = t.GetChild(i);
		}
		return r;
	}

	/// <summary>
	/// Every transform matching the "a/b/c" path, not only the first as FindChild gives.
	/// </summary>
	public static Transform[] FindChilds(this Transform t, string path) {
		IEnumerable<Transform> r = new Transform[] { t };
		foreach (string name in path.Split('/')) {
			r = r.SelectMany(p => p.GetChilds()).Where(p => p.name == name).ToArray();
		}
		return r.ToArray();
	}

	public static Bounds GetSpriteBound(this Transform t) {
		return Utils.GetSpriteBound(t);
	}

	/// <summary>
	/// World-space bounds of the text.
	/// </summary>
	public static Bounds GetBounds(this TextMesh text) {
		return text.renderer.bounds;
	}

	public static Vector3 Size(this TextMesh text) {
		return text.renderer.bounds.size;
	}

	/// <summary>
	/// Removes the suffix once, if the string ends with it ("CancelButton" gives "Cancel").
	/// </summary>
	public static string TrimEndN(this string s, string suffix) {
		return s.EndsWith(suffix) ? s.Substring(0, s.Length - suffix.Length) : s;
	}
}
