// Stand-in for the Unity engine: 2D colliders and line casts, audio, UI image and event system.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset = Vector2.zero;

        /// <summary>The world position of the shape's centre.</summary>
        protected Vector2 WorldCentre
        {
            get { Vector3 s = transform.lossyScale; return (Vector2)transform.position + new Vector2(offset.x * s.x, offset.y * s.y); }
        }

        /// <summary>Where along the segment (0..1) it first meets the shape, or null.</summary>
        internal virtual float? Meet(Vector2 a, Vector2 b) { return null; }

        protected Sprite OwnSprite()
        {
            SpriteRenderer r = GetComponent<SpriteRenderer>();
            return r != null ? r.sprite : null;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        /// <summary>Taken from the sprite's bounds when the collider is added, else 1 x 1.</summary>
        public Vector2 size = Vector2.one;

        internal override void OnAdded()
        {
            Sprite s = OwnSprite();
            if (s != null)
            {
                size = new Vector2(s.bounds.size.x, s.bounds.size.y);
                offset = new Vector2(s.bounds.center.x, s.bounds.center.y);
            }
        }

        internal override float? Meet(Vector2 a, Vector2 b)
        {
            Vector3 s = transform.lossyScale;
            Vector2 half = new Vector2(Math.Abs(size.x * s.x) / 2f, Math.Abs(size.y * s.y) / 2f);
            Vector2 c = WorldCentre;
            float t0 = 0f, t1 = 1f;
            Vector2 d = b - a;
            float[] p = { -d.x, d.x, -d.y, d.y };
            float[] q = { a.x - (c.x - half.x), (c.x + half.x) - a.x, a.y - (c.y - half.y), (c.y + half.y) - a.y };
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0f) { if (q[i] < 0f) return null; continue; }
                float r = q[i] / p[i];
                if (p[i] < 0f) t0 = Math.Max(t0, r); else t1 = Math.Min(t1, r);
                if (t0 > t1) return null;
            }
            return t0;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        /// <summary>Half the sprite's larger side when the collider is added, else 0.5.</summary>
        public float radius = 0.5f;

        internal override void OnAdded()
        {
            Sprite s = OwnSprite();
            if (s != null) radius = Math.Max(s.bounds.extents.x, s.bounds.extents.y);
        }

        internal override float? Meet(Vector2 a, Vector2 b)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            Vector2 c = WorldCentre, d = b - a, f = a - c;
            if (f.sqrMagnitude <= r * r) return 0f;
            float A = Vector2.Dot(d, d);
            if (A == 0f) return null;
            float B = 2f * Vector2.Dot(f, d), C = f.sqrMagnitude - r * r;
            float disc = B * B - 4f * A * C;
            if (disc < 0f) return null;
            float t = (-B - (float)Math.Sqrt(disc)) / (2f * A);
            return t >= 0f && t <= 1f ? t : (float?)null;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float fraction;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>Every enabled collider on a mask layer that the segment meets, nearest first.</summary>
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (GameObject go in World.Live().Where(o => o.activeInHierarchy && ((1 << o.layer) & layerMask) != 0))
                foreach (Collider2D c in go.GetComponents<Collider2D>().Where(c => c.enabled))
                {
                    float? t = c.Meet(start, end);
                    if (t.HasValue) hits.Add(new RaycastHit2D { collider = c, fraction = t.Value });
                }
            return hits.OrderBy(h => h.fraction).ToArray();
        }
    }

    public class AudioClip : Object
    {
        /// <summary>In seconds.</summary>
        public float length { get; internal set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        private bool playing;
        private float startedAt;

        /// <summary>True from Play until the clip's length has passed in game time, or Stop; always while looping.</summary>
        public bool isPlaying
        {
            get { return playing && clip != null && (loop || Time.time < startedAt + clip.length); }
        }

        public void Play()
        {
            playing = clip != null;
            startedAt = Time.time;
        }

        public void Stop() { playing = false; }
    }

    namespace UI
    {
        public class Image : MonoBehaviour
        {
            public Sprite sprite;
        }
    }

    namespace EventSystems
    {
        /// <summary>No UI is laid out, so the pointer is never over a UI object.</summary>
        public class EventSystem : MonoBehaviour
        {
            public static EventSystem current { get; set; }

            public GameObject currentSelectedGameObject { get; private set; }

            private void Awake() { current = this; }

            public bool IsPointerOverGameObject() { return false; }
        }
    }
}
