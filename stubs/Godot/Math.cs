// Stand-in for the Godot engine: the Color and Vector2 value types (see README.md).
using System;
using System.Globalization;

namespace Godot;

public struct Color
{
    public float R, G, B, A;

    public Color(float r, float g, float b, float a = 1f)
    {
        R = r; G = g; B = b; A = a;
    }

    public Color Lerp(Color to, float weight) =>
        new(R + (to.R - R) * weight, G + (to.G - G) * weight, B + (to.B - B) * weight, A + (to.A - A) * weight);

    /// <summary>Hue in [0, 1). Setting it rebuilds the colour from HSV, keeping S, V and alpha.</summary>
    public float H
    {
        get
        {
            float max = Math.Max(R, Math.Max(G, B)), delta = max - Math.Min(R, Math.Min(G, B));
            if (delta == 0f) return 0f;
            float h = max == R ? (G - B) / delta : max == G ? 2f + (B - R) / delta : 4f + (R - G) / delta;
            h /= 6f;
            return h < 0f ? h + 1f : h;
        }
        set => this = FromHsv(value, S, V, A);
    }

    /// <summary>
    /// Godot's Color exposes S and V as public properties; in this stub they are private and serve
    /// only the H setter.
    /// </summary>
    private float S
    {
        get
        {
            float max = Math.Max(R, Math.Max(G, B));
            return max == 0f ? 0f : (max - Math.Min(R, Math.Min(G, B))) / max;
        }
    }

    private float V => Math.Max(R, Math.Max(G, B));

    private static Color FromHsv(float hue, float saturation, float value, float alpha = 1f)
    {
        float h6 = (hue - MathF.Floor(hue)) * 6f, f = h6 - MathF.Floor(h6);
        float p = value * (1f - saturation), q = value * (1f - saturation * f), t = value * (1f - saturation * (1f - f));
        return (int)h6 switch
        {
            0 => new Color(value, t, p, alpha),
            1 => new Color(q, value, p, alpha),
            2 => new Color(p, value, t, alpha),
            3 => new Color(p, q, value, alpha),
            4 => new Color(t, p, value, alpha),
            _ => new Color(value, p, q, alpha),
        };
    }

    public static Color operator +(Color a, Color b) => new(a.R + b.R, a.G + b.G, a.B + b.B, a.A + b.A);
    public static Color operator *(Color c, float f) => new(c.R * f, c.G * f, c.B * f, c.A * f);

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###}, {3:0.###})", R, G, B, A);
}

/// <summary>The named colours that the program uses, with their usual X11 values.</summary>
public static class Colors
{
    public static Color White => new(1f, 1f, 1f);
    public static Color Black => new(0f, 0f, 0f);
    public static Color Red => new(1f, 0f, 0f);
    public static Color Green => new(0f, 1f, 0f);
    public static Color Blue => new(0f, 0f, 1f);
    public static Color Gray => new(0.745098f, 0.745098f, 0.745098f);
    public static Color Orange => new(1f, 0.647059f, 0f);
    public static Color DarkRed => new(0.545098f, 0f, 0f);
    public static Color DarkGreen => new(0f, 0.392157f, 0f);
    public static Color DarkBlue => new(0f, 0f, 0.545098f);
}

public struct Vector2
{
    public float X, Y;

    public Vector2(float x, float y)
    {
        X = x; Y = y;
    }

    public static Vector2 One => new(1f, 1f);
    public static Vector2 Up => new(0f, -1f);
    public static Vector2 Down => new(0f, 1f);
    public static Vector2 Right => new(1f, 0f);

    public float Length() => MathF.Sqrt(X * X + Y * Y);
    public float DistanceTo(Vector2 to) => (to - this).Length();

    /// <summary>Moves towards to by at most delta, without overshooting.</summary>
    public Vector2 MoveToward(Vector2 to, float delta)
    {
        var toward = to - this;
        var length = toward.Length();
        // When this equals to and delta is negative, length is 0, so this divides by zero and
        // gives NaN components; Godot's MoveToward instead returns to whenever the length is below
        // its epsilon.
        return length <= delta ? to : this + toward * (delta / length);
    }

    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
    public static Vector2 operator *(Vector2 v, float f) => new(v.X * f, v.Y * f);
    public static Vector2 operator *(float f, Vector2 v) => v * f;

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", X, Y);
}
