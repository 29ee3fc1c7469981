// Stand-in for Unity's 2D physics: the shape geometry (circles, oriented boxes) behind queries and triggers; written for this project, not Unity's code.
using System;

namespace UnityEngine
{
    // A circle (isBox false: center, radius; a point is radius 0) or an oriented box (center, unit axes, half size).
    internal struct Shape2D
    {
        public bool isBox;
        public Vector2 center;
        public float radius;
        public Vector2 axisX;
        public Vector2 axisY;
        public Vector2 half;

        public static Shape2D Circle(Vector2 center, float radius)
        {
            Shape2D s = new Shape2D();
            s.center = center;
            s.radius = radius;
            s.axisX = new Vector2(1f, 0f);
            s.axisY = new Vector2(0f, 1f);
            return s;
        }

        public static Shape2D Box(Vector2 center, Vector2 half, float angleDegrees)
        {
            Shape2D s = new Shape2D();
            s.isBox = true;
            s.center = center;
            s.half = half;
            s.axisX = Geometry2D.Rotate(new Vector2(1f, 0f), angleDegrees);
            s.axisY = new Vector2(-s.axisX.y, s.axisX.x);
            return s;
        }

        public Shape2D Moved(Vector2 delta)
        {
            Shape2D s = this;
            s.center = center + delta;
            return s;
        }

        public Vector2 GetExtents()
        {
            if (!isBox)
            {
                return new Vector2(radius, radius);
            }
            return new Vector2(Math.Abs(axisX.x) * half.x + Math.Abs(axisY.x) * half.y, Math.Abs(axisX.y) * half.x + Math.Abs(axisY.y) * half.y);
        }

        // Half length of the shape's projection on a unit axis (boxes only).
        public float ProjectedRadius(Vector2 axis)
        {
            return half.x * Math.Abs(Vector2.Dot(axisX, axis)) + half.y * Math.Abs(Vector2.Dot(axisY, axis));
        }
    }

    internal static class Geometry2D
    {
        // Tolerance under which shapes count as touching (overlap tests include touching).
        public const float k_ContactTolerance = 1e-4f;

        public static Vector2 Rotate(Vector2 v, float angleDegrees)
        {
            if (angleDegrees == 0f)
            {
                return v;
            }
            double rad = angleDegrees * (Math.PI / 180.0);
            float c = (float)Math.Cos(rad);
            float s = (float)Math.Sin(rad);
            return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
        }

        public static bool Overlaps(Shape2D a, Shape2D b)
        {
            return Separation(a, b, out _, out _) <= k_ContactTolerance;
        }

        // Signed gap between a and b (negative when they overlap). normal points from b toward a,
        // point is the nearest contact point on b's surface. For two boxes the gap is the SAT gap.
        public static float Separation(Shape2D a, Shape2D b, out Vector2 normal, out Vector2 point)
        {
            if (!a.isBox && !b.isBox)
            {
                Vector2 diff = a.center - b.center;
                float dist = diff.magnitude;
                normal = dist > 1e-9f ? diff / dist : new Vector2(0f, 1f);
                point = b.center + normal * b.radius;
                return dist - a.radius - b.radius;
            }
            if (!a.isBox)
            {
                float gap = PointToBox(a.center, b, out normal, out point);
                return gap - a.radius;
            }
            if (!b.isBox)
            {
                float gap = PointToBox(b.center, a, out Vector2 boxNormal, out _);
                normal = -boxNormal;
                point = b.center + normal * b.radius;
                return gap - b.radius;
            }
            return BoxBoxSeparation(a, b, out normal, out point);
        }

