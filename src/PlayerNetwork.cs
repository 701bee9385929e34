/*
 * Turns on the Player component only on the object whose PhotonView this client owns, and names
 * that object Master on the master client.
 */
using UnityEngine;
using System;

public class PlayerNetwork : MonoBehaviour
{
	public Action<string> SendNetworkMessage;

	private PhotonView photonView;
	private string message = string.Empty;

	// Use this for initialization
	void Start ()
	{
		photonView = PhotonView.Get (this);

		if (photonView.ownerId == PhotonNetwork.player.ID) {
			if (PhotonNetwork.isMasterClient) {
				transform.name = "Master";
			}

			GetComponent<Player>().enabled = true;
		}
	}

	void OnGUI ()
	{
	}
}
