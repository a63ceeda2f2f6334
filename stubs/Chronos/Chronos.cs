/*
 * A small working replacement for the Chronos time-control asset, written from its callers in
 * src/: keyed clocks whose time can run backward, and timelines that record their object while
 * their time runs forward, put it back while it runs backward, and run occurrences both ways.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Chronos;

public class Clock : MonoBehaviour
{
    public float localTimeScale = 1;
    public float time { get; private set; }
    public virtual Clock parent => null;
    public float timeScale => localTimeScale * (parent ? parent.timeScale : 1);
    public float deltaTime => Time.deltaTime * timeScale;

    void Update()
    {
        time += deltaTime;
    }
}

// A clock found by its key, under the clock of parentKey when there is one.
public class GlobalClock : Clock
{
    public string key;
    public string parentKey;
    internal static Dictionary<string, GlobalClock> clocks = new Dictionary<string, GlobalClock>();

    public override Clock parent => parentKey != null && clocks.TryGetValue(parentKey, out GlobalClock c) ? c : null;

    void Awake()
    {
        clocks[key] = this;
    }
}

struct Snapshot
{
    public float time;
    public Vector3 position;
    public Quaternion rotation;
    public Vector2 velocity;
    public float angularVelocity;
}

// Snapshots in time order; a new one drops those at or after its time.
class History
{
    List<Snapshot> list = new List<Snapshot>();
    public bool empty => list.Count == 0;
    public float oldest => list[0].time;
    public void Clear() => list.Clear();

    public void Add(Snapshot s)
    {
        while (list.Count > 0 && list[list.Count - 1].time >= s.time)
            list.RemoveAt(list.Count - 1);
        list.Add(s);
    }

    public Snapshot At(float time)
    {
        int i = list.FindLastIndex(s => s.time <= time + 1e-4f);
        return list[Math.Max(i, 0)];
    }
}

class Occurrence
{
    public float time;
    public bool repeatable, done, ran;
    public Func<object> forward;
    public Action<object> backward;
    public object result;
}

public class Timeline : MonoBehaviour
{
    public string globalClockKey;
    public float time { get; private set; }
    internal float appliedScale = 1;
    History history = new History();
    List<Occurrence> occurrences = new List<Occurrence>();
    RigidbodyTimeline2D body;
    ParticleTimeline particles;

    public Clock clock => GlobalClock.clocks[globalClockKey];
    public float timeScale => clock.timeScale;
    public float deltaTime => Time.deltaTime * timeScale;

    public RigidbodyTimeline2D rigidbody2D => body;
    public ParticleTimeline particleSystem => particles;

    void Awake()
    {
        if (GetComponent<Rigidbody2D>() is Rigidbody2D rb)
            body = new RigidbodyTimeline2D(this, rb);
        if (GetComponent<ParticleSystem>() is ParticleSystem ps)
            particles = new ParticleTimeline(ps);
    }

    void Update()
    {
        float scale = timeScale, dt = Time.deltaTime * scale;
        if (dt > 0)
        {
            rigidbody2D?.Resume(scale, history.empty ? default : history.At(time));
            time += dt;
            foreach (Occurrence o in occurrences.ToArray())
                if (!o.done && o.time <= time)
                    Run(o);
            history.Add(Take());
        }
        else
        {
            rigidbody2D?.Hold(scale);
            if (dt < 0 && !history.empty)
            {
                float to = Math.Max(time + dt, history.oldest);
                foreach (Occurrence o in occurrences.ToArray().Reverse())
                    if (o.done && o.time > to)
                    {
                        o.backward?.Invoke(o.result);
                        o.done = false;
                        if (!o.repeatable)
                            occurrences.Remove(o);
                    }
                time = to;
                Snapshot s = history.At(time);
                transform.position = s.position;
                transform.rotation = s.rotation;
            }
        }
        if (particles != null)
            particles.system.playbackSpeed = scale * particles.playbackSpeed;
    }

    Snapshot Take() => new Snapshot
    {
        time = time,
        position = transform.position,
        rotation = transform.rotation,
        velocity = rigidbody2D?.velocity ?? Vector2.zero,
        angularVelocity = body == null || appliedScale <= 0 ? 0 : body.body.angularVelocity / appliedScale
    };

    static void Run(Occurrence o)
    {
        o.done = o.ran = true;
        o.result = o.forward();
    }

    void Add(Occurrence o)
    {
        int i = occurrences.FindLastIndex(x => x.time <= o.time);
        occurrences.Insert(i + 1, o);
    }

    // Runs forward now and records it at this time; backward runs, given what forward returned,
    // when the time passes back over it.
    public void Do<T>(bool repeatable, Func<T> forward, Action<T> backward)
    {
        Occurrence o = new Occurrence { time = time, repeatable = repeatable, forward = () => forward(), backward = r => backward((T)r) };
        Run(o);
        Add(o);
    }

    public void Do(bool repeatable, Action forward, Action backward)
    {
        Do<object>(repeatable, () => { forward(); return null; }, r => backward());
    }

    public void Plan(float delay, Action forward) => Plan(delay, false, forward, null);

    public void Plan(float delay, bool repeatable, Action forward, Action backward)
    {
        Add(new Occurrence { time = time + delay, repeatable = repeatable, forward = () => { forward(); return null; }, backward = backward == null ? null : r => backward() });
    }

    // Forgets the history: no later rewind goes back past this moment. A held body keeps the state
    // recorded for this time, not the one it was held with.
    public void Reset()
    {
        Snapshot now = appliedScale > 0 || history.empty ? Take() : history.At(time);
        history.Clear();
        occurrences.RemoveAll(o => o.ran);
        history.Add(now);
    }

    public void ReleaseFromAll() { }

    public IEnumerator WaitForSeconds(float seconds)
    {
        float end = time + seconds;
        while (time < end)
            yield return null;
    }
}

// The body through time: velocity reads and writes as if the clock ran at 1; while the clock
// stands or runs backward the body is held kinematic and writes are ignored.
public class RigidbodyTimeline2D
{
    Timeline timeline;
    internal Rigidbody2D body;
    float gravityScale;
    Vector2 heldVelocity;

    internal RigidbodyTimeline2D(Timeline timeline, Rigidbody2D body)
    {
        this.timeline = timeline;
        this.body = body;
        gravityScale = body.gravityScale;
    }

    float scale => timeline.appliedScale;

    public Vector2 velocity
    {
        get => scale > 0 ? body.velocity / scale : heldVelocity;
        set
        {
            if (scale > 0)
                body.velocity = value * scale;
        }
    }

    public float angularDrag { get => body.angularDrag; set => body.angularDrag = value; }

    public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
    {
        if (scale > 0)
            body.AddForce(force * scale, mode);
    }

    public void AddTorque(float torque)
    {
        if (scale > 0)
            body.AddTorque(torque * scale);
    }

    internal void Resume(float newScale, Snapshot recorded)
    {
        if (scale <= 0)
        {
            body.isKinematic = false;
            body.velocity = recorded.velocity * newScale;
            body.angularVelocity = recorded.angularVelocity * newScale;
        }
        else
        {
            body.velocity *= newScale / scale;
            body.angularVelocity *= newScale / scale;
        }
        body.gravityScale = gravityScale * newScale * newScale;
        timeline.appliedScale = newScale;
    }

    internal void Hold(float newScale)
    {
        if (scale > 0)
            heldVelocity = velocity;
        body.isKinematic = true;
        body.velocity = Vector2.zero;
        body.angularVelocity = 0;
        timeline.appliedScale = newScale;
    }
}

// The object's effect, played on the timeline's time.
public class ParticleTimeline
{
    internal ParticleSystem system;
    public float playbackSpeed = 1;
    internal ParticleTimeline(ParticleSystem system) { this.system = system; }
    public void Play(bool withChildren = true) => system.Play(withChildren);
}

// Records and replays its own transform on the time of the nearest parent's Timeline.
public class TimelineChild : MonoBehaviour
{
    public Timeline parent { get; private set; }
    History history = new History();

    void Awake()
    {
        parent = transform.parent.GetComponentInParent<Timeline>();
    }

    void Update()
    {
        if (parent.timeScale > 0)
            history.Add(new Snapshot { time = parent.time, position = transform.localPosition, rotation = transform.localRotation });
        else if (parent.timeScale < 0 && !history.empty)
        {
            Snapshot s = history.At(parent.time);
            transform.localPosition = s.position;
            transform.localRotation = s.rotation;
        }
    }

    public void Reset() => history.Clear();
}
