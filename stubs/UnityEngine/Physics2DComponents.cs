// Stand-in for Unity's 2D physics components (Collider2D, BoxCollider2D, CircleCollider2D, Rigidbody2D); written for this project, not Unity's code.
using System;

namespace UnityEngine
{
    // Serialized settings are public fields so bundle loading and Instantiate find them by their Unity names.
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Collider2D()
        {
            Physics2D.Internal_Register(this);
        }

        // World-space axis-aligned bounds of the shape (z size 0, z center = transform z).
        public Bounds bounds
        {
            get
            {
                Shape2D shape = GetWorldShape();
                Vector2 extents = shape.GetExtents();
                return new Bounds(new Vector3(shape.center.x, shape.center.y, transform.position.z), new Vector3(extents.x * 2f, extents.y * 2f, 0f));
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            if (!Physics2D.Internal_IsLive(this))
            {
                return false;
            }
            return Geometry2D.Overlaps(Shape2D.Circle(point, 0f), GetWorldShape());
        }

        // Offset rotated by the z angle and scaled by lossyScale, around transform.position.
        internal Vector2 GetWorldCenter(out float angle, out Vector2 scale)
        {
            Transform t = transform;
            angle = t.rotation.eulerAngles.z;
            Vector3 lossy = t.lossyScale;
            scale = new Vector2(lossy.x, lossy.y);
            Vector2 local = new Vector2(offset.x * scale.x, offset.y * scale.y);
            return (Vector2)t.position + Geometry2D.Rotate(local, angle);
        }

        internal virtual Shape2D GetWorldShape()
        {
            return Shape2D.Circle(GetWorldCenter(out _, out _), 0f);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal override Shape2D GetWorldShape()
        {
            Vector2 center = GetWorldCenter(out float angle, out Vector2 scale);
            Vector2 half = new Vector2(Math.Abs(size.x * scale.x) * 0.5f, Math.Abs(size.y * scale.y) * 0.5f);
            return Shape2D.Box(center, half, angle);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Shape2D GetWorldShape()
        {
            Vector2 center = GetWorldCenter(out _, out Vector2 scale);
            return Shape2D.Circle(center, Math.Abs(radius) * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y)));
        }
    }

    // Moves only through MovePosition; it has no collision response of its own and no gravity (the game does its
    // own collision handling through casts).
    public class Rigidbody2D : Component
    {
        private Vector2 m_PendingPosition;
        private bool m_HasPendingPosition;

        public Rigidbody2D()
        {
            Physics2D.Internal_Register(this);
        }

        // Takes effect at the next simulation step.
        public void MovePosition(Vector2 position)
        {
            m_PendingPosition = position;
            m_HasPendingPosition = true;
        }

        internal void Internal_DropPendingMove()
        {
            m_HasPendingPosition = false;
        }

        internal void Internal_Step()
        {
            if (m_HasPendingPosition)
            {
                m_HasPendingPosition = false;
                Transform t = transform;
                t.position = new Vector3(m_PendingPosition.x, m_PendingPosition.y, t.position.z);
            }
        }
    }
}
