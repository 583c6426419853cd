/*
 * Shows one sprite per turn result and plays the PLAY animation trigger.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NordeRen
{
    public class ResultIndicationText : MonoBehaviour
    {

        public Image image;
        public Sprite[] sprites;

        public void Show(TypeDefs.Combat.PlayerTurnResult.ResultType finalResult)
        {

            // sprites needs at least four entries, in the order DOGE 0, HIT 1, MISS 2, CRIT 3. Any
            // other value keeps the current sprite but still plays the trigger, and an Animator
            // must be present on this object.
            switch (finalResult)
            {
                case TypeDefs.Combat.PlayerTurnResult.ResultType.HIT:
                    image.sprite = sprites[1];
                    break;
                case TypeDefs.Combat.PlayerTurnResult.ResultType.MISS:
                    image.sprite = sprites[2];
                    break;
                case TypeDefs.Combat.PlayerTurnResult.ResultType.CRIT:
                    image.sprite = sprites[3];
                    break;
                case TypeDefs.Combat.PlayerTurnResult.ResultType.DOGE:
                    image.sprite = sprites[0];
                    break;

            }
           
            GetComponent<Animator>().SetTrigger("PLAY");

        }
    }
}
