/*
 * Shows the current frame rate in the attached Text and colours it by speed, while Awake hides it
 * outside local-server setups.
 */
using UnityEngine;
using NordeRen;
using UnityEngine.UI;

namespace NordeRen {
[RequireComponent(typeof(Text))]	
public class FPSCounter : MonoBehaviour {
		
    private int prevFps;
    private Text text;
	public FPSCounter() { }

    /// <summary>
    /// Hidden whenever a NordeRen instance exists and points at a non-local server.
    /// </summary>
    void Awake () {
			if (AMonoSingleton<NordeRen>.Exist && AMonoSingleton<NordeRen>.Instance.server != Constants.Photon.ServerType.LOCAL){
				this.gameObject.SetActive(false);
			}
		}

    void Start() {
        text = GetComponent<Text>();
    }

    void Update () {
			// Rate from this one frame alone, so a 0.02 s frame gives 50.
			int currentFPS = Mathf.RoundToInt(1f/Time.deltaTime);
    	// The comparison is with the previous frame rather than the shown value, so a drift of
    	// under 10 per frame never redraws.
    	if (Mathf.Abs(prevFps - currentFPS) > 10)
    	{
				text.text = "FPS: " + currentFPS;
            SetColor(currentFPS);
        }
    	prevFps = currentFPS;
    }

    private void SetColor(int currentFPS){
			// Above 30 is green, 21 to 30 is yellow, and anything lower is red.
			if (currentFPS > 30) {
	    	text.color = Color.green;
			} else if (currentFPS > 20){
				text.color = Color.yellow;
			} else {
				text.color = Color.red;
			} 
    }
	}
}
