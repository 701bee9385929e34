using UnityEngine;

public class LookAtCamera : MonoBehaviour
{
    private GameObject backgroundCamera;
	// Use this for initialization
	void Start ()
	{
    }
	
	// Update is called once per frame
	void Update () {
	    
	}

    public void LookAtCameraPos(Vector3 pos)
    {
        transform.rotation = Quaternion.LookRotation(transform.position - pos);
        
    }
}
