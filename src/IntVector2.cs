/*
 * A two-int value type with per-axis arithmetic, value equality and a hash that agrees with it, so
 * it can serve as a dictionary or set key.
 */
using UnityEngine;

/// <summary>
/// Integer cell coordinate of the level grid. Float arguments are truncated per axis.
/// </summary>
public struct IntVector2
{
    public int x;
    public int y;

    public IntVector2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// The cast cuts toward zero, so -0.5 becomes 0, not -1.
    /// </summary>
    public IntVector2(float x, float y) : this((int)x, (int)y)
    {
    }

    public IntVector2(Vector2 v) : this(v.x, v.y)
    {
    }

    public static IntVector2 zero
    {
        get { return new IntVector2(0, 0); }
    }

    public float magnitude
    {
        // Squares are summed in int before the root; (3,4) gives 5.
        get { return Mathf.Sqrt(x * x + y * y); }
    }

    public static IntVector2 operator +(IntVector2 a, IntVector2 b)
    {
        return new IntVector2(a.x + b.x, a.y + b.y);
    }

    public static IntVector2 operator -(IntVector2 a, IntVector2 b)
    {
        return new IntVector2(a.x - b.x, a.y - b.y);
    }

    public static IntVector2 operator *(IntVector2 a, int n)
    {
        return new IntVector2(a.x * n, a.y * n);
    }

    public static IntVector2 operator /(IntVector2 a, int n)
    {
        // Integer division per axis rounds toward zero: (-3,5)/2 gives (-1,2).
        return new IntVector2(a.x / n, a.y / n);
    }

    public static bool operator ==(IntVector2 a, IntVector2 b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(IntVector2 a, IntVector2 b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is IntVector2 && this == (IntVector2)obj;
    }

    public override int GetHashCode()
    {
        // Equal values give equal hashes; (1,0) and (0,31) share the hash 31.
        return x * 31 + y;
    }
}
