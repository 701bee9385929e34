/*
 * Part of the Photon stand-in: the classic PUN client API the game calls (PhotonNetwork,
 * PhotonPlayer, PhotonView, PhotonTargets, [RPC], the custom-properties Hashtable), talking to
 * RoomServer. Incoming messages are handled on the main thread once a frame, in arrival order,
 * by a PhotonHandler object; callbacks go to every active MonoBehaviour with a method of that name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// A missing key throws here, as in Dictionary, whereas Photon's Hashtable returns null for it.
    /// </summary>
    public class Hashtable : Dictionary<object, object>
    {
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class RPC : Attribute
{
}

public enum PhotonTargets
{
    All,
    AllBufferedViaServer
}

public enum ClientState
{
    Disconnected,
    ConnectedToMaster,
    Joined
}

public struct PhotonMessageInfo
{
    public PhotonPlayer sender;
}

public class PhotonPlayer
{
    public readonly bool isLocal;

    public PhotonPlayer(bool isLocal, int id, string name)
    {
        this.isLocal = isLocal;
        ID = id;
        this.name = name;
        customProperties = new ExitGames.Client.Photon.Hashtable();
    }

    public int ID { get; internal set; }

    public string name { get; internal set; }

    public ExitGames.Client.Photon.Hashtable customProperties { get; private set; }

    // Reaches every player in the room, this one too, once the server has it; outside a room
    // the values are only kept here.
    public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet)
    {
        if (!PhotonNetwork.inRoom)
        {
            foreach (KeyValuePair<object, object> property in propertiesToSet)
                customProperties[property.Key] = Wire.Plain(property.Value);
            return;
        }
        PhotonNetwork.Send("props", new object[] { ID }.Concat(propertiesToSet.SelectMany(p => new[] { p.Key, p.Value })).ToArray());
    }

    public static PhotonPlayer Find(int ID)
    {
        return PhotonNetwork.players.FirstOrDefault(p => p.ID == ID);
    }

    public override string ToString()
    {
        return "#" + ID + " '" + name + "'";
    }
}

public class PhotonView : MonoBehaviour
{
    public int viewID;
    public int ownerId;

    public static PhotonView Get(Component component)
    {
        return component.GetComponent<PhotonView>();
    }

    // All runs here at once and reaches the others; AllBufferedViaServer goes through the server
    // to everyone, this client too.
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        int how = RoomServer.ToAllBuffered;
        if (target == PhotonTargets.All)
        {
            PhotonNetwork.ExecuteRpc(viewID, methodName, parameters);
            how = RoomServer.ToOthers;
        }
        PhotonNetwork.Send("rpc", new object[] { how, 0, viewID, methodName }.Concat(parameters).ToArray());
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (targetPlayer.isLocal)
            PhotonNetwork.ExecuteRpc(viewID, methodName, parameters);
        else
            PhotonNetwork.Send("rpc", new object[] { RoomServer.ToPlayer, targetPlayer.ID, viewID, methodName }.Concat(parameters).ToArray());
    }
}

// Handles the incoming messages once a frame.
internal class PhotonHandler : MonoBehaviour
{
    void Update()
    {
        PhotonNetwork.Dispatch();
    }
}

public static class PhotonNetwork
{
    private static TcpClient client;
    private static BinaryWriter writer;
    private static readonly ConcurrentQueue<KeyValuePair<string, object[]>> incoming = new ConcurrentQueue<KeyValuePair<string, object[]>>();
    internal static readonly List<PhotonPlayer> players = new List<PhotonPlayer>();

    public static string playerName = string.Empty;

    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(true, -1, string.Empty);

    public static PhotonPlayer masterClient { get; private set; }

    public static PhotonPlayer[] playerList { get { return players.OrderBy(p => p.ID).ToArray(); } }

    public static bool connected { get { return client != null; } }

    public static bool connectedAndReady { get { return connected; } }

    public static bool inRoom { get; private set; }

    public static bool isMasterClient { get { return inRoom && masterClient == player; } }

    public static ClientState connectionStateDetailed
    {
        get { return !connected ? ClientState.Disconnected : inRoom ? ClientState.Joined : ClientState.ConnectedToMaster; }
    }

    // Connects to the room server; a failure is reported by OnFailedToConnectToPhoton.
    public static bool ConnectToMaster(string address, int port)
    {
        new GameObject("PhotonMono").AddComponent<PhotonHandler>();
        try
        {
            TcpClient tcp = new TcpClient();
            tcp.Connect(address, port);
            client = tcp;
            writer = new BinaryWriter(tcp.GetStream());
            new Thread(() => Receive(tcp)) { IsBackground = true }.Start();
            return true;
        }
        catch (SocketException)
        {
            incoming.Enqueue(new KeyValuePair<string, object[]>("failed", new object[0]));
            return false;
        }
    }

    /// <summary>
    /// The room server creates a room that does not exist yet, whereas PUN's JoinRoom fails for it
    /// and only CreateRoom or JoinOrCreateRoom makes one.
    /// </summary>
    public static void JoinRoom(string roomName)
    {
        player.name = playerName;
        Send("join", playerName, roomName);
    }

    public static void LeaveRoom()
    {
        Send("leave");
    }

    internal static void Send(string op, params object[] values)
    {
        if (writer == null)
            return;
        try
        {
            Wire.Write(writer, op, values);
        }
        catch (IOException)
        {
        }
    }

    private static void Receive(TcpClient tcp)
    {
        BinaryReader reader = new BinaryReader(tcp.GetStream());
        try
        {
            while (true)
            {
                string op;
                object[] values = Wire.Read(reader, out op);
                incoming.Enqueue(new KeyValuePair<string, object[]>(op, values));
            }
        }
        catch (IOException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
        incoming.Enqueue(new KeyValuePair<string, object[]>("disconnected", new object[0]));
    }

    internal static void Dispatch()
    {
        KeyValuePair<string, object[]> message;
        while (incoming.TryDequeue(out message))
        {
            try
            {
                Handle(message.Key, message.Value);
            }
            catch (Exception e)
            {
                Debug.LogError("Photon message " + message.Key + ": " + e);
            }
        }
    }

    private static void Handle(string op, object[] values)
    {
        switch (op)
        {
            case "joined":
                Joined(values);
                break;
            case "entered":
                PhotonPlayer newPlayer = new PhotonPlayer(false, (int)values[0], (string)values[1]);
                players.Add(newPlayer);
                SendMonoMessage("OnPhotonPlayerConnected", newPlayer);
                break;
            case "left":
                PhotonPlayer oldPlayer = PhotonPlayer.Find((int)values[0]);
                players.Remove(oldPlayer);
                SendMonoMessage("OnPhotonPlayerDisconnected", oldPlayer);
                break;
            case "master":
                masterClient = PhotonPlayer.Find((int)values[0]);
                SendMonoMessage("OnMasterClientSwitched", masterClient);
                break;
            case "rpc":
                ExecuteRpc((int)values[1], (string)values[2], values.Skip(3).ToArray());
                break;
            case "props":
                PhotonPlayer target = PhotonPlayer.Find((int)values[0]);
                // The values change without the OnPhotonPlayerPropertiesChanged callback that PUN
                // sends after a property update.
                for (int i = 1; target != null && i + 1 < values.Length; i += 2)
                    target.customProperties[values[i]] = values[i + 1];
                break;
            case "leftroom":
                inRoom = false;
                players.Clear();
                masterClient = null;
                SendMonoMessage("OnLeftRoom", null);
                break;
            case "disconnected":
                client = null;
                writer = null;
                inRoom = false;
                SendMonoMessage("OnDisconnectedFromPhoton", null);
                break;
            case "failed":
                SendMonoMessage("OnFailedToConnectToPhoton", null);
                break;
        }
    }

    // values: this player's ID, the master client's ID, then per player its ID, name and properties.
    private static void Joined(object[] values)
    {
        player.ID = (int)values[0];
        players.Clear();
        int index = 3;
        for (int p = 0; p < (int)values[2]; p++)
        {
            int id = (int)values[index];
            PhotonPlayer roomPlayer = id == player.ID ? player : new PhotonPlayer(false, id, (string)values[index + 1]);
            int propertyCount = (int)values[index + 2];
            index += 3;
            for (int i = 0; i < propertyCount; i++, index += 2)
                roomPlayer.customProperties[values[index]] = values[index + 1];
            players.Add(roomPlayer);
        }
        masterClient = PhotonPlayer.Find((int)values[1]);
        inRoom = true;
        SendMonoMessage("OnJoinedRoom", null);
    }

    private static void SendMonoMessage(string methodName, object value)
    {
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
            go.SendMessage(methodName, value);
    }

    // Calls the [RPC] method of that name on the components of the PhotonView with that view ID.
    internal static void ExecuteRpc(int viewID, string methodName, object[] parameters)
    {
        PhotonView view = UnityEngine.Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.viewID == viewID);
        if (view == null)
        {
            Debug.LogWarning("No PhotonView with ID " + viewID + " for RPC " + methodName);
            return;
        }
        foreach (MonoBehaviour behaviour in view.gameObject.GetComponents<MonoBehaviour>())
        {
            MethodInfo method = Engine.FindMessage(behaviour.GetType(), methodName);
            if (method == null || !method.IsDefined(typeof(RPC), false))
                continue;
            try
            {
                // Parameters go in exactly as sent: unlike PUN, no PhotonMessageInfo is added for
                // a method whose last parameter takes one, and the sender ID the server puts first
                // is dropped in Handle.
                method.Invoke(behaviour, parameters);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError("RPC " + methodName + ": " + e.InnerException);
            }
        }
    }
}
