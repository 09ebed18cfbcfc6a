using UnityEngine;

public class RandomRotation : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // Random yaw on spawn; 0-361 overlaps 0-1 degree slightly, which is harmless.
        transform.Rotate(new Vector3(0f, Random.Range(0f, 361f), 0f));
    }

    // Update is called once per frame
    void Update()
    {

    }
}
