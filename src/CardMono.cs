/*
 * Scene object for one card. It reads its suit, rank and ID from its GameObject name, rises or
 * lowers when clicked while on the MyCard layer, and reports each click through OnCardClick or
 * OnCardClickCancel as (suit, rank, ID). Restart detaches it, makes its Rigidbody kinematic, moves
 * it to the Default layer, rotates it 180 degrees about X and clears both callbacks.
 */
using UnityEngine;
using System;

public class CardMono : MonoBehaviour {
    int mySuit;
    int myRank;
    int myID;
    Transform myTransform;
    public Action<int, int, int> OnCardClick;
    public Action<int, int, int> OnCardClickCancel;

    public bool isUp = false;
    Vector3 upPos = new Vector3(0f, 3f, 0f);
    Vector3 posBeforeClick;
    Vector3 childPosBeforeClick;

    public int ID { get { return myID; } }

    // Use this for initialization
    void Start ()
    {
        string name = gameObject.name;
        // The name must read suit_rank_ID with numeric parts; for example, "2_10_37" gives suit 2,
        // rank 10, ID 37. Int32.Parse throws on a non-numeric part, and with fewer than three
        // parts nothing is set, not even myTransform.
        string[] words = name.Split('_');
        if (words.Length > 2)
        {
            mySuit = Int32.Parse(words[0]);
            myRank = Int32.Parse(words[1]);
            myID = Int32.Parse(words[2]);
            myTransform = transform;
        }             
	}
	
	// Update is called once per frame
	void Update () {
	    
	}

    public void Reset()
    {
        isUp = false;
        // Reset zeroes the whole local position, while ResetHeight below zeroes only y and keeps x
        // and z.
        myTransform.localPosition = Vector3.zero;
    }

    public void Restart()
    {
        Reset();
        myTransform.parent = null;
        gameObject.GetComponent<Rigidbody>().isKinematic = true;
        gameObject.layer = LayerMask.NameToLayer("Default");
        myTransform.position = Vector3.zero;
        myTransform.eulerAngles = new Vector3(180, 0, 0);
        OnCardClick = null;
        OnCardClickCancel = null;
    }
    
    public void ResetHeight()
    {
        isUp = false;
        myTransform.localPosition = new Vector3(myTransform.localPosition.x, 0f, myTransform.localPosition.z);
    }

    public void OnCardUp()
    {
        // A single child is unparented during the move so it stays in place while the card rises,
        // then it is reattached. With more than one child, an error is logged and the card does
        // not move, but isUp is still set.
        if (myTransform.childCount == 1)
        {
            Transform child = myTransform.GetChild(0);
            child.parent = null;
            myTransform.Translate(upPos, Space.Self);
            child.parent = myTransform;
        }
        else if (myTransform.childCount == 0)
        {
            myTransform.Translate(upPos, Space.Self);
        }
        else
        {
            Debug.LogError("Card's children is wrong");
        }
        isUp = true;
    }

    public void OnCardDown()
    {
        if (myTransform.childCount == 1)
        {
            Transform child = myTransform.GetChild(0);
            child.parent = null;
            myTransform.Translate(-upPos, Space.Self);
            child.parent = myTransform;
        }
        else if (myTransform.childCount == 0)
        {
            myTransform.Translate(-upPos, Space.Self);
        }
        else
        {
            Debug.LogError("Card's children is wrong");
        }        
        isUp = false;
    }

    private void OnMouseDown()
    {
        // Both callbacks are invoked without a null check, so they must be assigned before the
        // card can be clicked.
        if (gameObject.layer == LayerMask.NameToLayer("MyCard"))
        {            
            if (isUp == false)
            {
                OnCardUp();
                OnCardClick(mySuit, myRank, myID);
            }
            else
            {
                OnCardDown();
                OnCardClickCancel(mySuit, myRank, myID);
            }            
        }
    }
}