        // Signed distance from p to the box, outward normal at the nearest surface point, and that point.
        public static float PointToBox(Vector2 p, Shape2D box, out Vector2 normal, out Vector2 point)
        {
            Vector2 rel = p - box.center;
            float lx = Vector2.Dot(rel, box.axisX);
            float ly = Vector2.Dot(rel, box.axisY);
            float dx = Math.Abs(lx) - box.half.x;
            float dy = Math.Abs(ly) - box.half.y;
            float sx = lx < 0f ? -1f : 1f;
            float sy = ly < 0f ? -1f : 1f;
            float nx, ny, qx, qy, distance;
            if (dx > 0f || dy > 0f)
            {
                qx = Math.Clamp(lx, -box.half.x, box.half.x);
                qy = Math.Clamp(ly, -box.half.y, box.half.y);
                float ex = lx - qx;
                float ey = ly - qy;
                distance = MathF.Sqrt(ex * ex + ey * ey);
                if (distance > 1e-7f)
                {
                    nx = ex / distance;
                    ny = ey / distance;
                }
                else if (dx > dy)
                {
                    nx = sx;
                    ny = 0f;
                }
                else
                {
                    nx = 0f;
                    ny = sy;
                }
            }
            else
            {
                distance = Math.Max(dx, dy);
                if (dx > dy)
                {
                    nx = sx;
                    ny = 0f;
                    qx = sx * box.half.x;
                    qy = ly;
                }
                else
                {
                    nx = 0f;
                    ny = sy;
                    qx = lx;
                    qy = sy * box.half.y;
                }
            }
            normal = box.axisX * nx + box.axisY * ny;
            point = box.center + box.axisX * qx + box.axisY * qy;
            return distance;
        }

        private static float BoxBoxSeparation(Shape2D a, Shape2D b, out Vector2 normal, out Vector2 point)
        {
            float best = float.NegativeInfinity;
            normal = new Vector2(0f, 1f);
            Vector2 delta = a.center - b.center;
            for (int i = 0; i < 4; i++)
            {
                Vector2 axis = GetSatAxis(a, b, i);
                float d = Vector2.Dot(delta, axis);
                float gap = Math.Abs(d) - a.ProjectedRadius(axis) - b.ProjectedRadius(axis);
                if (gap > best)
                {
                    best = gap;
                    normal = d < 0f ? -axis : axis;
                }
            }
            point = BoxBoxContact(a, b, normal);
            return best;
        }

        private static Vector2 GetSatAxis(Shape2D a, Shape2D b, int index)
        {
            switch (index)
            {
                case 0: return a.axisX;
                case 1: return a.axisY;
                case 2: return b.axisX;
                default: return b.axisY;
            }
        }

        private static Vector2 BoxCorner(Shape2D box, int index)
        {
            float sx = (index & 1) == 0 ? -1f : 1f;
            float sy = (index & 2) == 0 ? -1f : 1f;
            return box.center + box.axisX * (sx * box.half.x) + box.axisY * (sy * box.half.y);
        }

        // Contact point of two touching boxes: the middle of the overlap of a's nearest feature and
        // b's nearest feature along the tangent, placed on b's supporting line. normal points from b to a.
        private static Vector2 BoxBoxContact(Shape2D a, Shape2D b, Vector2 normal)
        {
            Vector2 tangent = new Vector2(-normal.y, normal.x);
            float tolerance = 1e-4f * (1f + Math.Max(Math.Max(a.half.x, a.half.y), Math.Max(b.half.x, b.half.y)));
            float minA = float.PositiveInfinity;
            float maxB = float.NegativeInfinity;
            for (int i = 0; i < 4; i++)
            {
                minA = Math.Min(minA, Vector2.Dot(BoxCorner(a, i), normal));
                maxB = Math.Max(maxB, Vector2.Dot(BoxCorner(b, i), normal));
            }
            float aLo = float.PositiveInfinity, aHi = float.NegativeInfinity;
            float bLo = float.PositiveInfinity, bHi = float.NegativeInfinity;
            for (int i = 0; i < 4; i++)
            {
                Vector2 ca = BoxCorner(a, i);
                if (Vector2.Dot(ca, normal) <= minA + tolerance)
                {
                    float t = Vector2.Dot(ca, tangent);
                    aLo = Math.Min(aLo, t);
                    aHi = Math.Max(aHi, t);
                }
                Vector2 cb = BoxCorner(b, i);
                if (Vector2.Dot(cb, normal) >= maxB - tolerance)
                {
                    float t = Vector2.Dot(cb, tangent);
                    bLo = Math.Min(bLo, t);
                    bHi = Math.Max(bHi, t);
                }
            }
            float middle = (Math.Max(aLo, bLo) + Math.Min(aHi, bHi)) * 0.5f;
            return normal * maxB + tangent * middle;
        }

        // Distance along unit direction d at which a (moving) first touches b (still); a must start
        // outside b.
        public static bool Sweep(Shape2D a, Vector2 d, Shape2D b, out float distance)
        {
            if (!a.isBox && !b.isBox)
            {
                return RayCircle(a.center, d, b.center, a.radius + b.radius, out distance);
            }
            if (!a.isBox)
            {
                return RayRoundedBox(a.center, d, b, a.radius, out distance);
            }
            if (!b.isBox)
            {
                return RayRoundedBox(b.center, -d, a, b.radius, out distance);
            }
            return BoxBoxSweep(a, d, b, out distance);
        }

