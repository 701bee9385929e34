/* This script contain events from Photon. Therefore we can not put this script on an object that is destroyed before or all other scripts are destroyed. If so, you won't see the 
 * debug information OnDestroy of e. g. OnConnectedToMaster().
 * We recomment to put any Photon fallback events in this script for clearer overview.
 * */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AppManager : SingletonMonoBehaviour<AppManager>
{
    const int messageCount = 10;

    // public just for easier debug. In an actual build this message queue could contain messages only relevant to the local player (e.g. connection status)
    public PhotonView photonView;

    Queue<string> messages;

    [SerializeField]
    Text messageWindow;

    AppManager()
    {

    }

    public void Awake()
    {
        base.Awake();

        // Quit the application if there is no connection to the photon
        if (!PhotonNetwork.connected)
        {
            Destroy(gameObject);
            Application.LoadLevel(WorkerMenu.SceneNameMenu);
            return;
        }

        this.photonView = gameObject.GetComponent<PhotonView>();

        if (messageWindow == null)
        {
            messageWindow = GameObject.Find("MessageText").GetComponent<Text>();
        }
        messages = new Queue<string>(messageCount);
    }

    public void OnJoinedRoom()
    {
        DataManager.Instance.Init();
        UIManager.Instance.UpdateRank(true, DataManager.Instance.CurrentRank);
        UIManager.Instance.UpdateRank(false, DataManager.Instance.CurrentRank);
        AddMessage(PhotonNetwork.player.name + "OnJoinedRoom");
    }

    // After calling this function, AddMessage_RPC will be called for all players
    public void AddMessage(string message)
    {
        this.photonView.RPC("AddMessage_RPC", PhotonTargets.All, new object[] { message });
    }

    // RPC is called this because every player has to modify their own screen message after any changes
    [RPC]
    private void AddMessage_RPC(string message)
    {
        this.messages.Enqueue(message);

        if (this.messages.Count > messageCount)
        {
            this.messages.Dequeue();
        }

        // update text 
        this.messageWindow.text = string.Empty;

        foreach (string msg in this.messages)
        {
            this.messageWindow.text += msg + "\n";
        }
    }

    // if the current master client switches
    public void OnMasterClientSwitched(PhotonPlayer currentplayer)
    {
        Debug.Log("OnMasterClientSwitched: " + currentplayer);

        string message;
        InRoomChat chatScript = this.GetComponent<InRoomChat>();
        if (chatScript != null)
        {
            if (currentplayer.isLocal)
            {
                message = "You are Master Client now.";
            }
            else
            {
                message = currentplayer.name + " is Master Client now.";
            }

            chatScript.AddLine(message);	// the Chat method is a RPC. as we don't want to send an RPC and neither create a PhotonMessageInfo, we "fake" it.
        }
    }

    // happens when local player leaves the room
    public void OnLeftRoom()
    {
        Debug.Log("OnLeftRoom (local)");

        // back to menu
        Application.LoadLevel(WorkerMenu.SceneNameMenu);
    }

    // happens if something goes wrong
    public void OnDisconnectedFromPhoton()
    {
        Debug.Log("OnDisconnectedFromPhoton");

        // back to menu
        Application.LoadLevel(WorkerMenu.SceneNameMenu);
    }

    // happens when instantiating an object
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        Debug.Log("OnPhotonInstantiate " + info.sender);    // you could use this info to store this or react
    }

    // happens when a remote player connects
    public void OnPhotonPlayerConnected(PhotonPlayer player)
    {
        Debug.Log("OnPhotonPlayerConnected: " + player);
    }

    // happens when a remote player disconnects
    public void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        Debug.Log("OnPlayerDisconneced: " + player);
    }

    // happens when connection fails
    public void OnFailedToConnectToPhoton()
    {
        Debug.Log("OnFailedToConnectToPhoton");

        // back to menu
        Application.LoadLevel(WorkerMenu.SceneNameMenu);
    }
}
