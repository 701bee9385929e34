/*
 * Holds the table state for the card game and hands it to the rest of the game through the
 * singleton. Init must run first: it empties the four seats, finds the seat transforms, loads card
 * prefabs by suit and rank, has AllCards build the decks and clones one scene object per card.
 * SetPlayer fills seats, and a seat's index decides its team, because seats 0 and 2 share one rank
 * score and seats 1 and 3 the other. During a set, played and hidden cards are taken off the
 * in-play counts, trick points reach the total only when the master's opponents win, and
 * FinishThisSet turns the total into a rank change and may pass the master role to the next seat.
 */
using ExitGames.Client.Photon;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DataManager : SingletonMonoBehaviour<DataManager>
{
    /// <summary>
    /// Indexed like playerList, so seat i's transform belongs to the player in playerList[i].
    /// </summary>
    private Transform[] seatList;

    private int totalPlayerNum = 4;
    public int TotalPlayerNum { get { return totalPlayerNum; } }
    private int deckNum = 2;
    public int DeckNum { get { return deckNum; } }
    /// <summary>
    /// With two decks this is 2*2+4 = 8 cards.
    /// </summary>
    public int HideCardsCount { get { return 2*deckNum+4; } }
    private int currentPlayerNum = 0;
    public int CurrentPlayerNum { get { return currentPlayerNum; } }

    private int currentMasterPlayerIndex = -1;
    public int CurrentMasterPlayerID {
        get {
            // When no master seat is set (index -1), this logs an error and falls back to the
            // Photon master client's ID.
            if(currentMasterPlayerIndex >= 0 && currentMasterPlayerIndex < playerList.Length)
                return playerList[currentMasterPlayerIndex];
            else
                Debug.LogError("something is wrong with CurrentMasterPlayerID");
            return PhotonNetwork.masterClient.ID;
        }
    }
    public bool IsMeCurrentMasterPlayer() { return CurrentMasterPlayerID == PhotonNetwork.player.ID; }

    private int currentFirstPlayerThisRoundID = -1;
    public int CurrentFirstPlayerThisRoundID { get { return currentFirstPlayerThisRoundID; } set { currentFirstPlayerThisRoundID = value; } }
    public bool IsMeCurrentFirstPlayerThisRound() { return currentFirstPlayerThisRoundID == PhotonNetwork.player.ID; }

    private int currentRankScore_02 = -1;
    private int currentRankScore_13 = -1;
    /// <summary>
    /// The master's seat parity picks the team score: an even index reads or writes
    /// currentRankScore_02, an odd one currentRankScore_13. In C#, -1 % 2 is -1, so an unset master
    /// index goes to the 13 score.
    /// </summary>
    public int CurrentRank {
        get {
            if (currentMasterPlayerIndex % 2 == 0)
                return currentRankScore_02;
            else
                return currentRankScore_13;
        }
        set {
            if (currentMasterPlayerIndex % 2 == 0)
                currentRankScore_02 = value;
            else
                currentRankScore_13 = value;
        }
    }
    public int CurrentOpponentRank {
        get {
            if (currentMasterPlayerIndex % 2 == 0)
                return currentRankScore_13;
            else
                return currentRankScore_02;
        }
    }
    public bool IsSameTeamWithMe(int playerID) { return IsSameTeam(playerID, PhotonNetwork.player.ID);  }
    /// <summary>
    /// Teams are seat parities. An ID with no seat gets index -1, and its remainder -1 matches
    /// neither 0 nor 1, so it is only "same team" as another unseated ID.
    /// </summary>
    public bool IsSameTeam(int playerID, int myID)
    {
        return GetPlayerIndex(playerID) % 2 == GetPlayerIndex(myID) % 2;
    }
    private int currentSuit = 0;
    public int CurrentSuit { get { return currentSuit; } set { currentSuit = value; } }
    private int currentSuitCount = 0;
    /// <summary>
    /// Values of zero or below are ignored here; StartNewSet resets the fields directly instead.
    /// </summary>
    public int CurrentSuitCount { get { return currentSuitCount; } set { if (value > 0) currentSuitCount = value; } }
    private int currentZhuOwner = -1;
    public int CurrentZhuOwner { get { return currentZhuOwner; } set { if (value > 0) currentZhuOwner = value; } }

    private int currentScoreThisRound = 0;
    private int totalScore = 0;
    public int TotalScore { get { return totalScore; } }

    [SerializeField]
    private int[] playerList;
    public AllCards allCards;
    private bool isFirstRound = true;

    private List<int> diCards = new List<int>();
    public List<int> DiCards { get { return diCards; } set { diCards = value; } }
    private List<int> hideCards = new List<int>();
    public List<int> HideCards { get { return hideCards; } }
    /// <summary>
    /// Keeps its own copy of the list, then removes each hidden card from the in-play counts so
    /// they are not counted as still out.
    /// </summary>
    public void SetHideCards(List<int> cards)
    {
        hideCards = new List<int>( cards);
        foreach(int cardIndex in cards)
            CardsLeftInplay_SubtractOne(cardIndex);
    }

    private List<Card> totalPlayedCardsThisRound = new List<Card>();
    public List<Card> TotalPlayedCardsThisRound { get { return totalPlayedCardsThisRound; } set { totalPlayedCardsThisRound = value; } }

    /// <summary>
    /// Counts per [suit, rank] how many copies of that card have not yet been seen.
    /// </summary>
    private int[,] cardsLeftInplay;
    public int[,] CardsLeftInplay {
        get { return cardsLeftInplay; }
    }
    private int cardsLeftInplayNum;
    public int CardsLeftInplayNum { get { return cardsLeftInplayNum; } }
    public void CardsLeftInplay_AddOne(Card card)
    {
        cardsLeftInplay[card.Suit, card.Rank]++;
        cardsLeftInplayNum++;
    }
    /// <summary>
    /// Looks up the card by its index in allCards, so the index must be valid there.
    /// </summary>
    public void CardsLeftInplay_SubtractOne(int cardIndex)
    {
        Card card = allCards.allCards[cardIndex];
        CardsLeftInplay_SubtractOne(card);
    }
    public void CardsLeftInplay_SubtractOne(Card card)
    {
        cardsLeftInplay[card.Suit, card.Rank]--;
        cardsLeftInplayNum--;
    }

    /// <summary>
    /// Called at Init and at every new set. It refills every slot to deckNum: suit 0 ranks 0 to 1,
    /// suit 5 ranks 0 to 18, and suits 1 to 4 ranks 0 to 14. The total starts at deckNum*54, which
    /// is 108 with two decks.
    /// </summary>
    private void InitCardsLeftInplay()
    {
        cardsLeftInplayNum = deckNum * Deck.DeckCount;
        cardsLeftInplay = new int[Card.SUITCOUNT, Card.RANKCOUNT];

        for (int suit = 0; suit < Card.SUITCOUNT; ++suit)
        {
            int rankRange;
            if (suit == 0)
                rankRange = 2;
            else if (suit == Card.ZHUSUIT)
                rankRange = Card.RANKCOUNT;
            else
                rankRange = 15;

            for (int rank = 0; rank < rankRange; ++rank)
            {
                cardsLeftInplay[suit, rank] = deckNum;
            }
        }
    }
    /// <summary>
    /// A free seat either takes a new player, which raises currentPlayerNum, or receives a player
    /// already seated elsewhere, whose old seat is set back to -1 and the count stays the same. An
    /// occupied seat leaves the list unchanged. The master index then follows the master client's
    /// seat, whether or not the seat was taken.
    /// </summary>
    public void SetPlayer(int index, int playerID)
    {
        if (index >= 0 && index < totalPlayerNum)
        {
            if(CheckCurrentSeatOccupid(index) == false)    //as the player is assigned a seat not a id, the seat information only cares about ID=-1
            {
                if (GetPlayerIndex(playerID) == -1)
                {
                    playerList[index] = playerID;
                    currentPlayerNum++;
                }
                else
                {
                    int oldIndex = GetPlayerIndex(playerID);
                    playerList[index] = playerID;
                    playerList[oldIndex] = -1;
                }
            }
            UpdateText();                                                   //visual test
            if (playerID == PhotonNetwork.masterClient.ID)
            {
                currentMasterPlayerIndex = GetPlayerIndex(playerID);
            }
        }
    }
    /// <summary>
    /// Returns true, with a warning, both for a taken seat and for an index outside the list.
    /// </summary>
    public bool CheckCurrentSeatOccupid(int index)
    {
        if (index >= 0 && index < playerList.Length && playerList[index] == -1)
        {
            return false;
        }
        Debug.LogWarning("current " + index + " is been occupied");
        return true;
    }
    public int GetPlayerIndex(int playerID)
    {
        for (int i = 0; i < playerList.Length; ++i)
            if (playerList[i] == playerID)
                return i;
        return -1;
    }
    /// <summary>
    /// Does no range check, so the index must be 0 to 3.
    /// </summary>
    public int GetPlayerID(int playerIndex)
    {
        return playerList[playerIndex];
    }
    public Transform GetPlayerSeat(int PlayerID)
    {
        int index = GetPlayerIndex(PlayerID);
        if (index >= 0)
            return seatList[index];
        else
            return null;
    }
    /// <summary>
    /// Returns the live array, so changes made by the caller change the seating here.
    /// </summary>
    public int[] GetPlayerList()
    {
        return playerList;
    }

    /// <summary>
    /// Only the seat holding the local player adds a line, so other players produce an empty
    /// message.
    /// </summary>
    void UpdateText()           //visual test
    {
        string playerInfo = string.Empty;
        for (int i = 0; i < playerList.Length; ++i)
        {
            if (playerList[i] == PhotonNetwork.player.ID)
                playerInfo += "I am : seat " + i + " is player " + playerList[i] + "\n";
        }
        UIManager.Instance.AddLocalMessage(playerInfo);
    }

    private Transform[][] CardsTransformPool;
    /// <summary>
    /// The pool has 5 suits by 15 ranks. Row 0 holds the Jokers folder, and rows 1 to 4 hold
    /// Diamonds, Hearts, Clubs and Spades, in that order.
    /// </summary>
    public void PrepareCardPrefab()
    {
        CardsTransformPool = new Transform[5][];
        for (int i = 0; i < 5; ++i)
            CardsTransformPool[i] = new Transform[15];

        GameObject[] DiamondCards = Resources.LoadAll<GameObject>("Prefabs/Cards/Diamonds");
        GetPrefabForSuit(DiamondCards, 1);
        GameObject[] HeartCards = Resources.LoadAll<GameObject>("Prefabs/Cards/Hearts");
        GetPrefabForSuit(HeartCards, 2);
        GameObject[] ClubCards = Resources.LoadAll<GameObject>("Prefabs/Cards/Clubs");
        GetPrefabForSuit(ClubCards, 3);
        GameObject[] SpadesCards = Resources.LoadAll<GameObject>("Prefabs/Cards/Spades");
        GetPrefabForSuit(SpadesCards, 4);
        GameObject[] JokersCards = Resources.LoadAll<GameObject>("Prefabs/Cards/Jokers");
        GetPrefabForSuit(JokersCards, 0);
    }
    /// <summary>
    /// The row comes from the folder the prefab was loaded from, not from the name. Only the rank
    /// is read from the name: "1_14_53" in Diamonds lands in pool[1][14].
    /// </summary>
    private void GetPrefabForSuit(GameObject[] cards, int suit)
    {
        foreach (GameObject card in cards)
        {
            int rank = GetRankFromPrefabName(card.name);
            CardsTransformPool[suit][rank] = card.transform;
        }
    }
    /// <summary>
    /// the rule of making name of certan kind of card object as follow : "suit_rank_number"
    /// e.g. 1_14_53,   means diamond  A    brandNo.53
    /// especially for big and small joker to use rank_suit to indentity : "16_0"  means black big joker
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    private int GetRankFromPrefabName(string name)
    {
        string[] splitStr = name.Split('_');
        int rank = int.Parse(splitStr[1]);
        // Only ranks 0 to 14 fit a row of 15; anything higher is rejected with -1.
        if(rank >= CardsTransformPool[0].Length)
        {
            Debug.LogError("Card's rank is wrong!");
            return -1;
        }
        return rank;
    }
    public Transform GetCardsTransform(int suit, int rank)
    {
        // Only upper bounds are checked against the pool sizes; out-of-range requests log an error
        // and return null.
        if (suit < CardsTransformPool.Length && rank < CardsTransformPool[0].Length)
            return CardsTransformPool[suit][rank];
        else
        {
            Debug.LogError("The card rank: " + rank + " suit: " + suit + " you are looking for is not found! something is wrong");
                
        }
        return null;

    }

    
    /// <summary>
    /// Needs PrepareCardPrefab and allCards.Init to have run, which Init does in that order. Each
    /// card's suit and rank must point to a loaded prefab.
    /// </summary>
    void InstantiateAllCards()
    {
        for (int i = 0; i < allCards.allCards.Length; ++i)
        {
            Card thisCard = allCards.allCards[i];
            Transform thisCardTransform = UnityEngine.Object.Instantiate(CardsTransformPool[thisCard.Suit][thisCard.Rank]);
            // The clone is named suit_rank_index, where index is the card's position in allCards.
            thisCardTransform.gameObject.name = thisCard.Suit.ToString() + "_" + thisCard.Rank.ToString() + "_" + i.ToString();

            if (thisCardTransform.gameObject.GetComponent<CardMono>() == null)
                thisCardTransform.gameObject.AddComponent<CardMono>();
            if (thisCardTransform.gameObject.GetComponent<BoxCollider>() == null)
                thisCardTransform.gameObject.AddComponent<BoxCollider>();
            if (thisCardTransform.gameObject.GetComponent<Rigidbody>() == null)
                thisCardTransform.gameObject.AddComponent<Rigidbody>();
            // Kinematic, so the added Rigidbody does not let physics move the card, while the
            // BoxCollider still gives the card a collider.
            thisCardTransform.gameObject.GetComponent<Rigidbody>().isKinematic = true;
            allCards.allCards[i].CardTransform = thisCardTransform;
        }
    }
    /// <summary>
    /// Counts 5 points for rank 5 and 10 for rank 10 or 13. A rank 15 or 16 card scores as
    /// CurrentRank instead: with CurrentRank 10, cards of rank 5, 13 and 16 give 5+10+10 = 25.
    /// </summary>
    public int GetCardsScore(List<int> cards)
    {
        int score = 0;
        foreach(int cardIndex in cards)
        {
            Card card = allCards.allCards[cardIndex];
            int rank = card.Rank;
            if (card.Rank == Card.FUZHURANK || card.Rank == Card.ZHENGZHURANK)
                rank = CurrentRank;
            if (rank == 5)
                score += 5;
            else if (rank == 10 || rank == 13)
                score += 10;
        }
        return score;
    }

    public void CurrentScoreThisRound_Add(int score) { currentScoreThisRound += score; }           //this scored score will be added to total score only if the trick wins. otherwise it's been added to opponent's totalscore
    /// <summary>
    /// The round's points always reset, so a trick the master's team wins throws its points away.
    /// </summary>
    public void TotalScore_Update(int winnerID)
    {
        if (!IsSameTeam(winnerID, CurrentMasterPlayerID))         //take the score when the trick winner is other three players
            totalScore += currentScoreThisRound;
        currentScoreThisRound = 0;
    }

    /// <summary>
    /// i will update the decide which rank socre in next method
    /// </summary>
    public void FinishThisSet(int winnerID)
    {
        Debug.LogError("totalScore " + totalScore +" winnerID "+ winnerID+" CurrentMasterPlayerID "+ CurrentMasterPlayerID);
        UpdateRankScore(totalScore, !IsSameTeam(winnerID, CurrentMasterPlayerID));
    }
    /// <summary>
    /// With two decks the thresholds are 80, 120 and 160, and each threshold reached adds one step,
    /// as does the hidden-card flag. A score of 130 without the flag gives 2 steps. Any step raises
    /// moves the master to the next seat, then raises CurrentRank, so the steps go to the attackers,
    /// who now hold the master. Zero steps raise the rank of the team that held the set by one and
    /// keep the master.
    /// </summary>
    public void UpdateRankScore(int score, bool isFoundHiddenCard)
    {
        int winMag = 0;
        if (isFoundHiddenCard)       //last trick could multiply its score by two
            winMag++;
        if (score >= 40 * deckNum+80)       //win 3 or went to opponent's rank
        {
            winMag++;   
        }
        if (score >=40 * deckNum+40)       //win 2
        {
            winMag++;   
        }
        if(score >= 40 * deckNum)       //win 1
        {
            winMag++;   
        }
        
        if (winMag > 0)
        {
            SetNewMasterPlayer();
            CurrentRank += winMag;
        }
        else
            CurrentRank ++;
    } 
    public void SetNewMasterPlayer()
    {
        // Moving one seat flips the parity, so the master role goes to the other team: seat 3
        // wraps to seat 0.
        currentMasterPlayerIndex = (currentMasterPlayerIndex + 1) % totalPlayerNum;
        Debug.Log("Player  " + playerList[currentMasterPlayerIndex] + " is head now!");
    }
    //the playerID should be a new master head 
    public void SetNewMasterPlayer(int playerID)
    {
        currentMasterPlayerIndex = GetPlayerIndex(playerID); 
        Debug.Log("Player  " + playerList[currentMasterPlayerIndex] + " is head now!");
    }
    public void SetNewRank(int rank) { CurrentRank = rank; }       //should only invoked by the rpc masterManager

    /// <summary>
    /// Play order follows seat index and wraps: after seat 3 comes seat 0. An unseated ID gives
    /// index -1, so seat 0 is returned.
    /// </summary>
    public int GetNextPlayerID(int lastPlayerID)
    {
        int lastIndex = GetPlayerIndex(lastPlayerID);
        int nextIndex =(lastIndex + 1) % totalPlayerNum;
        return playerList[nextIndex];
    }

    /// <summary>
    /// Clears everything that belongs to one set, including the attackers' total, and makes the
    /// master lead the first trick. Seats and both team ranks are kept.
    /// </summary>
    public void StartNewSet()
    {
        isFirstRound = false;
        currentSuit = 0; //will be enssure when first turn completed
        currentSuitCount = 0;
        currentZhuOwner = 0;
        currentScoreThisRound = 0;
        totalScore = 0;

        hideCards.Clear();
        //player would show cards in SelectItemManager
        currentFirstPlayerThisRoundID =  CurrentMasterPlayerID;
        InitCardsLeftInplay();
    }
    private void ResetAllCards()
    {
    }
    public void Init()
    {
        // -1 marks an empty seat; SetPlayer and CheckCurrentSeatOccupid rely on it.
        playerList = new int[totalPlayerNum];
        for (int i = 0; i < playerList.Length; ++i)
            playerList[i] = -1;

        seatList = new Transform[4];
        seatList[0] = GameObject.Find("Seats/Seat_0").transform;
        seatList[1] = GameObject.Find("Seats/Seat_1").transform;
        seatList[2] = GameObject.Find("Seats/Seat_2").transform;
        seatList[3] = GameObject.Find("Seats/Seat_3").transform;


        // Falls back to an AllCards on this same GameObject when none is assigned.
        if (allCards == null)
            allCards = this.gameObject.GetComponent<AllCards>();

        PrepareCardPrefab();
        allCards.Init(deckNum);
        InstantiateAllCards();

        isFirstRound = true;
        currentSuit = 0; //will be enssure when first turn completed
        currentSuitCount = 0;
        // Both teams start at rank 2.
        currentRankScore_02 = 2;
        currentRankScore_13 = 2;

        InitCardsLeftInplay();
    }

}
