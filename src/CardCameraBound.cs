/*
 * A trigger zone on one side of the camera, whose parent must carry a CardCamera. It counts
 * colliders on the MyCard layer inside it, starting the pan toward its side when a card enters and
 * stopping it once the last card leaves.
 */
using UnityEngine;

public class CardCameraBound : MonoBehaviour {
    public enum Side { Left, Right }
    public Side side;
    CardCamera cardCamera;
    int cardCount;

	// Use this for initialization
	void Start () {
        cardCamera = transform.parent.GetComponent<CardCamera>();
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("MyCard"))
        {            
            // Each entering card calls the toggle again, so three cards in the zone cause three
            // start calls but only one stop call, made when the count falls back to 0.
            cardCount++;
            if (cardCount > 0)
            {
                if (side == Side.Left)
                {
                    cardCamera.ToggleMoveLeft(true);
                }
                else if (side == Side.Right)
                {
                    cardCamera.ToggleMoveRight(true);
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("MyCard"))
        {            
            cardCount--;
            if (cardCount <= 0)
            {
                if (side == Side.Left)
                {
                    cardCamera.ToggleMoveLeft(false);
                }
                else if (side == Side.Right)
                {
                    cardCamera.ToggleMoveRight(false);
                }
            }
        }
    }
}