        private static bool RayCircle(Vector2 origin, Vector2 d, Vector2 center, float radius, out float distance)
        {
            distance = 0f;
            Vector2 m = origin - center;
            float b = Vector2.Dot(m, d);
            float c = Vector2.Dot(m, m) - radius * radius;
            if (c > 0f && b > 0f)
            {
                return false;
            }
            float discriminant = b * b - c;
            if (discriminant < 0f)
            {
                return false;
            }
            distance = Math.Max(0f, -b - MathF.Sqrt(discriminant));
            return true;
        }

        // Entry distance of a ray (local box frame) into the axis-aligned rectangle |x|<=hx, |y|<=hy.
        private static bool RaySlab(Vector2 origin, Vector2 d, float hx, float hy, out float distance)
        {
            distance = 0f;
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            if (!ClipSlab(origin.x, d.x, hx, 1e-12f, ref enter, ref exit) || !ClipSlab(origin.y, d.y, hy, 1e-12f, ref enter, ref exit))
            {
                return false;
            }
            return EntryDistance(enter, exit, out distance);
        }

        // Narrows [enter, exit] to the times at which p + v * t lies within [-reach, reach]; false once that is empty
        // (a v under eps counts as parallel: always inside or never).
        private static bool ClipSlab(float p, float v, float reach, float eps, ref float enter, ref float exit)
        {
            if (Math.Abs(v) < eps)
            {
                return !(Math.Abs(p) > reach);
            }
            float t0 = (-reach - p) / v;
            float t1 = (reach - p) / v;
            if (t0 > t1)
            {
                (t0, t1) = (t1, t0);
            }
            enter = Math.Max(enter, t0);
            exit = Math.Min(exit, t1);
            return !(enter > exit);
        }

        // A sweep ahead of the start hits at its entry (0 when it starts inside).
        private static bool EntryDistance(float enter, float exit, out float distance)
        {
            distance = 0f;
            if (exit < 0f)
            {
                return false;
            }
            distance = Math.Max(0f, enter);
            return true;
        }

        // Ray against the box grown by radius (a rounded box = two rectangles and four corner circles).
        private static bool RayRoundedBox(Vector2 origin, Vector2 d, Shape2D box, float radius, out float distance)
        {
            Vector2 rel = origin - box.center;
            Vector2 lo = new Vector2(Vector2.Dot(rel, box.axisX), Vector2.Dot(rel, box.axisY));
            Vector2 ld = new Vector2(Vector2.Dot(d, box.axisX), Vector2.Dot(d, box.axisY));
            distance = float.PositiveInfinity;
            if (RaySlab(lo, ld, box.half.x + radius, box.half.y, out float t))
            {
                distance = Math.Min(distance, t);
            }
            if (radius > 0f)
            {
                if (RaySlab(lo, ld, box.half.x, box.half.y + radius, out t))
                {
                    distance = Math.Min(distance, t);
                }
                for (int i = 0; i < 4; i++)
                {
                    Vector2 corner = new Vector2((i & 1) == 0 ? -box.half.x : box.half.x, (i & 2) == 0 ? -box.half.y : box.half.y);
                    if (RayCircle(lo, ld, corner, radius, out t))
                    {
                        distance = Math.Min(distance, t);
                    }
                }
            }
            return !float.IsPositiveInfinity(distance);
        }

        // Separating-axis sweep over the four box axes.
        private static bool BoxBoxSweep(Shape2D a, Vector2 d, Shape2D b, out float distance)
        {
            distance = 0f;
            float first = float.NegativeInfinity;
            float last = float.PositiveInfinity;
            Vector2 delta = a.center - b.center;
            for (int i = 0; i < 4; i++)
            {
                Vector2 axis = GetSatAxis(a, b, i);
                if (!ClipSlab(Vector2.Dot(delta, axis), Vector2.Dot(d, axis), a.ProjectedRadius(axis) + b.ProjectedRadius(axis), 1e-9f, ref first, ref last))
                {
                    return false;
                }
            }
            return EntryDistance(first, last, out distance);
        }
    }
}
