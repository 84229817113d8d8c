// The start: does the host's part that Unity plays. It builds the scenes (Scenes.cs), opens MainMenu
// and reads commands from standard input, one a line:
//   run N | axis NAME VALUE | up NAME | call OBJECT METHOD | show [OBJECT] | quit
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

Scenes.Register();
Engine.Open("MainMenu");
for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
{
    string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (word.Length == 0 || word[0].StartsWith("#")) continue;
    Console.WriteLine("> " + line);
    switch (word[0])
    {
        case "run": Engine.Run(int.Parse(word[1])); break;
        case "axis": Input.SetAxis(word[1], float.Parse(word[2], CultureInfo.InvariantCulture)); break;
        case "up": Input.Release(word[1]); break;
        case "call": Call(word[1], word[2]); break;
        case "show": Show(word.Length > 1 ? word[1] : null); break;
        default: Console.WriteLine("unknown command: " + line); break;
    }
}
Engine.Quit();

// Calls a public method of a component of the object, as a UI button would, and shows what it returns.
static void Call(string objectName, string method)
{
    foreach (Component c in Engine.Objects().Where(g => g.name == objectName).SelectMany(g => g.GetComponents<Component>()))
    {
        MethodInfo m = c.GetType().GetMethod(method, Type.EmptyTypes);
        if (m == null) continue;
        object result = m.Invoke(c, null);
        Console.WriteLine(m.ReturnType == typeof(void) ? "called " + method : method + ": " + Describe(result, true));
        return;
    }
    Console.WriteLine("no public method " + method + " on " + objectName);
}

// The active scene, then each object (or the named one) with its position and its components' state.
static void Show(string objectName)
{
    Console.WriteLine("scene " + SceneManager.GetActiveScene().name);
    foreach (GameObject g in Engine.Objects().Where(g => objectName == null || g.name == objectName))
    {
        Console.WriteLine(g.name + " " + g.transform.position + (g.activeInHierarchy ? "" : " inactive"));
        foreach (Component c in g.GetComponents<Component>().Skip(1))
            Console.WriteLine("  " + c.GetType().Name + (c is Behaviour { enabled: false } ? " (disabled)" : "") + ": " + Describe(c, true));
    }
}

// Public fields, and the stand-in's public state of engine components.
static string Describe(object value, bool members)
{
    switch (value)
    {
        case null: return "null";
        case string s: return s;
        case float f: return f.ToString("0.##", CultureInfo.InvariantCulture);
        case Material m: return "color " + m.color + Describe(m.floats, false) + Describe(m.vectors, false);
        case UnityEngine.Object o when !members: return o.name;
        case IDictionary d: return string.Concat(d.Keys.Cast<object>().Select(k => " " + k + "=" + Describe(d[k], false)));
        case IEnumerable e: return "[" + string.Join(", ", e.Cast<object>().Select(i => Describe(i, false))) + "]";
    }
    Type t = value.GetType();
    if (t.IsPrimitive || t.IsEnum || t.Namespace == "UnityEngine" && t.IsValueType) return value.ToString();
    var fields = t.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => f.Name + "=" + Describe(f.GetValue(value), false));
    var state = t.Namespace?.StartsWith("UnityEngine") == true
        ? t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Select(p => p.Name + "=" + Describe(p.GetValue(value), false))
        : Enumerable.Empty<string>();
    return "{" + string.Join(", ", fields.Concat(state)) + "}";
}
