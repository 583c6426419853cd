/*
 * Loads Unity asset bundles from inside the application archive and serves prefabs, sprites and
 * materials from them by name. StreamingAssetsManager keeps one static cache of open bundles keyed
 * by bundle name; lookups check it first and open a missing bundle synchronously, while a
 * coroutine can preload bundles without blocking. VAssets is the singleton front end: a startup
 * coroutine opens three bundle groups in order, and most getters turn an id into an asset name,
 * often trying a fallback asset when the first lookup returns null. When the Main or Combat scene
 * unloads, unreferenced assets are released while the bundles stay cached.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using TypeDefs.Character;
using TypeDefs.Combat;
using TypeDefs.Consumables;
using TypeDefs.Resources;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using TypeDefs.Shop;

namespace NordeRen
{
  /// <summary>
  /// All loading methods are static; the component instance only decides, through OnDestroy, when
  /// the shared cache is released.
  /// </summary>
  public class StreamingAssetsManager : MonoBehaviour
  {
    /// <summary>
    /// Shared cache from bundle name to opened AssetBundle, used by every method below; Unity
    /// refuses to open a bundle file that is already open, which is why each path checks here
    /// before loading.
    /// </summary>
    private static Dictionary<string, AssetBundle> _loadedBundles = new Dictionary<string, AssetBundle>();

    private void OnDestroy()
    {
      if (_loadedBundles != null)
      {
        foreach (AssetBundle bundle in _loadedBundles.Values)
        {
          // Unload(false) closes the bundle but keeps assets already loaded from it alive, so
          // objects in use keep working.
          bundle.Unload(false);
        }

        // Emptying the cache lets a later lookup reopen bundles from disk.
        _loadedBundles.Clear();
      }
    }

    /// <summary>
    /// Coroutine that opens a bundle without blocking, polling once per frame until the request is
    /// done, then caching the result. A cached name returns at once, so repeated preload lists cost
    /// nothing. The cache check runs only before the wait, so one name must not be requested by two
    /// overlapping coroutines: Dictionary.Add throws on a duplicate key.
    /// </summary>
    public static IEnumerator LoadBundleIntoMemoryAsync(string bundleName)
    {
      if (_loadedBundles.ContainsKey(bundleName))
      {
        yield break;
      }

      // For bundle name "shaders" the file path is the jar prefix followed by "shaders".
      AssetBundleCreateRequest bundleRequest = AssetBundle.LoadFromFileAsync(GetBundlePathForLoadFromFile(bundleName));
      if (bundleRequest != null)
      {
        while (!bundleRequest.isDone)
        {
          yield return null;
        }

        _loadedBundles.Add(bundleName, bundleRequest.assetBundle);
      }
      else
      {
        GameLogger.Log("Unable to ASYN load bundle with name: " + bundleName, GameLogger.LogLevel.VERBOSE);
      }
    }

    /// <summary>
    /// Returns the cached bundle, or opens the file on the calling thread, blocking the frame. A
    /// failed open returns null and is not cached, so the next call tries the file again.
    /// </summary>
    public static AssetBundle BundleFromStreamingAssets(string bundleName)
    {
      if (_loadedBundles.ContainsKey(bundleName))
      {
        return _loadedBundles[bundleName];
      }

      AssetBundle bundle = AssetBundle.LoadFromFile(GetBundlePathForLoadFromFile(bundleName));
      if (bundle != null)
      {
        _loadedBundles.Add(bundleName, bundle);
      }

      return bundle;
    }

    /// <summary>
    /// Answers whether the named asset exists, opening and caching the bundle synchronously when it
    /// is not cached yet; a bundle that cannot be opened gives false.
    /// </summary>
    public static bool HasAssetInBundle(string bundleName, string assetName)
    {
      AssetBundle bundle = null;
      if (_loadedBundles.ContainsKey(bundleName))
      {
        bundle = _loadedBundles[bundleName];
      }
      else
      {
        bundle = AssetBundle.LoadFromFile(GetBundlePathForLoadFromFile(bundleName));
        _loadedBundles.Add(bundleName, bundle);
      }

      if (bundle != null)
      {
        return bundle.Contains(assetName);
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Loads one asset of type T by name. Empty names are logged as an error and give null.
    /// Otherwise the bundle comes from the cache or a synchronous open. LoadAsset gives null when
    /// no asset of that name and type exists; that case is logged and null is returned.
    /// </summary>
    public static T GetPrefabFromAssetBundle<T>(string bundleName, string assetName) where T : UnityEngine.Object
    {
      if (string.IsNullOrEmpty(bundleName) || string.IsNullOrEmpty(assetName))
      {
        GameLogger.Log("bundleName or assetName is null", GameLogger.LogLevel.ERROR);
        return null;
      }

      AssetBundle bundle = null;
      if (_loadedBundles.ContainsKey(bundleName))
      {
        bundle = _loadedBundles[bundleName];
      }
      else
      {
        bundle = BundleFromStreamingAssets(bundleName);
      }

      if (bundle != null)
      {
        UnityEngine.Object tempObj = bundle.LoadAsset<T>(assetName);
        if (tempObj == null)
        {
          GameLogger.Log("Asset with name \"" + assetName + "\" in " +  bundleName  + " is NULL!", GameLogger.LogLevel.ERROR);
        }
        return tempObj as T;
      }
      else
      {
        GameLogger.Log("UNABLE TO LOAD PREFAB FROM ASSET! " + assetName, GameLogger.LogLevel.ERROR);
        return null;
      }
    }

    /// <summary>
    /// Unload(true) also destroys every object already loaded from the bundle, so anything still
    /// using those assets loses them; removing the name makes a later lookup reopen the file. A
    /// name that is not cached only produces an error log.
    /// </summary>
    public static void UnloadBundleFromMemory(string bundleName)
    {
      if (_loadedBundles.ContainsKey(bundleName))
      {
        _loadedBundles[bundleName].Unload(true);
        _loadedBundles.Remove(bundleName);
      }
      else
      {
        GameLogger.Log("Unable to unload bundle: " + bundleName + "  - there is no such loaded bundle!", GameLogger.LogLevel.ERROR);
      }
    }

    /// <summary>
    /// Builds a jar:file URL into the assets folder of the archive at Application.dataPath.
    /// Path.Combine only appends here because the prefix ends in a slash; a rooted relativePath
    /// would replace the prefix entirely.
    /// </summary>
    private static string GetBundlePathForLoadFromFile(string relativePath)
    {
      string pathPrefix = "jar:file://" + Application.dataPath + "!/assets/";
      string url = Path.Combine(pathPrefix, relativePath);

      return url;
    }
  }

  public class VAssets : AMonoSingleton<VAssets>
  {
    /// <summary>
    /// Bundle file names relative to the archive's assets folder; each must match a built bundle
    /// name exactly, since it becomes part of the load path.
    /// </summary>
    private const string SHADERS = "shaders";
    private const string GENERAL_UI = "general_ui";
    private const string AUDIO_BUNDLE = "audio_prefabs";
    private const string RES_BUNDLE = "resources";
    private const string EFFECTS_ICONS = "effects_icons";
    private const string TALENT_ICONS = "talent_icons";
    private const string CHAR_ICONS = "character_icons";
    private const string SM_ICONS = "sm_icons";
    private const string CONS_ICONS = "consum_icons";
    private const string GEAR_ICONS = "gear_icons";
    private const string CHAR_SKINS_MATS = "skins_mats";
    private const string BATTLE_RESULT_BUNDLE = "battle_result";
    private const string COMBAT_UI = "combat_ui";
    private const string ARENA_BUNDLE = "arena";
    private const string CAMERA_BUNDLE = "combat_cameras";
    private const string COMBAT_VFX_BUNDLE = "combat_vfx";
    private const string BASES_BUNDLE = "bases";
    private const string CHESTS = "chests";
    private const string CHARACTERS_BUNDLE = "characters";
    private const string STORY_IMAGES_BUNDLE = "story_images";
    private const string MENU_VFX_BUNDLE = "menu_vfx";
    private const string LEAGUE_IMAGES_BUNDLE = "logo_league_images";
    private const string SHOP_BUNDLE = "shop";
    private const string MAIN_SCENE_ICONS = "main_scene_icons";
    private const string MAIN_SCENE_UI = "main_scene_ui";
    private const string EVENT_PANELS = "event_panels";
    private const string CRAFT = "craft";
    private const string LEAGUE_ICONS = "league_icons";
    private const string MIGRATION = "migration";
    private const string CLANS = "clans";
    private const string TUTOR_BUNDLE = "tutorial_assets";

    /// <summary>
    /// Opened first by LoadGeneralBundlesAsync; 11 names.
    /// </summary>
    private string[] _generalBundles = new[]
    {
      SHADERS,
      CHAR_SKINS_MATS,
      GENERAL_UI,
      AUDIO_BUNDLE,
      RES_BUNDLE,
      EFFECTS_ICONS,
      TALENT_ICONS,
      CHAR_ICONS,
      SM_ICONS,
      CONS_ICONS,
      CHARACTERS_BUNDLE
    };

    /// <summary>
    /// Opened second; 13 names. GEAR_ICONS appears in no group, so its bundle opens synchronously
    /// on first use.
    /// </summary>
    private string[] _mainSceneBundles = new[]
    {
      BASES_BUNDLE,
      CHESTS,
      STORY_IMAGES_BUNDLE,
      MENU_VFX_BUNDLE,
      LEAGUE_IMAGES_BUNDLE,
      SHOP_BUNDLE,
      MAIN_SCENE_ICONS,
      MAIN_SCENE_UI,
      EVENT_PANELS,
      CRAFT,
      LEAGUE_ICONS,
      MIGRATION,
      CLANS
    };

    /// <summary>
    /// Opened last; 5 names.
    /// </summary>
    private string[] _combatBundles = new[]
    {
      BATTLE_RESULT_BUNDLE,
      COMBAT_UI,
      ARENA_BUNDLE,
      CAMERA_BUNDLE,
      COMBAT_VFX_BUNDLE,
    };

    /// <summary>
    /// Shares three names with _mainSceneBundles; whichever list loads first opens them, and the
    /// other skips them through the cache check.
    /// </summary>
    private string[] _tutorialBundles = new[]
    {
      BASES_BUNDLE,
      MENU_VFX_BUNDLE,
      TUTOR_BUNDLE,
      MAIN_SCENE_UI
    };


    #region Main Methods
    protected override bool DontDOnLoad
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// base.Init runs first. The scene-unload hook is then attached, and a StreamingAssetsManager
    /// is added to this object, so the shared bundle cache is released when this object is
    /// destroyed.
    /// </summary>
    protected override void Init()
    {
      base.Init();
      SceneManager.sceneUnloaded += SceneUnloaded;

      gameObject.AddComponent<StreamingAssetsManager>();
    }

    private void OnDestroy()
    {
      // Detaches from the static SceneManager event so it keeps no reference to a destroyed
      // instance.
      SceneManager.sceneUnloaded -= SceneUnloaded;
    }

    /// <summary>
    /// Startup coroutine opening the general, main-scene and combat groups one bundle at a time.
    /// The slider may be null. After each bundle it is set to a fixed value for that group (0.5,
    /// 0.55, then 0.69), so it jumps between groups instead of advancing per bundle; 29 bundles
    /// give 29 updates.
    /// </summary>
    public IEnumerator LoadGeneralBundlesAsync(LoadingSlider slider)
    {
      for (int i = 0; i < _generalBundles.Length; i++)
      {
        // Yielding the started coroutine waits for it to finish, so only one bundle loads at a
        // time.
        yield return StartCoroutine(StreamingAssetsManager.LoadBundleIntoMemoryAsync(_generalBundles[i]));
        if (slider != null)
        {
          slider.ChangeLoaderValue(0.5f, false);
        }
      }

      for (int i = 0; i < _mainSceneBundles.Length; i++)
      {
        yield return StartCoroutine(StreamingAssetsManager.LoadBundleIntoMemoryAsync(_mainSceneBundles[i]));
        if (slider != null)
        {
          slider.ChangeLoaderValue(0.55f, false);
        }
      }

      for (int i = 0; i < _combatBundles.Length; i++)
      {
        yield return StartCoroutine(StreamingAssetsManager.LoadBundleIntoMemoryAsync(_combatBundles[i]));
        if (slider != null)
        {
          slider.ChangeLoaderValue(0.69f, false);
        }
      }
    }

    #endregion Main Methods

    #region GENERAL
    /// <summary>
    /// Opens the tutorial group sequentially; names already cached are skipped at no cost.
    /// </summary>
    public IEnumerator LoadTutorialBundles()
    {
      for (int i = 0; i < _tutorialBundles.Length; i++)
      {
        yield return StartCoroutine(StreamingAssetsManager.LoadBundleIntoMemoryAsync(_tutorialBundles[i]));
      }
    }

    /// <summary>
    /// Dispatches on the exact scene name. Only "Main" and "Combat" start a step, and both steps
    /// finish without loading anything; other names end at once.
    /// </summary>
    public IEnumerator PrepareSceneBundles(string scene)
    {
      switch (scene)
      {
        case "Main":
          yield return StartCoroutine(PrepareMainSceneBundles());
          break;
        case "Combat":
          yield return StartCoroutine(PrepareCombatBundles());
          break;
      }
    }
    #endregion GENERAL

    #region COMMON
    /// <summary>
    /// A missing uid logs errors from both loading layers and from here, then returns the MOVIEFUN
    /// prefab, which is null as well if that asset is missing too.
    /// </summary>
    public GameObject GetCharacterPrefab(string uid)
    {
      GameObject go = GetPrefabFromAssetBundle<GameObject>(CHARACTERS_BUNDLE, uid);
      if (go == null)
      {
        GameLogger.Log("There is no character prefab for " + uid, GameLogger.LogLevel.ERROR);
        go = GetPrefabFromAssetBundle<GameObject>(CHARACTERS_BUNDLE, "MOVIEFUN");
      }

      return go;
    }

    public GameObject GetCharacterBasePointPrefab()
    {
      return GetPrefabFromAssetBundle<GameObject>(MAIN_SCENE_UI, "BasePoint");
    }

    public GameObject GetMainMenuCharacterVFX()
    {
      GameObject go = GetPrefabFromAssetBundle<GameObject>(MENU_VFX_BUNDLE, "MainMenuCharVFX");
      return go;
    }

    public GameObject GetEnvironment(string uid)
    {
      // Asset name is uid plus "_ARENA"; uid "X" looks up "X_ARENA".
      GameObject go = GetPrefabFromAssetBundle<GameObject>(ARENA_BUNDLE, uid + "_ARENA");
      if (go == null)
      {
        // Fallback name used when the arena list is null or empty, or when the randomly picked
        // entry is empty.
        string n = "TRIPELTS";
        if (Constants.Prefabs.AVAILABLE_ARENAS != null)
        {
          int count = Constants.Prefabs.AVAILABLE_ARENAS.Length;
          if (count > 0)
          {
            // Random.Range with int arguments excludes the upper bound: for count 3 the index is
            // 0, 1 or 2.
            int randIndex = UnityEngine.Random.Range(0, count);
            if (!string.IsNullOrEmpty(Constants.Prefabs.AVAILABLE_ARENAS[randIndex]))
            {
              n = Constants.Prefabs.AVAILABLE_ARENAS[randIndex];
            }
          }
        }
        
        go = GetPrefabFromAssetBundle<GameObject>(ARENA_BUNDLE, n + "_ARENA");
      }

      return go;
    }

    /// <summary>
    /// Get camera for combat from bundle
    /// </summary>
    /// <param name="uid">base uid</param>
    public GameObject GetCombatCamera(string uid)
    {
      // Camera asset name is the base uid plus "_camera"; a miss falls back to "MOVIEFUN_camera".
      GameObject go = GetPrefabFromAssetBundle<GameObject>(CAMERA_BUNDLE, uid + "_camera");
      if (go == null)
      {
        go = GetPrefabFromAssetBundle<GameObject>(CAMERA_BUNDLE, "MOVIEFUN_camera");
      }

      return go;
    }
    #endregion COMMON

    #region PREFABS
    public GameObject GetUIForCombatCharacter()
    {
      return GetPrefabFromAssetBundle<GameObject>(COMBAT_UI, "UIElements");
    }

    /// <summary>
    /// These getters pass uid straight through as the asset name with no fallback; a miss logs
    /// errors and returns null.
    /// </summary>
    public GameObject GetMigrationPrefab(string uid)
    {
      return GetPrefabFromAssetBundle<GameObject>(MIGRATION, uid);
    }

    public GameObject GetMainScenePrefab(string uid)
    {
      return GetPrefabFromAssetBundle<GameObject>(MAIN_SCENE_UI, uid);
    }

    public GameObject GetGeneralUIPrefab(string uid)
    {
      return GetPrefabFromAssetBundle<GameObject>(GENERAL_UI, uid);
    }

    public GameObject GetEventPanelPrefab(string uid)
    {
      return GetPrefabFromAssetBundle<GameObject>(EVENT_PANELS, uid);
    }

    public GameObject GetCraftPrefab(string uid)
    {
      return GetPrefabFromAssetBundle<GameObject>(CRAFT, uid);
    }

    public GameObject GetAudioPrefab(string uid)
    {
      return GetPrefabFromAssetBundle<GameObject>(AUDIO_BUNDLE, uid);
    }

    public GameObject GetTutorialPrefab(string uid)
    {
      return GetPrefabFromAssetBundle<GameObject>(TUTOR_BUNDLE, uid);
    }
    #endregion PREFABS

    #region UI

    public GameObject GetBattleResultPrefab()
    {
      return GetPrefabFromAssetBundle<GameObject>(BATTLE_RESULT_BUNDLE, "BattleResultPanel");
    }

    public GameObject GetCombatUIPrefab(string uid)
    {
      return GetPrefabFromAssetBundle<GameObject>(COMBAT_UI, uid);
    }

    /// <summary>
    /// Gets the icon for movesetUID passed
    /// </summary>
    /// <param name="uid">special move UID</param>
    public Sprite GetIconForSpecialMove(string uid)
    {
      // The rename runs before the fallback, so the "PUSH" fallback sprite keeps its own name.
      Sprite icon = GetPrefabFromAssetBundle<Sprite>(SM_ICONS, uid);
      if (icon != null)
      {
        icon.name = uid;
      }

      if (icon == null)
      {
        icon = GetPrefabFromAssetBundle<Sprite>(SM_ICONS, "PUSH");
      }
      return icon;
    }

    /// <summary>
    /// Gets the icon for effectUID passed
    /// </summary>
    /// <param name="uid">effect UID</param>
    public Sprite GetIconForEffect(string uid)
    {
      return GetPrefabFromAssetBundle<Sprite>(EFFECTS_ICONS, uid);
    }

    /// <summary>
    /// Gets the icon for talent uid passed
    /// </summary>
    /// <param name="uid">talent UID</param>
    public Sprite GetIconForTalent(string uid)
    {
      return GetPrefabFromAssetBundle<Sprite>(TALENT_ICONS, uid);
    }

    /// <summary>
    /// Gets the icon name for character and skin passed
    /// </summary>
    /// <param name="charUID">character UID</param>
    /// <param name="skinUID">character skin UID</param>
    public string GetCharacterIconName(string charUID, string skinUID)
    {
      // charUID "hero" with skin "gold" gives "hero_gold"; with null or empty skin it gives
      // "hero_default".
      string iconName = charUID;
      if (string.IsNullOrEmpty(skinUID))
      {
        iconName += "_default";
      }
      else
      {
        iconName = iconName + "_" + skinUID;
      }

      return iconName;
    }

    /// <summary>
    /// Gets the icon for character passed
    /// </summary>
    /// <param name="charUID">character UID</param>
    /// <param name="skinUID">character skin UID</param>
    public Sprite GetIconForCharacter(string charUID, string skinUID)
    {
      return GetPrefabFromAssetBundle<Sprite>(CHAR_ICONS, GetCharacterIconName(charUID, skinUID));
    }

    public Sprite GetInvisibleCharIcon()
    {
      return GetPrefabFromAssetBundle<Sprite>(CHAR_ICONS, "INVISIBLE");
    }

    /// <summary>
    /// Gets the avatar looking icon for character passed
    /// </summary>
    /// <param name="uid">character UID</param>
    public Sprite GetAvatarForCharacter(string uid)
    {
      // Uid "hero" looks up "hero_big"; a miss is logged here in addition to the loader's own
      // logs.
      string spriteName = uid + "_big";
      Sprite sprite = GetPrefabFromAssetBundle<Sprite>(CHAR_ICONS, spriteName);
      if (sprite == null)
      {
        GameLogger.Log("Cant find char avatar image with name " + spriteName + " in bundle", GameLogger.LogLevel.ERROR);
      }
      return sprite;
    }

    /// <summary>
    /// Gets the icon for consumable passed
    /// </summary>
    /// <param name="uid">consumable UID</param>
    public Sprite GetIconForConsumable(string uid)
    {
      return GetPrefabFromAssetBundle<Sprite>(CONS_ICONS, uid);
    }

    /// <summary>
    /// Get invisible icon of SM
    /// </summary>
    public Sprite GetIconForInvisibleSM()
    {
      return GetPrefabFromAssetBundle<Sprite>(SM_ICONS, "Invisible_square");
    }

    /// <summary>
    /// Get invisible icon of consumable
    /// </summary>
    public Sprite GetIconForInvisibleConsum()
    {
      return GetPrefabFromAssetBundle<Sprite>(CONS_ICONS, "Invisible_round");
    }

    /// <summary>
    /// Returns icon for resource type passed
    /// </summary>
    /// <param name="resType">resource type</param>
    /// <param name="isCheckPlayerSub">if set to <c>true</c> is check player sub.</param>
    public Sprite GetIconForResource(TypeDefs.Resources.ResType resType, bool isCheckPlayerSub = true, bool isSub = false)
    {
      // Enum name is the asset name; SUB_TOKENS gets "_sub" when isSub is true, or when
      // isCheckPlayerSub is true and the user's subscription is not NONE. Short-circuiting means
      // the profile is only read when isSub is false and isCheckPlayerSub is true.
      string uid = resType.ToString();
      if (resType == TypeDefs.Resources.ResType.SUB_TOKENS)
      {
        if (isSub || (isCheckPlayerSub && NordeRen.Instance.User.Profile.Subscription != ShopEntry.SubscriptionType.NONE))
        {
          uid += "_sub";
        }
      }

      return GetPrefabFromAssetBundle<Sprite>(RES_BUNDLE, uid);
    }

    /// <summary>
    /// Returns icon for resource type passed
    /// </summary>
    /// <param name="resType">resource type</param>
    /// <param name="isCheckPlayerSub">if set to <c>true</c> is check player sub.</param>
    public Sprite GetIconForResourceBig(TypeDefs.Resources.ResType resType, bool isCheckPlayerSub, bool isSub = false)
    {
      // The size suffix comes before the subscription suffix, giving "SUB_TOKENS_128_sub";
      // isCheckPlayerSub has no default here, unlike GetIconForResource.
      string uid = resType.ToString() + "_128";
      if (resType == TypeDefs.Resources.ResType.SUB_TOKENS)
      {
        if (isSub || (isCheckPlayerSub && NordeRen.Instance.User.Profile.Subscription != ShopEntry.SubscriptionType.NONE))
        {
          uid += "_sub";
        }
      }

      return GetPrefabFromAssetBundle<Sprite>(RES_BUNDLE, uid);
    }

    /// <summary>
    /// Gets the icon for shop entry uid passed
    /// </summary>
    /// <param name="uid">ShopEntry UID</param>
    public Sprite GetIconForShopItem(string uid)
    {
      return GetPrefabFromAssetBundle<Sprite>(SHOP_BUNDLE, uid);
    }

    public Sprite GetIconForSale(string uid)
    {
      // Unlike the other getters, an empty uid returns null without any error log.
      if (!string.IsNullOrEmpty(uid))
      {
        return GetPrefabFromAssetBundle<Sprite>(SHOP_BUNDLE, uid);
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Gets the icon for gear passed
    /// </summary>
    /// <param name="spriteName">sprite name/UID</param>
    public Sprite GetIconForGear(string spriteName)
    {
      // A miss falls back to "gear_default" from the same bundle.
      Sprite sprite = GetPrefabFromAssetBundle<Sprite>(GEAR_ICONS, spriteName);
      if (sprite == null)
      {
        sprite = GetPrefabFromAssetBundle<Sprite>(GEAR_ICONS, "gear_default");
      }
      return sprite;
    }

    /// <summary>
    /// Gets the icon for stat passed
    /// </summary>
    /// <param name="modType">mod (stat) type</param>
    public Sprite GetIconForStat(string modType)
    {
      return GetPrefabFromAssetBundle<Sprite>(GENERAL_UI, modType);
    }

    /// <summary>
    /// Gets the league icon
    /// </summary>
    /// <param name="leagueUID">league UID</param>
    public Sprite GetBaseSprite(int leagueUID)
    {
      // League 3 gives "l_3".
      Sprite sprite = GetPrefabFromAssetBundle<Sprite>(LEAGUE_ICONS, "l_" + leagueUID.ToString());
      return sprite;
    }

    /// <summary>
    /// Gets the smaller league icons
    /// </summary>
    public Sprite GetLeagueIconsSmall(int leagueUID)
    {
      // League 3 gives "l_3_64".
      return GetPrefabFromAssetBundle<Sprite>(LEAGUE_ICONS, "l_" + leagueUID.ToString() + "_64");
    }

    /// <summary>
    /// Gets the icon for chest passed
    /// </summary>
    /// <param name="cType">ChestType</param>
    public Sprite GetIconForChest(ChestInfo.ChestType cType)
    {
      // The enum member name follows "Chest_"; the next two getters use other prefixes and bundles
      // for the same type.
      return GetPrefabFromAssetBundle<Sprite>(GENERAL_UI, "Chest_" + cType.ToString());
    }

    /// <summary>
    /// Gets the icon for chest info passed
    /// </summary>
    /// <param name="cType">ChestType</param>
    public Sprite GetIconForChestInfo(ChestInfo.ChestType cType)
    {
      return GetPrefabFromAssetBundle<Sprite>(MAIN_SCENE_ICONS, "info_chest_" + cType.ToString());
    }

    /// <summary>
    /// Gets the icon for chest sale
    /// </summary>
    /// <param name="cType">ChestType</param>
    public Sprite GetIconForChestShop(ChestInfo.ChestType cType)
    {
      return GetPrefabFromAssetBundle<Sprite>(SHOP_BUNDLE, "box256_" + cType.ToString());
    }

    /// <summary>
    /// Gets the icon for mission passed
    /// </summary>
    /// <param name="uid">mission UID</param>
    public Sprite GetIconForMission(string uid)
    {
      // A miss falls back to the "COMBAT_COUNT" icon after the loader logs its errors.
      Sprite missionIcon = GetPrefabFromAssetBundle<Sprite>(MAIN_SCENE_ICONS, uid);
      if (missionIcon == null)
      {
        return GetPrefabFromAssetBundle<Sprite>(MAIN_SCENE_ICONS, "COMBAT_COUNT");
      }
      
      return missionIcon;
    }

    public Sprite GetAchieveBase(int lvl)
    {
      // Level 2 gives "Achieve_base_2"; any level without a sprite, such as 7, falls back to
      // "Achieve_base_4".
      Sprite baseIcon = GetPrefabFromAssetBundle<Sprite>(MAIN_SCENE_ICONS, "Achieve_base_" + lvl);
      if (baseIcon == null)
      {
        return GetPrefabFromAssetBundle<Sprite>(MAIN_SCENE_ICONS, "Achieve_base_4");
      }

      return baseIcon;
    }

    #region STORY IMAGES
    public Sprite GetStorySprite(string spriteName)
    {
      Sprite sprite = GetPrefabFromAssetBundle<Sprite>(STORY_IMAGES_BUNDLE, spriteName);
      if (sprite == null)
      {
        GameLogger.Log("Cant find story image with name " + spriteName + " in bundle", GameLogger.LogLevel.ERROR);
      }
      return sprite;
    }

    public Sprite GetChallengeSprite(string spriteName)
    {
      // The looked-up name gets the "challenge_" prefix, but the log line shows the name without
      // it.
      Sprite sprite = GetPrefabFromAssetBundle<Sprite>(STORY_IMAGES_BUNDLE, "challenge_" + spriteName);
      if (sprite == null)
      {
        GameLogger.Log("Cant find story image with name " + spriteName + " in bundle", GameLogger.LogLevel.ERROR);
      }
      return sprite;
    }
    #endregion STORY IMAGES

    //VFX

    public GameObject GetCombatVFX(string name)
    {
      // Checking first means a missing VFX returns null without the error logs
      // GetPrefabFromAssetBundle would write; the check may open the bundle synchronously.
      if (!HasAssetInBundle(COMBAT_VFX_BUNDLE, name))
      {
        return null;
      }
      GameObject go = GetPrefabFromAssetBundle<GameObject>(COMBAT_VFX_BUNDLE, name);
      if (go == null)
      {
        GameLogger.Log("Unable to load VFX: " + name, GameLogger.LogLevel.VERBOSE);
      }

      return go;
    }

    /// <summary>
    /// League logo sprite
    /// </summary>
    public Sprite GetLogoLeagueSprite(int leagueUID)
    {
      // League 2 gives "logo_league_2".
      string spriteName = "logo_league_" + leagueUID;
      Sprite sprite = GetPrefabFromAssetBundle<Sprite>(LEAGUE_IMAGES_BUNDLE, spriteName);
      if (sprite == null)
      {
        GameLogger.Log("Cant find league image with name " + spriteName + " in bundle " + LEAGUE_IMAGES_BUNDLE, GameLogger.LogLevel.ERROR);
      }
      return sprite;
    }

    public Sprite GetCardIconForSMType(SMInfo.SMType smType)
    {
      // Concatenating the enum uses its member name, so the asset is "card_" plus that name.
      return GetPrefabFromAssetBundle<Sprite>(GENERAL_UI, "card_" + smType);
    }

    public Sprite GetSMBcgrForSMType(SMInfo.SMType smType)
    {
      return GetPrefabFromAssetBundle<Sprite>(GENERAL_UI, "smfon_" + smType);
    }

    public Sprite GetClanBadgeIcon(string name, bool back)
    {
      // back picks the "badge_back_" prefix, otherwise "badge_"; name follows it.
      string bundleName = (back) ? "badge_back_" : "badge_";
      string spriteName = bundleName + name;
      return GetPrefabFromAssetBundle<Sprite>(CLANS, spriteName);
    }

    public Sprite GetStickerSprite(string stickerType)
    {
      // Missing sticker types fall back to the "JOY" sprite.
      Sprite sprite = GetPrefabFromAssetBundle<Sprite>(COMBAT_UI, stickerType);
      if (sprite != null)
      {
        return sprite;
      }

      return GetPrefabFromAssetBundle<Sprite>(COMBAT_UI, "JOY");
    }

    public Sprite GetBoostImage(string id)
    {
      // The first lookup uses the main-scene icons, but the fallback "JOY" comes from COMBAT_UI.
      Sprite sprite = GetPrefabFromAssetBundle<Sprite>(MAIN_SCENE_ICONS, id);
      if (sprite != null)
      {
        return sprite;
      }

      return GetPrefabFromAssetBundle<Sprite>(COMBAT_UI, "JOY");
    }

    public Sprite GetCraftUpgradeBonusSprite(string id)
    {
      // A miss falls back to the "MF_UP" sprite in the same bundle.
      Sprite sprite = GetPrefabFromAssetBundle<Sprite>(MAIN_SCENE_ICONS, id);
      if (sprite != null)
      {
        return sprite;
      }

      return GetPrefabFromAssetBundle<Sprite>(MAIN_SCENE_ICONS, "MF_UP");
    }
    #endregion UI

    #region MATERIALS
    public Material GetMaterialForCharacterSkin(string charUID, string skinUID)
    {
      // No default skin handling: an empty skinUID gives "hero_" rather than
      // GetCharacterIconName's "_default" form.
      string skinName = charUID + "_" + skinUID;
      Material charSkin = GetPrefabFromAssetBundle<Material>(CHAR_SKINS_MATS, skinName);
      return charSkin;
    }
    #endregion MATERIALS

    #region Interface

    public bool HasAssetInBundle(string bundleName, string assetName)
    {
      return StreamingAssetsManager.HasAssetInBundle(bundleName, assetName);
    }

    /// <summary>
    /// Repeats the empty-name check, then delegates; a missing asset adds a second error line
    /// naming bundle and asset to the loader's own log.
    /// </summary>
    public T GetPrefabFromAssetBundle<T>(string bundleName, string assetName) where T : UnityEngine.Object
    {
      if (string.IsNullOrEmpty(bundleName) || string.IsNullOrEmpty(assetName))
      {
        GameLogger.Log("bundleName or assetName is null", GameLogger.LogLevel.ERROR);
        return null;
      }

      T tempObj = StreamingAssetsManager.GetPrefabFromAssetBundle<T>(bundleName, assetName);

      if (tempObj == null)
      {
        GameLogger.Log("ERROR !!! PREFAB IS NULL! " + bundleName + " -> " + assetName, GameLogger.LogLevel.ERROR);
      }

      return tempObj;
    }

    #endregion Interface
    #region Private

    /// <summary>
    /// Compares names ordinally; scenes other than "Main" and "Combat" trigger nothing.
    /// </summary>
    private void SceneUnloaded(Scene scene)
    {
      if (scene.name.Equals("Main", StringComparison.Ordinal))
      {
        UnloadMainSceneBundles();
      }
      if (scene.name.Equals("Combat", StringComparison.Ordinal))
      {
        UnloadCombatBundles();
      }
    }
    #endregion Private

    #region PRIVATE

    private IEnumerator PrepareCombatBundles()
    {
      yield break;
    }

    private IEnumerator PrepareMainSceneBundles()
    {
      yield break;
    }

    private void UnloadCombatBundles()
    {
      // Resources.UnloadUnusedAssets frees only assets no longer referenced; the cached bundles
      // stay open, so later getter calls reload from them.
      UnityEngine.Resources.UnloadUnusedAssets();
    }

    private void UnloadMainSceneBundles()
    {
      UnityEngine.Resources.UnloadUnusedAssets();
    }

    #endregion PRIVATE
  }
}
