/*
 * Stand-in for the Unity engine: plain 2D physics over axis-aligned boxes. Each step moves the
 * bodies under gravity and their forces, pushes a moving body out of the solid boxes it enters and
 * stops it along that axis, then sends the trigger and collision enter and exit messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum ForceMode2D { Force, Impulse }
/// <summary>
/// Only these two values exist here, while Unity also has flags that freeze the X and Y positions.
/// </summary>
public enum RigidbodyConstraints2D { None = 0, FreezeRotation = 4 }

public class Rigidbody2D : Component
{
    public Vector2 velocity;
    public float angularVelocity;
    public float gravityScale = 1;
    public float mass = 1;
    public float angularDrag = 0.05f;
    public RigidbodyConstraints2D constraints;
    public bool simulated = true;
    public bool isKinematic;
    Vector2 force;
    float torque;

    public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
    {
        if (isKinematic)
            return;
        if (mode == ForceMode2D.Impulse)
            velocity += f / mass;
        else
            force += f;
    }

    public void AddTorque(float t)
    {
        if (!isKinematic)
            torque += t;
    }

    internal void Accelerate(float dt)
    {
        velocity += (Physics2D.gravity * gravityScale + force / mass) * dt;
        angularVelocity += torque / mass * dt * Mathf.Rad2Deg;
        angularVelocity *= 1 / (1 + dt * angularDrag);
        if (constraints == RigidbodyConstraints2D.FreezeRotation)
            angularVelocity = 0;
        force = Vector2.zero;
        torque = 0;
    }
}

public class Collider2D : Behaviour
{
    public bool isTrigger;
    internal HashSet<Collider2D> ignored = new HashSet<Collider2D>();
    internal virtual Vector2 half => Vector2.zero;
    internal Rigidbody2D body => GetComponentInParent<Rigidbody2D>();
    internal Vector2 center => transform.position;

    internal bool Overlaps(Collider2D o, float margin) => Overlaps(o.center, o.half, margin);

    internal bool Overlaps(Vector2 otherCenter, Vector2 otherHalf, float margin)
    {
        Vector2 d = center - otherCenter, h = half + otherHalf;
        return Math.Abs(d.x) < h.x + margin && Math.Abs(d.y) < h.y + margin;
    }
}

public class BoxCollider2D : Collider2D
{
    public Vector2 size = new Vector2(1, 1);
    /// <summary>
    /// The box is centred on the transform position and ignores the transform's scale and rotation,
    /// while Unity's box follows both.
    /// </summary>
    internal override Vector2 half => size / 2;
}

public class Collision2D
{
    public GameObject gameObject;
}

public struct RaycastHit2D
{
    public Collider2D collider;
}

public static class Physics2D
{
    public static Vector2 gravity = new Vector2(0, -9.81f);
    internal static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
    const float contactMargin = 0.01f;

    /// <summary>
    /// The ignore argument is not read, so the pair is always ignored, while in Unity passing false
    /// turns collisions between the two back on.
    /// </summary>
    public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
    {
        a.ignored.Add(b);
        b.ignored.Add(a);
    }

    static List<Collider2D> Active() => Host.components.OfType<Collider2D>()
        .Where(c => c.enabled && !c.destroyed && (c.body == null || c.body.simulated)).ToList();

    public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => Active().Where(c =>
    {
        Vector2 d = point - c.center;
        float x = Math.Max(Math.Abs(d.x) - c.half.x, 0), y = Math.Max(Math.Abs(d.y) - c.half.y, 0);
        return x * x + y * y <= radius * radius;
    }).ToArray();

    // The boxes met along the ray, nearest first, found by samples 0.02 apart.
    public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
    {
        List<Collider2D> active = Active(), hits = new List<Collider2D>();
        for (float d = 0; d <= distance; d += 0.02f)
            foreach (Collider2D c in active)
                if (!hits.Contains(c) && c.Overlaps(origin + direction.normalized * d, Vector2.zero, 0))
                    hits.Add(c);
        // Each hit carries only its collider, while Unity's hits also give the point, normal and
        // distance.
        return hits.Select(c => new RaycastHit2D { collider = c }).ToArray();
    }

    // Fast bodies move in small steps, so that a bullet does not pass through a player.
    internal static void Simulate(float dt)
    {
        List<Rigidbody2D> bodies = Host.components.OfType<Rigidbody2D>().Where(b => b.simulated && !b.isKinematic && !b.destroyed).ToList();
        foreach (Rigidbody2D b in bodies)
            b.Accelerate(dt);
        float fastest = bodies.Count == 0 ? 0 : bodies.Max(b => b.velocity.magnitude);
        int steps = Math.Max(1, (int)Math.Ceiling(fastest * dt / 0.2f));
        for (int i = 0; i < steps; i++)
        {
            List<Collider2D> active = Active();
            foreach (Rigidbody2D b in bodies)
            {
                if (b.destroyed || !b.simulated || b.isKinematic)
                    continue;
                b.transform.position += (Vector3)(b.velocity * (dt / steps));
                if (b.angularVelocity != 0)
                    b.transform.Rotate(new Vector3(0, 0, b.angularVelocity * dt / steps));
                foreach (Collider2D own in active.Where(c => !c.isTrigger && c.body == b))
                    foreach (Collider2D other in active)
                        if (!other.isTrigger && other.body != b && !own.ignored.Contains(other) && own.Overlaps(other, 0))
                            PushOut(b, own, other);
            }
            SendContacts(active);
        }
    }

    static void PushOut(Rigidbody2D b, Collider2D own, Collider2D other)
    {
        Vector2 d = own.center - other.center, h = own.half + other.half;
        float px = h.x - Math.Abs(d.x), py = h.y - Math.Abs(d.y);
        if (px < py)
        {
            b.transform.position += new Vector3(Math.Sign(d.x) * px, 0);
            if (b.velocity.x * d.x < 0)
                b.velocity.x = 0;
        }
        else
        {
            b.transform.position += new Vector3(0, Math.Sign(d.y) * py);
            if (b.velocity.y * d.y < 0)
                b.velocity.y = 0;
            // A body resting on a box stops turning and slows by Unity's default friction, 0.4.
            if (d.y > 0)
            {
                b.angularVelocity = 0;
                b.velocity.x = Math.Sign(b.velocity.x) * Math.Max(0, Math.Abs(b.velocity.x) - 0.4f * -gravity.y * Time.deltaTime);
            }
        }
    }

    static void SendContacts(List<Collider2D> active)
    {
        HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
        for (int i = 0; i < active.Count; i++)
            for (int j = i + 1; j < active.Count; j++)
            {
                Collider2D a = active[i], b = active[j];
                Rigidbody2D ra = a.body, rb = b.body;
                if ((ra != null || rb != null) && ra != rb && !a.ignored.Contains(b) && a.Overlaps(b, contactMargin))
                    now.Add((a, b));
            }
        foreach ((Collider2D a, Collider2D b) in now)
            if (!contacts.Contains((a, b)) && a.enabled && b.enabled)
                Message(a, b, "Enter");
        foreach ((Collider2D a, Collider2D b) in contacts)
            if (!now.Contains((a, b)))
                Message(a, b, "Exit");
        contacts = now;
    }

    static void Message(Collider2D a, Collider2D b, string phase)
    {
        bool trigger = a.isTrigger || b.isTrigger;
        // The Collision2D built here carries only the other gameObject, while Unity's also gives
        // the collider, the contacts and the relative velocity.
        foreach ((Collider2D self, Collider2D other) in new[] { (a, b), (b, a) })
            if (!self.destroyed)
                Host.SendToObject(self.gameObject, trigger ? "OnTrigger" + phase + "2D" : "OnCollision" + phase + "2D",
                    trigger ? (object)other : new Collision2D { gameObject = other.gameObject });
    }
}
