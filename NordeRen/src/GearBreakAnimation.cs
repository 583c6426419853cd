/*
 * Drives a gear's durability-drop animation. Init shows one point above the final durability,
 * StartAnimation enables the Animator, and OnNeedChangeCurrentDurability swaps in the final value.
 */
using UnityEngine;
using UnityEngine.UI;

public class GearBreakAnimation : MonoBehaviour
{
    private int _finalDurability;
    private Text _currentDurabilityLabel;

    public void Init(Text currentDurabilityLabel, int finalDurability)
    {
        _currentDurabilityLabel = currentDurabilityLabel;
        _finalDurability = finalDurability;
        // A final durability of 4 first shows 5.
        _currentDurabilityLabel.text = (_finalDurability + 1).ToString();
    }

    public void StartAnimation()
    {
        GetComponent<Animator>().enabled = true;
    }

    private void OnNeedChangeCurrentDurability()
    {
        _currentDurabilityLabel.text = _finalDurability.ToString();
    }
}
