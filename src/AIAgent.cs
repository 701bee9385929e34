/*
 * Plays for the computer-controlled player in a card round. When the local state is
 * PlayingCardMyTurn, a coroutine waits briefly, picks cards from Player.Instance.CardsInHand and
 * sends them to GameManager as either a lead or a following play. A lead is simply the first card
 * of the first non-empty suit. A follower reads the lead's values from cardsValueListToCompare,
 * chooses which slot to contest, and the Find helpers slide a window over the required suit
 * looking for a group that beats it. If no group wins, they fall back to the first cards of that
 * suit or to other suits. Every helper appends to the shared cardsToPlayThisRound list, and
 * CompareCardsValue clears that list before each search.
 */
using ExitGames.Client.Photon;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AIAgent : PlayCardAgent
{
    /// <summary>
    /// Seconds that CardsToPlayLogicCo waits before it chooses any cards.
    /// </summary>
    const float AIRESPONDTIME = .5f;
    public bool IsActive
    {
        get
        {
            return isActive;
        }

        set
        {
            isActive = value;
        }
    }

    bool isActive = false;

    /// <summary>
    /// Call this whenever the player's state may have changed. Stopping before starting keeps at
    /// most one CardsToPlayLogicCo running, so a repeated call during the turn restarts the 0.5 s
    /// wait instead of stacking two plays. Any other state cancels a pending play.
    /// </summary>
    public void CardsToPlayLogic()
    {
        if (Player.Instance.state == Player.States.PlayingCardMyTurn)
        {
            StopCoroutine("CardsToPlayLogicCo");
            StartCoroutine("CardsToPlayLogicCo");
        }
        else
        {
            StopCoroutine("CardsToPlayLogicCo");
        }             
    }

    IEnumerator CardsToPlayLogicCo()
    {
        yield return new WaitForSeconds(AIRESPONDTIME);
        // If cardValue stays below zero, nothing is sent and the state is left unchanged, so the
        // turn stays open until CardsToPlayLogic runs again.
        int cardValue = -1;
        if (DataManager.Instance.IsMeCurrentFirstPlayerThisRound())
        {
            cardValue = CurrentFirstPlayerPlayCardsCheck();
            if (cardValue >= 0)
            {
                // A zero from the lead check marks the lead as shuaipai, and shuaipaiValueList is
                // then sent instead of cardsValueList.
                bool shuaiPai = cardValue == 0;

                List<int> cardsValueListToSend = new List<int>(!shuaiPai ? cardsValueList : shuaipaiValueList);

                Debug.LogError("First player shuaipai " + shuaiPai + " cardsValueList: " + MyUtils.ListToStringSeperateBy(cardsValueListToSend, ','));

                // The lead suit is read from the card whose ID is first in cardsToPlayThisRound,
                // looked up in DataManager's allCards.
                GameManager.Instance.PlayCardsFirstPlayer(cardsToPlayThisRound,
                    cardsValueListToSend,
                    DataManager.Instance.GetCardsScore(cardsToPlayThisRound),
                    DataManager.Instance.allCards.allCards[cardsToPlayThisRound[0]].Suit,
                    shuaiPai, 
                    PhotonNetwork.player.ID);
                // Leaving PlayingCardMyTurn means a later CardsToPlayLogic call stops this
                // coroutine rather than restarting it.
                Player.Instance.ChangeState(Player.States.PlayingCardWaiting);                
                Reset();
            }
        }
        else
        {
            cardValue = NotFirstPlayerPlayCardsCheck();
            if (cardValue >= 0)
            {
                // Determine whether the winner is me or first player                
                int winner = cardValue == 0 ? winnerID : Player.Instance.PlayerID;
                // If the agent wins (winner is its own PlayerID and differs from winnerID), it
                // sends its own values, taken from shuaipaiValueList when the lead was shuaipai.
                // Otherwise cardsValueListToCompare is forwarded unchanged.
                List<int> cardsValueListToSend = new List<int>(winner != winnerID ? (!isFirstPlayerShuaiPai ? cardsValueList : shuaipaiValueList) : (cardsValueListToCompare));

                UIManager.Instance.ClearLocalMessage();
                UIManager.Instance.AddLocalMessage("Following player winner is me " + (winner != winnerID)  + " isFirstpalyerShuaiPai " + isFirstPlayerShuaiPai+ " value: " + MyUtils.ListToStringSeperateBy(cardsValueListToSend, ','));
                GameManager.Instance.PlayCardsFollowingPlayer(cardsToPlayThisRound,
                    cardsValueListToSend,
                    DataManager.Instance.GetCardsScore(cardsToPlayThisRound),
                    Player.Instance.PlayerID,
                    winner
                    );

                Player.Instance.ChangeState(Player.States.PlayingCardWaiting);                
                Reset();
            }
        }        
    }

    /// <summary>
    /// Leads with the card at position 0 of the first non-empty suit, visiting suits in array
    /// order. Only a positive CheckSingleCard value is written to slot 0 of cardsValueList, and the
    /// other slots are then reset. Returns -1 only when every suit is empty. The list is not
    /// cleared here, so the card is appended to whatever it already holds.
    /// </summary>
    int CurrentFirstPlayerPlayCardsCheck()
    {
        for (int i = 0; i < Player.Instance.CardsInHand.Length; ++i)
        {
            if (Player.Instance.CardsInHand[i].Count > 0)
            {
                Card card = Player.Instance.CardsInHand[i][0];
                cardsToPlayThisRound.Add(card.CardTransform.GetComponent<CardMono>().ID);                
                int cardValue = CheckSingleCard(cardsToPlayThisRound);

                
                if (cardValue > 0)
                {
                    cardsValueList[0] = cardValue;
                    ResetOtherCardsValue(ref cardsValueList, 0);
                }
                return cardValue;                
            }
        }
        return -1;
    }

    /// <summary>
    /// Tries to beat the lead's value in one slot and returns the winning value, 0 if it can't win,
    /// or -1 for an index outside 0 to 4 (including -1 when no slot was set). Slots map as follows:
    /// 0 uses FindSingle, 1 and 3 use FindPair with steps 2 and 3, and 2 and 4 use FindTuche with
    /// steps 2 and 3. A win is also written into the same slot of cardsValueList. Even when it
    /// returns 0, the Find helper has already chosen cards to play.
    /// </summary>
    int CompareCardsValue(int indexToCompare)
    {
        Debug.Log("AI CompareCardsValue " + indexToCompare);
        // Clearing first means a caller that compares several slots is left holding only the last
        // comparison's cards.
        cardsToPlayThisRound.Clear();

        switch (indexToCompare)
        {
            
            case 4:
                int triTuCheValue = FindTuche(cardsValueListToCompare[indexToCompare], 3);
                if (triTuCheValue > 0 && triTuCheValue > cardsValueListToCompare[4])
                {
                    cardsValueList[4] = triTuCheValue;
                    Debug.Log("I am larger because my tripleTuche is Larger");
                    return triTuCheValue;
                }
                else
                {
                    return 0;
                }
            case 2:
                int tucheValue = FindTuche(cardsValueListToCompare[indexToCompare], 2);
                if (tucheValue > 0 && tucheValue > cardsValueListToCompare[2])
                {
                    cardsValueList[2] = tucheValue;
                    Debug.Log("I am larger because my tuche is Larger");
                    return tucheValue;
                }
                else
                {
                    return 0;
                }

            case 3:
                int tripleValue = FindPair(cardsValueListToCompare[indexToCompare], 3);
                if (tripleValue > 0 && tripleValue > cardsValueListToCompare[3])
                {
                    cardsValueList[3] = tripleValue;
                    Debug.Log("I am larger because my triple is Larger");
                    return tripleValue;
                }
                else
                {
                    return 0;
                }

            case 1:
                int pairValue = FindPair(cardsValueListToCompare[indexToCompare], 2);
                if (pairValue > 0 && pairValue > cardsValueListToCompare[1])
                {
                    cardsValueList[1] = pairValue;
                    Debug.Log("I am larger because my pair is Larger");
                    return pairValue;
                }
                else
                {
                    return 0;
                }
            
            case 0:
                int singleValue = FindSingle(cardsValueListToCompare[indexToCompare], 1);                
                if (singleValue > 0 && singleValue > cardsValueListToCompare[0])
                {
                    cardsValueList[0] = singleValue;
                    Debug.Log("I am larger because my single is Larger");
                    return singleValue;
                }
                else
                {
                    return 0;
                }

            default:
                return -1;


        }
    }

    /// <summary>
    /// Returns a positive value if the agent can win, 0 if it must play without winning, or -1 if
    /// there was no slot to compare.
    /// </summary>
    int NotFirstPlayerPlayCardsCheck()
    {
        if (!isFirstPlayerShuaiPai)
        {
            // Find the biggest to compare
            int indexToCompare = -1;
            // The last positive slot is the one kept. For a lead with values in slots 0 and 1,
            // indexToCompare ends at 1 and only the pair is contested.
            for (int i = 0; i < cardsValueListToCompare.Count; ++i)
            {
                if (cardsValueListToCompare[i] > 0)
                {
                    indexToCompare = i;
                }
            }

            return CompareCardsValue(indexToCompare);
        }
        else
        {
            // For a shuaipai lead, slots are tried from 4 down to 1. Slot 0 is left to the
            // fallback at the end.
            for (int i = cardsValueListToCompare.Count - 1; i >0 ; --i)
            {                
                if (cardsValueListToCompare[i] > 0 && CompareCardsValue(i) > 0)
                {                    
                    // Once a higher slot is beaten, every positive slot from i down to 1 is
                    // compared again, i included. Any slot that can't be beaten makes the answer
                    // 0. Each comparison clears the selection, so the cards left are those of the
                    // last slot compared.
                    for (int j = i; j > 0; --j)
                    {
                        if (cardsValueListToCompare[j] > 0 && CompareCardsValue(j) <= 0)
                        {
                            Debug.Log("Shuaipai I am smaller because my " + i + " is is Larger but my " + j + " is smaller");
                            return 0;
                        }
                    }
                    Debug.Log("Shuaipai I am larger because my " + i + " is is Larger");
                    // This appends a single of the required suit (one that beats slot 0, or the
                    // fallback) on top of the selection from the last comparison. The caller only
                    // tests for zero and below, so 1 simply marks a win.
                    FindSingle(cardsValueListToCompare[0], 1);
                    return 1;
                }
            }

            // No slot above 0 could be beaten, so the result rests on the single comparison alone.
            return CompareCardsValue(0);
        }
    }

    /// <summary>
    /// Runs the same check as case 4 of CompareCardsValue, reading slot 4 whatever index is passed
    /// and without clearing cardsToPlayThisRound first.
    /// </summary>
    int CompareShuaiPaiCards(int index)
    {
        int triTuCheValue = FindTuche(cardsValueListToCompare[4], 3);
        if (triTuCheValue > 0 && triTuCheValue > cardsValueListToCompare[4])
        {
            cardsValueList[4] = triTuCheValue;
            Debug.Log("I am larger because my tripleTuche is Larger");
            return triTuCheValue;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Called when the required suit holds fewer than requiredCardNum cards. It plays all of them,
    /// then fills up from the other suits in suit and hand order until the count reaches
    /// requiredCardNum. Example: with requiredCardNum 3 and one card of the suit, it adds that card
    /// plus two from the first other non-empty suits. Always returns 0, and if the whole hand is
    /// too small it plays everything.
    /// </summary>
    int NotEnoughCard(int mySuitCount)
    {
        foreach (Card card in Player.Instance.CardsInHand[requiredSuit])
        {
            cardsToPlayThisRound.Add(card.CardTransform.GetComponent<CardMono>().ID);
        }

        

        for (int suitIndex = 0; suitIndex < Player.Instance.CardsInHand.Length; ++suitIndex)
        {
            // The suitIndex != requiredSuit test in the loop condition skips the required suit,
            // whose cards were already added above.
            for (int cardIndex = 0; cardIndex < Player.Instance.CardsInHand[suitIndex].Count && suitIndex != requiredSuit; ++cardIndex)
            {
                Card card = Player.Instance.CardsInHand[suitIndex][cardIndex];
                cardsToPlayThisRound.Add(card.CardTransform.GetComponent<CardMono>().ID);
                mySuitCount++;
                if (mySuitCount < requiredCardNum)
                {
                    continue;
                }
                else
                {
                    return 0;
                }
                

            }
        }
        return 0;

    }

    /// <summary>
    /// Plays the first num cards of the suit and returns 0. Callers only reach it after checking
    /// that the suit holds at least requiredCardNum cards.
    /// </summary>
    int MineIsSmaller(int suit, int num)
    {
        for (int cardIndex = 0; cardIndex < num; ++cardIndex)
        {
            Card card = Player.Instance.CardsInHand[suit][cardIndex];
            cardsToPlayThisRound.Add(card.CardTransform.GetComponent<CardMono>().ID);
        }

        return 0;
    }

    /// <summary>
    /// Slides a window of requiredCardNum cards (not tucheStep) over the required suit from
    /// position 0. It takes the first window whose CheckTuche value exceeds compareValue and adds
    /// the cards at those positions in CardsInHand. Example: 6 cards with requiredCardNum 4 test
    /// windows starting at 0, 1 and 2. If no window wins, the first requiredCardNum cards are
    /// played and 0 is returned.
    /// </summary>
    int FindTuche(int compareValue, int tucheStep)
    {
        int mySuitCount = Player.Instance.CardsInHand[requiredSuit].Count;
        if (mySuitCount < requiredCardNum)
        {
            return NotEnoughCard(mySuitCount);
        }
        else
        {
            for (int i = 0; i < mySuitCount; ++i)
            {
                int step = requiredCardNum;
                if (i + step <= mySuitCount)
                {
                    int k = CheckTuche(Player.Instance.CardsInHandIndex(requiredSuit).GetRange(i, step), tucheStep);
                    if (k > compareValue)
                    {
                        for (int j = i; j < i + step; ++j)
                        {
                            Card card = Player.Instance.CardsInHand[requiredSuit][j];
                            cardsToPlayThisRound.Add(card.CardTransform.GetComponent<CardMono>().ID);
                        }
                        return k;
                    }
                    
                }               
            }
        }
        return MineIsSmaller(requiredSuit, requiredCardNum);
    }

    /// <summary>
    /// Works like FindTuche, but the window is pairStep cards wide and is scored by CheckPair.
    /// Example: 5 cards with pairStep 2 test windows starting at 0 through 3. On failure it still
    /// plays requiredCardNum cards, not pairStep.
    /// </summary>
    int FindPair(int compareValue, int pairStep)
    {
        int mySuitCount = Player.Instance.CardsInHand[requiredSuit].Count;
        if (mySuitCount < requiredCardNum)
        {
            return NotEnoughCard(mySuitCount);
        }
        else
        {
            for (int i = 0; i < mySuitCount; ++i)
            {
                if (i + pairStep <= mySuitCount)
                {
                    int k = CheckPair(Player.Instance.CardsInHandIndex(requiredSuit).GetRange(i, pairStep));
                    if (k > compareValue)
                    {
                        for (int j = i; j < i + pairStep; ++j)
                        {
                            Card card = Player.Instance.CardsInHand[requiredSuit][j];
                            cardsToPlayThisRound.Add(card.CardTransform.GetComponent<CardMono>().ID);
                        }
                        return k;
                    }
                    
                }
            }

            
        }
        return MineIsSmaller(requiredSuit, requiredCardNum);
    }

    /// <summary>
    /// Takes the first group of singleStep cards (1 from both callers) whose CheckSingleCard value
    /// beats compareValue, and falls back the same way as FindTuche.
    /// </summary>
    int FindSingle(int compareValue, int singleStep)
    {
        int mySuitCount = Player.Instance.CardsInHand[requiredSuit].Count;
        if (mySuitCount < requiredCardNum)
        {
            return NotEnoughCard(mySuitCount);
        }
        else
        {
            for (int i = 0; i < mySuitCount; ++i)
            {
                if (i + singleStep <= mySuitCount)
                {
                    int k = CheckSingleCard(Player.Instance.CardsInHandIndex(requiredSuit).GetRange(i, singleStep));
                    if (k > compareValue)
                    {
                        for (int j = i; j < i + singleStep; ++j)
                        {
                            Card card = Player.Instance.CardsInHand[requiredSuit][j];
                            cardsToPlayThisRound.Add(card.CardTransform.GetComponent<CardMono>().ID);
                        }
                        return k;
                    }
                    
                }
            }

            
        }

        return MineIsSmaller(requiredSuit, requiredCardNum);
    }
}
