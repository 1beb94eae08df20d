// The host's small part, kept apart from the Unity names: what the engine does around the
// scripts. It builds a scene's objects with their Awake held until the build is done, steps
// frames, sets the input, makes two objects touch and holds prefabs outside the scene.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIn
{
    public static class Host
    {
        // Clears every object, the clock, the input and the scene, and reads PlayerPrefs anew.
        public static void Reset(string scene = "")
        {
            Engine.Reset();
            Input.Reset();
            PlayerPrefs.Reload();
            SceneManager.Reset(scene);
            Time.timeScale = 1f;
            Time.time = Time.timeSinceLevelLoad = 0f;
            Time.deltaTime = Time.unscaledDeltaTime = 0f;
        }

        // The exceptions that scripts threw since the last Reset; each was logged and the game went on.
        public static System.Collections.Generic.IReadOnlyList<Exception> Errors => Engine.errors;

        // Runs build with Awake held, as a scene's objects are all in place before any wakes.
        public static void Build(Action build)
        {
            Engine.building++;
            try { build(); }
            finally { Engine.building--; }
            Engine.WakeAll();
        }

        // Keeps go (and its children) outside the scene: Find* don't see it and no life cycle runs.
        public static GameObject Prefab(GameObject go)
        {
            go.asset = true;
            return go;
        }

        public static void Step(float dt = 1f / 60f) => Engine.Step(dt);
        // One frame whose physics part reports the given contacts.
        public static void Step(Action contacts, float dt = 1f / 60f) => Engine.Step(dt, contacts);
        public static void Run(int frames, float dt = 1f / 60f) { for (int i = 0; i < frames; i++) Engine.Step(dt); }
        public static void RunSeconds(float seconds, float dt = 1f / 60f) => Run(Mathf.CeilToInt(seconds / dt - 1e-4f), dt);

        // Holds or releases a key ("z", "space", "joystick button 4") or a mouse button ("mouse 0").
        public static void Key(string key, bool held)
        {
            if (!key.StartsWith("mouse ") && !Input.keyNames.Contains(key)) throw new ArgumentException("unknown key " + key);
            Input.Set(key, held);
        }
        // Holds the keys for one frame.
        public static void Press(params string[] keys)
        {
            foreach (string k in keys) Key(k, true);
            Step();
            foreach (string k in keys) Key(k, false);
        }
        public static void Axis(string name, float value) => Input.axes[name] = value;
        public static void Mouse(Vector3 position) => Input.mousePosition = position;
        public static void Touches(int count) => Input.touches = count;

        public enum Phase { Enter, Stay, Exit }

        // The two meet for one physics step: enter, stay and exit on both sides.
        public static void Touch(GameObject a, GameObject b)
        {
            Contact(a, b, Phase.Enter);
            Contact(a, b, Phase.Stay);
            Contact(a, b, Phase.Exit);
        }

        // One contact message on both sides; a trigger collider on either makes it a trigger message.
        // As in Unity, a disabled collider on either side meets nothing.
        public static void Contact(GameObject a, GameObject b, Phase phase)
        {
            Collider2D ca = a.GetComponent<Collider2D>(), cb = b.GetComponent<Collider2D>();
            if ((ca != null && !ca.enabled) || (cb != null && !cb.enabled)) return;
            bool trigger = (ca != null && ca.isTrigger) || (cb != null && cb.isTrigger);
            Send(a, b, cb, phase, trigger);
            Send(b, a, ca, phase, trigger);
        }

        static Vector2 Velocity(GameObject go) => go.GetComponent<Rigidbody2D>()?.velocity ?? Vector2.zero;

        static void Send(GameObject self, GameObject other, Collider2D theirs, Phase phase, bool trigger)
        {
            if (self.destroyed || other.destroyed || !self.activeInHierarchy) return;
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            object arg;
            if (trigger) arg = theirs ?? throw new ArgumentException(other.name + " has no collider to meet a trigger with");
            else arg = new Collision2D { gameObject = other, relativeVelocity = Velocity(other) - Velocity(self) };
            // As in Unity, disabled behaviours get contact messages too.
            foreach (MonoBehaviour m in self.GetComponents<MonoBehaviour>())
                if (!m.destroyed && Engine.Method(m.GetType(), message) != null) Engine.Call(m, message, arg);
        }
    }
}
