// Plays Unity's part for the first scenes: builds each scene as its scene file would, runs the
// loop and takes input lines. Scenes are built inactive, fields set, then activated.
using System;
using System.Globalization;
using System.Linq;
using MagickaServerUtil.Data;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
    private const string Usage = "commands: send <object> <message> | touch <x> <y> | key <name> | wait <seconds>";

    public static void Main()
    {
        // The friend backend is looked for on this machine (stubs/FriendBackend) unless told otherwise.
        if (Environment.GetEnvironmentVariable("FRIEND_BACKEND_URL") == null)
        {
            Environment.SetEnvironmentVariable("FRIEND_BACKEND_URL", "http://127.0.0.1:8090");
        }
        Host.Reset();
        Host.SceneBuilder = Scenes.Build;
        Scenes.LanguageSelect();
        Host.Run(0.5f);
        Console.WriteLine(Usage);
        Print();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
            {
                continue;
            }
            try
            {
                Run(w);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                Console.WriteLine(Usage);
            }
            Print();
            if (Host.QuitRequested)
            {
                break;
            }
        }
        Host.Quit();
    }

    // Each input is followed by half a second of play, as the game keeps running while one types.
    private static void Run(string[] w)
    {
        float play = 0.5f;
        switch (w[0])
        {
            case "send":
                // "Row#2" picks the second active object named Row.
                string[] named = w[1].Split('#');
                GameObject go = Object.FindObjectsOfType<GameObject>().Where(g => g.name == named[0]).Skip(named.Length > 1 ? int.Parse(named[1]) - 1 : 0).FirstOrDefault();
                if (go == null)
                {
                    Console.WriteLine("no active object " + w[1]);
                    return;
                }
                go.SendMessage(w[2]);
                break;
            case "touch":
                Vector2 at = new Vector2(Number(w[1]), Number(w[2]));
                Host.SetTouches(new Touch(0, at, TouchPhase.Began));
                Host.Step();
                Host.SetTouches(new Touch(0, at, TouchPhase.Ended));
                Host.Step();
                Host.SetTouches();
                break;
            case "key":
                Host.PressKey(Enum.Parse<KeyCode>(w[1], true));
                break;
            case "wait":
                play = Number(w[1]);
                break;
            default:
                throw new FormatException();
        }
        Host.Run(play);
    }

    private static float Number(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    private static void Print()
    {
        Console.WriteLine("[" + (Application.loadedLevelName.Length > 0 ? Application.loadedLevelName : "LanguageSelect") + "]");
        foreach (UILabel label in Object.FindObjectsOfType<UILabel>().Where(l => !string.IsNullOrEmpty(l.text)))
        {
            Transform t = label.transform;
            Console.WriteLine("  " + (t.parent != null ? t.parent.name + "/" : "") + t.name + ": " + label.text.Replace("\n", " | "));
        }
    }
}
