// The game's start: does the engine's part and no more. It loads the title scene, runs frames at
// a fixed step and reads typed lines: key names held for one frame, a number of frames to run, or
// "touch A B" for a contact between two named objects. After each line it prints what the screen
// shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    static readonly List<string> logs = new List<string>();
    static HashSet<string> shown = new HashSet<string>();
    static bool loaded;

    public static void Main()
    {
        Debug.logged += (message, type) => logs.Add((type == LogType.Log ? "" : type + ": ") + message);
        Scenes.Register();
        SceneManager.sceneLoaded += (scene, mode) => loaded = true;
        Host.Reset();
        SceneManager.LoadScene(Scenes.TitleScene);
        Host.Run(2);
        Show();
        string line;
        while ((line = Console.ReadLine()) != null && !Application.quitRequested)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                if (words.Length == 0) Host.Step();
                else if (int.TryParse(words[0], out int frames)) Host.Run(frames);
                else if (words[0] == "touch" && words.Length == 3)
                {
                    GameObject a = Named(words[1]), b = Named(words[2]);
                    Host.Step(() => Host.Touch(a, b));
                }
                else Host.Press(string.Join(" ", words));
            }
            catch (ArgumentException e)
            {
                Console.WriteLine("? " + e.Message);
            }
            Show();
        }
    }

    static GameObject Named(string name) => GameObject.Find(name) ?? throw new ArgumentException("no object named " + name);

    static string Plain(string text) => Regex.Replace(text.Replace("{n}", " "), "\\{[^}]*\\}", "").Trim();

    static void Show()
    {
        foreach (string l in logs) Console.WriteLine("log: " + l);
        logs.Clear();
        Console.WriteLine("[" + SceneManager.GetActiveScene().name + "]");
        // What appeared or went away since the last line, among the scene's top-level objects.
        var now = new HashSet<string>(UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null).Select(g => g.name));
        if (!loaded)
        {
            foreach (string n in now.Except(shown)) Console.WriteLine("  appeared: " + n);
            foreach (string n in shown.Except(now)) Console.WriteLine("  gone: " + n);
        }
        shown = now;
        loaded = false;
        foreach (MenuPanel m in UnityEngine.Object.FindObjectsOfType<MenuPanel>())
            Console.WriteLine("  menu: " + m.name + (MenuPanel.currentSelection == m ? " (selected)" : ""));
        foreach (SpriteFontDisplay d in UnityEngine.Object.FindObjectsOfType<SpriteFontDisplay>())
            if (Plain(d.text ?? "") != "") Console.WriteLine("  " + d.name + ": " + Plain(d.text));
        foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
            if (t.text != "") Console.WriteLine("  " + t.name + ": " + t.text);
        PlayerBehavior player = UnityEngine.Object.FindObjectOfType<PlayerBehavior>();
        if (player != null)
            Console.WriteLine("  player: powerup " + (Utils.Powerup)player.powerup + (player.invincibility > 0 ? ", star power" : "")
                + (player.GetComponent<Rigidbody2D>().velocity.y > 0 ? ", bouncing" : ""));
    }
}
