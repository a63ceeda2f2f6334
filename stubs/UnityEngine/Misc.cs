/*
 * Stand-in for the Unity engine: time, input, the console, the camera, and the plain state of
 * audio, particles and renderers that the scripts read back.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine;

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime => 1f / 60f;
}

public enum KeyCode
{
    None, A, D, E, Q, R, S, W, Space, Return, LeftShift, Mouse0, Mouse1,
    JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3,
    JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7
}

// The state is set by the host through Host; Down and Up hold for the one frame after a change.
public static class Input
{
    internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), last = new HashSet<KeyCode>();
    static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
    internal static Dictionary<string, float> axes = new Dictionary<string, float>();
    public static Vector3 mousePosition { get; internal set; }

    internal static void NextFrame()
    {
        down = new HashSet<KeyCode>(held);
        down.ExceptWith(last);
        up = new HashSet<KeyCode>(last);
        up.ExceptWith(held);
        last = new HashSet<KeyCode>(held);
    }

    static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name.Replace(" ", ""), true);
    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static bool GetKeyUp(KeyCode key) => up.Contains(key);
    public static bool GetKeyDown(string name) => GetKeyDown(Key(name));
    public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
    public static float GetAxis(string name) => axes.TryGetValue(name, out float v) ? v : 0;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.Error.WriteLine(message);
}

public static class Application
{
    public static event UnityAction onBeforeRender;
    internal static void BeforeRender() => onBeforeRender?.Invoke();
}

// Screen units are world units here: ScreenToWorldPoint hands the point back as it is.
public class Camera : Behaviour
{
    public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();
    public Vector3 ScreenToWorldPoint(Vector3 position) => position;
}

public class AudioClip : Object
{
    public float length { get; private set; }

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
    {
        return new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }
}

public class AudioSource : Behaviour
{
    public AudioClip clip;
    public float pitch = 1;
    public float time;
    // Stand-in only: the clip last started, what a listener heard.
    public AudioClip lastPlayed;

    public void PlayOneShot(AudioClip clip) => lastPlayed = clip;
    public void Play() => lastPlayed = clip;
}

// Plays for duration seconds at playbackSpeed, then stops and sends OnParticleSystemStopped.
public class ParticleSystem : Component
{
    public float duration = 1;
    public float playbackSpeed = 1;
    public float time;
    public bool isPlaying;

    public void Play(bool withChildren = true)
    {
        isPlaying = true;
        time = 0;
    }

    internal void Tick()
    {
        if (!isPlaying)
            return;
        time = Math.Max(0, time + Time.deltaTime * playbackSpeed);
        if (time >= duration)
        {
            isPlaying = false;
            Host.SendToObject(gameObject, "OnParticleSystemStopped", null);
        }
    }
}

public class Renderer : Component
{
    public bool enabled = true;
}

public class SpriteRenderer : Renderer
{
    public Color color = Color.white;
}

public class LineRenderer : Renderer
{
    public Vector3[] positions = new Vector3[2];
    public void SetPosition(int index, Vector3 position) => positions[index] = position;
}

public class CanvasGroup : Behaviour
{
    public float alpha = 1;
}
