/*
 * Caches the combat VFX prefabs for one fight and spawns instances of them under the transforms
 * that callers pass in. InitVFX must run first: it creates every dictionary, finds the result
 * text, and walks each character's deck and consumables to load prefabs from VAssets by string
 * ids. SMs are stored by uid or, failing that, by type, and consumables only by uid. Effects are
 * stored by uid and impact, with a fallback per impact for add and remove, and a fixed set of
 * named extras is loaded as well. The spawn methods read only these caches and load nothing, so an
 * id missing at init produces no VFX.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TypeDefs.Character;
using TypeDefs.Combat;

namespace NordeRen
{
    /// <summary>
    /// This controller is responsible for spawning in game SM/Consumables/Effects/Conditions VFX effects.
    /// It has collections of VFX prefabs used during combat and can instatniate new VFX from prefab by UID/type.
    /// </summary> 
    public class CombatVFXCTR : MonoBehaviour
    {
        /// <summary>
        /// Set in InitVFX; TurnResultIndication forwards to it, so it must not be called before
        /// InitVFX.
        /// </summary>
        ResultIndicationText resIndiText;
        /// <summary>
        /// Keyed by the bare SM uid, without the "SM_UID_" prefix used to load the asset.
        /// </summary>
        Dictionary<string, GameObject> _smVFXByUID;
        /// <summary>
        /// Filled only for SMs that had no uid-specific asset, and at most one entry per type.
        /// </summary>
        Dictionary<SMInfo.SMType, GameObject> _smVFXByType;
        Dictionary<string, GameObject> _consumVFXByUID;
        /// <summary>
        /// Keyed by the full asset id "E_UID_&lt;eUID&gt;_&lt;impact&gt;", the same string
        /// GetEffectPrefab and EffectAffect build for lookup.
        /// </summary>
        Dictionary<string, GameObject> _effectsVFXByUID;
        /// <summary>
        /// Keyed by "E_IMPACT_&lt;impact&gt;_ADD" or "E_IMPACT_&lt;impact&gt;_REMOVE"; used when an
        /// effect has no uid-specific entry.
        /// </summary>
        Dictionary<string, GameObject> _effectsVFXByImpact;
        Dictionary<string, GameObject> _arenaConditions;
        /// <summary>
        /// Keyed by the fixed names in InitOtherEffects; only assets that were found get an entry.
        /// </summary>
        Dictionary<string, GameObject> _otherEffects;

        /// <summary>
        /// Holds only the opponent selection markers, so that SelectOpponent(null) can destroy
        /// them; other spawned VFX are not tracked.
        /// </summary>
        List<GameObject> _spawedVFXs;

        #region Unity Methods
        /// <summary>
        /// Clearing drops the cached prefab references only; no GameObject is destroyed, and the
        /// markers listed in _spawedVFXs are just forgotten.
        /// </summary>
        void OnDestroy()
        {
            DestroyVFXCollection(_smVFXByUID);
            DestroyVFXCollection(_smVFXByType);
            DestroyVFXCollection(_consumVFXByUID);
            DestroyVFXCollection(_effectsVFXByUID);
            DestroyVFXCollection(_effectsVFXByImpact);
            DestroyVFXCollection(_arenaConditions);
            if (_spawedVFXs != null)
                _spawedVFXs.Clear();
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Fill all VFX prefabs collection and prepare VFXCTR for clean instantiation.
        /// Needed for better performance during combat. Should be call in combat's controller StartCombat method for each combat.
        /// </summary>
        /// <param name="info"> CombataStateInfo </param>
        /// <param name="props"> CombatArena cond data </param>
        public void InitVFX(CombatStateInfo info, ArenaProperties props)
        {
            // Needs an active object tagged ResultIndicationText that carries the component;
            // without one this line throws.
            resIndiText = GameObject.FindGameObjectWithTag("ResultIndicationText").GetComponent<ResultIndicationText>();

            // New dictionaries on every call, so caches from the previous combat are discarded
            // rather than merged.
            _smVFXByUID = new Dictionary<string, GameObject>();
            _smVFXByType = new Dictionary<SMInfo.SMType, GameObject>();
            _consumVFXByUID = new Dictionary<string, GameObject>();

            _effectsVFXByUID = new Dictionary<string, GameObject>();
            // Added without a null check, so this entry may hold null; the spawn paths test the
            // prefab before instantiating. Because the key is already present,
            // InitVFXForEffectsValsBase will not load it again.
            string uid = "E_UID_E_RESURRECTION_HELPER_POSITIVE";
            GameObject obj = VAssets.Instance.GetCombatVFX(uid);
            _effectsVFXByUID.Add(uid, obj);

            _effectsVFXByImpact = new Dictionary<string, GameObject>();
            _arenaConditions = new Dictionary<string, GameObject>();
            _otherEffects = new Dictionary<string, GameObject>();
            _spawedVFXs = new List<GameObject>();

            InitVFXForCharacters(info);
            InitVFXForArenaConditions(props);

            InitOtherEffects();
        }

        public void TurnResultIndication(TypeDefs.Combat.PlayerTurnResult.ResultType result) {

            resIndiText.Show(result);

        }

        /// <summary>
        /// A non-null list places one marker on each transform, and an empty list places none; null
        /// destroys every tracked marker. Calling it twice with lists stacks markers until the null
        /// call.
        /// </summary>
        public void SelectOpponent(List<Transform> transforms)
        {
            if (transforms != null)
            {
                if (_otherEffects.ContainsKey("CHOOSE_OPPONENT"))
                {
                    GameObject prefab = _otherEffects["CHOOSE_OPPONENT"];
                    if (prefab == null)
                        return;

                    for (int i = 0; i < transforms.Count; i++)
                    {
                        GameObject vfx = GameObject.Instantiate(prefab, transforms[i]);
                        _spawedVFXs.Add(vfx);
                    }
                }
            }
            else
            {
                // Destroying then clearing keeps the list from holding references to destroyed
                // objects.
                foreach (GameObject vfx in _spawedVFXs)
                {
                    GameObject.Destroy(vfx);
                }
                _spawedVFXs.Clear();
            }

        }

        /// <summary>
        /// Unknown names are ignored; the instance is not tracked and has to remove itself, for
        /// example through CombatVFXObject.
        /// </summary>
        public void OtherEffect(string uid, Transform parent)
        {
            if (_otherEffects.ContainsKey(uid))
            {
                GameObject.Instantiate(_otherEffects[uid], parent);
            }
        }

        /// <summary>
        /// Spawn VFX attached to propper SM.
        /// Firstly find in _smVFXByUID collection propper VFX prefab (corresponded to current SM); if not finding, find by type in _smVFXByType collection.
        /// </summary>
        /// <param name="sm"></param>
        /// <param name="parent"></param>
        public void UseSM(TypeDefs.Character.Specials.UseMove sm, Transform parent, Transform parent_2 = null)
        {
            // GetSMPrefab dereferences sm, so this guard must stay ahead of it.
            if (sm == null || string.IsNullOrEmpty(sm.moveID))
                return;

            GameObject prefab = GetSMPrefab(sm);

            if (prefab != null)
            {
                // A prefab without CombatVFXObject is never spawned here. Only OPPONENT redirects
                // to parent_2, and only when parent_2 is given; SELF and ARENA both use parent.
                CombatVFXObject comp = prefab.GetComponent<CombatVFXObject>();

                if (comp != null)
                {
                    Transform vfxParent = parent;
                    if (comp.location == CombatVFXObject.SpawnLocation.OPPONENT && parent_2 != null)
                        vfxParent = parent_2;

                    GameObject.Instantiate(prefab, vfxParent);
                }
            }
        }
        /// <summary>
        /// Spawn VFX attached to propper consumable.
        /// It should find VFX only by consumable UID. We dont use Type for spawning VFX for cosumables.
        /// </summary>
        /// <param name="sm"></param>
        /// <param name="parent"></param>
        public void UseConsum(TypeDefs.Character.Specials.UseMove sm, Transform parent, Transform parent_2 = null)
        {
            if (sm == null || string.IsNullOrEmpty(sm.moveID))
                return;

            // No type fallback here; the moveID must equal the consumable uid that
            // InitVFXForConsum cached.
            if (_consumVFXByUID.ContainsKey(sm.moveID))
            {
                GameObject prefab = _consumVFXByUID[sm.moveID];

                if (prefab != null)
                {
                    CombatVFXObject comp = prefab.GetComponent<CombatVFXObject>();
                    if (comp != null)
                    {
                        Transform vfxParent = parent;
                        if (comp.location == CombatVFXObject.SpawnLocation.OPPONENT && parent_2 != null)
                            vfxParent = parent_2;

                        GameObject.Instantiate(prefab, vfxParent);
                    }
                }
            }
        }

        /// <summary>
        /// Spawn VFX attached to recieved effect. Attached to [parent] CC avatar.
        /// </summary>
        /// <param name="effect"> Recieved effect to visualize. </param>
        /// <param name="parent"> Should be CC avatar. </param>
        /// <param name="cc"></param>
        public void EffectADD(Effect effect, Transform parent, CombatCharacter cc = null)
        {
            if (effect == null || string.IsNullOrEmpty(effect.uid))
                return;

            // true selects the "_ADD" fallback when no uid-specific prefab exists; unlike the SM
            // paths, no CombatVFXObject is required.
            GameObject prefab = GetEffectPrefab(effect, true);

            if (prefab != null)
            {
                GameObject.Instantiate(prefab, parent);
            }
        }
        /// <summary>
        /// Spawn VFX attached to recieved effect. Attached to [parent] CC avatar. 
        /// </summary>
        /// <param name="effect"> Recieved effect to visualize. </param>
        /// <param name="parent"> Should be CC avatar. </param>
        /// <param name="cc"></param>
        public void EffectREMOVE(Effect effect, Transform parent, CombatCharacter cc = null)
        {
            if (effect == null || string.IsNullOrEmpty(effect.uid))
                return;

            // The remove VFX plays only while remained is above zero; at zero or below nothing
            // spawns.
            if (effect.remained > 0)
            {
                GameObject prefab = GetEffectPrefab(effect, false);

                if (prefab != null)
                {
                    GameObject.Instantiate(prefab, parent);
                }
            }
        }
        /// <summary>
        /// Spawn VFX attached to recieved effect affection. Attached to [parent] CC avatar. 
        /// </summary>
        /// <param name="eAffect"> Recieved effect affection to visualize. </param>
        /// <param name="parent"> Should be CC avatar. </param>
        /// <param name="cc"></param>
        public void EffectAffect(TypeDefs.Combat.Effects.EffectAffect eAffect, Transform parent, CombatCharacter cc = null)
        {
            if (eAffect == null || eAffect.deltaHP == 0)
                return;

            // The sign of deltaHP picks the key: deltaHP = -5 gives "E_UID_E_HP_MF_NEGATIVE". Such
            // a key exists only if an effect with eUID "E_HP_MF" and that impact was cached during
            // init.
            string ID = "E_UID_E_HP_MF_" + ((eAffect.deltaHP > 0) ? "POSITIVE" : "NEGATIVE");

            if (_effectsVFXByUID.ContainsKey(ID))
            {
                GameObject prefab = _effectsVFXByUID[ID];

                if (prefab != null)
                {
                    GameObject.Instantiate(prefab, parent);
                }
            }
        }

        /// <summary>
        /// Spawn VFX attached to current arena's condition.
        /// </summary>
        public void SpawnArenaConditionsVFX()
        {
        }
        #endregion
        #region Private Methods
        void InitVFXForCharacters(CombatStateInfo info)
        {
            if (info == null || info.teams == null || info.teams.Count == 0)
            {
                GameLogger.Log("CombatVFXCTR Initialization ERROR!", GameLogger.LogLevel.VERBOSE);
                return;
            }

            // teams maps each group to an int-keyed set of characters; null characters are
            // skipped.
            foreach (Dictionary<int, CombatCharacter> charGroup in info.teams.Values)
            {
                foreach (CombatCharacter cc in charGroup.Values)
                {
                    if (cc is null)
                        continue;
                    if (cc.Hand != null)
                    {
                        if (cc.Deck.Count > 0)
                        {
                            // Each SM in the deck is cached, and InitVFXForSM also caches the
                            // effects it carries.
                            foreach (SMBase sm in cc.Deck)
                            {
                                InitVFXForSM(sm);
                            }
                        }
                    }
                    if (cc.Consumables != null)
                    {
                        if (cc.Consumables.Count > 0)
                        {
                            // Each consumable is cached by uid together with its effects.
                            foreach (TypeDefs.Consumables.Consumable consum in cc.Consumables)
                            {
                                InitVFXForConsum(consum);
                            }
                        }
                    }
                }
            }
        }

        void InitVFXForArenaConditions(ArenaProperties props)
        {
            if (props == null || props.conditions == null || props.conditions.Count==0)
                return;
        }

        void InitVFXForSM(SMBase sm)
        {
            if (sm == null || string.IsNullOrEmpty(sm.uid))
            {
                GameLogger.Log("InitVFXForSM ERROR! Bad SMBase data!", GameLogger.LogLevel.VERBOSE);
                return;
            }

            // sm.lvl and its eVals are dereferenced without checks, so an SM must carry level
            // data.
            foreach (EVals eVals in sm.lvl.eVals)
            {
                InitVFXForEffects(eVals);
            }

            // Example: uid "A1" loads "SM_UID_A1" and is stored under "A1". UseSM finds it only
            // when the UseMove's moveID is also "A1".
            if (!_smVFXByUID.ContainsKey(sm.uid))
            {
                GameObject obj = VAssets.Instance.GetCombatVFX("SM_UID_" + sm.uid);

                if (obj != null)
                {
                    _smVFXByUID.Add(sm.uid, obj);
                }
                else if (!_smVFXByType.ContainsKey(sm.type))
                {
                    obj = VAssets.Instance.GetCombatVFX("SM_TYPE_" + sm.type.ToString());

                    if (obj != null)
                    {
                        _smVFXByType.Add(sm.type, obj);
                    }
                }
            }
        }

        void InitVFXForConsum(TypeDefs.Consumables.Consumable cons)
        {
            // Logs every consumable uid, or an empty string when data is missing, before
            // validation.
            GameLogger.Log("CONSUMABLE: " + ((cons != null && cons.data != null) ? cons.data.uid : ""), GameLogger.LogLevel.WARNING);
            if (cons == null || cons.data == null || string.IsNullOrEmpty(cons.data.uid))
            {
                GameLogger.Log("InitVFXForConsum ERROR! Bad consumable data!", GameLogger.LogLevel.VERBOSE);
                return;
            }

            if (cons.data.effects != null)
            {
                foreach (EVals eVals in cons.data.effects)
                {
                    InitVFXForEffects(eVals);
                }
            }

            if (!_consumVFXByUID.ContainsKey(cons.data.uid))
            {
                // Stored under the bare uid; UseConsum matches it against UseMove.moveID.
                GameObject obj = VAssets.Instance.GetCombatVFX("CONS_UID_" + cons.data.uid);

                if (obj != null)
                {

                    _consumVFXByUID.Add(cons.data.uid, obj);

                }
            }
        }

        void InitVFXForEffects(EVals eVals)
        {
            if (eVals == null || eVals.eValsBase == null)
            {
                return;
            }

            // The primary effect is cached first, then any extra effects in moreEffects.
            InitVFXForEffectsValsBase(eVals.eValsBase);

            if (eVals.moreEffects != null)
            {
                foreach (EValsBase eBase in eVals.moreEffects)
                {
                    InitVFXForEffectsValsBase(eBase);
                }
            }
        }

        void InitVFXForEffectsValsBase(EValsBase eBase)
        {
            if (eBase == null || string.IsNullOrEmpty(eBase.eUID))
                return;

            // Example: eUID "X" with impact N gives "E_UID_X_N". If that asset is missing, both
            // "E_IMPACT_N_ADD" and "E_IMPACT_N_REMOVE" are tried, each at most once per impact.
            string IdUID = "E_UID_" + eBase.eUID + "_" + eBase.impact.ToString();

            if (!_effectsVFXByUID.ContainsKey(IdUID))
            {
                GameObject obj = VAssets.Instance.GetCombatVFX(IdUID);

                if (obj != null)
                {
                    _effectsVFXByUID.Add(IdUID, obj);
                }
                else
                {
                    string IdAdd = "E_IMPACT_" + eBase.impact.ToString() + "_ADD";

                    if (!_effectsVFXByImpact.ContainsKey(IdAdd))
                    {
                        obj = VAssets.Instance.GetCombatVFX(IdAdd);

                        if (obj != null)
                        {
                            _effectsVFXByImpact.Add(IdAdd, obj);
                        }
                    }

                    string IdRemove = "E_IMPACT_" + eBase.impact.ToString() + "_REMOVE";

                    if (!_effectsVFXByImpact.ContainsKey(IdRemove))
                    {
                        obj = VAssets.Instance.GetCombatVFX(IdRemove);

                        if (obj != null)
                        {
                            _effectsVFXByImpact.Add(IdRemove, obj);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads "ARENA_COND_&lt;condition&gt;" but stores it under the bare condition name;
        /// repeated names are loaded once.
        /// </summary>
        void InitArenaCondtion(string condition)
        {
            if (string.IsNullOrEmpty(condition))
            {
                GameLogger.Log("InitArenaCondtion ERROR! Bad condition data!", GameLogger.LogLevel.VERBOSE);
                return;
            }

            if (!_arenaConditions.ContainsKey(condition))
            {
                GameObject obj = VAssets.Instance.GetCombatVFX("ARENA_COND_" + condition);

                if (obj != null)
                {
                    _arenaConditions.Add(condition, obj);
                    GameLogger.Log(string.Format("VFX ARENA COND  {0} ", condition), GameLogger.LogLevel.ERROR);
                }
            }
        }

        void InitOtherEffects()
        {
            // These strings are both the asset ids and the dictionary keys, so SelectOpponent's
            // "CHOOSE_OPPONENT" and the uid given to OtherEffect must match them exactly.
            string[] arr = new string[]
            {
                "HIT",
                "CRIT_HIT",
                "CHOOSE_OPPONENT",
                "CRIT_VFX",
                "DODGE",
                "DEAD_VFX",
            };

            for (int i = 0; i < arr.Length; i++)
            {
                if (!_otherEffects.ContainsKey(arr[i]))
                {
                    GameObject obj = VAssets.Instance.GetCombatVFX(arr[i]);
                    if (obj != null)
                    {
                        _otherEffects.Add(arr[i], obj);
                    }
                }
            }
        }

        /// <summary>
        /// Prefers the uid entry and falls back to the type entry; returns null when neither
        /// exists, and UseSM then spawns nothing.
        /// </summary>
        GameObject GetSMPrefab(TypeDefs.Character.Specials.UseMove sm)
        {
            GameObject prefab = null;

            if (_smVFXByUID.ContainsKey(sm.moveID))
            {
                prefab = _smVFXByUID[sm.moveID];
            }
            else if (_smVFXByType.ContainsKey(sm.type))
            {
                prefab = _smVFXByType[sm.type];
            }

            return prefab;
        }

        GameObject GetEffectPrefab(Effect effect, bool toAdd)
        {
            GameObject prefab = null;

            // Builds the same key format as InitVFXForEffectsValsBase. A uid-specific prefab
            // serves both add and remove; only the impact fallback differs by suffix.
            string IdUID = "E_UID_" + effect.uid + "_" + effect.impact.ToString();

            if (_effectsVFXByUID.ContainsKey(IdUID))
            {
                prefab = _effectsVFXByUID[IdUID];
            }
            else
            {
                string key = "E_IMPACT_" + effect.impact.ToString() + ((toAdd) ? "_ADD" : "_REMOVE");
                if (_effectsVFXByImpact.ContainsKey(key))
                {
                    prefab = _effectsVFXByImpact[key];
                }
            }

            return prefab;
        }

        /// <summary>
        /// The non-generic IDictionary lets one method accept both the string-keyed and the
        /// enum-keyed dictionaries; it only clears them.
        /// </summary>
        void DestroyVFXCollection(System.Collections.IDictionary collection)
        {
            if (collection == null)
                return;

            collection.Clear();
        }
        #endregion

    }
}
