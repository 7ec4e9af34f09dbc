using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Crosstales.FB;
using Exoa.TutorialEngine;
using UnityEngine;

/// <summary>
/// Unity's part of the user's input: one action per line (see README), delivered to the scene.
/// </summary>
public static class Host
{
    const int FrameMilliseconds = 16;

    /// <summary>
    /// Runs one frame and keeps the pace of about 60 frames a second.
    /// </summary>
    public static void Frame()
    {
        PlayerLoopStandIn.Frame();
        Thread.Sleep(FrameMilliseconds);
    }

    /// <summary>
    /// Runs frames for that many seconds (or until the program quits).
    /// </summary>
    public static void Wait(double seconds)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        do
        {
            Frame();
        }
        while (DateTime.Now < end && !PlayerLoopStandIn.QuitRequested);
    }

    /// <summary>
    /// Carries out one input line; false on quit.
    /// </summary>
    public static bool Do(string line)
    {
        try
        {
            return Act(line.Trim());
        }
        catch (Exception e)
        {
            // As Unity does, an exception in a handler is logged and the program goes on.
            Debug.LogError(e.InnerException ?? e);
            return true;
        }
    }

    static bool Act(string line)
    {
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return true;
        }
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "quit":
                return false;
            case "wait":
                Wait(Number(rest));
                break;
            case "choose":
                FileBrowser.Instance.HostAnswer(rest);
                break;
            case "tutorial":
                TutorialLoader.HostCompleteTutorial();
                break;
            case "mouse":
                Input.SetMousePosition(new Vector3(Number(args[0]), Number(args[1]), 0));
                break;
            case "down":
            case "up":
                Input.SetMouseButton(args.Length > 0 ? (int)Number(args[0]) : 0, words[0] == "down");
                break;
            case "drag":
                Input.SetMousePosition(new Vector3(Number(args[0]), Number(args[1]), 0));
                Frame();
                Input.SetMouseButton(0, true);
                Frame();
                Input.SetMousePosition(new Vector3(Number(args[2]), Number(args[3]), 0));
                Frame();
                Input.SetMouseButton(0, false);
                Frame();
                break;
            case "type":
                Type(args[0], rest.Substring(args[0].Length).Trim());
                break;
            case "set":
                Set(args[0], rest.Substring(args[0].Length).Trim());
                break;
            case "slide":
                Slide(args[0], Number(args[1]));
                break;
            default:
                Call(words[0], rest);
                break;
        }
        Frame();
        return true;
    }

    /// <summary>
    /// A UI event: the named handler of a scene component is called, as a button does. A handler of
    /// several parameters takes them separated by spaces; a single one takes the whole rest.
    /// </summary>
    static void Call(string target, string arg)
    {
        var (component, name) = Find(target);
        string[] parts = arg.Length == 0 ? Array.Empty<string>() : arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        foreach (var method in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            var parameters = method.GetParameters();
            if (method.Name != name || (parameters.Length != parts.Length && (parameters.Length != 1 || parts.Length == 0)))
            {
                continue;
            }
            object[] values;
            try
            {
                values = parameters.Length == 1 ? new[] { Argument(parameters[0].ParameterType, arg) }
                    : parameters.Select((p, i) => Argument(p.ParameterType, parts[i])).ToArray();
            }
            catch (FormatException)
            {
                continue;
            }
            object result = method.Invoke(component, values);
            if (result is System.Collections.IEnumerator routine)
            {
                component.StartCoroutine(routine);
            }
            return;
        }
        throw new MissingMethodException(target);
    }

    static object Argument(Type type, string arg)
    {
        if (typeof(Component).IsAssignableFrom(type))
        {
            // A UI element no script field names (e.g. a button's own label) is made on first use.
            var go = Scene.Get(arg) ?? new GameObject(arg);
            return go.GetComponent(type) ?? go.AddComponent(type);
        }
        if (type == typeof(GameObject))
        {
            return Scene.Get(arg);
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, arg, true);
        }
        return Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Text typed into an input field, then its end-of-edit event.
    /// </summary>
    static void Type(string target, string text)
    {
        var field = (TMPro.TMP_InputField)Value(target);
        field.text = text;
        field.onEndEdit?.Invoke(text);
    }

    /// <summary>
    /// A slider moved to a value.
    /// </summary>
    static void Slide(string target, float value)
    {
        object slider = Value(target);
        var ui = slider is Michsky.UI.Shift.SliderManager manager ? manager.mainSlider : (UnityEngine.UI.Slider)slider;
        ui.value = value;
    }

    /// <summary>
    /// A value set in the Inspector, e.g. `set UDPClient.recordDataType inno_pc`.
    /// </summary>
    static void Set(string target, string text)
    {
        var (component, name) = Find(target);
        var field = component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        field.SetValue(component, Argument(field.FieldType, text));
    }

    static object Value(string target)
    {
        var (component, name) = Find(target);
        var field = component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        return field.GetValue(component);
    }

    static (MonoBehaviour, string) Find(string target)
    {
        int dot = target.LastIndexOf('.');
        string objectName = target.Substring(0, dot);
        var go = Scene.Get(objectName.Split('.').Last());
        var component = go.GetComponents<MonoBehaviour>().First();
        return (component, target.Substring(dot + 1));
    }

    static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }
}
