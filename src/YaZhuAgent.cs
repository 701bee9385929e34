/*
 * Lets the local player declare trump (YaZhu) while cards are dealt. Clicked cards are kept with
 * their printed suit and rank; a selection of the current rank, all of one suit from 1 to 4 and
 * more cards than the current declaration arms the YaZhu button, whose press declares the
 * selection of that moment if it still qualifies. Cards lowered since they were clicked leave
 * the selection.
 */
using System.Collections.Generic;
using UnityEngine;

public class YaZhuAgent : MonoBehaviour
{
    private Dictionary<int, Card> yaZhuCards = new Dictionary<int, Card>();

    public void OnCardClick(int suit, int rank, int cardID)
    {
        if (Player.Instance.state == Player.States.GettingCard)
        {
            RemoveLoweredCards();
            yaZhuCards[cardID] = new Card(suit, rank);
            CheckYaZhu();
        }
    }

    public void OnCardClickCancel(int suit, int rank, int cardID)
    {
        if (Player.Instance.state == Player.States.GettingCard)
        {
            yaZhuCards.Remove(cardID);
            CheckYaZhu();
        }
    }

    // Cards lowered without a click (a new deal, the hand laid out again) leave the selection
    private void RemoveLoweredCards()
    {
        foreach (int cardID in new List<int>(yaZhuCards.Keys))
        {
            if (!DataManager.Instance.allCards.allCards[cardID].CardTransform.GetComponent<CardMono>().isUp)
                yaZhuCards.Remove(cardID);
        }
    }

    private void CheckYaZhu()
    {
        if (GetYaZhuSuit() > 0)
        {
            UIManager.Instance.UIReadyToYaZhu(() =>
            {
                int suit = GetYaZhuSuit();
                if (suit > 0)
                {
                    GameManager.Instance.YaZhu(suit, yaZhuCards.Count, Player.Instance.PlayerID);
                }
            });
        }
    }

    // Returns the suit the selection can declare, or -1 when it cannot beat the current declaration
    private int GetYaZhuSuit()
    {
        if (yaZhuCards.Count <= DataManager.Instance.CurrentSuitCount)
            return -1;

        int suit = -1;
        foreach (Card card in yaZhuCards.Values)
        {
            if (card.Rank != DataManager.Instance.CurrentRank || card.Suit < 1 || card.Suit > 4 || (suit != -1 && card.Suit != suit))
                return -1;
            suit = card.Suit;
        }
        return suit;
    }
}
