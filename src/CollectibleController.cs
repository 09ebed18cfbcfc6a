/*
 * Spins its object around the local Y axis at 180 degrees per second.
 */
using UnityEngine;

public class CollectibleController : MonoBehaviour 
{
    void Start () 
	{
	
	}

	void Update () 
	{
        transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles + new Vector3(0, Time.deltaTime * 180f, 0));
	}
}
