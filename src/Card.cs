/*
 * Holds one card's suit and rank as ints, together with the Transform that displays it. Suit and
 * Rank can be reassigned during play, while the dealt values stay in color and dealtRank so that
 * Restart can put them back.
 */
using UnityEngine;

[System.Serializable]
public class Card
{
    /// <summary>
    /// ZHUSUIT and the rank constants start just past the enums: suit 5 follows Spade (4), and
    /// ranks 15 to 18 follow Ace (14).
    /// </summary>
    public const int SUITCOUNT = 6;
    public const int RANKCOUNT = 19;
    public const int FUZHURANK = 15;
    public const int ZHENGZHURANK = 16;
    public const int SMALLJOKERRANK = 17;
    public const int LARGEJOKERRANK = 18;
    public const int ZHUSUIT = 5;
    public enum SUIT
    {
        Joker,
        Diamond,
        Heart,
        Club,
        Spade
    }
    public enum RANK
    {
        Small,
        Large,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        Ten,
        Jack,
        Queen,
        King,
        Ace
    }

    private int suit;
    private int rank;
    /// <summary>
    /// Set only by the constructors, so it always keeps the dealt suit even after Suit is
    /// reassigned.
    /// </summary>
    private int color;
    private int dealtRank;

    /* This is the transform of the monobehaviour that can display this Card object */
    private Transform cardTransform;

    public Card(SUIT suitEnum, RANK rankEnum, Transform cardTran = null)
    {
        suit = (int)suitEnum;
        rank = (int)rankEnum;
        color = (int)suitEnum;
        dealtRank = rank;
        if (cardTran != null)
        {
            CardTransform = cardTran;
        }
    }

    public Card(int suitInt, int rankInt, Transform cardTran = null)
    {
        suit = suitInt;
        rank = rankInt;
        color = suitInt;
        dealtRank = rank;
        if (cardTran != null)
        {
            CardTransform = cardTran;
        }
    }

    public int Suit { get { return suit; } set { suit = value; } }

    public int Rank { get { return rank; } set { rank = value; } }

    public int Color { get { return color; } }

    public Transform CardTransform { get { return cardTransform; } set { cardTransform = value; } }

    /// <summary>
    /// Undoes any Suit or Rank change made since construction.
    /// </summary>
    public void Restart()
    {
        suit = color;
        rank = dealtRank;
    }
}
