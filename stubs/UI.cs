// Stand-in for Unity's UI, event-system, tilemap and scene-management parts, data only: each keeps
// the values that the scripts set so that they can be read back. Includes the 2d-extras RuleTile
// that SMBRuleTile derives from.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
    }
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Start() { }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public RectTransform rectTransform => GetComponent<RectTransform>();
    }
    public class Image : Graphic { public Sprite sprite; }
    public class Text : Graphic { public string text = ""; }
    public class Selectable : UIBehaviour
    {
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }
    public class Button : Selectable { }
    public class Slider : Selectable
    {
        public float minValue = 0f, maxValue = 1f;
        [SerializeField] float m_Value;
        public float value { get => m_Value; set => m_Value = Mathf.Clamp(value, minValue, maxValue); }
    }
    public class InputField : Selectable
    {
        public string text = "";
        public bool readOnly;
    }
}

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject { }
    public class Tile : TileBase { }

    public class Tilemap : Behaviour
    {
        public Color color = Color.white;
        public int refreshCount { get; private set; }
        public void RefreshAllTiles() => refreshCount++;
    }
    public class TilemapRenderer : Renderer { }

    // The 2d-extras rule tile: its neighbour rules and the base matching of This and NotThis.
    public class RuleTile : TileBase
    {
        [Serializable]
        public class TilingRuleOutput
        {
            public class Neighbor
            {
                public const int This = 1;
                public const int NotThis = 2;
            }
            public Sprite[] m_Sprites = new Sprite[1];
        }
        [Serializable]
        public class TilingRule : TilingRuleOutput
        {
            public List<int> m_Neighbors = new List<int>();
            public TilingRule Clone() => new TilingRule { m_Neighbors = new List<int>(m_Neighbors), m_Sprites = (Sprite[])m_Sprites.Clone() };
        }
        public List<TilingRule> m_TilingRules = new List<TilingRule>();

        public virtual bool RuleMatch(int neighbor, TileBase other)
        {
            switch (neighbor)
            {
                case TilingRuleOutput.Neighbor.This: return other == this;
                case TilingRuleOutput.Neighbor.NotThis: return other != this;
            }
            return true;
        }
    }
    public class RuleTile<T> : RuleTile { }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public struct Scene
    {
        public string name { get; internal set; }
    }

    // LoadScene takes effect at the end of the frame: every object not kept by DontDestroyOnLoad is
    // destroyed, the scene becomes active and sceneLoaded is raised, so the host can put the
    // scene's objects in place.
    public static class SceneManager
    {
        static Scene active = new Scene { name = "" };
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;

        internal static void Activate(string sceneName)
        {
            active = new Scene { name = sceneName };
            Time.timeSinceLevelLoad = 0f;
            Engine.building++;
            try { sceneLoaded?.Invoke(active, LoadSceneMode.Single); }
            finally { Engine.building--; }
            Engine.WakeAll();
        }
        internal static void Reset(string sceneName) => active = new Scene { name = sceneName };
    }
}
