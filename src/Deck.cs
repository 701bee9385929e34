/*
 * Builds one ordered 54-card deck: two jokers (Large, then Small), followed by Two through Ace for
 * each of the four other suits in enum order. GetDeck returns the internal array itself, and
 * shuffle reorders that array in place.
 */
using UnityEngine;

public class Deck{
    public const int DeckCount = 54;
    Card[] deck;

    public Deck()
    {
        deck = new Card[DeckCount];

        int index = 0;
        foreach (Card.SUIT suit in System.Enum.GetValues(typeof(Card.SUIT)))
        {
            if (suit == Card.SUIT.Joker)
            {
                deck[index++] = new Card(suit, Card.RANK.Large);
                deck[index++] = new Card(suit, Card.RANK.Small);
            }
            else
            {
                foreach(Card.RANK rank in System.Enum.GetValues(typeof(Card.RANK)))
                {
                    // Small and Large are used only for jokers, so each plain suit gets 13 cards,
                    // giving 2 + 4 × 13 = 54.
                    if (rank != Card.RANK.Small && rank != Card.RANK.Large)
                    {
                        deck[index++] = new Card(suit, rank);
                    }
                }
            }
        }
    }

    public Card[] GetDeck()
    {
        if(deck != null)
        {
            return deck;
        }
        else
        {
            Debug.LogError("Deck is null");
            return null;
        }
        
    }

    public void shuffle()
    {
        System.Random random = new System.Random();
        // This is a Fisher–Yates shuffle: each position from the end swaps with a random position
        // at or before it.
        for (int i = deck.Length - 1; i > 0; i--)
        {
            int n = random.Next(0, i + 1);
            Card temp = deck[i];
            deck[i] = deck[n];
            deck[n] = temp;
        }
    }
}
