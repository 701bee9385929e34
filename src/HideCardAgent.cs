/*
 * Lets the master choose cards to hide and puts them away. Clicks count only in HidingCardMyTurn,
 * and the confirm button appears only when exactly HideCardsCount cards are selected. Confirming
 * sends them through GameManager.HideCards. When the RPC returns, the master moves those cards out
 * of the hand to HideCardPoint, and every client clears its selection and rearranges. At the end
 * of the set the hidden cards are laid out face up in a row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HideCardAgent : MonoBehaviour
{
    /// <summary>
    /// Card IDs selected so far, in click order.
    /// </summary>
    private List<int> hideCards = new List<int>();
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Any count other than HideCardsCount hides the confirm button. The confirm callback sends the
    /// list and then clears it.
    /// </summary>
    public void OnCardClick(int suit, int rank, int cardID)
    {
        if (Player.Instance.state == Player.States.HidingCardMyTurn)
        {
            hideCards.Add(cardID);
            Debug.LogError("hideCards add " + DataManager.Instance.allCards.allCards[cardID].Rank + " , " + DataManager.Instance.allCards.allCards[cardID].Suit);
            Debug.LogError("hideCards.Count " + hideCards.Count);
            if (hideCards.Count == DataManager.Instance.HideCardsCount)
            {
                UIManager.Instance.UIReadyToHideCards(() =>
                {
                    GameManager.Instance.HideCards(hideCards);
                    hideCards.Clear();
                });
            }
            else
            {
                UIManager.Instance.UICancelHideCards();
            }
        }
    }

    /// <summary>
    /// Deselecting back to the required count shows the confirm button again.
    /// </summary>
    public void OnCardClickCancel(int suit, int rank, int cardID)
    {
        if (Player.Instance.state == Player.States.HidingCardMyTurn)
        {
            hideCards.Remove(cardID);

            
            if (hideCards.Count == DataManager.Instance.HideCardsCount)
            {
                UIManager.Instance.UIReadyToHideCards(() =>
                {
                    GameManager.Instance.HideCards(hideCards);
                    hideCards.Clear();
                });
            }
            else
            {
                UIManager.Instance.UICancelHideCards();
            }
        }
    }
    #region HideCard Process
    /// <summary>
    /// Only the master hides cards, and other players wait.
    /// </summary>
    public void PlayerHidingCard()
    {
        if (DataManager.Instance.IsMeCurrentMasterPlayer())
        {
            Player.Instance.ChangeState(Player.States.HidingCardMyTurn);  
        }
        else
        {
            Player.Instance.ChangeState(Player.States.HidingCardWaiting);
        } 
    }

    public void PlayerPutDownHideCard()
    {
        if (DataManager.Instance.IsMeCurrentMasterPlayer())
        {
            PutDownHideCards();    
        }
        
        hideCards.Clear();
        //reArrange card
        Player.Instance.ArrangeCard();
    }

    /// <summary>
    /// Takes each card out of the master's hand list for its suit and reparents it before moving it
    /// to the hide point.
    /// </summary>
    private void PutDownHideCards()
    {
        foreach (var hideCard in DataManager.Instance.HideCards)
        {
            Card hideCardInstance = DataManager.Instance.allCards.allCards[hideCard];
            Player.Instance.CardsInHand[hideCardInstance.Suit].Remove(hideCardInstance);
            Player.Instance.RemoveCardsInHandChangeParent(ref hideCardInstance);
            hideCardInstance.CardTransform.position = Player.Instance.HideCardPoint;

        }

    }

    public void PlayerRevealHideCard()
    {
        RevealHideCards();

    }

    /// <summary>
    /// The row starts 2*count units left of CardLineUpPoint[2], with each card 4 units further
    /// right and SPACEOFFSETZ further back. With 8 cards, positions run from -16 to +12 along the
    /// seat's right. Cards go to the PlayCard layer and are rotated to face the play-card camera.
    /// </summary>
    private void RevealHideCards()
    {
        Vector3 firstPosition = Player.Instance.CardLineUpPoint[2] + (-2) * DataManager.Instance.HideCards.Count * Player.Instance.CurrentSeat.right;
        for (int i = 0; i < DataManager.Instance.HideCards.Count; i++)
        {
            int hideCard = DataManager.Instance.HideCards[i];
            Card hideCardInstance = DataManager.Instance.allCards.allCards[hideCard];
            hideCardInstance.CardTransform.gameObject.layer = LayerMask.NameToLayer("PlayCard");
            hideCardInstance.CardTransform.eulerAngles = new Vector3((360 - Player.Instance.PlayCardCamera.transform.eulerAngles.x), Player.Instance.PlayCardCamera.transform.eulerAngles.y + 180, 0.0f);
            hideCardInstance.CardTransform.position = firstPosition - (-4.0f) * i * Player.Instance.CurrentSeat.right - Player.SPACEOFFSETZ * i * Player.Instance.CurrentSeat.forward;

        }
    }
    #endregion
}
