/*
 * Builds a shoe of deckNum full decks and a shuffled play order over it. Init sizes both arrays to
 * Deck.DeckCount times deckNum, copies each fresh Deck into allCards, then shuffles
 * allCardsInPlay, which holds indices into allCards rather than cards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AllCards : MonoBehaviour
{
    public Card[] allCards;    
    public int[] allCardsInPlay;

    public int cardTotalNum;
    public int cardLeftNum;

    public void Init(int deckNum)
    {
        cardTotalNum = Deck.DeckCount * deckNum;
        cardLeftNum = cardTotalNum;
        allCards = new Card[cardTotalNum];
        allCardsInPlay = new int[cardTotalNum];
        resetDeck(deckNum);
        shuffle();
    }

    private void resetDeck(int deckNum)
    {
        for(int i = 0; i < deckNum; ++i)
        {
            Deck cards = new Deck();
            // Deck i fills allCards from i*54 to i*54+53, so with deckNum 2 the second deck
            // occupies 54 through 107.
            cards.GetDeck().CopyTo(allCards, i*Deck.DeckCount);
        }        
    }

    private void shuffle()
    {
        // Index 0 is skipped, but a new int array starts at zero, so the array still holds 0 to
        // n-1 before the shuffle.
        for (int i = allCardsInPlay.Length-1; i > 0; i--)
        {
            allCardsInPlay[i] = i;
        }

        System.Random random = new System.Random();        
        // Next's upper bound is exclusive, so the Fisher–Yates pass runs 2, 3 or 4 times.
        int times = random.Next(2, 5);
        for (int j = 0; j < times; ++j)
        {
            for (int i = allCardsInPlay.Length-1; i > 0; i--)
            {
                int n = random.Next(0, i + 1);
                int temp = allCardsInPlay[i];
                allCardsInPlay[i] = allCardsInPlay[n];
                allCardsInPlay[n] = temp;
            }            
        }
    }
}
