/*
 * Switches on its text object on wake and can destroy itself.
 */
using DG.Tweening;
using UnityEngine;

public class HPChanging : MonoBehaviour
{
    public GameObject text;

    private void Awake()
    {
        text.SetActive(true);
    }

    public void DestroyPrefab()
    {
        Destroy(gameObject);
    }
}
