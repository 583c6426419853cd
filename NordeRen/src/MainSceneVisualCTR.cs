/*
 * Manages the main-scene showcase: it creates a base point, places the active character model on
 * it with its skin material, and toggles the model and background. It also starts chest
 * animations, hiding the character and blocking overlay UI clicks while they play. Start must
 * create the base before UpdateActiveCharModel can parent a model under it.
 */
using UnityEngine;
using TypeDefs.Consumables;
using System;

namespace NordeRen
{

    public class MainSceneVisualCTR : AMonoSingleton<MainSceneVisualCTR>
    {
        /// <summary>
        /// Set from the spawned base's transform and used only to decide whether the base still
        /// needs creating.
        /// </summary>
        private Transform _fightMenuCharacterPosition;
        private GameObject _charModel;
        private GameObject _base;
        public GameObject BG;

        [Header("Chest animation")]
        public Transform chestPosition;

        private void Start()
        {
            if (_fightMenuCharacterPosition == null)
            {
                GameObject prefab = VAssets.Instance.GetCharacterBasePointPrefab();

                if (prefab != null)
                {
                    _base = Instantiate(prefab);
                    if(_base!=null)
                        _fightMenuCharacterPosition = _base.transform;
                }
                else
                {
                    GameLogger.Log("Base prefab is missing!", GameLogger.LogLevel.ERROR);
                }
            }

            // Runs after base creation because the model is parented under _base.
            UpdateActiveCharModel();

        }
        /// <summary>
        /// Allows to hide/show Character3D and background
        /// </summary>
        /// <param name="visible"></param>
        public void SetVisible(bool visible)
        {
            ShowHideCharModel(visible);

            if (BG != null)
                BG.SetActive(visible);

        }

        public void ShowChestAnimation(ChestContent content)
        {
            SetVisible(true);

            // The tutorial pointer is removed so that it does not overlay the chest.
            if (AMonoSingleton<TutorialManager>.Exist && AMonoSingleton<TutorialManager>.Instance.TutorialIsInProgress)
            {
                AMonoSingleton<TutorialManager>.Instance.DestroyPointer();
            }

            GameObject prefab = ChestAnimation.GetPrefab(content.type);

            if (prefab != null)
            {
                GameObject model = UnityEngine.Object.Instantiate(prefab, chestPosition);
                ChestAnimation chestAnimation = model.GetComponent<ChestAnimation>();
                if (chestAnimation != null)
                {
                    chestAnimation.Init(content);
                }

                // The character is hidden only when a chest prefab was found; on failure the scene
                // stays as SetVisible(true) left it.
                ShowHideCharModel(false);

                // Turning off the overlay canvas raycaster stops UI clicks during the animation;
                // nothing here turns it back on.
                UnityEngine.UI.GraphicRaycaster raycaster = AMonoSingleton<VUI>.Instance.OverlayCanvas.GetComponent<UnityEngine.UI.GraphicRaycaster>();

                if (raycaster != null)
                    raycaster.enabled = false;
            }
            else
            {
                GameLogger.Log("Unable to show chest animation! Prefab is NULL!", GameLogger.LogLevel.ERROR);
            }
        }

        public void ShowHideCharModel(bool enable)
        {
            if (_charModel != null)
            {
                _charModel.SetActive(enable);
            }

            if (_base != null)
            {
                _base.SetActive(enable);
            }

        }

        public void UpdateActiveCharModel()
        {
            // The old model's active state is carried over, so a hidden character stays hidden
            // after a swap; with no previous model the new one starts active.
            bool enabled = true;

            if (_charModel != null)
            {
                enabled = _charModel.activeSelf;
                // DestroyImmediate removes the old model at once, so the old and new models never
                // exist together for a frame.
                DestroyImmediate(_charModel);
            }

            GameObject prefab = VAssets.Instance.GetCharacterPrefab(NordeRen.Instance.User.Profile.ActiveCharID);
            if (prefab != null)
            {
                // Expects _base to exist; false keeps the prefab's local position relative to the
                // base.
                _charModel = Instantiate(prefab, _base.transform,false);
                _charModel.SetActive(enabled);

                Material m = VAssets.Instance.GetMaterialForCharacterSkin(NordeRen.Instance.User.Profile.ActiveCharID, NordeRen.Instance.User.ActiveCharacter.ActiveSkinID);
                var meshRenderer = _charModel.GetComponentsInChildren<SkinnedMeshRenderer>();

                if (meshRenderer!=null && m != null)
                {
                    foreach (SkinnedMeshRenderer mesh in meshRenderer)
                    {
                        // Each renderer gets its own copy of the skin material, so per-instance
                        // changes do not alter the shared asset.
                        mesh.material = new Material(m);
                    }
                }
                else
                    GameLogger.Log("Cant find meshRenderer or a material", GameLogger.LogLevel.VERBOSE);

                var boxCollider = _charModel.GetComponent<BoxCollider>();
                if (boxCollider != null)
                    boxCollider.enabled = true;
                else
                    GameLogger.Log("boxCollider not found", GameLogger.LogLevel.ERROR);
            }
        }


    }

}
