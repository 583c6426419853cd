/*
 * Spins the object clockwise at 120 degrees per second while it is active.
 */
using UnityEngine;
using System.Collections;

public class Loader : MonoBehaviour
{
    public void EnableLoader()
    {
        // A coroutine cannot start on an inactive object, so nothing happens then; OnDisable stops
        // the spin.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(RotateCoroutine());
        }
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator RotateCoroutine()
    {
        while (true)
        {
            transform.Rotate(0, 0, -120 * Time.deltaTime);
            yield return null;
        }
    }
}
