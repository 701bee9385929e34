/*
 * Part of the Photon stand-in: a small room server on 127.0.0.1 in place of Photon's cloud.
 * Players join rooms by name and get actor IDs 1, 2, 3...; the first is master client and, when
 * the master client leaves, the lowest remaining ID takes over. RPCs are forwarded to the others,
 * to everyone in one order (and kept for later joiners) or to one player; custom properties
 * reach every player. Start it with: dotnet run --project stubs/Photon -- --port 5055
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class RoomServer : IDisposable
{
    // How an RPC is sent on: to the others, to everyone and kept, or to one player.
    internal const int ToOthers = 0;
    internal const int ToAllBuffered = 1;
    internal const int ToPlayer = 2;

    private class Room
    {
        public int NextActorID = 1;
        public int MasterID;
        public readonly List<Peer> Players = new List<Peer>();
        public readonly List<object[]> Buffered = new List<object[]>();
    }

    private class Peer
    {
        public TcpClient Client;
        public BinaryWriter Writer;
        public Room Room;
        public string RoomName;
        public int ActorID;
        public string Name;
        public readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        public void Send(string op, params object[] values)
        {
            try
            {
                Wire.Write(Writer, op, values);
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }

    private readonly TcpListener listener;
    private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
    private readonly List<Peer> peers = new List<Peer>();
    private readonly object gate = new object();

    public int Port { get; private set; }

    public RoomServer(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        new Thread(AcceptLoop) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        listener.Stop();
        lock (gate)
        {
            foreach (Peer peer in peers)
                peer.Client.Close();
        }
    }

    private void AcceptLoop()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = listener.AcceptTcpClient();
            }
            catch (SocketException)
            {
                return;
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            Peer peer = new Peer { Client = client, Writer = new BinaryWriter(client.GetStream()) };
            lock (gate)
                peers.Add(peer);
            new Thread(() => Serve(peer)) { IsBackground = true }.Start();
        }
    }

    private void Serve(Peer peer)
    {
        BinaryReader reader = new BinaryReader(peer.Client.GetStream());
        try
        {
            while (true)
            {
                string op;
                object[] values = Wire.Read(reader, out op);
                lock (gate)
                    Handle(peer, op, values);
            }
        }
        catch (IOException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
        lock (gate)
        {
            Leave(peer);
            peers.Remove(peer);
        }
        peer.Client.Close();
    }

    private void Handle(Peer peer, string op, object[] values)
    {
        switch (op)
        {
            case "join":
                Join(peer, (string)values[0], (string)values[1]);
                break;
            case "rpc":
                Rpc(peer, values);
                break;
            case "props":
                SetProperties(peer, values);
                break;
            case "leave":
                Leave(peer);
                peer.Send("leftroom");
                break;
        }
    }

    // Tells the joiner its ID, the master client and everyone in the room, then replays the
    // buffered RPCs; the others learn of the new player.
    private void Join(Peer peer, string name, string roomName)
    {
        Room room;
        if (!rooms.TryGetValue(roomName, out room))
        {
            room = new Room();
            rooms[roomName] = room;
        }
        peer.Name = name;
        peer.ActorID = room.NextActorID++;
        peer.Room = room;
        peer.RoomName = roomName;
        room.Players.Add(peer);
        if (room.Players.Count == 1)
            room.MasterID = peer.ActorID;

        List<object> joined = new List<object> { peer.ActorID, room.MasterID, room.Players.Count };
        foreach (Peer player in room.Players)
        {
            joined.Add(player.ActorID);
            joined.Add(player.Name);
            joined.Add(player.Properties.Count);
            foreach (KeyValuePair<string, object> property in player.Properties)
            {
                joined.Add(property.Key);
                joined.Add(property.Value);
            }
        }
        peer.Send("joined", joined.ToArray());
        foreach (object[] rpc in room.Buffered)
            peer.Send("rpc", rpc);
        foreach (Peer other in room.Players.Where(p => p != peer))
            other.Send("entered", peer.ActorID, peer.Name);
    }

    // values: how to send, the target actor, the view ID, the method, then its arguments.
    private void Rpc(Peer peer, object[] values)
    {
        if (peer.Room == null)
            return;
        int target = (int)values[1];
        object[] rpc = new object[] { peer.ActorID }.Concat(values.Skip(2)).ToArray();
        switch ((int)values[0])
        {
            case ToOthers:
                foreach (Peer other in peer.Room.Players.Where(p => p != peer))
                    other.Send("rpc", rpc);
                break;
            case ToAllBuffered:
                peer.Room.Buffered.Add(rpc);
                foreach (Peer player in peer.Room.Players)
                    player.Send("rpc", rpc);
                break;
            case ToPlayer:
                foreach (Peer player in peer.Room.Players.Where(p => p.ActorID == target))
                    player.Send("rpc", rpc);
                break;
        }
    }

    // The first value names the player whose properties are set; the rest are key, value pairs.
    private void SetProperties(Peer peer, object[] values)
    {
        Peer owner = peer.Room == null ? null : peer.Room.Players.FirstOrDefault(p => p.ActorID == (int)values[0]);
        if (owner == null)
            return;
        for (int i = 1; i + 1 < values.Length; i += 2)
            owner.Properties[(string)values[i]] = values[i + 1];
        foreach (Peer player in peer.Room.Players)
            player.Send("props", values);
    }

    private void Leave(Peer peer)
    {
        Room room = peer.Room;
        if (room == null)
            return;
        room.Players.Remove(peer);
        peer.Room = null;
        foreach (Peer other in room.Players)
            other.Send("left", peer.ActorID);
        if (room.Players.Count == 0)
        {
            rooms.Remove(peer.RoomName);
        }
        else if (room.MasterID == peer.ActorID)
        {
            room.MasterID = room.Players.Min(p => p.ActorID);
            foreach (Peer other in room.Players)
                other.Send("master", room.MasterID);
        }
    }
}

public static class RoomServerProgram
{
    public static void Main(string[] args)
    {
        int index = Array.IndexOf(args, "--port");
        int port = index >= 0 && index + 1 < args.Length ? int.Parse(args[index + 1]) : 5055;
        using (RoomServer server = new RoomServer(port))
        {
            Console.WriteLine("room server listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
