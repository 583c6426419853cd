/*
 * Downloads Unity asset bundles with UnityWebRequest and keeps them in a static name-to-bundle
 * cache that every instance shares. InitAssetBundles must run first, as a coroutine. It builds the
 * base path from the app version and platform, fetches the manifest bundle, then loads each bundle
 * the manifest lists, one after another. LoadAssetBundle, GetLoadedAssetBundle and
 * HasAssetInBundle rely on that cache and on the manifest set during initialisation. Destroying
 * the component unloads every cached bundle but keeps assets already taken from them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace NordeRen {
    public class BundleManager : MonoBehaviour {
        public enum LogMode {ALL, ERRORS};

        private static LogMode _logMode = LogMode.ALL;
        /// <summary>
        /// Keyed by bundle name, and the manifest bundle itself is stored under the platform name.
        /// Because it is static, it outlives any single component.
        /// </summary>
        private static Dictionary<string, AssetBundle> _loadedBundles =
            new Dictionary<string, AssetBundle>();
        /// <summary>
        /// Set only by LoadManifest. LoadAssetBundle reads the bundle hash from it, so it must be
        /// set before any bundle is loaded.
        /// </summary>
        private static AssetBundleManifest _manifest;
        /// <summary>
        /// Base location ending in '/', and bundle names are appended to it directly.
        /// </summary>
        private static string _PATH;

        /// <summary>
        /// Unload(false) frees the bundle data but keeps assets already loaded from it. Clearing
        /// the map lets a later load fetch the bundles again.
        /// </summary>
        private void OnDestroy() {
            if (_loadedBundles != null) {
                foreach (AssetBundle bundles in _loadedBundles.Values) {
                    bundles.Unload(false);
                }
                _loadedBundles.Clear();
            }
        }

        /// <summary>
        /// Callers yield on this to wait until the manifest and all listed bundles have finished
        /// loading.
        /// </summary>
        public static IEnumerator InitAssetBundles() {
            yield return LoadManifest();
        }

        /// <summary>
        /// Returns false both when the bundle is not loaded and when it lacks the asset. A bundle
        /// that is not loaded also logs an error through GetLoadedAssetBundle.
        /// </summary>
        public static bool HasAssetInBundle(string bundleName, string assetName) {
            AssetBundle bundle = GetLoadedAssetBundle(bundleName);
            if (bundle != null) {
                return bundle.Contains(assetName);
            }

            return false;
        }

        /// <summary>
        /// Returns null for an empty name or for a name not in the cache. Only the second case goes
        /// through LogError.
        /// </summary>
        public static AssetBundle GetLoadedAssetBundle(string bundleName) {
            if (string.IsNullOrEmpty(bundleName)) {
                GameLogger.Log("Unable to retrive bundle! bundleName is empty!",
                    GameLogger.LogLevel.VERBOSE);
                return null;
            }

            if (_loadedBundles.ContainsKey(bundleName)) {
                return _loadedBundles[bundleName];
            }

            LogError(string.Format("Unable to retrieve asset bundle {0}  from LOADED ASSETS!",
                bundleName));
            return null;
        }

        /// <summary>
        /// Unload(true) also destroys assets already loaded from the bundle, unlike the
        /// Unload(false) in OnDestroy.
        /// </summary>
        public static void UnloadBundleFromMemory(string bundleName) {
            if (_loadedBundles.ContainsKey(bundleName)) {
                _loadedBundles[bundleName].Unload(true);
                _loadedBundles.Remove(bundleName);
            } else {
                GameLogger.Log("Unable to unload bundle: " + bundleName +
                               "  - there is no such loaded bundle!",
                    GameLogger.LogLevel.ERROR);
            }
        }

        public static IEnumerator LoadAssetBundle(string bundleName) {
            // Bundles already in the cache are skipped, so repeated calls and the manifest loop
            // never add a duplicate key.
            if (_loadedBundles.ContainsKey(bundleName)) {
                yield break;
            }

            string bundleURI = _PATH + bundleName;
            // Passing the manifest hash lets Unity's cache serve an unchanged bundle and fetch it
            // again when the hash changes. A CRC of 0 turns off the CRC check.
            UnityWebRequest bundleRequest =
                UnityWebRequestAssetBundle.GetAssetBundle(bundleURI,
                    _manifest.GetAssetBundleHash(bundleName), 0);

            yield return bundleRequest.Send();

            // On failure the bundle is only logged and not cached, so a later call tries the
            // download again.
            AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(bundleRequest);
            if (bundle == null) {
                LogError(string.Format("Unable to download bundle {0} from:D {1}", bundleName,
                    bundleURI));
            } else {
                _loadedBundles.Add(bundleName, bundle);
            }
        }

        private static IEnumerator LoadManifest() {
            string platform = GetPlatform();

            // With app version v on Android, _PATH becomes ASSET_BUNDLES_PATH + "v/Android/". The
            // manifest is then fetched from "v/Android/Android", a bundle named after its platform
            // folder.
            _PATH = Constants.AssetBundles.ASSET_BUNDLES_PATH + Application.version + "/" + platform +
                    "/";
            string manifestURI = _PATH + platform;
            UnityWebRequest manifestRequest = UnityWebRequestAssetBundle.GetAssetBundle(manifestURI, 0);
            yield return manifestRequest.Send();

            AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(manifestRequest);
            if (bundle == null) {
                LogError("Unable to load bundle manifest from: " + manifestURI);
                yield break;
            }

            // The manifest lives in that bundle under the fixed asset name "AssetBundleManifest".
            // A failed download or a missing asset stops initialisation before any other bundle
            // loads.
            _manifest = bundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            if (_manifest == null) {
                LogError("Unable to load bundle manifest from: " + manifestURI);
                yield break;
            }

            // Cached under the platform name so that OnDestroy unloads it as well.
            _loadedBundles.Add(platform, bundle);
            yield return LoadBundlesAccordingToManifest();
            yield return null;
        }

        private static IEnumerator LoadBundlesAccordingToManifest() {
            // Bundles load strictly one at a time, each awaited before the next starts. The
            // completion log follows the loop even if some downloads failed.
            string[] allBundles = _manifest.GetAllAssetBundles();
            int amount = allBundles.Length;
            foreach (string bundleName in allBundles) {
                yield return LoadAssetBundle(bundleName);
            }

            Log("ALL BUNDLES ARE DOWNLOADED!!!");
        }

        /// <summary>
        /// Any platform other than Android, the editor included, resolves to the iOS bundle folder.
        /// </summary>
        private static string GetPlatform() {
            switch (Application.platform) {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                default:
                    return "iOS";
            }
        }

        /// <summary>
        /// Both helpers write through Debug.Log with rich-text colour tags. LogError ignores
        /// _logMode, while Log prints only in ALL mode.
        /// </summary>
        private static void LogError(string message) {
            Debug.Log("<Color=Red><a>" + message + "</a></Color>");
        }

        private static void Log(string message) {
            if (_logMode == LogMode.ALL) {
                Debug.Log("<Color=Green><a>" + message + "</a></Color>");
            }
        }
    }
}
