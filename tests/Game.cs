// The tests' one helper: a fresh engine, fresh game statics and fresh PlayerPrefs for each test,
// then a scene built as the example builds it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    static readonly List<(FieldInfo field, object value)> statics = Snapshot();

    // The game's statics as they are before any script runs, restored before each test.
    static List<(FieldInfo, object)> Snapshot() =>
        typeof(GameManager).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(f => !f.IsLiteral && !f.IsInitOnly)
            .Select(f => (f, Copy(f.GetValue(null)))).ToList();

    static object Copy(object v) => v switch
    {
        Array a => a.Clone(),
        IList l when v.GetType().IsGenericType => Activator.CreateInstance(v.GetType(), l),
        _ => v
    };

    static Game() => Scenes.Register();

    // A new game: nothing in the scene, statics as at start, no saved data.
    public static void Reset(string scene = "")
    {
        foreach (var (field, value) in statics) field.SetValue(null, Copy(value));
        string prefs = Path.Combine(Path.GetTempPath(), "standin-tests-prefs.txt");
        File.Delete(prefs);
        Environment.SetEnvironmentVariable("STANDIN_PREFS", prefs);
        Host.Reset(scene);
    }

    // Loads a scene of the example, after setup, and runs its first frames.
    public static void Load(string scene, Action setup = null)
    {
        Reset();
        setup?.Invoke();
        SceneManager.LoadScene(scene);
        Host.Step();
        Host.Step();
    }

    // The example's level, and its player.
    public static PlayerBehavior Level()
    {
        Load(Scenes.LevelScene);
        return UnityEngine.Object.FindObjectOfType<PlayerBehavior>();
    }

    // A themed entity of type T at x, 0, built into the scene and past its first frame.
    public static T Entity<T>(string name, string entityName, float x, float vel, Action<T> set = null, params float[] metadata) where T : EntityController
    {
        T e = null;
        Host.Build(() =>
        {
            GameObject go = Scenes.Obj(name, tag: "Entity");
            go.transform.position = new Vector3(x, 0, 0);
            e = Scenes.Entity<T>(go, entityName, vel, metadata);
            Scenes.Add<ThemeApplier>(go);
            set?.Invoke(e);
        });
        Host.Step();
        return e;
    }

    public static T Get<T>(string name) => GameObject.Find(name).GetComponent<T>();

    // The sounds that are playing now.
    public static bool Playing(string sound) =>
        AudioManager.instance.files.SelectMany(f => f.sounds).Any(s => s.name == sound && s.source.isPlaying);
}
