/*
 * The start: does the Unity host's part. It builds the scenes, starts in the menu and plays the
 * game from commands read from standard input, one a line (see README.md), stepping frames and
 * printing what the hierarchy and inspector would show.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
            Run(line, Console.Out);
    }

    public static void Start()
    {
        Scenes.Register();
        Host.Reset(0);
    }

    public static void Run(string line, TextWriter output)
    {
        string[] words = line.Split('#')[0].Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;
        string rest = words.Length > 1 ? words[1] : "";
        string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        GameStarter menu = GameStarter.manager;
        try
        {
            switch (words[0])
            {
                case "name1": menu.SetName1(rest); break;
                case "name2": menu.SetName2(rest); break;
                case "wins": menu.SetWinRoundCount(rest); break;
                case "lives": menu.SetStartingLivesCount(rest); break;
                case "wtf": menu.ToggleWTFMode(); break;
                case "heal": menu.ToggleHealOnRewindedWounds(); break;
                case "start": menu.StartGame(); Host.Step(); break;
                case "down": Host.SetKey(Key(rest), true); break;
                case "up": Host.SetKey(Key(rest), false); break;
                case "tap":
                    Host.SetKey(Key(rest), true);
                    Host.Step();
                    Host.SetKey(Key(rest), false);
                    break;
                case "mouse": Host.SetMousePosition(new Vector3(Number(args[0]), Number(args[1]))); break;
                case "axis": Host.SetAxis(args[0], Number(args[1])); break;
                case "wait":
                    for (int i = (int)Math.Round(Number(rest) * 60); i > 0; i--)
                        Host.Step();
                    break;
                case "state": State(rest, output); break;
                default: throw new FormatException();
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
        {
            output.WriteLine("can't read: " + line);
        }
    }

    static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    public static string Path(GameObject go) => go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;

    static void State(string filter, TextWriter output)
    {
        output.WriteLine($"-- t={Time.time:0.00}s");
        foreach (GameObject go in Host.sceneObjects.ToArray())
        {
            string path = Path(go);
            if (!path.Contains(filter))
                continue;
            Transform t = go.transform;
            output.WriteLine($"{path} {t.position} rotation={t.rotation} scale={t.localScale}");
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is Transform)
                    continue;
                string values = string.Join(" ", c.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance)
                    .Select(m => Value(c, m)).Where(v => v != null));
                if (values != "")
                    output.WriteLine($"  {c.GetType().Name}: {values}");
            }
        }
    }

    static string Value(Component c, MemberInfo member)
    {
        object value;
        if (member.DeclaringType == typeof(Component) || member.DeclaringType == typeof(UnityEngine.Object))
            return null;
        try
        {
            value = member is FieldInfo f ? f.GetValue(c) : member is PropertyInfo p && p.GetIndexParameters().Length == 0 ? p.GetValue(c) : null;
        }
        catch (TargetInvocationException)
        {
            return null;
        }
        bool simple = value is string || value is bool || value is Enum || value is Vector2 || value is Vector3 || value is Quaternion || value is Color
            || value is int || value is float;
        return simple ? member.Name + "=" + (value is float x ? x.ToString("0.##", CultureInfo.InvariantCulture) : value) : null;
    }
}
