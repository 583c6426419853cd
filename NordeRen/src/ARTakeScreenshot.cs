/*
 * Saves a PNG of the full screen into the app's persistent data folder when the attached button is
 * clicked. The click starts a coroutine, and a busy flag drops further clicks until the file is
 * written.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class ARTakeScreenshot : MonoBehaviour
    {
        Button button;
        bool _isProcessing = false;

        public int valueX = 1000;
        public int valueY = 1000;

        public float startX;
        public float startY;

        void Start()
        {
            this.button = this.GetComponent<Button>();
            this.button.onClick.AddListener(this.OnButtonClick);
        }

        void OnButtonClick()
        {
            if (this._isProcessing)
                return;

            this.StartCoroutine(CaptureScreenshot());
        }

        public IEnumerator CaptureScreenshot()
        {
            this._isProcessing = true;

            // Waiting for the end of the frame lets ReadPixels copy the fully rendered frame.
            yield return new WaitForEndOfFrame();

            var screenTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, true);

            screenTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            screenTexture.Apply();

            byte[] dataToSave = screenTexture.EncodeToPNG();
            // Unity textures are not freed by garbage collection, so this one is destroyed once
            // its PNG bytes exist.
            Destroy(screenTexture);

            var destination =
                Path.Combine(Application.persistentDataPath, DateTime.Now.ToString("yyyy-MM-dd-HHmmss") + ".png");
            File.WriteAllBytes(destination, dataToSave);

            this._isProcessing = false;
        }
    }
}
