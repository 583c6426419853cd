/*
 * Plays animation triggers picked in a dropdown on the camera and on the player and enemy models
 * at two points. Picking DODGE or HIT makes the enemy attack with trigger A so the player reacts;
 * any other pick runs the player's attack. StartDefenderAnimation then plays the reacting side,
 * and for the enemy that is HIT.
 */
using UnityEngine;
using UnityEngine.UI;
using NordeRen;


public class TestingCamera : MonoBehaviour {

	public Dropdown dropdown;
	public Button button;

	public Camera myCam;
	public Transform playerPoint;
	public Transform enemyPoint;

	private bool isDefense;
	private string trigger = "A";

	// Use this for initialization
	void Start () {
		dropdown.onValueChanged.AddListener (OnChange);
		button.onClick.AddListener (OnClick);
	}

	public void StartDefenderAnimation(){
		if (isDefense){
			PlayPlayerAnimation();
		} else {
			PlayEnemyAnimation("HIT");
		}
	}

	void OnClick(){
		if (trigger == "DODGE" || trigger == "HIT"){
			isDefense = true;
			PlayEnemyAnimation("A");
		} else {
			isDefense = false;
			PlayPlayerAnimation();
		}
	}

	void PlayEnemyAnimation(string enemyTrigger){
		// Expects each point's model to be its first child.
		if(enemyPoint.GetChild (0).GetComponent<Animator> () != null){
			enemyPoint.GetChild (0).GetComponent<Animator> ().SetTrigger (enemyTrigger);
		}
	}

	void PlayPlayerAnimation(){
		if (myCam.gameObject.GetComponent<Animator> () != null) {
			myCam.gameObject.GetComponent<Animator> ().SetTrigger (trigger);
		}
		if(playerPoint.GetChild (0).GetComponent<Animator> () != null){
			playerPoint.GetChild (0).GetComponent<Animator> ().SetTrigger (trigger);
		}
	}

	void OnChange(int arg0){
		// The trigger is the visible option label, not the dropdown index.
		trigger = dropdown.GetComponentInChildren<Text> ().text;
	}

}
