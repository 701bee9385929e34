/*
 * Runs one networked card-game set as a sequence of States: players take seats, the master player
 * deals, the Di cards are picked up and cards hidden, tricks are played, the hidden cards are
 * revealed, and the game ends. Initialize<States> and ChangeState come from the StateMachine base,
 * and the *_Enter methods are written as per-state entry handlers. A client that acts sends a
 * Photon RPC, most of them AllBufferedViaServer, so that every client applies the same change to
 * the DataManager, Player and UIManager singletons. Card IDs travel as comma-separated strings,
 * and IsKnownCardID filters them before use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using StateMachine;
using System.Linq;

public class GameManager : StateMachineBehaviour
{
    /// <summary>
    /// Wait in seconds before dealing starts and again before each dealt card. Cards that go to the
    /// Di pile are added without this wait.
    /// </summary>
    private const float distributeCardDelaySecond = 0.05f;
    
    public PhotonView photonView;

    public GameObject playerPrefab;
    public GameObject backgroundCamera;

    private Vector3 cardLineUpPos;
    /// <summary>
    /// Kept so that RestartGame_RPC can return the card camera to the position that SelectSeat
    /// computed for this client's seat.
    /// </summary>
    private Vector3 cardCameraPos;
    public GameObject cardCamera;
    public GameObject playCardCamera;

    /// <summary>
    /// Listed in the order a set normally moves through. GameOver_Enter leads back to SeatSelected
    /// for the next set.
    /// </summary>
    public enum States
    {
        BeforeSelectSeat = 0,
        SeatSelected = 1,
        GetRandomMaster = 2,
        DistributingCard = 3,//distributing card to each player, starting from master player
        PickingupDi = 4, // master player pickup the last cards divided from deck
        HiddingCard = 5,//master player hiding card
        PlayingCard = 6,
        RevealHiddenCard =7,
        GameOver = 8, 
    }

    /// <summary>
    /// Called with (isAvailable, seatIndex) from SelectSeat_RPC. Seat objects subscribe to it to
    /// enable or disable their collider and highlight.
    /// </summary>
    [HideInInspector]
    public Action<bool,int> SelectSeatAvailable;

    #region Singleton

    private static GameManager _instance;

    /// <summary>
    /// Creates a persistent GameObject carrying a GameManager on first access if none exists yet.
    /// That component's Awake registers itself before GetComponent reads it back.
    /// </summary>
    public static GameManager Instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("GameManager", typeof(GameManager));
                DontDestroyOnLoad(go);
                _instance = go.GetComponent<GameManager>();
            }

            return _instance;
        }
    }

    /// <summary>
    /// The first instance becomes the singleton and survives scene loads. A duplicate destroys its
    /// GameObject and returns before it touches the cameras or the state machine. Cameras left
    /// unassigned are looked up by their scene names.
    /// </summary>
    public void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            if(this != _instance)
            {
                Destroy(gameObject);
                return;
            }
        }

        photonView = gameObject.GetComponent<PhotonView>();
        if (backgroundCamera == null)
        {
            backgroundCamera = GameObject.Find("Background Camera");
        }

        if (cardCamera == null)
        {
            cardCamera = GameObject.Find("Card Camera");
        }
        if (playCardCamera == null)
        {
            playCardCamera = GameObject.Find("PlayCard Camera");
        }
        this.Initialize<States>();
        ChangeGameState(States.BeforeSelectSeat);
    }

    #endregion

    #region OnGameStateChanged

    /// <summary>
    /// Only the current master player's client shows the ready button. Pressing it restarts the
    /// game on every client, and the call is buffered so that clients joining later replay it.
    /// </summary>
    void SeatSelected_Enter()
    {
        if (DataManager.Instance.IsMeCurrentMasterPlayer())
        {
            UIManager.Instance.UIReadyToDistributeCard(() =>
            {
                photonView.RPC("RestartGame_RPC", PhotonTargets.AllBufferedViaServer);
            });
        }
    }

    /// <summary>
    /// Resets every card's data and its CardMono, the local Player, the score to 0 and the trump
    /// display to (-1, -1). Only the master's client then enters DistributingCard, so the deal runs
    /// on one client and the others get cards through targeted RPCs.
    /// </summary>
    [RPC]
    private void RestartGame_RPC()
    {
        cardCamera.transform.position = cardCameraPos;

        foreach (var card in DataManager.Instance.allCards.allCards)
        {
            card.Restart();
            card.CardTransform.GetComponent<CardMono>().Restart();
        }

        Player.Instance.Restart();
        UIManager.Instance.UpdateScore(0);
        UIManager.Instance.UpdateZhu(-1,-1);
        UIManager.Instance.ClearLocalMessage();
        if (DataManager.Instance.IsMeCurrentMasterPlayer())
        {
            ChangeState(States.DistributingCard);
        }
    }

    #endregion
    #region SelectSeat

    /// <summary>
    /// Does nothing if the seat is taken. The camera placement is local, because the RPC carries
    /// only the seat order and the player ID. For a seat at (10,0,-50), the background camera goes
    /// to (10,80,-50) with a 35-degree pitch, and the card camera goes to (10,25,-50).
    /// </summary>
    public void SelectSeat(int order, Transform seat, int playerID)
    {
        if (DataManager.Instance.CheckCurrentSeatOccupid(order))
            return;
        backgroundCamera.transform.position = seat.position + new Vector3(0, 80, 0);
        backgroundCamera.transform.rotation = seat.rotation;
        backgroundCamera.transform.eulerAngles = new Vector3(35, backgroundCamera.transform.eulerAngles.y, backgroundCamera.transform.eulerAngles.z);

        cardLineUpPos = seat.position + new Vector3(0, 10, 8);
        cardCameraPos = seat.position + new Vector3(0, 25, 0);
        cardCamera.transform.position = cardCameraPos;
        cardCamera.transform.rotation = seat.rotation;

        playCardCamera.transform.position = seat.position + new Vector3(0, 66, 0);
        // The play-card camera takes its yaw from the background camera, which was just aligned
        // with the seat.
        playCardCamera.transform.eulerAngles = new Vector3(30, backgroundCamera.transform.eulerAngles.y, backgroundCamera.transform.eulerAngles.z); 

        photonView.RPC("SelectSeat_RPC", PhotonTargets.AllBufferedViaServer, order, playerID);
    }

    /// <summary>
    /// Runs on every client. If the player already held a seat, that seat is offered again before
    /// the new seat is recorded and disabled, so switching seats frees the old one.
    /// </summary>
    [RPC]
    private void SelectSeat_RPC(int order, int playerID)
    {
        Debug.Log("RPC Seat " + order + " is clicked by user " + playerID);
        int previousSeatIndex = DataManager.Instance.GetPlayerIndex(playerID);
        if (previousSeatIndex != -1)
        {
            SelectSeatAvailable(true, previousSeatIndex);
        }

        DataManager.Instance.SetPlayer(order, playerID);
        UIManager.Instance.UpdateMasterPlayer(DataManager.Instance.CurrentMasterPlayerID);
        SelectSeatAvailable(false, order);
        GameObject playerPre = GameObject.Find("Player" + playerID);
        var playerSeat = DataManager.Instance.GetPlayerSeat(playerID);
        if (playerPre == null)
        {
            // A new avatar is placed 20 units in front of the seat, while an existing one is moved
            // onto the seat itself.
            playerPre = Instantiate(playerPrefab, playerSeat.position + playerSeat.forward * 20.0f, playerSeat.rotation) as GameObject;
            playerPre.name = "Player" + playerID;
        }
        else
        {
            playerPre.transform.position = playerSeat.position;
            playerPre.transform.rotation = playerSeat.rotation;
        }

        // Sets the name label for the seated player, and turns every existing avatar's label to
        // face this client's background camera.
        foreach (var photonPlayer in PhotonNetwork.playerList)
        {
            if (playerID == photonPlayer.ID && (playerPre!=null))
            {
                playerPre.GetComponentInChildren<TextMesh>().text = photonPlayer.name;
            }

            GameObject playerPreNew = GameObject.Find("Player" + photonPlayer.ID);
            if (playerPreNew != null)
            {
                playerPreNew.GetComponentInChildren<LookAtCamera>().LookAtCameraPos(backgroundCamera.transform.position);
            }
        }

        // Only the client that owns this player ID initialises its local Player.
        if (PhotonNetwork.player.ID == playerID)
        {
            Player.Instance.Init();
        }

        // Once enough seats are filled, the state moves to SeatSelected through ChangeState
        // directly, so SetGameState is not called for this change.
        if (DataManager.Instance.CurrentPlayerNum >= DataManager.Instance.TotalPlayerNum)
        {
            GameManager.Instance.ChangeState(States.SeatSelected);
        }
    }

    #endregion

    /// <summary>
    /// Changes the local state and passes the same state to PhotonNetwork.player.SetGameState.
    /// </summary>
    public void ChangeGameState(States newState)
    {
        ChangeState(newState);
        PhotonNetwork.player.SetGameState(newState);
    }
    #region StateMachine

    /// <summary>
    /// Unity immediate-mode GUI, so the button is drawn on every GUI pass and leaving the room is
    /// available in any state.
    /// </summary>
    public void OnGUI()
    {
        if (GUILayout.Button("Return to Lobby"))
        {
            PhotonNetwork.LeaveRoom();
        }
    }
    #endregion

    #region DistributingCard State
    void DistributingCard_Enter()
    {
        StartDistributeCard();
    }

    public void StartDistributeCard()
    {
        StartCoroutine(DistributeCardsCo());
    }
    
    /// <summary>
    /// Deals round-robin from the master's seat index: i runs from startIndex to
    /// startIndex+totalPlayerNum-1, and i % totalPlayerNum gives the seat. With 4 seats and the
    /// master at seat 2, the order is 2,3,0,1. The Di check runs only after each full pass. For
    /// example, with 108 cards, 4 seats and 8 hidden cards, 25 passes deal 100 cards, then cards
    /// 100-107 go to DiCards and the loop ends.
    /// </summary>
    IEnumerator DistributeCardsCo()
    {
        yield return new WaitForSeconds(distributeCardDelaySecond);
        int index = 0; 
        int totalCardCount = DataManager.Instance.allCards.allCardsInPlay.Length;
        int totalPlayerNum = DataManager.Instance.TotalPlayerNum;
        int startIndex = DataManager.Instance.GetPlayerIndex(DataManager.Instance.CurrentMasterPlayerID);
        while (index < totalCardCount)
        {
            for (int i = startIndex; i < startIndex + totalPlayerNum; i++)
            {
                yield return new WaitForSeconds(distributeCardDelaySecond);
                int cardIndex = DataManager.Instance.allCards.allCardsInPlay[index];
                int playerIndex = i % totalPlayerNum;
                int chosenPlayerID = DataManager.Instance.GetPlayerID(playerIndex);
                // An empty seat (ID below 0) gets no card, but index still advances, so that card
                // goes to nobody.
                if (chosenPlayerID >= 0)
                {
                    DistributeCard(cardIndex, chosenPlayerID);       
                }
                index++;
            }
            while (index >= (totalCardCount - DataManager.Instance.HideCardsCount) && index < totalCardCount)
            {
                int cardIndex = DataManager.Instance.allCards.allCardsInPlay[index];
                DataManager.Instance.DiCards.Add(cardIndex);
                index++;
            }
        }

        // Reached only on the dealing client, so PickingupDi is entered there.
        ChangeGameState(States.PickingupDi);
    }

    /// <summary>
    /// Targets the single Photon player with this ID, so only the recipient learns which card it
    /// got.
    /// </summary>
    public void DistributeCard(int cardIndex, int playerID)
    {
        photonView.RPC("DistributeCardRPC", PhotonPlayer.Find(playerID), cardIndex);
    }

    [RPC]
    public void DistributeCardRPC(int cardIndex)
    {
        if (!IsKnownCardID(cardIndex))
            return;
        Player.Instance.PlayerReceiveCard(cardIndex);
    }

    /// <summary>
    /// Accepts 0 through allCards.Count-1. With 54 cards, 53 passes, while 54 and -1 are rejected.
    /// </summary>
    private static bool IsKnownCardID(int cardID)
    {
        return cardID >= 0 && cardID < DataManager.Instance.allCards.allCards.Count();
    }
    #endregion

    #region Master player Pick up Di card State
    /// <summary>
    /// First polls each frame until a trump declaration has set CurrentSuitCount above 0 through
    /// YaZhuRPC. It then calls UIReadyToPickupDi again every frame until the button callback fires.
    /// After that, the Di cards are sent privately to the master, the list is cleared and hiding
    /// begins.
    /// </summary>
    IEnumerator PickingupDi_Enter()
    {
        bool isReadyToPickupDi = false;

        while (DataManager.Instance.CurrentSuitCount <= 0)
        {
            yield return null;
        }

        while (!isReadyToPickupDi)
        {
            UIManager.Instance.UIReadyToPickupDi(()=>{
                isReadyToPickupDi = true;
            });

            yield return null;
        }
        
        foreach (int cardIndex in DataManager.Instance.DiCards)
        {
            DistributeCard(cardIndex, DataManager.Instance.CurrentMasterPlayerID);
        }
        DataManager.Instance.DiCards.Clear();
        ChangeGameState(States.HiddingCard);
    }

    #endregion

    #region Yazhu
    /// <summary>
    /// Broadcasts the declaration buffered, then logs a message only on the declaring client.
    /// </summary>
    public void YaZhu(int suit, int suitCount, int zhuOwner)
    {
        photonView.RPC("YaZhuRPC", PhotonTargets.AllBufferedViaServer, suit, suitCount, zhuOwner);
        AppManager.Instance.AddMessage("YaZhu by player " + zhuOwner + "CurrentSuit " + suit.ToString() + " CurrentSuitCount " + suitCount);
    }

    /// <summary>
    /// Each declaration overwrites suit, count and owner, so the last one received wins. The UI
    /// shows the new suit with the unchanged current rank.
    /// </summary>
    [RPC]
    private void YaZhuRPC(int suit, int suitCount, int zhuOwner)
    {
        DataManager.Instance.CurrentSuit = suit;
        DataManager.Instance.CurrentSuitCount = suitCount;
        DataManager.Instance.CurrentZhuOwner = zhuOwner;
        UIManager.Instance.UpdateZhu(DataManager.Instance.CurrentSuit, DataManager.Instance.CurrentRank);
    }

    #endregion

    #region HideCards state
    /// <summary>
    /// If no suit is set yet (values of 0 or below), posts a message and polls every frame until
    /// one is set, then starts hiding.
    /// </summary>
    IEnumerator HiddingCard_Enter()
    {
        Debug.LogError("start hidding card");
        if (DataManager.Instance.CurrentSuit <= 0)
        {
            AppManager.Instance.AddMessage("还没有主");
            do
            {
                yield return null;
            }
            while (DataManager.Instance.CurrentSuit <= 0);
        }

        AppManager.Instance.AddMessage("开始垫牌");
        Player.Instance.PlayerHidingCard();
    }

    public void HideCards(List<int> hideCards)
    {
        photonView.RPC("HideCardsRPC", PhotonTargets.AllBufferedViaServer, MyUtils.ListToStringSeperateBy(hideCards, ','));
    }

    /// <summary>
    /// Each client parses the IDs, drops unknown ones, stores them and enters PlayingCard. The
    /// master leads the first round. PlayerPutDownHideCard runs last, after DataManager holds the
    /// hidden cards it reads.
    /// </summary>
    [RPC]
    private void HideCardsRPC(string hideCards_IDString)
    {
        List<int> hideCards = new List<int>();
        MyUtils.StringToListSeperateBy(ref hideCards, hideCards_IDString, ',');
        hideCards.RemoveAll(id => !IsKnownCardID(id));
        DataManager.Instance.SetHideCards(hideCards);
        ChangeGameState(States.PlayingCard);
        DataManager.Instance.CurrentFirstPlayerThisRoundID = DataManager.Instance.CurrentMasterPlayerID;
        Player.Instance.PlayerPutDownHideCard();
    }
    #endregion

    #region PlayCard
    /// <summary>
    /// Cards always move to the table first. For a shuai pai lead, CheckShuaiPaiLegal decides: a
    /// legal lead is broadcast like a normal one, and an illegal one triggers
    /// PlayCardsShuaiPaiFailRPC, which returns the cards after 3 seconds.
    /// </summary>
    public void PlayCardsFirstPlayer(List<int> thisRoundCards, List<int> cardValueList, int score, int suit, bool isShuaiPai, int playerID)
    {
        Debug.Log("GameManager PlayCardsFirstPlayer");
        photonView.RPC("PlayCardsMoveTransformRPC", PhotonTargets.AllBufferedViaServer, MyUtils.ListToStringSeperateBy(thisRoundCards, ','), playerID);
        if (isShuaiPai)
        {
            if (IsPlayCardsLegal(thisRoundCards))
            {
                photonView.RPC("GetCardsFromFirstPlayerRPC", PhotonTargets.AllBufferedViaServer, MyUtils.ListToStringSeperateBy(thisRoundCards, ','),
                    MyUtils.ListToStringSeperateBy(cardValueList, ','), score, suit, true, playerID);
            }
            else
            {
                photonView.RPC("PlayCardsShuaiPaiFailRPC", PhotonTargets.AllBufferedViaServer, MyUtils.ListToStringSeperateBy(thisRoundCards, ','), playerID);
                AppManager.Instance.AddMessage("PlayCardsShuaiPaiFail by player " + playerID);
            }
        }
        else
        {
            photonView.RPC("GetCardsFromFirstPlayerRPC", PhotonTargets.AllBufferedViaServer, MyUtils.ListToStringSeperateBy(thisRoundCards, ','),
                MyUtils.ListToStringSeperateBy(cardValueList, ','), score, suit, false, playerID);
        }

    }

    /// <summary>
    /// When the next player in order is the one who led, this play ends the round. For example, if
    /// A leads and B, C and D follow, D's next player is A, so the winner is broadcast.
    /// </summary>
    public void PlayCardsFollowingPlayer(List<int> thisRoundCards, List<int> cardValueList, int score, int playerID, int winnerID)
    {
        Debug.Log("GameManager PlayCardsFollowingPlayer");
        photonView.RPC("PlayCardsMoveTransformRPC", PhotonTargets.AllBufferedViaServer, MyUtils.ListToStringSeperateBy(thisRoundCards, ','), playerID);
        photonView.RPC("GetCardsFromFollowingPlayerRPC", PhotonTargets.AllBufferedViaServer, MyUtils.ListToStringSeperateBy(thisRoundCards, ','),
                MyUtils.ListToStringSeperateBy(cardValueList, ','), score,  playerID, winnerID);

        int nextPlayerID = DataManager.Instance.GetNextPlayerID(playerID);
        if (nextPlayerID == DataManager.Instance.CurrentFirstPlayerThisRoundID)
        {
            photonView.RPC("SetResultThisRoundRPC", PhotonTargets.AllBufferedViaServer, winnerID);
        }
    }

    /// <summary>
    /// Clears last round's table cards at once, gives the lead to every client except the leader,
    /// and passes the turn on. Each card is counted as played and leaves the cards-in-play tally.
    /// Only the ID list is filtered by IsKnownCardID.
    /// </summary>
    [RPC]
    void GetCardsFromFirstPlayerRPC(string firstPlayerCards_IDString,string firstPlayerCardsValueList_String, int score,int suit, bool isShuaiPai, int firstPlayerID)
    {
        List<int> firstPlayerCards_ID = new List<int>();
        MyUtils.StringToListSeperateBy(ref firstPlayerCards_ID, firstPlayerCards_IDString, ',');
        firstPlayerCards_ID.RemoveAll(id => !IsKnownCardID(id));
        List<int> firstPlayerCardValueList = new List<int>();
        MyUtils.StringToListSeperateBy(ref firstPlayerCardValueList, firstPlayerCardsValueList_String, ',');
        RemovePlayedCardsThisRound(true);
        int nextPlayerID = DataManager.Instance.GetNextPlayerID(firstPlayerID);
        if (!DataManager.Instance.IsMeCurrentFirstPlayerThisRound())
        {
            Player.Instance.PlayerPlayingGetCardsFromFirstPlayer(firstPlayerCards_ID,
                firstPlayerCardValueList, suit, isShuaiPai, firstPlayerID);
        }
        
        Player.Instance.PlayerPlayingCardChangeTurn(nextPlayerID);
        foreach (int cardID in firstPlayerCards_ID)
        {
            Card card = DataManager.Instance.allCards.allCards[cardID];
            DataManager.Instance.CardsLeftInplay_SubtractOne(card);
            DataManager.Instance.TotalPlayedCardsThisRound.Add(card);         
        }

        DataManager.Instance.CurrentScoreThisRound_Add(score);
    }


    /// <summary>
    /// Only the next player receives the played values and the current winner, but every client
    /// passes the turn and updates the tallies and round score.
    /// </summary>
    [RPC]
    void GetCardsFromFollowingPlayerRPC(string prePlayerCards_IDString, string prePlayerCardsValueList_String, int  score, int lastPlayerID, int winnerID)
    {
        List<int> prePlayerCards_ID = new List<int>();
        MyUtils.StringToListSeperateBy(ref prePlayerCards_ID, prePlayerCards_IDString, ',');
        prePlayerCards_ID.RemoveAll(id => !IsKnownCardID(id));
        List<int> prePlayerCardValueList = new List<int>();
        MyUtils.StringToListSeperateBy(ref prePlayerCardValueList, prePlayerCardsValueList_String, ',');
        int nextPlayerID = DataManager.Instance.GetNextPlayerID(lastPlayerID);
        if (PhotonNetwork.player.ID == nextPlayerID)
        {
            Player.Instance.PlayerPlayingGetCardsFromFollowingPlayer(prePlayerCardValueList, winnerID);
        }
        Player.Instance.PlayerPlayingCardChangeTurn(nextPlayerID);
        foreach (int cardID in prePlayerCards_ID)
        {
            Card card = DataManager.Instance.allCards.allCards[cardID];
            DataManager.Instance.CardsLeftInplay_SubtractOne(card);
            DataManager.Instance.TotalPlayedCardsThisRound.Add(card);   
        }

        DataManager.Instance.CurrentScoreThisRound_Add(score);

    }


    [RPC]
    void PlayCardsMoveTransformRPC(string playCards_IDString, int playerID)
    {
        List<int> playCards_ID = new List<int>();
        MyUtils.StringToListSeperateBy(ref playCards_ID, playCards_IDString, ',');
        playCards_ID.RemoveAll(id => !IsKnownCardID(id));
        Player.Instance.PlayCardsMoveTransform(playCards_ID, playerID);
    }

    bool IsPlayCardsLegal(List<int> playCardsThisRound)
    {
        
        return Player.Instance.CheckShuaiPaiLegal(playCardsThisRound);
    }

    [RPC]
    void PlayCardsShuaiPaiFailRPC(string playCards_IDString, int playerID)
    {
        
        StartCoroutine(PlayCardsPutbackTransformWithDelay(playCards_IDString, playerID));
    }

    /// <summary>
    /// The IDs are parsed before the 3-second wait. Afterwards the turn goes back to the same
    /// player and the cards return to the hand.
    /// </summary>
    IEnumerator PlayCardsPutbackTransformWithDelay(string playCards_IDString, int playerID)
    {
        List<int> playCardsID_List = new List<int>();
        MyUtils.StringToListSeperateBy(ref playCardsID_List, playCards_IDString, ',');
        playCardsID_List.RemoveAll(id => !IsKnownCardID(id));
        yield return new WaitForSeconds(3.0f);
        Player.Instance.PlayerPlayingCardChangeTurn(playerID);
        Player.Instance.PlayCardsPutbackTransform(playCardsID_List, playerID);
    }

    /// <summary>
    /// Credits the round to the winner, who leads next. When no cards are left in play, every
    /// client moves to RevealHiddenCard.
    /// </summary>
    [RPC]
    void SetResultThisRoundRPC(int winnerID)
    {
        DataManager.Instance.TotalScore_Update(winnerID);
        UIManager.Instance.UpdateScore(DataManager.Instance.TotalScore);
        DataManager.Instance.CurrentFirstPlayerThisRoundID = winnerID;
        
        if (DataManager.Instance.CardsLeftInplayNum <= 0)
        {
            UIManager.Instance.AddLocalMessage("CardsLeftInplayNum is less than 0");
            Player.Instance.PlayerPlayingCardChangeTurn(winnerID);
            ChangeGameState(States.RevealHiddenCard);
        }
        else
        {
            Player.Instance.PlayerPlayingCardChangeTurn(winnerID);
        }
        Debug.LogError("Next round start with player: " + winnerID);
    }

    void RemovePlayedCardsThisRound(bool removeNow)
    {
        StopCoroutine("RemovePlayedCardsThisRoundCo");
        if(DataManager.Instance.TotalPlayedCardsThisRound.Count <= 0)
            return;

        if (removeNow)
        {
            RemovePlayedCards();
        }
        else
        {
            StartCoroutine("RemovePlayedCardsThisRoundCo");
        }
    }

    IEnumerator RemovePlayedCardsThisRoundCo()
    {
       
        yield return new WaitForSeconds(3.0f);

        RemovePlayedCards();
    }

    void RemovePlayedCards()
    {
        // Copied before Clear so Player still gets this round's cards after DataManager's list is
        // emptied.
        List<Card> removeCardsCopy = new List<Card>(DataManager.Instance.TotalPlayedCardsThisRound);
        Debug.LogError("TotalPlayedCardsThisRound " + DataManager.Instance.TotalPlayedCardsThisRound.Count);
        DataManager.Instance.TotalPlayedCardsThisRound.Clear();

        Player.Instance.TotalPlayedCardsThisRoundRemove(removeCardsCopy);
    }
    #endregion

    #region Reveal Hidden Cards
    /// <summary>
    /// Shows the hidden cards for 3 seconds before the set ends.
    /// </summary>
    IEnumerator RevealHiddenCard_Enter()
    {
        Player.Instance.PlayerRevealHideCard();
        yield return new WaitForSeconds(3.0f);

        ChangeGameState(States.GameOver);
    }
    #endregion

    #region GameOver

    /// <summary>
    /// The hidden cards' score joins the round score before TotalScore_Update credits it to the
    /// last round's winner, whose ID SetResultThisRoundRPC stored. FinishThisSet runs before
    /// UpdateMasterPlayer, so the UI shows the new master. Returning to SeatSelected gives the
    /// master the ready button again.
    /// </summary>
    void GameOver_Enter()
    {
        DataManager.Instance.TotalPlayedCardsThisRound.Clear();
        int lastPlayerWinID = DataManager.Instance.CurrentFirstPlayerThisRoundID;
        DataManager.Instance.CurrentScoreThisRound_Add(DataManager.Instance.GetCardsScore(DataManager.Instance.HideCards));
        DataManager.Instance.TotalScore_Update(lastPlayerWinID);
        UIManager.Instance.UpdateScore(DataManager.Instance.TotalScore);
        DataManager.Instance.FinishThisSet(lastPlayerWinID);
        UIManager.Instance.UpdateMasterPlayer(DataManager.Instance.CurrentMasterPlayerID);
        DataManager.Instance.StartNewSet();
        UIManager.Instance.UpdateRank(DataManager.Instance.IsSameTeamWithMe(DataManager.Instance.CurrentMasterPlayerID), DataManager.Instance.CurrentRank);
        ChangeGameState(States.SeatSelected);
    }

    public void RestartForAllPlayersCheat(int newMasterPlayerID, int newRank)
    {
        photonView.RPC("RestartForAllPlayersCheat_RPC", PhotonTargets.AllBufferedViaServer, newMasterPlayerID, newRank);
    }

    /// <summary>
    /// Every client clears the table, applies the given master and rank, starts a new set and
    /// returns to SeatSelected.
    /// </summary>
    [RPC]
    void RestartForAllPlayersCheat_RPC(int newMasterPlayerID, int newRank)
    {
        DataManager.Instance.TotalPlayedCardsThisRound.Clear();
        DataManager.Instance.SetNewMasterPlayer(newMasterPlayerID);
        UIManager.Instance.UpdateMasterPlayer(DataManager.Instance.CurrentMasterPlayerID);
        DataManager.Instance.SetNewRank(newRank);
        UIManager.Instance.UpdateRank(DataManager.Instance.IsSameTeamWithMe(DataManager.Instance.CurrentMasterPlayerID), DataManager.Instance.CurrentRank);
        DataManager.Instance.StartNewSet();
        ChangeGameState(States.SeatSelected);
    }
    #endregion
}
