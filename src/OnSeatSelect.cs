/*
 * Makes a seat object clickable. It starts highlighted and reads its order from the part of the
 * GameObject name after '_' (e.g. "Seat_3" gives 3). It subscribes to
 * GameManager.SelectSeatAvailable to toggle its collider and material, and clicking it requests
 * the seat for the local Photon player.
 */
using System;
using UnityEngine;
/// <summary>
/// put it on new created seat
/// </summary>
public class OnSeatSelect : MonoBehaviour
{
    public int order;
    
    private Collider boxCollider;
    private Material defaultMaterial;
    private Material highlightMaterial;
	// Use this for initialization
	void Start ()
	{
	    boxCollider = gameObject.GetComponent<BoxCollider>();
        defaultMaterial = GetComponent<MeshRenderer>().material;
        highlightMaterial = Resources.Load("Materials/HightlightMaterial") as Material;
        GetComponent<MeshRenderer>().material = highlightMaterial;
        string[] partitionName = gameObject.name.Split('_');
        if (partitionName.Length > 1)
        {
            order = Convert.ToInt32(partitionName[1]);
        }

        GameManager.Instance.SelectSeatAvailable += SelectSeatAvailable;
	}
	
	/// <summary>
	/// Reacts only when the index matches this seat. A taken seat loses its collider, so it can't
	/// be clicked, and gets back its default material.
	/// </summary>
	private void SelectSeatAvailable(bool isAvailable,int seatIndex)
	{
        if (order == seatIndex)
        {
            boxCollider.enabled = isAvailable;
            if (isAvailable)
            {
                GetComponent<MeshRenderer>().material = highlightMaterial;
            }
            else
            {
                GetComponent<MeshRenderer>().material = defaultMaterial;
            }
        }
	}
	// Update is called once per frame
	void Update () {
	    
	}

    public void OnMouseDown()
    {
        GameManager.Instance.SelectSeat(order, this.transform, PhotonNetwork.player.ID);
    }
}
