// Stands in for the Unity engine's rendering, animation, audio and physics components: plain state
// holders that draw, play and collide nothing (a plain stand-in that lets the scripts run off the engine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>
        /// The screen point is ignored here: the ray always starts at the camera and points along
        /// its forward axis, unlike Unity, where the ray passes through the given screen point.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos) { return new Ray(transform.position, transform.rotation * Vector3.forward); }
        /// <summary>
        /// Returns the world position unchanged, unlike Unity, which projects it into screen
        /// pixels.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
        public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z); }
        public Vector3 WorldToViewportPoint(Vector3 position) { return ScreenToViewportPoint(WorldToScreenPoint(position)); }
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return blocksRaycasts; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class BoxCollider : Collider { }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];

        public bool enabled { get; set; } = true;
        /// <summary>
        /// The getter returns the stored first material itself, unlike Unity, where reading
        /// material makes and returns a copy for this renderer.
        /// </summary>
        public Material material { get { return _materials.Length > 0 ? _materials[0] : null; } set { _materials = new[] { value }; } }
        public Material[] materials { get { return (Material[])_materials.Clone(); } set { _materials = value ?? new Material[0]; } }
    }

    public sealed class MeshRenderer : Renderer { }
    public sealed class SkinnedMeshRenderer : Renderer { }
    public sealed class SpriteRenderer : Renderer { }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Material source)
        {
            name = source.name;
            foreach (KeyValuePair<string, object> p in source.properties) properties[p.Key] = p.Value;
        }

        public void SetColor(string name, Color value) { properties[name] = value; }
        public void SetFloat(string name, float value) { properties[name] = value; }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public enum TextureFormat { RGB24 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; }

        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        /// <summary>Nothing is rendered off the engine, so the image is empty.</summary>
        public byte[] EncodeToPNG() { return new byte[0]; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot); }
    }

    public sealed class Font : Object { }

    public class RuntimeAnimatorController : Object { }

    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetBool(string name, bool value) { bools[name] = value; }
        public void SetTrigger(string name) { }
    }

    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Only sets the flag: nothing plays, and isPlaying stays true until Stop, unlike Unity,
        /// where it turns false when a non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public enum ParticleSystemShapeType { Sphere, SkinnedMeshRenderer }

    public sealed class ParticleSystem : Component
    {
        public struct MainModule
        {
            public float duration { get; internal set; }
        }

        public struct ShapeModule
        {
            public ParticleSystemShapeType shapeType { get; set; }
            public SkinnedMeshRenderer skinnedMeshRenderer { get; set; }
        }

        /// <summary>
        /// The duration is fixed at 5, and shape gives a new struct on each read, so values set on
        /// it are lost, unlike Unity, whose module setters change the particle system.
        /// </summary>
        public MainModule main { get { return new MainModule { duration = 5f }; } }
        public ShapeModule shape { get { return new ShapeModule(); } }
    }
}
