/*
 * Opens a web page on click. The link is forcePageUrl when that is set, otherwise the entry chosen
 * by pageNUm from the configured page list. It is then passed through VLocale.Text, checked, and
 * opened in the in-app browser on mobile or through Application.OpenURL elsewhere. An empty or
 * unparseable link only logs an error.
 */
namespace NordeRen
{
    using System;
    using TypeDefs.General;
    using UnityEngine;

    /// <summary>
    /// Unity adds a DragBlocker when this component is added to an object that lacks one.
    /// </summary>
    [RequireComponent(typeof(DragBlocker))]
    public class OpenBrowserBtn : MonoBehaviour
    {
        public int pageNUm;
        public string forcePageUrl;
        
        public void OnClick()
        {
            string linkToOpen = null;
            if (!string.IsNullOrEmpty(forcePageUrl))
            {
                linkToOpen = forcePageUrl;
            }
            else
            {
                linkToOpen = GetPageURL();
            }
            
            if (!string.IsNullOrEmpty(linkToOpen))
            {
                // The localized text, not the raw value, is what gets validated and opened.
                linkToOpen = AMonoSingleton<VLocale>.Instance.Text(linkToOpen);
            }

            if (!string.IsNullOrEmpty(linkToOpen) && CheckURLValid(linkToOpen))
            {
                if (Application.isMobilePlatform)
                {
                    // The in-app browser shows the localized browser title instead of the URL.
                    var displayOptions = new InAppBrowser.DisplayOptions
                    {
                        displayURLAsPageTitle = false,
                        pageTitle = AMonoSingleton<VLocale>.Instance.Text("SID_BROWSER_TITLE")
                    };

                    //open in Browser
                    InAppBrowser.OpenURL(linkToOpen, displayOptions);
                }
                else
                {
                    Application.OpenURL(linkToOpen);
                }
            }
            else
            {
                GameLogger.Log("Unable to open empty or not valid page URL!", GameLogger.LogLevel.ERROR);
            }
        }

        private string GetPageURL()
        {
            if (AMonoSingleton<VConfigs>.Exist)
            {
                var settings = AMonoSingleton<VConfigs>.Instance.GetSettings();
                if (settings != null)
                {
                    var pageURLs = settings.pageURLs;
                    if (pageURLs != null)
                    {
                        var urlNum = 0;
                        // Index 0 is the fallback for zero, negative or too-large numbers: with
                        // five URLs, pageNUm 3 gives entry 3, while 0, -1 or 7 give entry 0.
                        if (pageNUm > 0 && pageNUm < pageURLs.Count)
                        {
                            urlNum = pageNUm;
                        }

                        return pageURLs[urlNum];
                    }
                }
            }

            // Null when the config singleton, its settings or the URL list is missing; OnClick
            // then logs the error.
            return null;
        }

        private bool CheckURLValid(string strURL)
        {
            Uri uriResult;
            const UriKind uriKind = UriKind.RelativeOrAbsolute;
            // Only checks that Uri.TryCreate can parse the string as a relative or absolute URI.
            return Uri.TryCreate(strURL, uriKind, out uriResult);
        }
    }
}
