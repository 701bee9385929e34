/*
 * One game scene in this process for the rule tests: built by the host's Scene, joined to an
 * in-process room server as the room's master client, with this player on seat 0 and three
 * seated players that have no client (IDs 101 to 103).
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public static class World
{
    public static readonly int[] Others = { 101, 102, 103 };
    private const string Room = "rules";
    private static RoomServer server;

    public static int Me { get { return PhotonNetwork.player.ID; } }

    public static void Build()
    {
        if (server != null)
            return;
        server = new RoomServer(0);
        PhotonNetwork.playerName = "tester";
        PhotonNetwork.ConnectToMaster("127.0.0.1", server.Port);
        Scene.Build();
        Engine.RunFrame();
        PhotonNetwork.JoinRoom(Room);
        RunUntil(() => PhotonNetwork.inRoom && DataManager.Instance.allCards != null);
        int[] ids = new[] { Me }.Concat(Others).ToArray();
        for (int seat = 0; seat < 4; seat++)
            GameManager.Instance.SelectSeat(seat, Scene.Seats[seat].transform, ids[seat]);
        RunUntil(() => DataManager.Instance.CurrentPlayerNum == 4);
        RunUntil(() => GameObject.Find("DistruibuteCardButton") != null);
    }

    // A second player in this room with no game of its own: a bare connection that joins and
    // reads what it is sent. Disposing it leaves the room.
    public static TcpClient JoinBare(string name)
    {
        TcpClient client = new TcpClient("127.0.0.1", server.Port);
        Wire.Write(new BinaryWriter(client.GetStream()), "join", new object[] { name, Room });
        new Thread(() => { try { client.GetStream().CopyTo(Stream.Null); } catch (Exception) { } }) { IsBackground = true }.Start();
        RunUntil(() => PhotonNetwork.playerList.Any(p => p.name == name));
        return client;
    }

    public static void RunUntil(Func<bool> condition, double seconds = 10)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds)
                throw new TimeoutException("the scene did not get there");
            Engine.RunFrame();
            System.Threading.Thread.Sleep(5);
        }
    }

    // A new set at rank 2 with this player as master, and this hand dealt to it.
    public static void NewSet(params int[] hand)
    {
        DataManager.Instance.SetNewMasterPlayer(Me);
        DataManager.Instance.SetNewRank(2);
        DataManager.Instance.StartNewSet();
        DataManager.Instance.TotalPlayedCardsThisRound.Clear();
        foreach (Card card in DataManager.Instance.allCards.allCards)
        {
            card.Restart();
            card.CardTransform.GetComponent<CardMono>().Restart();
        }
        Player.Instance.Restart();
        foreach (int card in hand)
            Player.Instance.PlayerReceiveCard(card);
    }

    // The index of a card of the first or second deck: suits 1 to 4 and ranks 2 to 14.
    public static int Card(int suit, int rank, int deck = 0)
    {
        return 54 * deck + 13 * (suit - 1) + rank;
    }

    public static void Click(int card)
    {
        DataManager.Instance.allCards.allCards[card].CardTransform.gameObject.SendMessage("OnMouseDown");
    }

    public static bool Shows(string button)
    {
        return GameObject.Find(button) != null;
    }
}
