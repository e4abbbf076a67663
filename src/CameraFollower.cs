/*
 * Each frame, eases the camera toward a point behind the followed object, at a rate scaled by
 * frame time.
 */
using UnityEngine;

public class CameraFollower : MonoBehaviour
{
    public GameObject ObjectToFollow;

    private void Update()
    {
        var position = ObjectToFollow.transform.position;
        while (position.y < transform.position.y)  
        {
            position += -transform.forward * 0.5f;
        }
        transform.position = Vector3.Lerp(transform.position, position, Time.deltaTime * 3);
    }
}
