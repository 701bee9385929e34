/*
 * The jobs of a set, each run through the host programs: the deal, declaring trump, the kitty,
 * hiding, tricks, throws, resetting a selection, auto-play, the end of a set and a second set, and
 * scrolling the hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// Plays one set of the card game end to end through four host processes per test, each test
/// building a new Table with its own room server and asserting on the screens the clients print.
/// Most tests call the Table helpers in order (SeatAll, Deal, Declare, PickupAndHide, or
/// ReadyToPlay for all four), because each step waits for a screen the next one needs. Points and
/// AssertLaidOutBySuitAndRank check scores and hand layout with their own arithmetic, not the
/// programs' logic. AutoPlayToTheEnd finishes a set by auto-play and hands back the final screens.
/// </summary>
public class SetTests
{
    /// <summary>
    /// Asks every client for a screen at once on the thread pool, so the reads overlap instead of
    /// each waiting in turn. Result blocks until all have answered and rethrows a Show timeout
    /// wrapped in an AggregateException.
    /// </summary>
    private static Screen[] ShowAll(Table table)
    {
        return Task.WhenAll(table.Clients.Select(c => Task.Run(() => c.Show()))).Result;
    }

    /// <summary>
    /// Scores rank 5 as 5 and ranks 10 and 13 as 10, and every other rank as 0; a card whose rank
    /// equals level scores 0 whatever its rank. With level 2, cards 1_5, 2_10, 3_13 and 4_2 give 5
    /// + 10 + 10 + 0 = 25, and with level 5 a 1_5 gives 0.
    /// </summary>
    private static int Points(IEnumerable<string> cards, int level)
    {
        return cards.Sum(c => Table.Rank(c) == level ? 0 : Table.Rank(c) == 5 ? 5 : Table.Rank(c) == 10 || Table.Rank(c) == 13 ? 10 : 0);
    }

    // Each row or group of the hand holds one suit in rising rank.
    private static void AssertLaidOutBySuitAndRank(Screen screen)
    {
        foreach (List<string> group in screen.Groups)
        {
            // Distinct over the suits must leave exactly one, so a group that mixes suits fails.
            Assert.Single(group.Select(Table.Suit).Distinct());
            // Comparing with the sorted ranks rejects any falling step but lets equal ranks sit
            // next to each other.
            Assert.Equal(group.Select(Table.Rank).OrderBy(r => r), group.Select(Table.Rank));
        }
    }

    [Fact]
    public void DealGivesTwentyFiveCardsInSeatOrderAndKeepsEightForTheKitty()
    {
        using (Table table = new Table())
        {
            table.SeatAll();
            // Seat 0 starts the deal, and every client must first show a zero score and an empty
            // Zhu value.
            table[0].Send("press DistruibuteCardButton");
            foreach (Client client in table.Clients)
                client.WaitFor(s => s.Value("TotalScore: ") == "Score: 0/80" && s.Value("Zhu: ") == "Zhu: ");
            // With eight cards at seat 0 the deal is under way, so the hand sizes below are
            // compared mid-deal.
            table[0].WaitFor(s => s.Hand.Count >= 8);
            // Hands only grow, so reading seat 3, 2, 1, 0 and then 3 again keeps each comparison
            // true of one moment, however long a read takes.
            int[] counts = new[] { 3, 2, 1, 0, 3 }.Select(seat => table[seat].Show().Hand.Count).ToArray();
            // counts holds seats 3, 2, 1, 0 and 3 in read order, so this asserts seat 0 ≥ seat 1 ≥
            // seat 2 ≥ seat 3 and that seat 0 leads seat 3's later read by at most one card; reads
            // of 5, 5, 6, 6, 6 pass.
            Assert.True(counts[3] >= counts[2] && counts[2] >= counts[1] && counts[1] >= counts[0] && counts[3] - counts[4] <= 1, string.Join(",", counts));
            foreach (Client client in table.Clients)
                AssertLaidOutBySuitAndRank(client.WaitFor(s => s.Hand.Count == 25, 60));
            // The four hands hold 100 different card strings, so no card went to two seats.
            Assert.Equal(100, ShowAll(table).SelectMany(s => s.Hand).Distinct().Count());
            // Once dealing ends, alice's status reads PickingupDi while her hand stays at 25 until
            // the kitty is picked up.
            Assert.Equal("PickingupDi", table[0].WaitFor(s => s.Value("player alice: ") == "PickingupDi").Value("player alice: "));
            Assert.Equal(25, table[0].Show().Hand.Count);
        }
    }

    [Fact]
    public void OnlyCardsOfTheLevelInOneSuitBeatingTheDeclarationArmYaZhu()
    {
        using (Table table = new Table())
        {
            table.SeatAll();
            table.Deal();
            // Finds a player holding a rank-2 card outside suit 0, which SuitNames calls Joker.
            Client player = table.Clients.First(c => c.Show().Hand.Any(card => Table.Rank(card) == 2 && Table.Suit(card) > 0));
            List<string> hand = player.Show().Hand;
            string level = hand.First(card => Table.Rank(card) == 2 && Table.Suit(card) > 0);
            // other is a card of another non-joker suit and not of rank 2.
            string other = hand.First(card => Table.Rank(card) != 2 && Table.Suit(card) > 0 && Table.Suit(card) != Table.Suit(level));

            // Clicks toggle selection: other alone, then other with the level card, show no
            // YaZhuButton; the third click drops other and leaves the level card alone, which
            // shows it.
            Assert.False(player.Do("click " + other).Shows("YaZhuButton"));
            Assert.False(player.Do("click " + level).Shows("YaZhuButton"));
            Assert.True(player.Do("click " + other).Shows("YaZhuButton"));
            player.Send("press YaZhuButton");
            foreach (Client client in table.Clients)
            {
                // Every client must show the declared suit's name and the level, e.g. "Zhu: Heart
                // , 2" for a level card of suit 2.
                Screen screen = client.WaitFor(s => s.Value("Zhu: ") == "Zhu: " + Table.SuitNames[Table.Suit(level)] + " , 2");
                Assert.Contains(screen.Values("MessageText: "), m => m.StartsWith("YaZhu by player"));
            }

            // A single card no longer beats the declaration of one.
            Client next = table.Clients.FirstOrDefault(c => c != player && c.Show().Hand.Any(card => Table.Rank(card) == 2 && Table.Suit(card) > 0));
            // Checked only when another player also holds a non-joker rank-2 card; otherwise the
            // test ends here.
            if (next != null)
                Assert.False(next.Do("click " + next.Show().Hand.First(card => Table.Rank(card) == 2 && Table.Suit(card) > 0)).Shows("YaZhuButton"));
        }
    }

    [Fact]
    public void TheMasterPicksUpTheKittyOnceTrumpIsDeclared()
    {
        using (Table table = new Table())
        {
            table.SeatAll();
            table.Deal();
            // The pause gives a PickupDiButton time to appear before it is asserted absent, so the
            // check does not pass just because the screen lags.
            Thread.Sleep(500);
            Assert.False(table[0].Show().Shows("PickupDiButton"));
            table.Declare();
            table[0].WaitFor(s => s.Shows("PickupDiButton"));
            // Only seat 0's client shows the button; the other three must not.
            Assert.All(table.Clients.Skip(1), c => Assert.False(c.Show().Shows("PickupDiButton")));
            table[0].Send("press PickupDiButton");
            // Picking up adds the eight kitty cards: 25 + 8 = 33.
            table[0].WaitFor(s => s.Hand.Count == 33);
        }
    }

    [Fact]
    public void HidingTakesExactlyEightAndGathersTheTrumps()
    {
        using (Table table = new Table())
        {
            table.SeatAll();
            table.Deal();
            table.Declare();
            table[0].WaitFor(s => s.Shows("PickupDiButton"));
            table[0].Send("press PickupDiButton");
            // Read from Groups because Hand strips the ^ mark; nine unmarked cards are taken,
            // eight to hide and one to try a ninth.
            List<string> cards = table[0].WaitFor(s => s.Hand.Count == 33).Groups.SelectMany(g => g).Where(c => !c.EndsWith("^")).Take(9).ToList();
            foreach (string card in cards.Take(7))
                table[0].Send("click " + card);
            // Seven selected cards show no HideCardsButton; the eighth shows it, a ninth hides it,
            // and deselecting the ninth brings it back.
            Assert.False(table[0].Do().Shows("HideCardsButton"));
            Assert.True(table[0].Do("click " + cards[7]).Shows("HideCardsButton"));
            Assert.False(table[0].Do("click " + cards[8]).Shows("HideCardsButton"));
            Assert.True(table[0].Do("click " + cards[8]).Shows("HideCardsButton"));
            table[0].Send("press HideCardsButton");
            foreach (Client client in table.Clients)
            {
                // Hiding brings seat 0 back to 25 and every client to the screen with
                // EnableAIButton.
                Screen screen = client.WaitFor(s => s.Hand.Count == 25 && s.Shows("EnableAIButton"));
                // None of the eight hidden cards may remain in any hand.
                Assert.Empty(screen.Hand.Intersect(cards.Take(8)));
                List<string> trumps = screen.Groups.Last();
                // The last group must hold only cards PlaySuit counts as 5 and no earlier group
                // any, so those cards sit together at the end.
                Assert.All(trumps, c => Assert.Equal(5, Table.PlaySuit(c, screen)));
                Assert.All(screen.Groups.Take(screen.Groups.Count - 1).SelectMany(g => g), c => Assert.NotEqual(5, Table.PlaySuit(c, screen)));
                // left reads 100 before any card is played; the trick test shows it drop by one
                // per card.
                Assert.Equal(100, screen.Left);
            }
            // Seat 0 leads the first trick, so one selected card offers PlayCardsButton.
            Assert.True(table[0].Do("click " + table[0].Show().Hand[0]).Shows("PlayCardsButton"));
        }
    }

    [Fact]
    public void ATrickFollowsSuitAndTheWinnerLeadsWithTheAttackersPoints()
    {
        using (Table table = new Table())
        {
            table.ReadyToPlay();
            Screen screen = table[0].Show();
            string lead = screen.Hand[0];
            // mixed plays in a different suit from lead, so the two together show no
            // PlayCardsButton; the second click deselects mixed again.
            string mixed = screen.Hand.First(c => Table.PlaySuit(c, screen) != Table.PlaySuit(lead, screen));
            table[0].Send("click " + lead);
            Assert.False(table[0].Do("click " + mixed).Shows("PlayCardsButton"));
            Assert.True(table[0].Do("click " + mixed).Shows("PlayCardsButton"));
            table[0].Send("press PlayCardsButton");
            List<string> trick = new List<string> { lead };
            for (int seat = 1; seat < 4; seat++)
            {
                Client follower = table[seat];
                // Waits for this seat's turn and for the previous seat's single card on the table,
                // so play goes 0, 1, 2, 3.
                screen = follower.WaitFor(s => s.Value("turn: ") == "Seat_" + seat && s.TableCards("Seat_" + (seat - 1)).Length == 1);
                List<string> same = screen.Hand.Where(c => Table.PlaySuit(c, screen) == Table.PlaySuit(lead, screen)).ToList();
                List<string> others = screen.Hand.Except(same).ToList();
                // A follower holding the led suit may not play another: selecting others[0] shows
                // no PlayCardsButton, and the next click drops it.
                if (same.Count > 0 && others.Count > 0)
                {
                    Assert.False(follower.Do("click " + others[0]).Shows("PlayCardsButton"));
                    follower.Send("click " + others[0]);
                }
                // Two cards of the suit against a one-card lead show no PlayCardsButton; same[1]
                // is then dropped, leaving same[0] selected.
                if (same.Count > 1)
                {
                    follower.Send("click " + same[1]);
                    Assert.False(follower.Do("click " + same[0]).Shows("PlayCardsButton"));
                    follower.Send("click " + same[1]);
                }
                // card is same[0] when the suit is held, else others[0]; it is clicked here only
                // if the block above did not already leave it selected.
                string card = same.Count > 0 ? same[0] : others[0];
                if (same.Count <= 1)
                    follower.Send("click " + card);
                follower.WaitFor(s => s.Shows("PlayCardsButton"));
                follower.Send("press PlayCardsButton");
                trick.Add(card);
            }
            // Four cards played take left from 100 to 96.
            screen = table[0].WaitFor(s => s.Left == 96);
            // turn now names the trick's winner, e.g. "Seat_3" gives 3.
            int winner = int.Parse(screen.Value("turn: ").Substring("Seat_".Length));
            // Only a win by seat 1 or 3 adds the trick's points at level 2; a win by seat 0 or 2
            // leaves the score at 0.
            Assert.Equal("Score: " + (winner % 2 == 1 ? Points(trick, 2) : 0) + "/80", screen.Value("TotalScore: "));
            // Every client must show the four played cards across the seats' rows; both sides are
            // sorted, so which row holds which card is not checked.
            Assert.All(table.Clients, c => Assert.Equal(trick.OrderBy(n => n), Enumerable.Range(0, 4).SelectMany(s => c.Show().TableCards("Seat_" + s)).OrderBy(n => n)));

            // The winner leads next; once that one card takes left to 95, the table holds only it,
            // so the finished trick was cleared.
            Client leader = table[winner];
            string next = leader.Show().Hand[0];
            leader.Do("click " + next);
            leader.Send("press PlayCardsButton");
            Screen after = table[2].WaitFor(s => s.Left == 95);
            Assert.Equal(new[] { next }, Enumerable.Range(0, 4).SelectMany(s => after.TableCards("Seat_" + s)));
        }
    }

    [Fact]
    public void AnIllegalThrowGoesBackAndTheSamePlayerLeads()
    {
        using (Table table = new Table())
        {
            table.ReadyToPlay();
            Screen screen = table[0].Show();
            // A group that plays outside suit 5 and has at least two ranks gives a two-card lead
            // of one suit, lowest and highest.
            List<string> suit = screen.Groups.First(g => Table.PlaySuit(g[0], screen) != 5 && g.Select(Table.Rank).Distinct().Count() > 1);
            string low = suit.First(), high = suit.Last();
            table[0].Send("click " + low);
            Assert.True(table[0].Do("click " + high).Shows("PlayCardsButton"));
            table[0].Send("press PlayCardsButton");
            foreach (Client client in table.Clients)
                Assert.Equal(new[] { high, low }.OrderBy(n => n), client.WaitFor(s => s.TableCards("Seat_0").Length == 2).TableCards("Seat_0").OrderBy(n => n));
            // Then both cards go back to seat 0's hand, which returns to 25, and its row empties.
            screen = table[0].WaitFor(s => s.Hand.Count == 25 && s.TableCards("Seat_0").Length == 0, 10);
            // The turn stays with seat 0 and left stays at 100, so the returned cards count as
            // unplayed.
            Assert.Equal("Seat_0", screen.Value("turn: "));
            Assert.Equal(100, screen.Left);
            Assert.True(table[0].Do("click " + screen.Hand[0]).Shows("PlayCardsButton"));
        }
    }

    [Fact]
    public void ResetDropsTheSelection()
    {
        using (Table table = new Table())
        {
            table.ReadyToPlay();
            List<string> hand = table[0].Show().Hand;
            table[0].Send("click " + hand[0]);
            Screen screen = table[0].Do("click " + hand[1]);
            // With two cards selected, ResetCardsButton shows.
            Assert.True(screen.Shows("ResetCardsButton"));
            screen = table[0].Do("press ResetCardsButton");
            // After the reset neither button shows and no card in the hand line carries ^.
            Assert.False(screen.Shows("PlayCardsButton") || screen.Shows("ResetCardsButton"));
            Assert.DoesNotContain("^", screen.Value("hand: "));
            // A new single click then offers PlayCardsButton, as a first selection would.
            Assert.True(table[0].Do("click " + hand[2]).Shows("PlayCardsButton"));
        }
    }

    // Turns auto-play on everywhere and returns each client's screen when the hidden cards show:
    // every hand is empty and the table's count of cards left is exactly 0.
    private static Screen[] AutoPlayToTheEnd(Table table)
    {
        // The toggle test shows (托管) is the label before auto-play is on, so pressing only those
        // clients leaves any already switched on untouched.
        foreach (Client client in table.Clients.Where(c => c.Show().Value("buttons: ").Contains("(托管)")))
            client.Send("press EnableAIButton");
        // Up to 180 s, long enough for a whole set to be played out.
        Screen[] screens = table.Clients.Select(c => c.WaitFor(s => s.Values("Text_Local: ").Contains("CardsLeftInplayNum is less than 0"), 180)).ToArray();
        Assert.All(screens, s => Assert.Empty(s.Hand));
        Assert.All(screens, s => Assert.Equal(0, s.Left));
        return screens;
    }

    [Fact]
    public void AutoPlayPlaysTheWholeSetAndStopsWhenPressedAgain()
    {
        using (Table table = new Table())
        {
            table.ReadyToPlay();
            // Each press flips the label, so two presses leave seat 1 with auto-play off.
            Assert.True(table[1].Do("press EnableAIButton").Shows("EnableAIButton(取消托管)"));
            Assert.True(table[1].Do("press EnableAIButton").Shows("EnableAIButton(托管)"));
            // Only seat 0 plays by itself.
            table[0].Send("press EnableAIButton");
            // Seat 1 faces seat 0's lead, and two seconds later its hand still holds 25, so
            // auto-play stayed off.
            table[1].WaitFor(s => s.Value("turn: ") == "Seat_1" && s.TableCards("Seat_0").Length == 1);
            Thread.Sleep(2000);
            Assert.Equal(25, table[1].Show().Hand.Count);
            AutoPlayToTheEnd(table);
        }
    }

    [Fact]
    public void TheSetEndsWithTheKittyShownThenRanksAndASecondSet()
    {
        using (Table table = new Table())
        {
            table.SeatAll();
            table.Deal();
            table.Declare();
            table.PickupAndHide();
            Screen[] reveal = AutoPlayToTheEnd(table);
            // Each client shows the revealed cards on its own seat's row; intersecting the four
            // rows must leave exactly the eight hidden cards.
            IEnumerable<string> kitty = reveal[0].TableCards("Seat_0");
            for (int seat = 1; seat < 4; seat++)
                kitty = kitty.Intersect(reveal[seat].TableCards("Seat_" + seat));
            Assert.Equal(8, kitty.Count());
            // Splitting "Score: 35/80" on space and / gives "Score:", "35" and "80", so index 1 is
            // the score.
            int scoreBefore = int.Parse(reveal[0].Value("TotalScore: ").Split(' ', '/')[1]);

            Screen end = table[0].WaitFor(s => s.Value("player alice: ") == "GameOver", 10);
            int score = int.Parse(end.Value("TotalScore: ").Split(' ', '/')[1]);
            // A score that moved after the reveal must have grown by exactly the kitty's points at
            // level 2; otherwise it must not move.
            bool kittyCounted = score != scoreBefore;
            Assert.Equal(kittyCounted ? Points(kitty, 2) : 0, score - scoreBefore);
            // One step for a counted kitty and one each for reaching 80, 120 and 160; a score of
            // 125 with the kitty counted gives 3.
            int steps = (kittyCounted ? 1 : 0) + (score >= 80 ? 1 : 0) + (score >= 120 ? 1 : 0) + (score >= 160 ? 1 : 0);
            // Steps go to the attackers, who take the master; none, and the master's team goes up
            // one. The text shows the new master's team.
            int master = steps > 0 ? 1 : 0;
            // Three steps give level 5; no steps give 3.
            int level = steps > 0 ? 2 + steps : 3;
            foreach (Client client in table.Clients)
            {
                // Seats 0 and 2 form one team and 1 and 3 the other; each client shows its own
                // team as Our rank.
                bool masterTeam = table.Clients.IndexOf(client) % 2 == master;
                Screen screen = client.WaitFor(s => s.Value("MasterPlayer: ") == "Master: " + Table.Names[master]);
                Assert.Equal(masterTeam ? "Our rank: " + level + "|Their rank: 2" : "Our rank: 2|Their rank: " + level, screen.Value("Rank: "));
            }

            // The new master's client deals the second set.
            table[master].WaitFor(s => s.Shows("DistruibuteCardButton"));
            table[master].Send("press DistruibuteCardButton");
            // The second deal resets the score to 0/80 and again lays hands out by suit and rank.
            foreach (Client client in table.Clients)
                AssertLaidOutBySuitAndRank(client.WaitFor(s => s.Hand.Count == 25 && s.Value("TotalScore: ") == "Score: 0/80", 60));
            table[master].WaitFor(s => s.Value("player " + Table.Names[master] + ": ") == "PickingupDi");
            // Declares at the new level, then the new master picks up and hides before auto-play
            // ends the second set.
            table.Declare(level);
            table.PickupAndHide(master);
            AutoPlayToTheEnd(table);
        }
    }

    [Fact]
    public void AFullHandScrollsUntilItsEndIsInView()
    {
        using (Table table = new Table())
        {
            table.SeatAll();
            table.Deal();
            // While bidding, seat 1's 25-card hand shows no scroll buttons.
            Assert.False(table[1].Show().Shows("MoveLeftButton"));
            table.Declare();
            table.PickupAndHide();
            Client player = table[1];
            // After hiding, seat 1 shows both MoveLeftButton and MoveRightButton.
            Screen screen = player.WaitFor(s => s.Shows("MoveLeftButton") && s.Shows("MoveRightButton"));
            // Holding MoveLeftButton down scrolls until the button disappears; after release,
            // MoveRightButton still shows.
            player.Send("down MoveLeftButton");
            player.WaitFor(s => !s.Shows("MoveLeftButton"));
            player.Send("up MoveLeftButton");
            Assert.True(player.Do().Shows("MoveRightButton"));
        }
    }
}
