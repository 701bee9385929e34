/*
 * Jobs before the deal, each run through the host programs: joining, seats, the message log,
 * the cheat restart, Return to Lobby, a lost connection and the players' game state.
 */
using System.Linq;
using System.Threading;
using Xunit;

/// <summary>
/// Each test builds its own Table inside using, so what it started is disposed when the test ends,
/// even after a failed assertion.
/// </summary>
public class RoomTests
{
    [Fact]
    public void JoiningShowsEveryJoinAndBothTeamsAtRankTwo()
    {
        using (Table table = new Table())
        {
            // Waits until the first client's log lists each name of Table.Names followed by
            // OnJoinedRoom, in that order. Only then is each client's screen read directly.
            table[0].WaitFor(s => s.Values("MessageText: ").SequenceEqual(Table.Names.Select(n => n + "OnJoinedRoom")));
            foreach (Client client in table.Clients)
            {
                Screen screen = client.Show();
                Assert.Contains(client.Name + "OnJoinedRoom", screen.Values("MessageText: "));
                // Before any deal, both teams read rank 2 on every screen.
                Assert.Equal("Our rank: 2|Their rank: 2", screen.Value("Rank: "));
            }
        }
    }

    [Fact]
    public void SeatsAreTakenOnceAndMovedAndTheMasterDeals()
    {
        using (Table table = new Table())
        {
            // bob takes Seat_2. Every client must then show him there and must no longer list
            // Seat_2 among the free seats.
            table[1].Send("click Seat_2");
            foreach (Client client in table.Clients)
                Assert.DoesNotContain("Seat_2", client.WaitFor(s => s.Value("seat Seat_2: ") == "bob").Value("free: "));

            // carol clicks the seat bob holds. The click must change nothing: Seat_2 stays bob's
            // and no seat ends in carol.
            table[2].Do("click Seat_2");
            Screen unchanged = table[0].Show();
            Assert.Equal("bob", unchanged.Value("seat Seat_2: "));
            Assert.DoesNotContain(unchanged.Values("seat "), seat => seat.EndsWith("carol"));

            // bob moves to Seat_1, and the fourth client must see Seat_2 back in the free list.
            table[1].Send("click Seat_1");
            Assert.Contains("Seat_2", table[3].WaitFor(s => s.Value("seat Seat_1: ") == "bob").Value("free: "));

            // With all four seated, the first client must get DistruibuteCardButton. The others
            // first wait for "Master: alice", so their missing button is checked only once the
            // seating has reached them.
            table[2].Send("click Seat_2");
            table[3].Send("click Seat_3");
            table[0].Send("click Seat_0");
            table[0].WaitFor(s => s.Shows("DistruibuteCardButton"));
            foreach (Client client in table.Clients.Skip(1))
                Assert.False(client.WaitFor(s => s.Value("MasterPlayer: ") == "Master: alice").Shows("DistruibuteCardButton"));
        }
    }

    [Fact]
    public void MessageLogReachesEveryClientAndKeepsTheLastTen()
    {
        using (Table table = new Table(2))
        {
            // Nine guests join and each is disposed at once, so eleven joins pass through the log
            // in all.
            for (int i = 0; i < 9; i++)
                table.Join("guest" + i).Dispose();
            string[] joins = new[] { "alice", "bob" }.Concat(Enumerable.Range(0, 9).Select(i => "guest" + i)).Select(n => n + "OnJoinedRoom").ToArray();
            // Skip(1) drops alice's own join. Of the eleven entries, both screens must show the
            // last ten, from bob to guest8.
            table[0].WaitFor(s => s.Values("MessageText: ").SequenceEqual(joins.Skip(1)));
            table[1].WaitFor(s => s.Values("MessageText: ").SequenceEqual(joins.Skip(1)));
        }
    }

    [Fact]
    public void CheatRestartMakesThePickedPlayerMasterAtThePickedRank()
    {
        using (Table table = new Table())
        {
            table.SeatAll();
            // bob opens the cheat window with key C and presses the labels in order. The expected
            // result is carol as master, with her team (alice and carol) at 5 and the other team
            // at 2.
            table[1].Do("key C");
            foreach (string label in new[] { "Two", "Five", "alice", "carol", "Restart" })
                table[1].Do("gui " + label);
            foreach (Client client in table.Clients)
            {
                Screen screen = client.WaitFor(s => s.Value("MasterPlayer: ") == "Master: carol");
                Assert.Equal(client.Name == "alice" || client.Name == "carol" ? "Our rank: 5|Their rank: 2" : "Our rank: 2|Their rank: 5", screen.Value("Rank: "));
            }
            // carol, the new master, is the one expected to get the deal button.
            table[2].WaitFor(s => s.Shows("DistruibuteCardButton"));
        }
    }

    [Fact]
    public void ReturnToLobbyLeavesAndHandsOverTheMasterClient()
    {
        using (Table table = new Table(3))
        {
            // alice leaves, and her program must exit back to the menu. bob must be told he is
            // Master Client and must no longer list alice; carol must be told that bob is.
            table[0].Send("gui Return to Lobby");
            Assert.True(table[0].WaitForExit(20));
            Assert.Contains("back to the menu (WorkerMenu)", table[0].Output);
            Screen next = table[1].WaitFor(s => s.Values("label: ").Contains("You are Master Client now."));
            Assert.DoesNotContain(next.Lines, l => l.StartsWith("player alice"));
            table[2].WaitFor(s => s.Values("label: ").Contains("bob is Master Client now."));
        }
    }

    [Fact]
    public void NoServerOrALostServerGoesBackToTheMenu()
    {
        using (Table table = new Table(2))
        using (Client lonely = new Client("erin", "127.0.0.1:1", "nowhere"))
        {
            Assert.True(lonely.WaitForExit(20));
            Assert.Contains("back to the menu (WorkerMenu)", lonely.Output);

            // Stopping the server while both players are in the room must send each of them back
            // to the menu too.
            table.Server.Dispose();
            foreach (Client client in table.Clients)
            {
                Assert.True(client.WaitForExit(20));
                Assert.Contains("back to the menu (WorkerMenu)", client.Output);
            }
        }
    }

    [Fact]
    public void EveryGameStateChangeReachesThePlayersScreens()
    {
        using (Table table = new Table())
        {
            // Before seating, every player line on the fourth client must end in BeforeSelectSeat.
            Assert.All(table[3].Show().Values("player "), state => Assert.EndsWith(": BeforeSelectSeat", state));
            table.SeatAll();
            // After alice deals, every screen must show her state as PickingupDi while bob's still
            // reads BeforeSelectSeat. So each player's own state is what reaches the screens.
            table[0].Send("press DistruibuteCardButton");
            foreach (Client client in table.Clients)
                client.WaitFor(s => s.Value("player alice: ") == "PickingupDi" && s.Value("player bob: ") == "BeforeSelectSeat", 60);
        }
    }
}
