// Stands in for the player's hands and eyes on the Unity player: runs frames in real time and executes the
// start's commands (click, type, tap, key escape, wait, show, quit); `show` prints what is on screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Commands
{
    public const float FrameTime = 1f / 30f;
    public static bool Quit;
    static readonly Stopwatch Clock = Stopwatch.StartNew();
    static double lastFrame;

    /// <summary>Runs one frame, first sleeping so that frames come at about 30 per second of real time.</summary>
    public static void Step()
    {
        double wait = lastFrame + FrameTime - Clock.Elapsed.TotalSeconds;
        if (wait > 0)
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
        double now = Clock.Elapsed.TotalSeconds;
        // The step handed to Engine.Frame is capped at 0.1 s, and the first frame gets exactly
        // 1/30 s. Unity's default Time.maximumDeltaTime is a third of a second, so a long stall
        // here, such as a slow command, advances a frame by less than it would in Unity.
        float dt = lastFrame == 0 ? FrameTime : (float)Math.Min(now - lastFrame, 0.1);
        lastFrame = now;
        Engine.Frame(dt);
    }

    /// <summary>Runs one command line; returns what it prints (the screen for `show`, an error line otherwise).</summary>
    public static string Run(string line)
    {
        string[] w = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#"))
            return "";
        try
        {
            switch (w[0])
            {
                case "click":
                    return Click(w[1], w.Length > 2 ? w[2] : null);
                case "type":
                    GameObject go = Find(w[1]);
                    InputField input = go == null ? null : go.GetComponent<InputField>();
                    if (input == null)
                        return "no input field " + w[1] + "\n";
                    // The whole text is set at once, not typed key by key as a player on a device
                    // would enter it.
                    input.text = w.Length > 2 ? w[2] : "";
                    return "";
                case "tap":
                    Vector3 p = GameManager.Instance.mainCam.WorldToScreenPoint(new Vector3(Num(w[1]), 0, Num(w[2].Split(' ')[0])));
                    Input.SetMousePosition(p);
                    Input.SetMouseButton(0, true);
                    Step();
                    Input.SetMouseButton(0, false);
                    return "";
                case "key":
                    if (w.Length < 2 || w[1] != "escape")
                        return "unknown key\n";
                    Input.PressKey(KeyCode.Escape);
                    return "";
                case "wait":
                    double end = Clock.Elapsed.TotalSeconds + Num(w[1]);
                    while (Clock.Elapsed.TotalSeconds < end && !Engine.QuitRequested)
                        Step();
                    return "";
                case "show":
                    return Show();
                case "quit":
                    Quit = true;
                    Engine.ApplicationQuit();
                    return "";
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
            return "bad arguments: " + line + "\n";
        }
        return "unknown command: " + line + "\n";
    }

    static float Num(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    static IEnumerable<Transform> All(Transform t)
    {
        yield return t;
        foreach (Transform c in t)
            foreach (Transform d in All(c))
                yield return d;
    }

    /// <summary>A GameManager field's object, else a GameObject by name (active first, heroes and clones included).</summary>
    static GameObject Find(string name)
    {
        GameManager gm = GameManager.Instance;
        FieldInfo f = typeof(GameManager).GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        object v = f == null ? null : f.GetValue(gm);
        if (v is Component && (Component)v != null)
            return ((Component)v).gameObject;
        if (v is GameObject && (GameObject)v != null)
            return (GameObject)v;
        List<Transform> all = All(Scene.Root.transform).Concat(Object.FindObjectsOfType<Hero>().Select(h => h.transform)).ToList();
        return all.Where(t => t.name == name).OrderBy(t => t.gameObject.activeInHierarchy ? 0 : 1).Select(t => t.gameObject).FirstOrDefault();
    }

    static string Click(string obj, string arg)
    {
        string[] a = arg == null ? new string[0] : arg.Split(new[] { ' ' }, 2);
        GameObject go = Find(obj);
        if (go == null)
            return "no object " + obj + "\n";
        foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
        {
            // A click calls the named method directly on the object's MonoBehaviours, whether
            // public or not, as long as it takes at most one argument. Unlike a click in the Unity
            // player, it goes through no raycast, no Button onClick listeners and no interactable
            // check.
            MethodInfo m = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(x => x.Name == a.ElementAtOrDefault(0) && !x.IsGenericMethodDefinition && x.GetParameters().Length <= 1).OrderBy(x => x.IsPublic ? 0 : 1).FirstOrDefault();
            if (m == null)
                continue;
            object[] args = m.GetParameters().Select(p => Convert(a.Length > 1 ? a[1] : null, p)).ToArray();
            try
            {
                m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                UnityEngine.Debug.LogException(e.InnerException);
            }
            return "";
        }
        return "no method " + a.ElementAtOrDefault(0) + " on " + obj + "\n";
    }

    static object Convert(string s, ParameterInfo p)
    {
        Type t = p.ParameterType;
        if (s == null)
            return p.HasDefaultValue ? p.DefaultValue : t.IsValueType ? Activator.CreateInstance(t) : null;
        if (t.IsEnum)
            return Enum.Parse(t, s, true);
        return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
    }

    // ---------------------------------------------------------------- show

    static bool IsElement(Transform t)
    {
        return t.GetComponents<MonoBehaviour>().Any(m => m.GetType().Assembly == typeof(GameManager).Assembly);
    }

    /// <summary>One line per visible element under UIRoot (its texts, input texts and active state markers), then the heroes.</summary>
    public static string Show()
    {
        StringBuilder sb = new StringBuilder();
        GameManager gm = GameManager.Instance;
        foreach (Transform c in gm.UIRoot.transform)
            if (c.gameObject.activeSelf)
                Element(c, c.name, sb, true);
        if (gm.ThePlayer.IsPlaying)
            foreach (Hero h in Object.FindObjectsOfType<Hero>().OrderBy(h => h != gm.ThePlayer))
                sb.AppendFormat(CultureInfo.InvariantCulture, "hero {0} \"{1}\" {2} hp {3}/{4} mp {5} at ({6:0.0}, {7:0.0}){8}\n", h.name, h.Nickname, h.PlayerType,
                    h.Hp, h.HpMax, h.Mp, h.transform.position.x, h.transform.position.z, h.IsDead() ? " dead" : "");
        return sb.ToString();
    }

    static void Element(Transform t, string path, StringBuilder sb, bool top)
    {
        List<string> items = new List<string>();
        List<Transform> subs = new List<Transform>();
        Collect(t, items, subs);
        if (items.Count > 0 || !top || t.GetComponent<UIObject>() != null)
            sb.Append(path).Append(items.Count > 0 ? ": " + string.Join(" | ", items) : "").Append('\n');
        foreach (Transform s in subs)
            Element(s, path + "/" + s.name, sb, false);
    }

    static void Collect(Transform t, List<string> items, List<Transform> subs)
    {
        Text text = t.GetComponent<Text>();
        InputField input = t.GetComponent<InputField>();
        if (input != null)
            items.Add(t.name + "=[" + input.text + "]");
        else if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
            items.Add(t.name + "=" + text.text.Replace("\n", " / "));
        else if (t.childCount == 0 && Scene.Markers.Contains(t.name))
            items.Add("+" + t.name);
        Image image = t.GetComponent<Image>();
        if (image != null && image.fillAmount > 0 && image.fillAmount < 1)
            items.Add(t.name + "=" + Mathf.RoundToInt(image.fillAmount * 100) + "%");
        foreach (Transform c in t)
            if (c.gameObject.activeSelf)
            {
                if (IsElement(c))
                    subs.Add(c);
                else
                    Collect(c, items, subs);
            }
    }
}
