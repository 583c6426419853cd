/*
 * Drives a tabbed character panel whose tab 0 shows the spec subpanel and tab 1 the gear subpanel.
 * Init connects each tab button to OpenTabPage and opens the requested tab. Each subpanel is
 * initialised the first time its tab opens while its IsInit is false. Show and Hide fade a
 * CanvasGroup with DOTween, and IsHiding prevents a second hide and lets Show cancel a running
 * one.
 */
using DG.Tweening;
using TypeDefs;
using TypeDefs.Character;
using UnityEngine;
using UnityEngine.Events;

namespace NordeRen
{
    public class EditSpecConsumPanel: GeneralPanelShowHide
    {
        #region UI components

        /// <summary>
        /// Parallel to tabsList by index: OpenTabPage activates the page at each tab's index, and
        /// Init expects page 0 to hold EditSpecSubpanel and page 1 EditGearsSubpanel.
        /// </summary>
        public GameObject[]         pagesArray;
        public Transform            tabsContainer;
        public TabView[]             tabsList;
        public CanvasGroup canvasGroup;

        #endregion

        #region Private Data

        private int _activeTabIndex;

        private Character     _characterInfo;

        private UnityAction _closeCallback;

        private EditSpecSubpanel _editSpecSubpanel;
        private EditGearsSubpanel _editGearsSubpanel;

        #endregion

        public void Init(Character characterInfo, int tabIndexOpen, UnityAction closeCallback)
        {
            _characterInfo = characterInfo;
            _closeCallback = closeCallback;


            _editSpecSubpanel     = pagesArray[0].GetComponent<EditSpecSubpanel>();
            _editGearsSubpanel = pagesArray[1].GetComponent<EditGearsSubpanel>();

            for (int i = 0; i < tabsList.Length; i++)
            {
                int index = i;
                // Each tab is given its own index, which it passes back to OnTabButtonClick.
                tabsList[i].Init(
                    index,
                    OnTabButtonClick
                );
            }

            OpenTabPage(tabIndexOpen);
            VUI.Instance.ShowHintAnimation(false);
        }

        /// <summary>
        /// Cancelling a running hide stops its OnComplete from deactivating or destroying the
        /// panel; the fade-in then starts from alpha 0 after a 0.2 s delay.
        /// </summary>
        public override void Show()
        {
            if (IsHiding)
            {
                StopHiding();
            }

            gameObject.SetActive(true);
            canvasGroup.alpha = 0;

            canvasGroup.DOFade(1,0.3f).SetDelay(0.2f);
        }

        /// <summary>
        /// Further calls are ignored while a fade-out runs; after 0.3 s, OnCompleteHide runs and
        /// the panel is either destroyed or deactivated.
        /// </summary>
        public override void Hide(bool isDestroy)
        {
            if (IsHiding)
            {
                return;
            }

            IsHiding = true;
            var twn = canvasGroup.DOFade(0, 0.3f);

            if (isDestroy)
            {
                twn.OnComplete(() => {

                    OnCompleteHide();

                    Destroy(gameObject);
                });
            }
            else
            {
                twn.OnComplete(() => {

                    OnCompleteHide();

                    gameObject.SetActive(false);
                });
            }
            
        }

        private void OnTabButtonClick(int tabIndexOpen)
        {
            OpenTabPage(tabIndexOpen);
        }

        /// <summary>
        /// DOKill stops the CanvasGroup tweens without completing them, so a pending hide's
        /// OnComplete never fires.
        /// </summary>
        protected override void StopHiding()
        {
            canvasGroup.DOKill();
            IsHiding = false;
        }

        private void OpenTabPage(int tabIndexOpen)
        {
            _activeTabIndex = tabIndexOpen;
            for (int i = 0; i < tabsList.Length; i++)
            {
                bool flag = (i == _activeTabIndex);
                tabsList[i].Switch(flag);

                pagesArray[i].SetActive(flag);
            }

            // Only the tab being opened is initialised, and only while its IsInit is false.
            if (tabIndexOpen == 0 && !_editSpecSubpanel.IsInit)
            {
                _editSpecSubpanel.Init(_characterInfo, _closeCallback);
            }
            else if(tabIndexOpen == 1 && !_editGearsSubpanel.IsInit)
            {
                _editGearsSubpanel.Init(_characterInfo, _closeCallback);
            }
        }

        public static GameObject GetPrefab()
        {
            return VAssets.Instance.GetMainScenePrefab("EditSpecConsumPanel");
        }
    }
}
