// Stand-in for Unity's 2D physics (Physics2D queries, RaycastHit2D, the simulation step with trigger messages); written for this project, not Unity's code.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Unity's RaycastHit2D converts implicitly to bool, giving true when collider is set, so "if
    /// (hit)" works there. This stub has no such conversion, so callers must check hit.collider
    /// instead.
    /// </summary>
    public struct RaycastHit2D
    {
        private Vector2 m_Point;
        private Vector2 m_Normal;
        private float m_Distance;
        private Collider2D m_Collider;

        public Vector2 point { get { return m_Point; } set { m_Point = value; } }
        public Vector2 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Collider2D collider { get { return m_Collider; } internal set { m_Collider = value; } }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        private static readonly List<Collider2D> s_Colliders = new List<Collider2D>();
        private static readonly List<Rigidbody2D> s_Bodies = new List<Rigidbody2D>();
        private static readonly List<RaycastHit2D> s_Hits = new List<RaycastHit2D>();
        private static List<TriggerPair> s_Pairs = new List<TriggerPair>();
        private static HashSet<TriggerPair> s_PairSet = new HashSet<TriggerPair>();
        private static List<TriggerPair> s_NextPairs = new List<TriggerPair>();
        private static HashSet<TriggerPair> s_NextPairSet = new HashSet<TriggerPair>();
        private static readonly Dictionary<GameObject, Rigidbody2D> s_BodyObjects = new Dictionary<GameObject, Rigidbody2D>(ReferenceComparer.Instance);
        private static readonly List<LiveCollider> s_Live = new List<LiveCollider>();

        private static bool s_AutoSimulation = true;

        public static bool autoSimulation { get { return s_AutoSimulation; } set { s_AutoSimulation = value; } }

        // ---- queries ----

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            Shape2D circle = Shape2D.Circle(point, radius);
            foreach (Collider2D c in s_Colliders)
            {
                if (IsQueryable(c, layerMask) && Geometry2D.Overlaps(circle, c.GetWorldShape()))
                {
                    return c;
                }
            }
            return null;
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            return Overlap(Shape2D.Circle(point, radius), results, layerMask);
        }

        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            return Overlap(Shape2D.Circle(point, 0f), results, layerMask);
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(Shape2D.Circle(origin, 0f), direction, results, distance, layerMask);
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(Shape2D.Circle(origin, radius), direction, results, distance, layerMask);
        }

        public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 half = new Vector2(Math.Abs(size.x) * 0.5f, Math.Abs(size.y) * 0.5f);
            return Cast(Shape2D.Box(origin, half, angle), direction, results, distance, layerMask);
        }

        private static int Overlap(Shape2D shape, Collider2D[] results, int layerMask)
        {
            int count = 0;
            for (int i = 0; i < s_Colliders.Count && results != null && count < results.Length; i++)
            {
                Collider2D c = s_Colliders[i];
                if (IsQueryable(c, layerMask) && Geometry2D.Overlaps(shape, c.GetWorldShape()))
                {
                    results[count++] = c;
                }
            }
            return count;
        }

        // Sweeps caster along direction; hits sorted nearest first (ties keep registration order).
        private static int Cast(Shape2D caster, Vector2 direction, RaycastHit2D[] results, float maxDistance, int layerMask)
        {
            if (results == null || results.Length == 0)
            {
                return 0;
            }
            float length = direction.magnitude;
            Vector2 d = length > 1e-12f ? direction / length : Vector2.zero;
            if (!(maxDistance >= 0f))
            {
                maxDistance = 0f;
            }
            s_Hits.Clear();
            foreach (Collider2D c in s_Colliders)
            {
                if (!IsQueryable(c, layerMask) || !CastAgainst(caster, d, maxDistance, c.GetWorldShape(), out RaycastHit2D hit))
                {
                    continue;
                }
                hit.collider = c;
                int index = s_Hits.Count;
                while (index > 0 && s_Hits[index - 1].distance > hit.distance)
                {
                    index--;
                }
                s_Hits.Insert(index, hit);
            }
            int count = Math.Min(s_Hits.Count, results.Length);
            for (int i = 0; i < count; i++)
            {
                results[i] = s_Hits[i];
            }
            s_Hits.Clear();
            return count;
        }

        private static bool CastAgainst(Shape2D caster, Vector2 d, float maxDistance, Shape2D shape, out RaycastHit2D hit)
        {
            hit = new RaycastHit2D();
            float gap = Geometry2D.Separation(caster, shape, out Vector2 normal, out Vector2 point);
            float distance = 0f;
            if (gap < -Geometry2D.k_ContactTolerance)
            {
                // Starts inside: distance 0, normal against the direction, point at the origin.
                normal = -d;
                point = caster.center;
            }
            else if (gap <= Geometry2D.k_ContactTolerance)
            {
                // Starts touching: a hit only when moving into the surface.
                if (Vector2.Dot(d, normal) >= 0f)
                {
                    return false;
                }
            }
            else
            {
                if (d.x == 0f && d.y == 0f)
                {
                    return false;
                }
                if (!Geometry2D.Sweep(caster, d, shape, out distance) || distance > maxDistance)
                {
                    return false;
                }
                Geometry2D.Separation(caster.Moved(d * distance), shape, out normal, out point);
            }
            hit.distance = distance;
            hit.normal = normal;
            hit.point = point;
            return true;
        }

        /// <summary>
        /// Trigger colliders are always hit by queries, which matches Unity's default of
        /// Physics2D.queriesHitTriggers being true. This stub has no such setting, so there is no
        /// way to make queries skip triggers.
        /// </summary>
        private static bool IsQueryable(Collider2D c, int layerMask)
        {
            return Internal_IsLive(c) && (layerMask & (1 << c.gameObject.layer)) != 0;
        }

        // ---- simulation ----

        public static bool Simulate(float step)
        {
            if (!(step > 0f))
            {
                return false;
            }
            s_Colliders.RemoveAll(c => c == null);
            s_Bodies.RemoveAll(b => b == null);
            Rigidbody2D[] bodies = s_Bodies.ToArray();
            foreach (Rigidbody2D body in bodies)
            {
                if (body == null)
                {
                    continue;
                }
                GameObject go = body.gameObject;
                if (go == null || !go.activeInHierarchy)
                {
                    body.Internal_DropPendingMove();
                    continue;
                }
                // The step is checked above but never passed to Internal_Step. Unity's Simulate,
                // by contrast, advances the world by exactly the given time.
                body.Internal_Step();
            }
            UpdateTriggers();
            return true;
        }

        private static void UpdateTriggers()
        {
            s_BodyObjects.Clear();
            foreach (Rigidbody2D body in s_Bodies)
            {
                if (body != null && body.gameObject != null && body.gameObject.activeInHierarchy)
                {
                    s_BodyObjects[body.gameObject] = body;
                }
            }
            s_Live.Clear();
            s_NextPairs.Clear();
            s_NextPairSet.Clear();
            if (s_BodyObjects.Count > 0)
            {
                foreach (Collider2D c in s_Colliders)
                {
                    if (Internal_IsLive(c))
                    {
                        s_Live.Add(new LiveCollider(c, c.GetWorldShape(), FindBody(c.transform)));
                    }
                }
                // Pairs need a trigger on one side and a body on at least one side (not the same body).
                for (int i = 0; i < s_Live.Count; i++)
                {
                    LiveCollider a = s_Live[i];
                    if (a.body == null)
                    {
                        continue;
                    }
                    for (int j = 0; j < s_Live.Count; j++)
                    {
                        LiveCollider b = s_Live[j];
                        if (i == j || (b.body != null && j < i) || ReferenceEquals(a.body, b.body) || !(a.collider.isTrigger || b.collider.isTrigger))
                        {
                            continue;
                        }
                        if (Geometry2D.Overlaps(a.shape, b.shape))
                        {
                            TriggerPair pair = new TriggerPair(a.collider, b.collider, a.body, b.body);
                            if (s_NextPairSet.Add(pair))
                            {
                                s_NextPairs.Add(pair);
                            }
                        }
                    }
                }
                s_Live.Clear();
            }
            List<TriggerPair> exits = new List<TriggerPair>();
            List<TriggerPair> enters = new List<TriggerPair>();
            foreach (TriggerPair pair in s_Pairs)
            {
                if (!s_NextPairSet.Contains(pair))
                {
                    exits.Add(pair);
                }
            }
            foreach (TriggerPair pair in s_NextPairs)
            {
                if (!s_PairSet.Contains(pair))
                {
                    enters.Add(pair);
                }
            }
            (s_Pairs, s_NextPairs) = (s_NextPairs, s_Pairs);
            (s_PairSet, s_NextPairSet) = (s_NextPairSet, s_PairSet);
            // Only Exit and Enter messages are sent here, and only for pairs that involve a
            // trigger. Unity also sends OnTriggerStay2D on each step while a pair still overlaps,
            // and sends OnCollision*2D messages for contacts between non-trigger colliders;
            // neither kind is sent by this stub.
            foreach (TriggerPair pair in exits)
            {
                SendPair("OnTriggerExit2D", pair);
            }
            foreach (TriggerPair pair in enters)
            {
                SendPair("OnTriggerEnter2D", pair);
            }
        }

        // The trigger side hears first, then the other side.
        private static void SendPair(string message, TriggerPair pair)
        {
            if (pair.a.isTrigger || !pair.b.isTrigger)
            {
                SendTrigger(message, pair.a, pair.bodyA, pair.b);
                SendTrigger(message, pair.b, pair.bodyB, pair.a);
            }
            else
            {
                SendTrigger(message, pair.b, pair.bodyB, pair.a);
                SendTrigger(message, pair.a, pair.bodyA, pair.b);
            }
        }

        // To the collider's object and, if elsewhere, to its body's object; skipped for destroyed objects.
        private static void SendTrigger(string message, Collider2D target, Rigidbody2D body, Collider2D other)
        {
            GameObject go = (object)target != null ? target.gameObject : null;
            if (go != null)
            {
                go.SendMessage(message, other);
            }
            GameObject bodyObject = body != null ? body.gameObject : null;
            if (bodyObject != null && !ReferenceEquals(bodyObject, go))
            {
                bodyObject.SendMessage(message, other);
            }
        }

        private static Rigidbody2D FindBody(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                if (s_BodyObjects.TryGetValue(t.gameObject, out Rigidbody2D body))
                {
                    return body;
                }
            }
            return null;
        }

        // ---- stand-in hooks ----

        // Called by the engine loop after each FixedUpdate pass.
        public static void Internal_OnFixedStep(float dt)
        {
            if (s_AutoSimulation)
            {
                Simulate(dt);
            }
        }

        // Drops every registered collider, body and trigger pair and restores the defaults.
        public static void Internal_Reset()
        {
            s_Colliders.Clear();
            s_Bodies.Clear();
            s_Hits.Clear();
            s_Pairs.Clear();
            s_PairSet.Clear();
            s_NextPairs.Clear();
            s_NextPairSet.Clear();
            s_BodyObjects.Clear();
            s_Live.Clear();
            s_AutoSimulation = true;
        }

        internal static void Internal_Register(Collider2D collider)
        {
            s_Colliders.Add(collider);
        }

        internal static void Internal_Register(Rigidbody2D body)
        {
            s_Bodies.Add(body);
        }

        // Not destroyed, enabled, and on an active object.
        internal static bool Internal_IsLive(Collider2D c)
        {
            if (c == null || !c.enabled)
            {
                return false;
            }
            GameObject go = c.gameObject;
            return go != null && go.activeInHierarchy;
        }

        private readonly struct LiveCollider
        {
            public readonly Collider2D collider;
            public readonly Shape2D shape;
            public readonly Rigidbody2D body;

            public LiveCollider(Collider2D collider, Shape2D shape, Rigidbody2D body)
            {
                this.collider = collider;
                this.shape = shape;
                this.body = body;
            }
        }

        // Unordered pair of colliders (bodies ride along, not part of equality).
        private readonly struct TriggerPair : IEquatable<TriggerPair>
        {
            public readonly Collider2D a;
            public readonly Collider2D b;
            public readonly Rigidbody2D bodyA;
            public readonly Rigidbody2D bodyB;

            public TriggerPair(Collider2D a, Collider2D b, Rigidbody2D bodyA, Rigidbody2D bodyB)
            {
                this.a = a;
                this.b = b;
                this.bodyA = bodyA;
                this.bodyB = bodyB;
            }

            public bool Equals(TriggerPair other)
            {
                return (ReferenceEquals(a, other.a) && ReferenceEquals(b, other.b)) || (ReferenceEquals(a, other.b) && ReferenceEquals(b, other.a));
            }

            public override bool Equals(object obj)
            {
                return obj is TriggerPair other && Equals(other);
            }

            public override int GetHashCode()
            {
                return RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b);
            }
        }

        private sealed class ReferenceComparer : IEqualityComparer<GameObject>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public bool Equals(GameObject x, GameObject y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(GameObject obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
