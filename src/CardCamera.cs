/*
 * Pans the camera sideways while cards sit near an edge. The toggle methods give UIManager a step
 * that moves the camera along its own right axis by speed world units, or cancel that step, and
 * CardCameraBound calls them.
 */
using UnityEngine;

public class CardCamera : MonoBehaviour {
    public BoxCollider leftCollider;
    Transform myTransform;
    bool isMovingLeft;
    bool isMovingRight;
    float speed = 1.0f;

    // Use this for initialization
    void Start () {
        myTransform = transform;
	}
	
	// Update is called once per frame
	void Update () {
	}

    /// <summary>
    /// How often the step runs is decided by UIManager; speed is the distance moved per call.
    /// </summary>
    public void ToggleMoveLeft(bool isTrue)
    {
        if (isTrue)
        {
            UIManager.Instance.UIReadyToMoveLeft(() =>
            {
                myTransform.Translate(-myTransform.right * speed, Space.World);
            });
        }
        else
        {
            UIManager.Instance.UICancelMoveLeft();
        }
    }

    public void ToggleMoveRight(bool isTrue)
    {
        if (isTrue)
        {
            UIManager.Instance.UIReadyToMoveRight(() =>
            {
                myTransform.Translate(myTransform.right * speed, Space.World);
            });
        }
        else
        {
            UIManager.Instance.UICancelMoveRight();
        }
    }
}
