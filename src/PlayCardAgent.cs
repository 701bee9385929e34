/*
 * Checks and values the cards the local player picks each round, then sends the chosen set to
 * GameManager after a UI confirmation. Each click inserts a card into a sorted selection and
 * reruns CardsToPlayLogic, which picks either the first-player check or the follower check. A
 * leading play is sorted into one kind (single, pair, triple, tuche) or a shuaipai mix, and a
 * value is written for each kind into cardsValueList or shuaipaiValueList. A follower beats the
 * current winner by comparing its values with cardsValueListToCompare, which
 * PlayerGetCardFromFirstPlayer and PlayerCompareCard must fill first. Reset must run before any
 * check, because it creates the value lists and the tuche size table that the checks index into.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayCardAgent : MonoBehaviour {
	// tuche 拖拉机
	protected List<int> cardsToPlayThisRound = new List<int>();
	/// <summary>
	/// Both stay -1 until PlayerGetCardFromFirstPlayer sets them, and NotFirstPlayerPlayCardsCheck
	/// rejects any play while either is negative.
	/// </summary>
	protected int requiredSuit = -1;
	protected int requiredCardNum = -1;

	/// <summary>
	/// A card's base value is its rank, plus ZHUVALUE if it is a Heart. With PAIRVALUE at 1, a pair
	/// keeps its base value, while each tuche group multiplies the value by TUCHEVALUE.
	/// </summary>
	private const int SINGLEVALUE = 1;
	private const int PAIRVALUE = 1;
	private const int TUCHEVALUE = 10;
	private const int ZHUVALUE = 20;

	/// <summary>
	/// Slots in cardsValueList and shuaipaiValueList. The two triple slots exist only when Reset
	/// made the lists five long for three decks.
	/// </summary>
	protected const int TRIPLETUCHEINDEX = 4;
	protected const int TRIPLEINDEX = 3;
	protected const int TUCHEINDEX = 2;
	protected const int PAIRINDEX = 1;
	protected const int SINGLEINDEX = 0;



	/// <summary>
	/// Value list of the play that is currently winning. Follower checks treat its highest positive
	/// slot as the kind they must beat.
	/// </summary>
	protected List<int> cardsValueListToCompare = new List<int>();
	private int cardValue;
	protected List<int> cardsValueList;
	protected List<int> shuaipaiValueList;

	/// <summary>
	/// Reported as the winner whenever a follower's play does not beat the current values.
	/// </summary>
	protected int winnerID = -1;
	/// <summary>
	/// Row 0 is used with groups of 3 (triple tuche) and row 1 with groups of 2.
	/// </summary>
	private List<List<int>> tuCheNumOfCardCounts; // 代表拖拉机的组成数量,[[6, 9, 12], [4, 6, 8, 10, 12]];

	private bool isShuaiPai;
	/// <summary>
	/// Chooses whether followers are judged per kind or through CompareShuaiPaiCards.
	/// </summary>
	protected bool isFirstPlayerShuaiPai;




	/// <summary>
	/// Zeroes every slot of cardsValueList except index, so the only positive slot marks the kind
	/// of the play. Callers pass cardsValueList itself.
	/// </summary>
	protected void ResetOtherCardsValue(ref List<int> valueList, int index) {
		for (int i = 0; i < valueList.Count; i++) {
			if (i != index) {
				cardsValueList[i] = 0;
			}
		}
	}

	/// <summary>
	/// Three decks give five slots (single, pair, tuche, triple, triple tuche) and otherwise three.
	/// This also runs after each confirmed play, so the selection starts empty for the next round.
	/// </summary>
	public void Reset() {
		if (DataManager.Instance.DeckNum == 3) {
			cardsValueList = new List<int>(new int[5]); // zero
			shuaipaiValueList = new List<int>(new int[5]); // zero
		} else {
			cardsValueList = new List<int>(new int[3]); // zero
			shuaipaiValueList = new List<int>(new int[3]); // zero
		}
		tuCheNumOfCardCounts = new List<List<int>>();
		tuCheNumOfCardCounts.Add(new List<int>() { 6, 9, 12 });
		tuCheNumOfCardCounts.Add(new List<int>() { 4, 6, 8, 10, 12 });
		cardsToPlayThisRound.Clear();
		UIManager.Instance.UICancelResetCardsButton();
	}

	/// <summary>
	/// Keeps the selection sorted in ascending CardComparer order, which the pair, tuche and single
	/// scans need because they only compare neighbouring cards. Example with one suit, selection
	/// [5, 9], adding 7: 7 beats 5 so i becomes 1, 7 does not beat 9, and 7 is inserted at 1.
	/// </summary>
	private void CardsToPlayThisRoundInsertionSort(int cardID) {
		int i = 0;
		int j = cardsToPlayThisRound.Count;
		Card cardToAdd = DataManager.Instance.allCards.allCards[cardID];
		while (i < j) {
			Card cardInHand = DataManager.Instance.allCards.allCards[cardsToPlayThisRound[i]];
			CardComparer cardComparer = new CardComparer();
			if (cardComparer.Compare(cardToAdd, cardInHand) > 0) {
				i++;
			} else {
				break;
			}
		}
		cardsToPlayThisRound.Insert(i, cardID);
	}


	/// <summary>
	/// Reruns after every add or remove, so the confirm button reflects only the current selection.
	/// </summary>
	private void CardsToPlayLogic() {
		if (cardsToPlayThisRound.Count > 0) {
			UIManager.Instance.UIReadyToResetCards(delegate {
				Reset();
				Player.Instance.ResetPlayCardInCard();
				UIManager.Instance.UICancelPlayCards();
			});
		} else {
			UIManager.Instance.UICancelPlayCards();
		}
		// Results mean -1 for not playable, 0 for shuaipai (first player) or a play that does not
		// win (follower), and a positive number for the value of a recognised kind.
		int ret = -1;
		if (DataManager.Instance.IsMeCurrentFirstPlayerThisRound()) {
			ret = CurrentFirstPlayerPlayCardsCheck();
			if (ret >= 0) {
				bool shuaiPai = ret == 0;
				// The value list is copied now, so the Reset inside the confirm callback cannot
				// change what is sent. cardsToPlayThisRound is read when the callback runs.
				List<int> cardsValueListToSend = new List<int>(shuaiPai ? shuaipaiValueList : cardsValueList);
				Debug.LogError("First player shuaipai " + shuaiPai + " cardsValueList: " +
				               cardsValueListToSend.ListToStringSeperateBy(','));
				UIManager.Instance.UIReadyToPlayCards(delegate {
					GameManager.Instance.PlayCardsFirstPlayer(cardsToPlayThisRound, cardsValueListToSend,
						DataManager.Instance.GetCardsScore(cardsToPlayThisRound),
						DataManager.Instance.allCards.allCards[cardsToPlayThisRound[0]].Suit, shuaiPai,
						PhotonNetwork.player.ID);
					Player.Instance.ChangeState(Player.States.PlayingCardWaiting);
					Reset();
				});
			} else {
				UIManager.Instance.UICancelPlayCards();
			}
		} else {
			ret = NotFirstPlayerPlayCardsCheck();
			if (ret >= 0) {
				// Example: if the follower check returns 0, the previous winnerID and its
				// unchanged values are sent. If it returns a positive value, this player becomes
				// the winner and its own list is sent.
				int winner = ret == 0 ? winnerID : Player.Instance.PlayerID;
				List<int> cardsValueListToSend =
					new List<int>(winner == winnerID
						? cardsValueListToCompare
						: isFirstPlayerShuaiPai
							? shuaipaiValueList
							: cardsValueList);
				Debug.LogError("Following player winner is me " + (winner != winnerID) +
				               " isFirstpalyerShuaiPai " + isFirstPlayerShuaiPai + " value: " +
				               cardsValueListToSend.ListToStringSeperateBy(','));
				UIManager.Instance.UIReadyToPlayCards(delegate {
					GameManager.Instance.PlayCardsFollowingPlayer(cardsToPlayThisRound,
						cardsValueListToSend, DataManager.Instance.GetCardsScore(cardsToPlayThisRound),
						Player.Instance.PlayerID,
						winner);
					Player.Instance.ChangeState(Player.States.PlayingCardWaiting);
					Reset();
				});
			} else {
				UIManager.Instance.UICancelPlayCards();
			}
		}
	}

	/// <summary>
	/// Cards can be added only during this player's turn.
	/// </summary>
	public void OnCardClick(int suit, int rank, int cardID) {
		if (Player.Instance.state == Player.States.PlayingCardMyTurn) {
			CardsToPlayThisRoundInsertionSort(cardID);
			CardsToPlayLogic();
		}
	}

	/// <summary>
	/// Removes the first matching ID, or nothing if the ID is absent, then revalidates.
	/// </summary>
	public void OnCardClickCancel(int suit, int rank, int cardID) {
		if (Player.Instance.state == Player.States.PlayingCardMyTurn) {}
		cardsToPlayThisRound.Remove(cardID);
		CardsToPlayLogic();
	}

	// 检测出牌花色是否一致
	private bool CheckSameSuit() {
		// An empty selection counts as one suit, and the first sorted card sets the reference
		// suit.
		if (cardsToPlayThisRound.Count > 0) {
			Card cardToCheck = DataManager.Instance.allCards.allCards[cardsToPlayThisRound[0]];
			int suitToCheck = cardToCheck.Suit;
			return CheckSameSuit(suitToCheck);
		}
		return true;
	}

	private bool CheckSameSuit(int suit) {
		if (cardsToPlayThisRound.Count > 0) {
			for (int i = 0; i < cardsToPlayThisRound.Count; i++) {
				Card cardToCheck = DataManager.Instance.allCards.allCards[cardsToPlayThisRound[i]];
				if (cardToCheck.Suit != suit) {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Only single[0] is read. Example: a Heart of rank 5 gives 5+20=25, a Spade of rank 5 gives 5.
	/// </summary>
	protected int CheckSingleCard(List<int> single) {
		Card singleCard = DataManager.Instance.allCards.allCards[single[0]];
		Debug.LogError(" singleCard.Rank " + singleCard.Rank + " singleCard.Suit " +
		               (singleCard.Suit == (int) Card.SUIT.Heart ? ZHUVALUE : 0));
		return ((singleCard.Rank + (singleCard.Suit == (int) Card.SUIT.Heart ? ZHUVALUE : 0)) * SINGLEVALUE);
	}

	/// <summary>
	/// Treats the whole list as one group, so every card must match the first.
	/// </summary>
	protected int CheckPair(List<int> pair) {
		return CheckPair(pair, pair.Count);
	}
    
    
	/// <summary>
	/// Each of the first step cards must equal the first card under CardComparer (same suit and
	/// rank) and have the same Color, or the result is -1. Example: two Heart 7s give 27, while
	/// Heart 7 with Heart 8 gives -1. The list must hold at least step cards.
	/// </summary>
	private int CheckPair(List<int> pair, int step) {
		Card first = DataManager.Instance.allCards.allCards[pair[0]];
		CardComparer comparer = new CardComparer();
		int count = first.Rank + (first.Suit == (int) Card.SUIT.Heart ? ZHUVALUE : 0);
		for (int i = 1; i < step; i++) {
			Card cmpCard = DataManager.Instance.allCards.allCards[pair[i]];
			if (comparer.Compare(first, cmpCard) == 0 && first.Color == cmpCard.Color) {
				count *= PAIRVALUE;
			} else {
				return -1;
			}
		}
		return count;
	}

	/// <summary>
	/// Splits the sorted cards into groups of tucheStep. Each group must pass CheckPair, and each
	/// group's first card must be the same suit as the previous group's and one rank higher. Every
	/// group multiplies the value by 10. Example: Spade 3,3,4,4 with step 2 goes val 3 → 30 → 300.
	/// For Hearts it goes 23 → 230 → 2300.
	/// </summary>
	protected int CheckTuche(List<int> tuche, int tucheStep) {
		int cnt = tuche.Count;
		Card tucheFirst = DataManager.Instance.allCards.allCards[tuche[0]];
		int val = tucheFirst.Rank + (tucheFirst.Suit == (int) Card.SUIT.Heart ? ZHUVALUE : 0);
		int count = val;
		for (int i = 0; i < cnt; i += tucheStep) {
			if (i + tucheStep <= cnt && CheckPair(tuche.GetRange(i, tucheStep)) < 0) {
				count = 0;
				break;
			} else {
				if (i > 0) {
					Card next = DataManager.Instance.allCards.allCards[tuche[i]];
					if (tucheFirst.Suit != next.Suit || tucheFirst.Rank + 1 != next.Rank) {
						count = 0;
						break;
					} else {
						tucheFirst = next;
					}
				}
				count *= TUCHEVALUE;
			}
		}
		// A failed group sets count to 0, so the result is -1. The check also rejects a zero base
		// value.
		if (count > val) {
			return count;
		}
		return -1;
	}

	/// <summary>
	/// Tries tuche lengths from the longest in the table down to the shortest, scanning the sorted
	/// selection left to right without reusing cards. It stops at the first length that finds any
	/// tuche, stores a combined value in the tuche slot, and returns how many were found.
	/// </summary>
	private int CheckShuaiPaiTuChe(int tucheStep) {
		int shuaipaiTucheIndex, tucheCardNumIndex;
		if (tucheStep == 3) {
			shuaipaiTucheIndex = TRIPLETUCHEINDEX;
			tucheCardNumIndex = 0;
		} else {
			shuaipaiTucheIndex = TUCHEINDEX;
			tucheCardNumIndex = 1;
		}
		int cnt = cardsToPlayThisRound.Count;
		List<int> tucheCardsValueList = new List<int>();
		for (int tucheCounts = tuCheNumOfCardCounts[tucheCardNumIndex].Count - 1;
		     tucheCounts >= 0;
		     tucheCounts--) {
			for (int i = 0; i < cnt; i++) {
				int tucheCardCount = tuCheNumOfCardCounts[tucheCardNumIndex][tucheCounts];
				if (i + tucheCardCount <= cnt) {
					int ret = CheckTuche(cardsToPlayThisRound.GetRange(i, tucheCardCount), tucheStep);
					if (ret > 0) {
						Debug.LogError(" CheckShuaiPaiTuChe step: " + tucheStep + "from:  i " + i +
						               " tuche card num " + tucheCardCount);
						tucheCardsValueList.Add(ret);
						isShuaiPai = true;
						// Together with the loop's own i++, this resumes right after the matched
						// tuche.
						i += tucheCardCount - 1;
					}
				}
			}
			if (tucheCardsValueList.Count > 0) {
				break;
			}
		}
		int tucheCardsValueListCount = tucheCardsValueList.Count;
		if (tucheCardsValueListCount > 0) {
			// The largest value is scaled up by 10^(digits-1) once for each extra tuche. Example:
			// [300, 300] gives 300 × 100 = 30000.
			tucheCardsValueList.Sort();
			int maxTucheValue = tucheCardsValueList[tucheCardsValueListCount - 1];
			if (tucheCardsValueListCount > 1) {
				for (int i = tucheCardsValueListCount - 2; i >= 0; i--) {
					maxTucheValue *= (int) Mathf.Pow(10,
						(int) Mathf.Floor(Mathf.Log10(tucheCardsValueList[tucheCardsValueListCount - 1])));
				}
			}
			Debug.LogError("CheckShuaiPai isShuaiPai " + isShuaiPai + " maxTuCheValue " + maxTucheValue +
			               " number of tuche : " + tucheCardsValueListCount);
			shuaipaiValueList[shuaipaiTucheIndex] = maxTucheValue;
			return tucheCardsValueListCount;
		}
		shuaipaiValueList[shuaipaiTucheIndex] = 0;
		return 0;
	}

	/// <summary>
	/// Finds runs of pairStep identical cards that do not overlap, including pairs inside tuches.
	/// It stores the largest value × 10^(count-1) in the pair or triple slot. Example: Spade 4 pair
	/// and Spade 9 pair give [4, 9], stored as 90.
	/// </summary>
	private int CheckShuaiPaiPair(int pairStep) {
		int index;
		if (pairStep == 3) {
			index = TRIPLEINDEX;
		} else {
			index = PAIRINDEX;
		}
		int cnt = cardsToPlayThisRound.Count;
		List<int> pairValueList = new List<int>();
		for (int i = 0; i < cnt; i++) {
			if (i + pairStep <= cnt) {
				int ret = CheckPair(cardsToPlayThisRound.GetRange(i, pairStep));
				if (ret > 0) {
					isShuaiPai = true;
					pairValueList.Add(ret);
					i += (pairStep - 1);
				}
			}
		}
		int pairValueListCount = pairValueList.Count;
		if (pairValueListCount > 0) {
			pairValueList.Sort();
			int maxPairValue = pairValueList[pairValueListCount - 1];
			if (pairValueListCount > 1) {
				maxPairValue *= (int) Mathf.Pow(10, pairValueList.Count - 1);
			}
			Debug.LogError("CheckShuaiPai isShuaiPai " + isShuaiPai + " pairValueListCount " + pairValueListCount +
			               " number of pair : " + pairValueListCount);
			shuaipaiValueList[index] = maxPairValue;
			return pairValueListCount;
		}
		shuaipaiValueList[index] = 0;
		return 0;
	}

	/// <summary>
	/// A card counts as a single when it differs from both neighbours. The first card is checked
	/// only against the next and the last only against the previous. A lone card has no neighbour,
	/// so the slot becomes 0. Only the highest single value is kept.
	/// </summary>
	private void CheckShuaiPaiSingle() {
		int cnt = cardsToPlayThisRound.Count;
		List<int> singleValueList = new List<int>();
		for (int i = 0; i < cnt; i++) {
			Card first = DataManager.Instance.allCards.allCards[cardsToPlayThisRound[i]];
			CardComparer comparer = new CardComparer();
			if (i == 0 && i + 1 < cnt) {
				Card next = DataManager.Instance.allCards.allCards[cardsToPlayThisRound[i + 1]];
				if (comparer.Compare(first, next) != 0) {
					int singleCardValue = ((first.Rank +
					                        (first.Suit == (int) Card.SUIT.Heart ? ZHUVALUE : 0)) * SINGLEVALUE);
					Debug.LogError(" CheckShuaiPai CheckShuaiPaiSingle add singleCardValue " + singleCardValue);
					singleValueList.Add(singleCardValue);
				}
			}

			if (i - 1 >= 0 && i == cnt - 1) {
				Card previous = DataManager.Instance.allCards.allCards[cardsToPlayThisRound[i - 1]];
				if (comparer.Compare(first, previous) != 0) {
					int singleCardValue = ((first.Rank +
					                        (first.Suit == (int) Card.SUIT.Heart ? ZHUVALUE : 0)) * SINGLEVALUE);
					Debug.LogError(" CheckShuaiPai CheckShuaiPaiSingle add singleCardValue " + singleCardValue);
					singleValueList.Add(singleCardValue);
				}
			} else if (i > 0 && i < cnt - 1) {
				Card previous = DataManager.Instance.allCards.allCards[cardsToPlayThisRound[i - 1]];
				Card next = DataManager.Instance.allCards.allCards[cardsToPlayThisRound[i + 1]];
				if ((comparer.Compare(first, previous) != 0 && comparer.Compare(first, next) != 0)) {
					int singleCardValue = ((first.Rank +
					                        (first.Suit == (int) Card.SUIT.Heart ? ZHUVALUE : 0)) * SINGLEVALUE);
					Debug.LogError(" CheckShuaiPai CheckShuaiPaiSingle add singleCardValue " + singleCardValue);
					singleValueList.Add(singleCardValue);
				}
			}
		}
		if (singleValueList.Count > 0) {
			singleValueList.Sort();
			shuaipaiValueList[SINGLEINDEX] = singleValueList[singleValueList.Count - 1];
		} else {
			shuaipaiValueList[SINGLEINDEX] = 0;
		}
	}

	/// <summary>
	/// Refills every slot of shuaipaiValueList. Finding a triple tuche zeroes the pair-tuche slot,
	/// while pair and single scans always run. Returns 0 if any slot is nonzero, otherwise -1.
	/// </summary>
	private int CheckShuaiPai() {
		int checkTuche = 0;
		if (DataManager.Instance.DeckNum == 3) {
			checkTuche = CheckShuaiPaiTuChe(3);
		}
		if (checkTuche == 0) {
			// no triple tuche, check tuche
			checkTuche = CheckShuaiPaiTuChe(2);
		} else {
			shuaipaiValueList[TUCHEINDEX] = 0;
		}
		if (DataManager.Instance.DeckNum == 3) {
			CheckShuaiPaiPair(3);
		}
		CheckShuaiPaiPair(2);
		CheckShuaiPaiSingle();
		foreach (int i in shuaipaiValueList) {
			if (i != 0) {
				return 0;
			}
		}
		return -1;
	}

	/// <summary>
	/// Rejects mixed suits, then tries a pure kind matching the card count: 1 is single, 2 is pair,
	/// 3 is triple with three decks, and counts from the tuche table are tuche. Anything that does
	/// not match falls through to CheckShuaiPai.
	/// </summary>
	private int CurrentFirstPlayerPlayCardsCheck() {
		int cnt = cardsToPlayThisRound.Count;
		Debug.Log("CurrentFirstPlayerPlayCardsCheck count " + cnt);
		if (!CheckSameSuit()) {
			Debug.LogError("CurrentFirstPlayerPlayCardsCheck not same suit");
			return -1;
		}
		if (cnt <= 0) {
			return -1;
		} else if (cnt == 1) {
			int cardValue = CheckSingleCard(cardsToPlayThisRound);
			// A zero value leaves cardsValueList as it was.
			if (cardValue > 0) {
				cardsValueList[SINGLEINDEX] = cardValue;
				ResetOtherCardsValue(ref cardsValueList, SINGLEINDEX);
			}
			Debug.Log(" CurrentFirstPlayerPlayCardsCheck  singleCardValue: " + cardValue);
			return cardValue;
		} else if (cnt == 2 || (cnt == 3 && DataManager.Instance.DeckNum == 3)) {
			// 检查是否是三拖一
			if (cnt == 3) {
				int tripleCardValue = CheckPair(cardsToPlayThisRound, 3);
				if (tripleCardValue > 0) {
					cardsValueList[TRIPLEINDEX] = tripleCardValue;
					ResetOtherCardsValue(ref cardsValueList, TRIPLEINDEX);
					return tripleCardValue;
				}
			}
			// 检测是否是两拖一
			if (cnt == 2) {
				int pairCardValue = CheckPair(cardsToPlayThisRound, 2);
				if (pairCardValue > 0) {
					cardsValueList[PAIRINDEX] = pairCardValue;
					ResetOtherCardsValue(ref cardsValueList, PAIRINDEX);
					return pairCardValue;
				}
			}
			return CheckShuaiPai();
		} else if ((DataManager.Instance.DeckNum == 3 && tuCheNumOfCardCounts[0].Contains(cnt)) ||
		           (tuCheNumOfCardCounts[1].Contains(cnt))) {
			if (tuCheNumOfCardCounts[0].Contains(cnt)) {
				int tripleTucheCardValue = CheckTuche(cardsToPlayThisRound, 3);
				if (tripleTucheCardValue > 0) {
					cardsValueList[TRIPLETUCHEINDEX] = tripleTucheCardValue;
					ResetOtherCardsValue(ref cardsValueList, TRIPLETUCHEINDEX);
					return tripleTucheCardValue;
				}
			}
			if (tuCheNumOfCardCounts[1].Contains(cnt)) {
				int tucheCardValue = CheckTuche(cardsToPlayThisRound, 2);
				if (tucheCardValue > 0) {
					cardsValueList[TUCHEINDEX] = tucheCardValue;
					ResetOtherCardsValue(ref cardsValueList, TUCHEINDEX);
					return tucheCardValue;
				}
			}
			return CheckShuaiPai();
		}

		return CheckShuaiPai();
	}

	/// <summary>
	/// The follower must play exactly requiredCardNum cards. Example: the lead has 2 cards and the
	/// hand holds 1 card of that suit, so an off-suit play is allowed and returns 0. With 2 or more
	/// left in that suit it returns -1.
	/// </summary>
	private int NotFirstPlayerPlayCardsCheck() {
		int numOfCards = cardsToPlayThisRound.Count;
		if (numOfCards <= 0 || requiredCardNum < 0 || requiredSuit < 0 || numOfCards != requiredCardNum) {
			return -1;
		} else {
			int suit = requiredSuit;
			if (!CheckSameSuit(requiredSuit)) {
				UIManager.Instance.AddLocalMessage("requiredSuit " + requiredSuit + "CardsInHand.Count" +
				                                   Player.Instance.CardsInHand[suit].Count + " requiredCardNum " +
				                                   requiredCardNum);
				// not current suit: check whether cards in hand contain all required suit, if have, then can't play card and return -1, if has no enough  then can play card not requiredSuit and return 0
				if (Player.Instance.CardsInHand[suit].Count >= requiredCardNum) {
					Debug.LogError("not play card as required, suit still exits but not going to be give out");
					return -1;
				}
				return 0;
			}

			// The slot to beat is the highest positive index in cardsValueListToCompare. The
			// follower needs the same kind with a strictly greater value. A lower value or a
			// different kind returns 0, and no positive slot returns -1.
			if (!isFirstPlayerShuaiPai) {
				int cardValueToCompareIndex = -1;
				for (int i = 0; i < cardsValueListToCompare.Count; i++) {
					if (cardsValueListToCompare[i] > 0) {
						cardValueToCompareIndex = i;
					}
				}
				switch (cardValueToCompareIndex) {
					case TRIPLETUCHEINDEX: {
						int tripleTucheCardValue = CheckTuche(cardsToPlayThisRound, 3);
						if (tripleTucheCardValue > 0 && tripleTucheCardValue > cardsValueListToCompare[TRIPLETUCHEINDEX]) {
							cardsValueList[TRIPLETUCHEINDEX] = tripleTucheCardValue;
							Debug.Log("I am larger because my tripleTuche is Larger");
							return tripleTucheCardValue;
						} else {
							return 0;
						}
					}
					case TUCHEINDEX: {
						int tucheCardValue = CheckTuche(cardsToPlayThisRound, 2);
						if (tucheCardValue > 0 && tucheCardValue > cardsValueListToCompare[TUCHEINDEX]) {
							cardsValueList[TUCHEINDEX] = tucheCardValue;
							Debug.Log("I am larger because my tuche is Larger");
							return tucheCardValue;
						} else {
							return 0;
						}
					}
					case TRIPLEINDEX: {
						int tripleCardValue = CheckPair(cardsToPlayThisRound, 3);
						if (tripleCardValue > 0 && tripleCardValue > cardsValueListToCompare[TRIPLEINDEX]) {
							cardsValueList[TRIPLEINDEX] = tripleCardValue;
							Debug.Log("I am larger because my triple is Larger");
							return tripleCardValue;
						} else {
							return 0;
						}
					}
					case PAIRINDEX: {
						int pairCardValue = CheckPair(cardsToPlayThisRound, 2);
						if (pairCardValue > 0 && pairCardValue > cardsValueListToCompare[PAIRINDEX]) {
							cardsValueList[PAIRINDEX] = pairCardValue;
							Debug.Log("I am larger because my pair is Larger");
							return pairCardValue;
						}
						else {
							return 0;
						}
					}
					case SINGLEINDEX: {
						int singleCardValue = CheckSingleCard(cardsToPlayThisRound);
						if (singleCardValue > 0 && singleCardValue > cardsValueListToCompare[SINGLEINDEX]) {
							cardsValueList[SINGLEINDEX] = singleCardValue;
							Debug.Log("I am larger because my single is Larger");
							return singleCardValue;
						} else {
							return 0;
						}
					}
				}
				return -1;
			} else {
				// When this player's own set has no value of any kind, it may still be played but
				// cannot win.
				int shuaiPai = CheckShuaiPai();
				if (shuaiPai != 0) {
					return 0;
				}
				return CompareShuaiPaiCards(shuaipaiValueList.Count - 1);
			}
		}
	}

	// 递归比大小
	private int CompareShuaiPaiCards(int index) {
		if (index < 0) {
			return 0;
		}

		if (index == 0) {
			// 单牌直接比较
			if (cardsValueListToCompare[SINGLEINDEX] < shuaipaiValueList[SINGLEINDEX]) {
				Debug.Log("Shuaipai I am larger because my single is Larger");
				return 1;
			} else {
				Debug.Log("Shuaipai I am smaller because my single is smaller");
				return 0;
			}
		}

		if (cardsValueListToCompare[index] > 0) {
			if (cardsValueListToCompare[index] < shuaipaiValueList[index]) {
				for (int i = index; i > 0; i--) {
					if (shuaipaiValueList[i] > 0 && cardsValueListToCompare[i] > shuaipaiValueList[i]) {
						Debug.Log("Shuaipai I am smaller because my " + index + " is is Larger but my " + i +
						          " is smaller");
						return 0;
					}
				}
				Debug.Log("Shuaipai I am larger because my " + index + " is is Larger");
				return 1;
			} else {
				Debug.Log("Shuaipai I am smaller because my " + index + " is is smaller");
				return 0;
			}
		} else {
			return CompareShuaiPaiCards(index - 1);
		}
	}

	/// <summary>
	/// Must run before this player follows. The logging reads slots 0-2, so the incoming list needs
	/// at least three entries.
	/// </summary>
	public void PlayerGetCardFromFirstPlayer(List<int> firstPlayerCards, List<int> firstPlayerCardsValueList, int suit,
		bool isShuaiPai, int firstPlayerID) {
		Debug.Log("PlayerGetCardFromFirstPlayer +firstPlayerCardsValueList " + firstPlayerCardsValueList[0] + " , " +
		          firstPlayerCardsValueList[1] + " , " + firstPlayerCardsValueList[2]);
		cardsValueListToCompare = new List<int>(firstPlayerCardsValueList);
		requiredSuit = suit;
		requiredCardNum = firstPlayerCards.Count;
		isFirstPlayerShuaiPai = isShuaiPai;
		winnerID = firstPlayerID;
	}

	/// <summary>
	/// Replaces only the values to beat and the winner. The required suit and card count from the
	/// lead stay as they were.
	/// </summary>
	public void PlayerCompareCard(List<int> winningCardsValueList, int winner_ID) {
		cardsValueListToCompare = new List<int>(winningCardsValueList);
		Debug.Log("PlayerGetCardFromFollowingPlayer +winningCardsValueList " + winningCardsValueList[0] + " , " +
		          winningCardsValueList[1] + " , " + winningCardsValueList[2]);
		winnerID = winner_ID;
	}

	/// <summary>
	/// Removes the listed cards from DataManager's remaining counts, then reports false if any
	/// remaining card of the same suit has an equal or higher rank. The counts are restored before
	/// returning. Example: a Spade 10 with another Spade 10 still in play is illegal.
	/// </summary>
	public bool CheckShuaiPaiLegal(List<int> cardList) {
		bool isLegal = true;
		foreach (int index in cardList) {
			Card tmp = DataManager.Instance.allCards.allCards[index];
			DataManager.Instance.CardsLeftInplay_SubtractOne(tmp);
		}
		foreach (int index in cardList) {
			Card tmp = DataManager.Instance.allCards.allCards[index];
			for (int i = tmp.Rank; i < Card.RANKCOUNT; i++) {
				if (DataManager.Instance.CardsLeftInplay[tmp.Suit,i] > 0) {
					isLegal = false;
					Debug.LogError("CheckShuaiPaiLegal is false because " + tmp.Suit + " , " + i +
					               " is more than 0");
					break;
				}
			}
			if (!isLegal) {
				break;
			}
		}
		foreach (int index in cardList) {
			Card tmp = DataManager.Instance.allCards.allCards[index];
			DataManager.Instance.CardsLeftInplay_AddOne(tmp);
		}
		return isLegal;
	}
}



/// <summary>
/// Ignores suit, so the result is negative when x has the lower rank.
/// </summary>
public class CardRankComparer : IComparer<Card>
{
    public CardRankComparer() {}
    
    public int Compare(Card x, Card y)
    {
        return x.Rank - y.Rank;
    }
}

/// <summary>
/// Orders by suit number first, then by rank. It returns 0 only for the same suit and rank, which
/// the pair and single scans use as their match test.
/// </summary>
public class CardComparer : IComparer<Card>
{
	public CardComparer() {}
    
	public int Compare(Card x, Card y)
	{
		if (x.Suit == y.Suit) {
			return x.Rank - y.Rank;
		} else {
			return x.Suit - y.Suit;
		}
	}
}

/// <summary>
/// Orders by suit, then by rank, the same as CardComparer.
/// </summary>
public class CardComparerWithZhu : IComparer<Card>
{
	public CardComparerWithZhu() {}
    
	public int Compare(Card x, Card y)
	{
		if (x.Suit == y.Suit) {
			return x.Rank - y.Rank;
		} else {
			return x.Suit - y.Suit;
		}
	}
}
