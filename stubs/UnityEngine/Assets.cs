// Stands in for the Unity engine's asset loading (AssetBundle, Resources) and WWW: no bundle or
// Resources files and no network exist off the engine (a plain stand-in that lets the scripts run off the engine).
using System;

namespace UnityEngine
{
    public struct Hash128
    {
        public override string ToString() { return "00000000000000000000000000000000"; }
    }

    /// <summary>Loading a bundle gives null, as the engine does for a missing file.</summary>
    public sealed class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) { return null; }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest(); }

        public bool Contains(string name) { return false; }
        public T LoadAsset<T>(string name) where T : Object { return null; }
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get { return null; } }
    }

    public sealed class AssetBundleManifest : Object
    {
        public string[] GetAllAssetBundles() { return new string[0]; }
        public Hash128 GetAssetBundleHash(string assetBundleName) { return new Hash128(); }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object { return null; }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    /// <summary>There is no network here: a request is done at once with an error and no data.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url) { this.url = url; }

        public string url { get; private set; }
        public bool isDone { get { return true; } }
        public string error { get { return "Cannot resolve destination host"; } }
        public string text { get { return ""; } }
        public Texture2D texture { get { return null; } }
        public override bool keepWaiting { get { return false; } }

        public void Dispose() { }
    }
}
