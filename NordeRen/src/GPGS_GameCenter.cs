/*
 * Activates the Google Play Games social platform, starts sign-in of the local user, and lets a
 * coroutine caller wait until the sign-in callback has run. On success, the authenticated user's
 * id is stored in the VConfigs singleton's GPGSID.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace NordeRen
{
    public class GPGS_GameCenter : MonoBehaviour
    {
        private bool initDone = false;

        public IEnumerator InitGameCenter()
        {
            // Activate the Google Play Games platform
            GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
            GooglePlayGames.PlayGamesPlatform.Activate();
            Social.localUser.Authenticate(OnAuthResult);

            // Checks once per frame and ends only after OnAuthResult sets initDone, whether
            // sign-in succeeded or failed.
            while (!initDone)
            {
                yield return null;
            }
        }

        private void OnAuthResult(bool success)
        {
            if (success)
            {
                // Sign in successful, handle it ...
                if (Social.localUser.authenticated)
                {
                    AMonoSingleton<VConfigs>.Instance.GPGSID = Social.localUser.id;

                }
            }
            else
            {
                // Sign in failed for some reason
                GameLogger.Log("GAME SERVICES! Authentication FAILED", GameLogger.LogLevel.ERROR);
            }

            // Set on both branches so the waiting coroutine also ends after a failure. It is never
            // cleared, so a later InitGameCenter call stops waiting at once instead of waiting for
            // its own result.
            initDone = true;
        }
    }
}
