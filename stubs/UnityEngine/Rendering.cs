// Stand-in for the Unity engine's rendering side: renderers, materials, sprites, cameras, canvases,
// animators and particle systems keep their state so the scripts can set and read it; nothing is
// drawn. It is not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        [NonSerialized] private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();

        internal Material(string name) { this.name = name; }

        public Material(Material source)
        {
            name = source.name;
            m_floats = new Dictionary<string, float>(source.m_floats);
        }

        public void SetFloat(string property, float value) => m_floats[property] = value;
        public float GetFloat(string property) => m_floats.TryGetValue(property, out var v) ? v : 0f;
    }

    /// <summary>Blank placeholder art.</summary>
    public class Sprite : Object
    {
        public static Sprite Create(string name) => new Sprite { name = name };
    }

    public class Texture : Object { }
    public class RenderTexture : Texture { }

    public static class Graphics
    {
        /// <summary>Draws nothing.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public class Renderer : Component
    {
        private bool m_enabled = true;
        private Material m_sharedMaterial;
        [NonSerialized] private bool m_ownsMaterial;

        public bool enabled { get => m_enabled; set => m_enabled = value; }

        public Material sharedMaterial
        {
            get => m_sharedMaterial;
            set { m_sharedMaterial = value; m_ownsMaterial = false; }
        }

        /// <summary>The first read gives this renderer its own copy, named "... (Instance)".</summary>
        public Material material
        {
            get
            {
                if (!m_ownsMaterial)
                {
                    var source = m_sharedMaterial ?? Resources.Load<Material>("Sprites-Default");
                    m_sharedMaterial = new Material(source) { name = source.name + " (Instance)" };
                    m_ownsMaterial = true;
                }
                return m_sharedMaterial;
            }
            set => sharedMaterial = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = new Vector2(1, 1);
    }

    public class SpriteMask : Renderer { }

    public class Camera : Behaviour { }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class Animator : Behaviour
    {
        [NonSerialized] private Dictionary<string, object> m_parameters;

        private Dictionary<string, object> Parameters => m_parameters ??= new Dictionary<string, object>();

        /// <summary>
        /// Any name is stored and read back, since no controller is checked; Unity warns about a
        /// parameter that does not exist and ignores the call.
        /// </summary>
        public void SetBool(string name, bool value) => Parameters[name] = value;
        public void SetFloat(string name, float value) => Parameters[name] = value;
        public void SetInteger(string name, int value) => Parameters[name] = value;
        public bool GetBool(string name) => Parameters.TryGetValue(name, out var v) && (bool)v;
        /// <summary>
        /// Reading a name that was set with another type throws InvalidCastException here.
        /// </summary>
        public float GetFloat(string name) => Parameters.TryGetValue(name, out var v) ? (float)v : 0f;
        public int GetInteger(string name) => Parameters.TryGetValue(name, out var v) ? (int)v : 0;
    }

    public class ParticleSystem : Component
    {
        private bool m_isPlaying;
        private Color m_startColor = Color.white;
        private bool m_emissionEnabled = true;

        public bool isPlaying => m_isPlaying;
        public void Play() => m_isPlaying = true;
        public void Stop() => m_isPlaying = false;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        /// <summary>Modules write through to their system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem system) { m_system = system; }
            public Color startColor { get => m_system.m_startColor; set => m_system.m_startColor = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_system;
            internal EmissionModule(ParticleSystem system) { m_system = system; }
            public bool enabled { get => m_system.m_emissionEnabled; set => m_system.m_emissionEnabled = value; }
        }
    }
}
