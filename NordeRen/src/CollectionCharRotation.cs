using UnityEngine;
using NordeRen.StaticData;

public class CollectionCharRotation : MonoBehaviour
{
    public float deltaX;
    
    private void OnEnable()
    {        
    }

    // Update is called once per frame
    void Update()
    {
        // Rotates deltaX degrees per frame, so the speed depends on the frame rate.
        gameObject.transform.Rotate(new Vector3(0, deltaX, 0));
    }
}
