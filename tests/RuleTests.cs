/*
 * The rules the jobs rest on, run in this process on one scene (World): scores and rank steps,
 * seats and play order, card patterns, following suit, throw legality, declaring trump, the state
 * machine, the text updates, MyUtils, the singletons and PlayerNetwork.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit makes a new instance for each fact, so World.Build runs before every test on the one
/// shared in-process scene.
/// </summary>
public class RuleTests
{
    public RuleTests()
    {
        World.Build();
    }

    [Fact]
    public void PointsCountForTheAttackersAndRanksStepAtEightyOneTwentyAndOneSixty()
    {
        // 25 scored by Others[0] goes into TotalScore. The 10 scored by Others[1], Me's partner,
        // is not added, so the total stays 25.
        World.NewSet();
        DataManager data = DataManager.Instance;
        data.CurrentScoreThisRound_Add(25);
        data.TotalScore_Update(World.Others[0]);
        data.CurrentScoreThisRound_Add(10);
        data.TotalScore_Update(World.Others[1]);
        Assert.Equal(25, data.TotalScore);

        // SetNewRank and the Rank change come before GetCardsScore, so the 35 expected is the
        // count after the level has moved to 10.
        data.SetNewRank(10);
        Card level = data.allCards.allCards[World.Card(3, 2)];
        level.Rank = 15;
        Assert.Equal(5 + 10 + 10 + 10, data.GetCardsScore(new List<int> { World.Card(1, 5), World.Card(2, 10), World.Card(4, 13), World.Card(3, 2), World.Card(1, 9) }));

        (int score, bool kitty, int steps)[] cases = { (79, false, 0), (80, false, 1), (119, false, 1), (120, false, 2), (160, false, 3), (0, true, 1), (160, true, 4) };
        foreach (var step in cases)
        {
            World.NewSet();
            // Read before UpdateRankScore, since the expected rank is built from the attackers'
            // rank as it was.
            int attackers = data.CurrentOpponentRank;
            data.UpdateRankScore(step.score, step.kitty);
            if (step.steps == 0)
            {
                Assert.Equal(World.Me, data.CurrentMasterPlayerID);
                Assert.Equal(3, data.CurrentRank);
            }
            else
            {
                Assert.Equal(World.Others[0], data.CurrentMasterPlayerID);
                Assert.Equal(attackers + step.steps, data.CurrentRank);
            }
        }
    }

    [Fact]
    public void ShufflesLeaveTheFirstCardInPlaceNoMoreOftenThanChance()
    {
        // Each of the 2000 runs builds a new Deck and re-inits the same AllCards with 2. A run
        // counts for the deck when its first card stays first, and for AllCards when slot 0 still
        // holds card 0.
        AllCards cards = new GameObject("shuffled").AddComponent<AllCards>();
        int deckStays = 0;
        int cardsStay = 0;
        for (int i = 0; i < 2000; i++)
        {
            Deck deck = new Deck();
            Card first = deck.GetDeck()[0];
            deck.shuffle();
            deckStays += deck.GetDeck()[0] == first ? 1 : 0;
            cards.Init(2);
            cardsStay += cards.allCardsInPlay[0] == 0 ? 1 : 0;
        }
        // Removed before the asserts, so the extra AllCards is gone from the shared scene even
        // when a bound fails.
        UnityEngine.Object.DestroyImmediate(cards.gameObject);
        // By chance about 37 and 19 times in 2000.
        Assert.InRange(deckStays, 0, 100);
        Assert.InRange(cardsStay, 0, 70);
    }

    [Fact]
    public void SeatsMakeTeamsAndPlayGoesRoundFromSeatThreeToSeatZero()
    {
        DataManager data = DataManager.Instance;
        // World.Build is expected to have placed 108 active CardMono objects in the scene.
        Assert.Equal(108, UnityEngine.Object.FindObjectsOfType<CardMono>().Length);
        // Play goes round Me, Others[0], Others[1], Others[2] and wraps from Others[2] back to Me.
        // Me and Others[1], two apart, are partners; neighbours Me and Others[0] are not.
        Assert.Equal(new[] { World.Me }.Concat(World.Others), data.GetPlayerList());
        Assert.Equal(World.Others[0], data.GetNextPlayerID(World.Me));
        Assert.Equal(World.Me, data.GetNextPlayerID(World.Others[2]));
        Assert.True(data.IsSameTeam(World.Me, World.Others[1]));
        Assert.False(data.IsSameTeam(World.Me, World.Others[0]));
        Assert.True(data.CheckCurrentSeatOccupid(2));
        Assert.True(data.CheckCurrentSeatOccupid(4));

        data.SetPlayer(1, World.Me);
        Assert.Equal(World.Me, data.GetPlayerID(0));
        Assert.Equal(World.Me, data.CurrentMasterPlayerID);
    }

    /// <summary>
    /// Starts a fresh set with these cards, puts the local player in its own turn and selects each
    /// card by clicking it. It reports whether PlayCardsButton appears, which is how the tests tell
    /// whether a lead is allowed.
    /// </summary>
    private static bool Leads(params int[] cards)
    {
        World.NewSet(cards);
        Player.Instance.ChangeState(Player.States.PlayingCardMyTurn);
        foreach (int card in cards)
            World.Click(card);
        return World.Shows("PlayCardsButton");
    }

    [Fact]
    public void ALeadIsASingleAPairATractorOrAThrowOfOneSuit()
    {
        // A single, and two different cards of one suit (a throw), may lead; two cards of
        // different suits may not.
        Assert.True(Leads(World.Card(1, 9)));
        Assert.True(Leads(World.Card(1, 3), World.Card(1, 9)));
        Assert.False(Leads(World.Card(1, 3), World.Card(3, 3)));

        // A pair and a tractor are played as they are; as throws they would fail the legality check.
        foreach (int[] lead in new[] { new[] { World.Card(1, 3), World.Card(1, 3, 1) }, new[] { World.Card(1, 3), World.Card(1, 3, 1), World.Card(1, 4), World.Card(1, 4, 1) } })
        {
            // Pressing the button must carry the play through: RunUntil waits until all
            // lead.Length cards are in the round's played list.
            Assert.True(Leads(lead));
            GameObject.Find("PlayCardsButton").GetComponent<Button>().onClick.Invoke();
            World.RunUntil(() => DataManager.Instance.TotalPlayedCardsThisRound.Count == lead.Length);
        }
    }

    [Fact]
    public void AFollowerMatchesTheCountAndFollowsSuitWhileHoldingIt()
    {
        int lead = World.Card(1, 8, 1);
        foreach (bool holdsSuit in new[] { true, false })
        {
            // Holding suit 1, the player may not follow the suit-1 single with (3, 3) alone.
            // Without suit 1, (3, 3) may follow.
            World.NewSet(holdsSuit ? new[] { World.Card(1, 3), World.Card(1, 4), World.Card(3, 3) } : new[] { World.Card(3, 3), World.Card(3, 4) });
            DataManager.Instance.CurrentFirstPlayerThisRoundID = World.Others[2];
            Player.Instance.PlayerPlayingGetCardsFromFirstPlayer(new List<int> { lead }, new List<int> { 8, 0, 0 }, 1, false, World.Others[2]);
            Player.Instance.ChangeState(Player.States.PlayingCardMyTurn);
            World.Click(World.Card(3, 3));
            Assert.Equal(!holdsSuit, World.Shows("PlayCardsButton"));
            if (!holdsSuit)
                continue;
            // A first click selects and a second deselects. After dropping (3, 3), two suit-1
            // cards are too many for a one-card lead. Dropping (1, 4) leaves one card of the suit,
            // which may follow.
            World.Click(World.Card(3, 3));
            World.Click(World.Card(1, 3));
            World.Click(World.Card(1, 4));
            Assert.False(World.Shows("PlayCardsButton"));
            World.Click(World.Card(1, 4));
            Assert.True(World.Shows("PlayCardsButton"));
        }

        // Two singles thrown: two cards of the suit follow.
        World.NewSet(World.Card(1, 3), World.Card(1, 4));
        DataManager.Instance.CurrentFirstPlayerThisRoundID = World.Others[2];
        Player.Instance.PlayerPlayingGetCardsFromFirstPlayer(new List<int> { World.Card(1, 13), World.Card(1, 14) }, new List<int> { 14, 0, 0 }, 1, true, World.Others[2]);
        Player.Instance.ChangeState(Player.States.PlayingCardMyTurn);
        World.Click(World.Card(1, 3));
        World.Click(World.Card(1, 4));
        Assert.True(World.Shows("PlayCardsButton"));
    }

    [Fact]
    public void TheAutoPlayerFollowsWithAsManyDistinctCardsAsWereLed()
    {
        // A pair led to a player with one card of its suit; a pair and a single thrown to a
        // player with a higher pair.
        var cases = new[]
        {
            (lead: new[] { World.Card(1, 8), World.Card(1, 8, 1) }, values: new[] { 0, 8, 0 }, throws: false,
                hand: new[] { World.Card(1, 3), World.Card(3, 4), World.Card(3, 5) }, played: new[] { World.Card(1, 3), World.Card(3, 4) }),
            (lead: new[] { World.Card(1, 5), World.Card(1, 9), World.Card(1, 9, 1) }, values: new[] { 5, 9, 0 }, throws: true,
                hand: new[] { World.Card(1, 3), World.Card(1, 6), World.Card(1, 10), World.Card(1, 10, 1) }, played: new[] { World.Card(1, 6), World.Card(1, 10), World.Card(1, 10, 1) }),
        };
        // ai.Reset clears the agent before each case. The round's played list is mapped back to
        // card indices and sorted, so play order does not matter. Since only the first played card
        // is waited for, all of them must land together. In the first case the lone suit-1 card
        // goes with (3, 4). In the second, the pair of 10s answers the pair of 9s and (1, 6)
        // answers the single.
        foreach (var play in cases)
        {
            World.NewSet(play.hand);
            DataManager.Instance.CurrentFirstPlayerThisRoundID = World.Others[2];
            AIAgent ai = Player.Instance.GetComponent<AIAgent>();
            ai.Reset();
            Player.Instance.PlayerPlayingGetCardsFromFirstPlayer(play.lead.ToList(), play.values.ToList(), 1, play.throws, World.Others[2]);
            Player.Instance.ChangeState(Player.States.PlayingCardMyTurn);
            ai.CardsToPlayLogic();
            World.RunUntil(() => DataManager.Instance.TotalPlayedCardsThisRound.Count > 0);
            Card[] all = DataManager.Instance.allCards.allCards;
            Assert.Equal(play.played, DataManager.Instance.TotalPlayedCardsThisRound.Select(c => Array.IndexOf(all, c)).OrderBy(c => c));
        }

        // The leader's turn comes round as the last trick ends, won by another: it plays no more.
        int card = World.Card(1, 3);
        World.NewSet(card);
        // Taking every card off the count left in play sets up the round's last trick. Then one
        // card from Others[2] and the round's result go out by RPC, buffered via the server.
        foreach (Card each in DataManager.Instance.allCards.allCards)
            DataManager.Instance.CardsLeftInplay_SubtractOne(each);
        Player.Instance.GetComponent<AIAgent>().IsActive = true;
        PhotonView view = GameManager.Instance.photonView;
        view.RPC("GetCardsFromFollowingPlayerRPC", PhotonTargets.AllBufferedViaServer, World.Card(1, 4).ToString(), "4,0,0", 0, World.Others[2], World.Others[2]);
        view.RPC("SetResultThisRoundRPC", PhotonTargets.AllBufferedViaServer, World.Others[2]);
        // Waits for the reveal and then for SeatSelected. The hand read at CardsInHand[1] must
        // still hold the one card, so the agent played nothing.
        World.RunUntil(() => GameManager.Instance.GetState().Equals(GameManager.States.RevealHiddenCard));
        World.RunUntil(() => GameManager.Instance.GetState().Equals(GameManager.States.SeatSelected));
        Assert.Equal(new[] { DataManager.Instance.allCards.allCards[card] }, Player.Instance.CardsInHand[1]);
    }

    [Fact]
    public void AThrowIsLegalOnlyWhenNoEqualOrHigherCardOfItsSuitIsLeft()
    {
        World.NewSet();
        int left = DataManager.Instance.CardsLeftInplayNum;
        // With both 14s of suit 4 thrown, no equal card is left, so the throw is legal. With 14
        // and 13, the other 13 and the other 14 remain. A single 14 leaves the other 14.
        Assert.True(Player.Instance.CheckShuaiPaiLegal(new List<int> { World.Card(4, 14), World.Card(4, 14, 1) }));
        Assert.False(Player.Instance.CheckShuaiPaiLegal(new List<int> { World.Card(4, 14), World.Card(4, 13) }));
        Assert.False(Player.Instance.CheckShuaiPaiLegal(new List<int> { World.Card(4, 14) }));
        // The check must leave the cards-left count as it found it.
        Assert.Equal(left, DataManager.Instance.CardsLeftInplayNum);
    }

    [Fact]
    public void TrumpIsDeclaredOnlyWithMoreLevelCardsOfOneSuit()
    {
        int[] hand = { World.Card(1, 2), World.Card(1, 2, 1), World.Card(3, 2), World.Card(2, 9), 0 };
        World.NewSet(hand);
        // 0 and (2, 9) are selected, which offers no declaration. The next two clicks clear them
        // again.
        World.Click(0);
        World.Click(World.Card(2, 9));
        Assert.False(World.Shows("YaZhuButton"));
        World.Click(0);
        World.Click(World.Card(2, 9));

        // The button stays once armed; its press declares only a selection that still qualifies.
        World.Click(World.Card(1, 2));
        World.Click(World.Card(3, 2));
        Button yaZhu = GameObject.Find("YaZhuButton").GetComponent<Button>();
        yaZhu.onClick.Invoke();
        Stopwatch clock = Stopwatch.StartNew();
        World.RunUntil(() => clock.ElapsedMilliseconds > 300);
        // Two level cards of different suits are not declared: 300 ms after the press the suit
        // count is still 0. Swapping (3, 2) for the second (1, 2) makes a suit-1 pair, which
        // declares suit 1 with count 2.
        Assert.Equal(0, DataManager.Instance.CurrentSuitCount);
        World.Click(World.Card(3, 2));
        World.Click(World.Card(1, 2, 1));
        Assert.True(World.Shows("YaZhuButton"));
        yaZhu.onClick.Invoke();
        World.RunUntil(() => DataManager.Instance.CurrentSuitCount == 2);
        Assert.Equal(1, DataManager.Instance.CurrentSuit);

        // Deselecting and reselecting the second (1, 2) gives the same pair again. Two is no
        // longer more than the declared two, so the button is gone.
        World.Click(World.Card(1, 2, 1));
        World.Click(World.Card(1, 2, 1));
        Assert.False(World.Shows("YaZhuButton"));
    }

    [Fact]
    public void AStateChangedFromAnEnterStaysAndACoroutineEnterWaits()
    {
        World.NewSet();
        // Asking for GameOver ends in SeatSelected at rank 3 with the deal button shown, so a
        // state set from within an Enter is the one that stays.
        GameManager.Instance.ChangeGameState(GameManager.States.GameOver);
        Assert.Equal(GameManager.States.SeatSelected, GameManager.Instance.GetState());
        Assert.Equal(3, DataManager.Instance.CurrentRank);
        Assert.True(World.Shows("DistruibuteCardButton"));

        World.NewSet();
        Stopwatch clock = Stopwatch.StartNew();
        // RevealHiddenCard's Enter runs over time. The state still reads RevealHiddenCard on
        // return and reaches SeatSelected no sooner than 2.9 seconds. The local player's game
        // state then reaches GameOver.
        GameManager.Instance.ChangeGameState(GameManager.States.RevealHiddenCard);
        Assert.Equal(GameManager.States.RevealHiddenCard, GameManager.Instance.GetState());
        World.RunUntil(() => GameManager.Instance.GetState().Equals(GameManager.States.SeatSelected));
        Assert.True(clock.Elapsed.TotalSeconds >= 2.9);
        World.RunUntil(() => PhotonNetwork.player.GetGameState() == GameManager.States.GameOver);
    }

    [Fact]
    public void SetGameStateStoresTheGivenPlayersState()
    {
        GameManager.States mine = PhotonNetwork.player.GetGameState();
        // JoinBare adds a second player for the length of the using. Its state starts as
        // BeforeSelectSeat, and setting it changes that player's state and not the local one.
        using (System.Net.Sockets.TcpClient guest = World.JoinBare("guest"))
        {
            PhotonPlayer other = PhotonNetwork.playerList.First(p => p.name == "guest");
            Assert.Equal(GameManager.States.BeforeSelectSeat, other.GetGameState());
            other.SetGameState(GameManager.States.HiddingCard);
            World.RunUntil(() => other.GetGameState() == GameManager.States.HiddingCard);
            Assert.Equal(mine, PhotonNetwork.player.GetGameState());
        }
    }

    [Fact]
    public void TextsKeepTheirLabelsAndRewriteTheirValues()
    {
        UIManager ui = UIManager.Instance;
        Text rank = GameObject.Find("GlobalText/Rank").GetComponent<Text>();
        // UpdateRank keeps each label and rewrites only its value: true writes the part before the
        // bar, false the part after it.
        rank.text = "A: 2|B: 3";
        ui.UpdateRank(true, 5);
        Assert.Equal("A: 5|B: 3", rank.text);
        ui.UpdateRank(false, 7);
        Assert.Equal("A: 5|B: 7", rank.text);

        Text zhu = GameObject.Find("GlobalText/Zhu").GetComponent<Text>();
        // Suit 2 with level 5 reads "Heart , 5", while -1, -1 leaves only the label.
        ui.UpdateZhu(2, 5);
        Assert.Equal("Zhu: Heart , 5", zhu.text);
        ui.UpdateZhu(-1, -1);
        Assert.Equal("Zhu: ", zhu.text);

        // The score is written over 80.
        ui.UpdateScore(35);
        Assert.Equal("Score: 35/80", GameObject.Find("GlobalText/TotalScore").GetComponent<Text>().text);

        Text master = GameObject.Find("GlobalText/MasterPlayer").GetComponent<Text>();
        // Given Me it writes "Master: tester". Given Others[0], the text is expected to stay as it
        // was.
        ui.UpdateMasterPlayer(World.Me);
        Assert.Equal("Master: tester", master.text);
        ui.UpdateMasterPlayer(World.Others[0]);
        Assert.Equal("Master: tester", master.text);
    }

    [Fact]
    public void MyUtilsTurnsAListIntoTextAndBack()
    {
        // Ints joined by commas read back into the same list, overwriting the 9 already in it. A
        // bad number throws FormatException. An empty list becomes text that reads back as an
        // empty list.
        List<int> list = new List<int> { 4, 25, 107 };
        Assert.Equal("4,25,107", list.ListToStringSeperateBy(','));
        List<int> back = new List<int> { 9 };
        MyUtils.StringToListSeperateBy(ref back, "4,25,107", ',');
        Assert.Equal(list, back);
        Assert.Throws<FormatException>(() => MyUtils.StringToListSeperateBy(ref back, "4,x", ','));
        MyUtils.StringToListSeperateBy(ref back, new List<int>().ListToStringSeperateBy(','), ',');
        Assert.Empty(back);
    }

    /// <summary>
    /// Bare subclasses, so the singleton bases are tested apart from the game's own singletons.
    /// </summary>
    public class Probe : SingletonMonoBehaviour<Probe>
    {
    }

    public class Spawned : SingletonSpawningMonoBehaviour<Spawned>
    {
    }

    [Fact]
    public void SingletonsKeepOneInstance()
    {
        Assert.Null(Probe.Instance);
        Probe probe = new GameObject("probe").AddComponent<Probe>();
        Assert.Same(probe, Probe.Instance);
        // No Probe exists at first; a placed one becomes Instance, and DestroyInstance clears it.
        Probe.DestroyInstance();
        Assert.False(Probe.Exists);

        GameObject second = new GameObject("second data");
        // A second DataManager must throw InvalidOperationException and leave the first in place.
        Assert.Throws<InvalidOperationException>(() => second.AddComponent<DataManager>());
        UnityEngine.Object.DestroyImmediate(second);
        Assert.True(DataManager.Exists);

        // A placed Spawned is taken as Instance. Once it is destroyed, reading Instance makes
        // exactly one new object named "Singleton " plus the type, and a second read returns that
        // same one.
        Spawned placed = new GameObject("placed").AddComponent<Spawned>();
        Assert.Same(placed, Spawned.Instance);
        Spawned.DestroyInstance();

        Spawned spawned = Spawned.Instance;
        Assert.Same(spawned, Spawned.Instance);
        Assert.Single(Engine.SceneObjects(), go => go.name == "Singleton " + typeof(Spawned));
        // After OnApplicationQuit and DestroyInstance, Instance stays null instead of spawning
        // again.
        spawned.gameObject.SendMessage("OnApplicationQuit");
        Spawned.DestroyInstance();
        Assert.Null(Spawned.Instance);
    }

    [Fact]
    public void PlayerNetworkTurnsOnThePlayerOnlyOnTheOwnersClient()
    {
        GameObject mine = Networked("mine", World.Me);
        GameObject theirs = Networked("theirs", World.Others[0]);
        // After one frame, the owner's Player is on and its object is renamed Master. The other
        // object keeps Player off and keeps its name.
        Engine.RunFrame();
        Assert.True(mine.GetComponent<Player>().enabled);
        Assert.Equal("Master", mine.name);
        Assert.False(theirs.GetComponent<Player>().enabled);
        Assert.Equal("theirs", theirs.name);
    }

    private static GameObject Networked(string name, int owner)
    {
        // Player is added disabled, before PlayerNetwork, so whether it is turned on is left to
        // PlayerNetwork.
        GameObject go = new GameObject(name);
        go.AddComponent<PhotonView>().ownerId = owner;
        go.AddComponent<Player>().enabled = false;
        go.AddComponent<PlayerNetwork>();
        return go;
    }
}
