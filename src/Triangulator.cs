using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Splits a simple 2-D polygon (points in boundary order, either winding) into triangles by ear
/// clipping. The triangles keep the polygon's winding; fewer than 3 points give none.
/// </summary>
public class Triangulator
{
    Vector2[] points;

    public Triangulator(Vector2[] points)
    {
        this.points = points;
    }

    /// <summary>
    /// Returns the vertex indices, three per triangle (n - 2 triangles for n points).
    /// </summary>
    public int[] Triangulate()
    {
        List<int> triangles = new List<int>();
        int n = points.Length;
        if (n < 3)
            return triangles.ToArray();
        // Twice the signed area: positive for counter-clockwise order.
        float area = 0;
        for (int i = 0; i < n; i++)
        {
            area += Cross(points[i], points[(i + 1) % n]);
        }
        float winding = area >= 0 ? 1 : -1;
        List<int> polygon = new List<int>();
        for (int i = 0; i < n; i++)
        {
            polygon.Add(i);
        }
        // Cuts ears until a triangle is left; stops if a whole pass finds none (self-intersecting input).
        int k = 0, misses = 0;
        while (polygon.Count > 3 && misses < polygon.Count)
        {
            int count = polygon.Count;
            int prev = polygon[(k + count - 1) % count], cur = polygon[k % count], next = polygon[(k + 1) % count];
            if (IsEar(prev, cur, next, polygon, winding))
            {
                triangles.Add(prev);
                triangles.Add(cur);
                triangles.Add(next);
                polygon.RemoveAt(k % count);
                misses = 0;
            }
            else
            {
                k++;
                misses++;
            }
        }
        if (polygon.Count == 3)
        {
            triangles.Add(polygon[0]);
            triangles.Add(polygon[1]);
            triangles.Add(polygon[2]);
        }
        return triangles.ToArray();
    }

    static float Cross(Vector2 a, Vector2 b)
    {
        return a.x * b.y - a.y * b.x;
    }

    /// <summary>
    /// An ear is a corner that does not turn against the winding and holds no other vertex,
    /// inside or on its border.
    /// </summary>
    bool IsEar(int prev, int cur, int next, List<int> polygon, float winding)
    {
        Vector2 a = points[prev], b = points[cur], c = points[next];
        if (winding * Cross(b - a, c - b) < 0)
            return false;
        foreach (int i in polygon)
        {
            if (i == prev || i == cur || i == next)
                continue;
            Vector2 p = points[i];
            // A vertex on the triangle's border blocks it too (it may lie on the new diagonal).
            if (winding * Cross(b - a, p - a) >= 0 && winding * Cross(c - b, p - b) >= 0 && winding * Cross(a - c, p - c) >= 0)
                return false;
        }
        return true;
    }
}
