/*
 * Keeps the local player's hand as six rank-sorted lists of Card, indexed by Suit, where list 5
 * gathers the trumps once ArrangeCard runs. The card transforms in each list form a parent chain,
 * so moving a list's first card moves its whole row. AddCardsInHandChangeParent and
 * RemoveCardsInHandChangeParent keep that chain in step with the list, and ArrangeFirstCard lays
 * the rows out. Init must run before anything else, because it creates the agents, seat points and
 * lists the other methods use. Game events are passed on to the hide, play and AI agents, and the
 * state field records whose turn it is.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
	///card state change
	public enum States {
		SelectingSeatMyTurn,
		SelectingSeatWaiting,
		GettingCard,
		HidingCardMyTurn,
		HidingCardWaiting,
		PlayingCardMyTurn,
		PlayingCardWaiting,
		CameOver,
	}

	/// <summary>
	/// SCALEX times SPACEOFFSETX is -4, so PlayCardsMoveTransform puts played cards 4 units apart,
	/// the same pitch ArrangeFirstCard uses between hand slots.
	/// </summary>
	public const float SCALEX = 0.1f;
	public const float SPACEOFFSETX = -40f;
	public const float SPACEOFFSETZ = 0.005f;

	private static Player _instance;
	/// <summary>
	/// When no Player exists yet, this creates a new GameObject carrying one; that instance still
	/// needs Init before use.
	/// </summary>
	public static Player Instance{
		get {if(_instance == null) {
				GameObject _gameObject = new GameObject ("Player", typeof(Player));
				DontDestroyOnLoad (_gameObject);
				_instance = _gameObject.GetComponent<Player> ();
			}
			return _instance; }
	}

	private Transform currentSeat;
	public Transform CurrentSeat {
		get{ return currentSeat; }
	}

	/// <summary>
	/// Row anchors for the suit lists. Init fills index 1 first, then steps to 2, 3, 4 and finally
	/// 0 along the seat's up and forward axes.
	/// </summary>
	private Vector3[] cardLineUpPoint = new Vector3[5];
	public Vector3[] CardLineUpPoint {
		get{ return cardLineUpPoint; }
	}

	private Vector3 hideCardPoint;
	public Vector3 HideCardPoint {
		get{ return hideCardPoint; }
	}
	private Vector3 playCardPoint;

	private GameObject PlayingCardMyTurnIndicator;
	public GameObject cardCamera;

	private GameObject playCardCamera;
	public GameObject PlayCardCamera {
		get{ return playCardCamera; }
	}

	/// <summary>
	/// Six lists indexed by Card.Suit. InsertionSort keeps each sorted by CardRankComparer, while
	/// ArrangeCard fills list 5 only by appending.
	/// </summary>
	private List<Card>[] cardsInHand;
	public List<Card>[] CardsInHand {
		get{ return cardsInHand;}
	}
	/// <summary>
	/// Returns the CardMono IDs of one list in hand order, or null when suit is outside the array.
	/// </summary>
	public List<int> CardsInHandIndex(int suit){
		if (suit < 0 || suit >= cardsInHand.Length)
			return null;
		List<int> result = new List<int>();
		foreach(var card in cardsInHand[suit]){
			result.Add (card.CardTransform.GetComponent<CardMono>().ID);
		}
		return result;
	}

	private int playerID;
	public int PlayerID{
		get{return playerID;}
	}

	YaZhuAgent yaZhuAgent;
	HideCardAgent hideCardAgent;
	PlayCardAgent playCardAgent;
	AIAgent aiAgent;

	public States state;
	public void ChangeState(States newstate){
		state = newstate;
	}

	public void Awake ()
	{
		// The first Player to wake becomes the singleton and survives scene loads; any later one
		// destroys its own GameObject.
		if (_instance == null) {
			_instance = this;
			DontDestroyOnLoad (this);
		} else {
			if (this != _instance) {
				Destroy (this.gameObject);
			}
		}
	}

	/// <summary>
	/// Reads PhotonNetwork.player to pick the seat, and must run before cards are dealt, since
	/// AddNewCard needs the agents and cardsInHand.
	/// </summary>
	public void Init ()
	{
		//get id first
		playerID = PhotonNetwork.player.ID;

		//agents
		yaZhuAgent = gameObject.AddComponent<YaZhuAgent> ();
		hideCardAgent = gameObject.AddComponent<HideCardAgent> ();
		playCardAgent = gameObject.AddComponent<PlayCardAgent> ();
		aiAgent = gameObject.AddComponent<AIAgent> ();

		//transform cache
		currentSeat = DataManager.Instance.GetPlayerSeat (PhotonNetwork.player.ID);
		// Each row sits 6 units up and 2 forward from the one before. Row 1 starts 0.7 steps below
		// the cardLineUpPoint child, and the rows follow in the order 1, 2, 3, 4, 0.
		Vector3 cacheShiftVector = 6f * currentSeat.up
		                          + 2f * currentSeat.forward;
		cardLineUpPoint [1] = currentSeat.FindChild ("cardLineUpPoint").position - 0.7f * cacheShiftVector;
		Debug.LogError ("cardLineUpPoint[1] + " + cardLineUpPoint[1].y);
		cardLineUpPoint [2] = cardLineUpPoint[1] + cacheShiftVector;
		cardLineUpPoint [3] = cardLineUpPoint[2] + cacheShiftVector;
		cardLineUpPoint [4] = cardLineUpPoint[3] + cacheShiftVector;
		cardLineUpPoint [0] = cardLineUpPoint[4] + cacheShiftVector;
		hideCardPoint = currentSeat.FindChild ("hideCardPoint").position;

		// GameObject.Find cannot see inactive objects, so the indicator is looked up once, hidden,
		// and then reached through the cached reference.
		if (PlayingCardMyTurnIndicator == null) {
			PlayingCardMyTurnIndicator = GameObject.Find ("PlayingCardMyTurnIndicator");
			PlayingCardMyTurnIndicator.SetActive (false);
		}
		if (cardCamera == null) {
			cardCamera = GameObject.Find ("Card Camera");
		}
		if (playCardCamera == null) {
			playCardCamera = GameObject.Find ("PlayCard Camera");
		}

		// Lists 0 and 5 are used besides the four suits: ArrangeCard empties 0 into 5 and gathers
		// the trumps there.
		cardsInHand = new List<Card>[Card.SUITCOUNT];
		for (int i = 0; i < Card.SUITCOUNT; i++) {
			cardsInHand [i] = new List<Card> ();
		}
	}

	public void PlayerReceiveCard (int cardIndex)
	{
		if (state != States.GettingCard) {
			ChangeState (States.GettingCard);
		}
		AddNewCard (cardIndex);
	}

	void AddNewCard (int cardIndex)
	{
		Card newCard = DataManager.Instance.allCards.allCards [cardIndex];

		//set function
		CardMono cardMono = newCard.CardTransform.GetComponent<CardMono>();

		// The card object comes from DataManager and can be dealt again, so old handlers are
		// cleared before all three agents subscribe to every click.
		cardMono.OnCardClick = null;
		cardMono.OnCardClickCancel = null;
		cardMono.OnCardClick += yaZhuAgent.OnCardClick;
		cardMono.OnCardClickCancel += yaZhuAgent.OnCardClickCancel;

		cardMono.OnCardClick += hideCardAgent.OnCardClick;
		cardMono.OnCardClickCancel += hideCardAgent.OnCardClickCancel;

		cardMono.OnCardClick += playCardAgent.OnCardClick;
		cardMono.OnCardClickCancel += playCardAgent.OnCardClickCancel;

		// Insert first, because AddCardsInHandChangeParent finds the card's neighbours through its
		// index in the list.
		InsertionSort (ref newCard);
		newCard.CardTransform.localEulerAngles = currentSeat.eulerAngles + new Vector3 (0, 180.0f, 0);
		newCard.CardTransform.gameObject.layer = LayerMask.NameToLayer ("MyCard");

		// This world position only matters when the card lands at index 0 and gets no parent; a
		// chained card is given a local offset instead.
		newCard.CardTransform.position = cardLineUpPoint [newCard.Suit];

		AddCardsInHandChangeParent (ref newCard);
		// Always true after the insert. The row head moves 2 units left per card in the row and
		// keeps its height; for example, a third card puts the head 6 units left of the anchor.
		if (cardsInHand [newCard.Suit].Count > 0) {
			Vector3 cacheInsertPoint = cardLineUpPoint [newCard.Suit] 
			                                 + -2f * cardsInHand [newCard.Suit].Count * currentSeat.right;
			cardsInHand [newCard.Suit] [0].CardTransform.position =
				new Vector3 (cacheInsertPoint.x, cardsInHand [newCard.Suit] [0].CardTransform.position.y, cacheInsertPoint.z);
		}
	}

	private void InsertionSort (ref Card getCard)
	{
		CardRankComparer cardRankComparer = new CardRankComparer ();
		// BinarySearch needs the list already sorted by this comparer. A miss returns the
		// complement of the insertion index; a hit inserts before the equal card it found.
		int cacheFindPoint = cardsInHand [getCard.Suit].BinarySearch (getCard, cardRankComparer);
		if(cacheFindPoint < 0){
			cardsInHand [getCard.Suit].Insert (~cacheFindPoint, getCard);
		}else{
			cardsInHand [getCard.Suit].Insert (cacheFindPoint, getCard);
		}
	}

	public void AddCardsInHandChangeParent (ref Card card)
	{
		int index = cardsInHand [card.Suit].IndexOf (card);
		AddCardsInHandChangeParent (ref card, card.Suit, index);
	}

	/// <summary>
	/// Splices the card into its list's transform chain at cardIndex: it becomes a child of the
	/// previous card, and the next card becomes its child, each placed at (SPACEOFFSETX, y,
	/// SPACEOFFSETZ). A nonzero local y is kept only when the link above or the card itself already
	/// has one; otherwise y goes to 0. The card must already sit at cardIndex in the list.
	/// </summary>
	public void AddCardsInHandChangeParent (ref Card card, int suit, int cardIndex)
	{
		if (cardIndex - 1 >= 0) {
			card.CardTransform.parent = cardsInHand [suit] [cardIndex - 1].CardTransform;
			if (cardsInHand [suit] [cardIndex - 1].CardTransform.localPosition.y != 0) {
				float cacheY = card.CardTransform.localPosition.y;
				card.CardTransform.localPosition = new Vector3 (SPACEOFFSETX, cacheY, SPACEOFFSETZ);
			} else {
				card.CardTransform.localPosition = new Vector3 (SPACEOFFSETX, 0, SPACEOFFSETZ);
			}
		} else {
		}
		if (cardIndex + 1 <= cardsInHand [suit].Count - 1) {
			cardsInHand [suit] [cardIndex + 1].CardTransform.parent = card.CardTransform;
			if (card.CardTransform.localPosition.y != 0 || cardsInHand [suit] [cardIndex + 1].CardTransform.localPosition.y != 0) {
				float cacheY = cardsInHand [suit] [cardIndex + 1].CardTransform.localPosition.y;
				cardsInHand [suit] [cardIndex + 1].CardTransform.localPosition = new Vector3 (SPACEOFFSETX, cacheY, SPACEOFFSETZ);
			} else {
				cardsInHand [suit] [cardIndex + 1].CardTransform.localPosition = new Vector3 (SPACEOFFSETX, 0, SPACEOFFSETZ);
			}
		} else {
		}
	}

	/// <summary>
	/// Undoes the splice. The card's one chained child moves up to the card's parent at the
	/// standard offset, or, if the card was a row head, becomes a root and keeps its world
	/// position. Callers remove the card from its list themselves.
	/// </summary>
	public void RemoveCardsInHandChangeParent (ref Card card)
	{
		if (card.CardTransform.childCount > 0) {
			Transform cacheTransform = card.CardTransform.GetChild (0);
			if (card.CardTransform.parent != null) {
				cacheTransform.parent = card.CardTransform.parent;
				cacheTransform.localPosition = new Vector3 (SPACEOFFSETX, 0, SPACEOFFSETZ);
			} else {
				cacheTransform.parent = null;
			}
		} else {
		}
		card.CardTransform.parent = null;
	}

	public void PlayerHidingCard(){
		hideCardAgent.PlayerHidingCard ();
	}

	/// <summary>
	/// After the hidden cards are put down, the master player leads the first trick. Both agents
	/// are reset before the UI callback can switch the AI on.
	/// </summary>
	public void PlayerPutDownHideCard ()
	{
		hideCardAgent.PlayerPutDownHideCard ();
		if (DataManager.Instance.IsMeCurrentMasterPlayer ()) {
			ChangeState (States.PlayingCardMyTurn);
		} else {
			ChangeState (States.PlayingCardWaiting);
		}
		playCardAgent.Reset ();
		aiAgent.Reset ();

		// Runs when the player answers the AI prompt. If the AI is enabled, its play logic runs at
		// once, and the agent is reset in either case.
		UIManager.Instance.UIReadyToEnableAI ((bool active) => {
			aiAgent.IsActive = active;
			if(active){
				aiAgent.CardsToPlayLogic();
			}
			aiAgent.Reset();
			Debug.LogError("aiAgent.IsActive " + aiAgent.IsActive);
		});
	}

	public void PlayerRevealHideCard(){
		hideCardAgent.PlayerRevealHideCard ();
	}

	public void PlayerPlayingGetCardsFromFirstPlayer(List<int> cards,List<int> valueList, int suit, bool shuaiPai, int firstPlayerID)
	{
		// The manual play agent and the AI agent both receive every lead and every trick result,
		// so either one can act on the next turn.
		playCardAgent.PlayerGetCardFromFirstPlayer (cards, valueList, suit, shuaiPai, firstPlayerID);
		aiAgent.PlayerGetCardFromFirstPlayer (cards, valueList, suit, shuaiPai, firstPlayerID);
	}

	public void PlayerPlayingGetCardsFromFollowingPlayer(List<int> valueList, int winnerID)
	{
		playCardAgent.PlayerCompareCard (valueList, winnerID);
		aiAgent.PlayerCompareCard (valueList, winnerID);
	}

	//set card changeable
	public void PlayerPlayingCardChangeTurn (int id)
	{
		// While the AI is active, its logic runs on every turn change, whether or not id is this
		// player.
		if (playerID == id) {
			ChangeState (States.PlayingCardMyTurn);
		} else {
			ChangeState (States.PlayingCardWaiting);
		}
		if (aiAgent.IsActive) {
			aiAgent.CardsToPlayLogic();
		}
		if (PlayingCardMyTurnIndicator.activeInHierarchy == false) {
			PlayingCardMyTurnIndicator.SetActive (true);
		}
		Transform cacheTransform = DataManager.Instance.GetPlayerSeat (id);
		// Places the turn marker 20 units up and 60 forward from the seat of the player whose turn
		// it is.
		PlayingCardMyTurnIndicator.transform.position = cacheTransform.position + cacheTransform.up * 20f
		                                               	 + cacheTransform.forward * 60f;
	}

	public bool CheckShuaiPaiLegal (List<int> cardList)
	{
		return playCardAgent.CheckShuaiPaiLegal (cardList);
	}

	/// <summary>
	/// Moves every trump into list 5 by appending, in this order: trump-suit cards of other ranks
	/// keep their rank, trump-rank cards of other suits get rank 15, the trump suit's trump-rank
	/// cards get 16, and list 0 cards get 17 for rank 0 and 18 for rank 1. Each move unlinks the
	/// card from its old chain and links it after list 5's current tail.
	/// </summary>
	public void ArrangeCard ()
	{
		int trumpSuit = DataManager.Instance.CurrentSuit;
		int trumpRank = DataManager.Instance.CurrentRank;
		int index = 0;
		//player's trumping suit
		while (index < CardsInHand[trumpSuit].Count && CardsInHand[trumpSuit].Count > 0) {
			Card card = Instance.CardsInHand [trumpSuit] [index];
			// Suit becomes 5 even for the trump-rank cards left in this list; the loop over the
			// trump suit further down moves them.
			card.Suit = Card.ZHUSUIT;
			if (card.Rank != trumpRank) {
				CardsInHand [trumpSuit].RemoveAt (index);
				RemoveCardsInHandChangeParent (ref card);
				CardsInHand [Card.ZHUSUIT].Add (card);
				AddCardsInHandChangeParent (ref card, Card.ZHUSUIT, Instance.CardsInHand [Card.ZHUSUIT].Count - 1);
			} else {
				++index;
			}
		}

		// cards has the same value as trumping card;
		index = 0;
		// Scans only suits 1 to 4 and skips the trump suit, whose cards were handled above.
		for (int suit = 1; suit <= 4; ++suit) {
			if (suit != trumpSuit) {
				index = 0;
				while (index < Instance.CardsInHand[suit].Count && Instance.CardsInHand[suit].Count > 0) {
					Card card = Instance.CardsInHand [suit] [index];
					if (card.Rank == trumpRank) {
						CardsInHand [suit].RemoveAt (index);
						RemoveCardsInHandChangeParent (ref card);
						CardsInHand [Card.ZHUSUIT].Add (card);
						card.Suit = Card.ZHUSUIT;
						card.Rank = Card.FUZHURANK;
						AddCardsInHandChangeParent (ref card, Card.ZHUSUIT, CardsInHand [Card.ZHUSUIT].Count - 1);
					} else {
						++index;
					}
				}
			}
		}
		while (CardsInHand [trumpSuit].Count > 0) {
			Card card = Instance.CardsInHand [trumpSuit] [0];
			CardsInHand [trumpSuit].RemoveAt (0);
			RemoveCardsInHandChangeParent (ref card);
			CardsInHand [Card.ZHUSUIT].Add (card);
			card.Rank = Card.ZHENGZHURANK;
			AddCardsInHandChangeParent (ref card, Card.ZHUSUIT, Instance.CardsInHand [Card.ZHUSUIT].Count - 1);
		}

		//minor and major
		index = 0;
		// List 0 is emptied whatever the trump is; ranks other than 0 and 1 keep their value.
		while (Instance.CardsInHand [index].Count > 0) {
			Card card = Instance.CardsInHand [index] [0];
			CardsInHand [index].RemoveAt (0);
			RemoveCardsInHandChangeParent (ref card);
			CardsInHand [Card.ZHUSUIT].Add (card);
			card.Suit = Card.ZHUSUIT;
			if (card.Rank == 0) {
				card.Rank = Card.SMALLJOKERRANK;
			}
			if (card.Rank == 1) {
				card.Rank = Card.LARGEJOKERRANK;
			}
			AddCardsInHandChangeParent (ref card, Card.ZHUSUIT, CardsInHand [Card.ZHUSUIT].Count - 1);
		}

		// The unlinking left cards at mixed offsets, so the links are snapped back before the rows
		// are laid out.
		ResetPlayCardInCard ();

		//logo and arrange
		ArrangeFirstCard ();
	}

	/// <summary>
	/// Puts every chained card back at the standard offset with y 0 and calls ResetHeight; row
	/// heads keep their world position.
	/// </summary>
	public void ResetPlayCardInCard ()
	{
		Vector3 insertPoint = new Vector3 (SPACEOFFSETX, 0f, SPACEOFFSETZ);
		foreach (var cardList in cardsInHand) {
			foreach (var card in cardList) {
				if (card.CardTransform.parent != null) {
					card.CardTransform.localPosition = insertPoint;
				}
				card.CardTransform.GetComponent<CardMono> ().ResetHeight ();
			}
		}
	}

	/// <summary>
	/// Lays all non-empty lists in one line centred on CardLineUpPoint[1]. Only each list's first
	/// card is moved, since the rest follow as children. Each list takes count+1 slots of 4 units,
	/// which leaves one empty slot between groups. For example, lists of 3 and 2 cards make 5
	/// cards: the line starts 8 units left of the point, the first head goes there, and the second
	/// goes 16 units to the right.
	/// </summary>
	public void ArrangeFirstCard ()
	{
		//line up arrange
		Vector3 insertPoint = CardLineUpPoint [1];
		Debug.LogError ("cardslineuppoint + " + insertPoint.y);
		int allCardsInCardLine = 0;
		for (int i = 0; i < CardsInHand.Length; i++) {
			allCardsInCardLine += CardsInHand [i].Count;
		}
		Vector3 offsetLower = insertPoint - 2f * (allCardsInCardLine - 1) * CurrentSeat.right;
		int countCards = 0;
		for (int index = 0; index < CardsInHand.Length; index++) {
			if (CardsInHand [index].Count > 0) {
				Vector3 offset = offsetLower - (-4f) * countCards * CurrentSeat.right;
				CardsInHand [index] [0].CardTransform.position = new Vector3 (offset.x, insertPoint.y, offset.z);
				countCards += CardsInHand [index].Count + 1;
			}
		}
	}

	/// <summary>
	/// Lays the played cards in a row 10 up and 80 forward from that player's seat. The row starts
	/// 2 units left per extra card, and each card steps 4 units right along the local seat's right
	/// axis and a little back, so three cards land at -4, 0 and +4. The local player's own cards
	/// also leave their list and chain, and the hand is closed up afterwards.
	/// </summary>
	public void PlayCardsMoveTransform (List<int> cardIDList, int playerID)
	{
		//if count == 1 , offset = 0
		int numberOfCards = cardIDList.Count;
		Transform playerSeatTransform = DataManager.Instance.GetPlayerSeat (playerID);
		Vector3 playerPlayCardPoint = playerSeatTransform.position + 10f * playerSeatTransform.up
		                              + 80f * playerSeatTransform.forward;
		Vector3 offsetLower = playerPlayCardPoint - 2f * (numberOfCards - 1) * CurrentSeat.right;
		for (int index = 0; index < numberOfCards; index++) {
			Card card = DataManager.Instance.allCards.allCards [cardIDList [index]];

			if (PhotonNetwork.player.ID == playerID) {
				CardsInHand [card.Suit].Remove (card);
				RemoveCardsInHandChangeParent (ref card);
			}
			card.CardTransform.position = offsetLower
			                                - index * SCALEX * SPACEOFFSETX * CurrentSeat.right
			                                - index * SPACEOFFSETZ * CurrentSeat.forward;
			
			card.CardTransform.gameObject.layer = LayerMask.NameToLayer ("PlayCard");
			// Turns the card toward the play camera, to be drawn on the PlayCard layer.
			card.CardTransform.eulerAngles = new Vector3 (360f - playCardCamera.transform.eulerAngles.x ,
			                                              playCardCamera.transform.eulerAngles.y + 180f, 0);
		}
		ArrangeFirstCard ();
	}

	/// <summary>
	/// Brings played cards back. All of them get the MyCard layer and an upright rotation, but only
	/// the local player's are reset, re-sorted into the list for their current Suit and relinked.
	/// </summary>
	public void PlayCardsPutbackTransform (List<int> cardIDList, int playerID)
	{
		int numberOfCards = cardIDList.Count;
		for (int index = 0; index < numberOfCards; index++) {
			Card card = DataManager.Instance.allCards.allCards [cardIDList [index]];
			card.CardTransform.gameObject.layer = LayerMask.NameToLayer ("MyCard");
			card.CardTransform.eulerAngles = new Vector3 (0, playCardCamera.transform.eulerAngles.y + 180f, 0);
			if (PhotonNetwork.player.ID == playerID) {
				card.CardTransform.GetComponent<CardMono> ().Reset ();
				InsertionSort (ref card);
				AddCardsInHandChangeParent (ref card);
			} else {
			}
		}
		ArrangeFirstCard ();
	}

	/// <summary>
	/// Hands the cards to physics: each goes to the Default layer, becomes non-kinematic and gets
	/// an impulse of 10 toward the world origin.
	/// </summary>
	public void TotalPlayedCardsThisRoundRemove (List<Card> cardIDList)
	{
		foreach (var card in cardIDList) {
			card.CardTransform.gameObject.layer = LayerMask.NameToLayer ("Default");
			card.CardTransform.GetComponent<Rigidbody> ().isKinematic = false;
			card.CardTransform.GetComponent<Rigidbody> ().constraints &= ~RigidbodyConstraints.FreezeRotationY;
			card.CardTransform.GetComponent<Rigidbody> ().constraints &= ~RigidbodyConstraints.FreezeRotationZ;

			Vector3 offset = Vector3.zero - card.CardTransform.position;
			float force = 10f;
			card.CardTransform.GetComponent<Rigidbody> ().AddForce (offset.normalized * force, ForceMode.Impulse);
		}
	}

	/// <summary>
	/// Clears the lists without moving or unlinking the card objects; the hide agent is not reset
	/// here.
	/// </summary>
	public void Restart ()
	{
		aiAgent.IsActive = false;
		UIManager.Instance.UIDisableAIButton ();
		foreach (var item in CardsInHand) {
			item.Clear ();
		}
		playCardAgent.Reset ();
		Debug.Log ("player instance restart");
	}
}
