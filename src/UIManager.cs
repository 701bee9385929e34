/*
 * Drives the game screen's controls. Start finds each button, wires it to a handler and hides it;
 * a UIReadyTo* call later stores the callback to run and shows the button. A click runs that
 * callback, and most buttons then hide again, so each arming allows one press. UICancel* calls
 * hide a button and drop its callback without running it. The two move buttons instead call their
 * callback every frame while held, and the Update* methods rewrite status texts by keeping each
 * label before ':' and replacing the value.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;

public class UIManager : SingletonMonoBehaviour<UIManager>
{
    public GameObject StartDistributeButton;

    public GameObject YaZhuButton;

    public GameObject HideCardsButton;

    public GameObject PlayCardsButton;

    /// <summary>
    /// Unity does not serialize these non-public fields, so they start null and Start always looks
    /// them up by name.
    /// </summary>
    GameObject EnableAIButton;

    GameObject PickupDiButton;

    GameObject ResetCardsButton;

    GameObject MoveLeftButton;

    GameObject MoveRightButton;

    GameObject GlobalTextObj;

    Text Text_Local;

    Text MasterPlayerText;

    Text ZhuText;

    Text TotalScoreText;

    Text RankText;

    System.Action DistributeCardCallback;

    System.Action YaZhuCallback;

    System.Action PickupDiCallback;

    System.Action HideCardsCallback;

    System.Action PlayCardsCallBack;

    System.Action ResetCardsCallBack;

    System.Action<bool> EnableAICallBack;

    /// <summary>
    /// Flipped on each click of EnableAIButton and set back to false by UIDisableAIButton.
    /// </summary>
    bool isAIEnabled = false;

    System.Action MoveLeftCallBack;

    System.Action MoveRightCallBack;

    /// <summary>
    /// Must run before any UIReadyTo* or Update* call, since those use the objects found here;
    /// GameObject.Find only sees active objects, so each button is located before it is
    /// deactivated.
    /// </summary>
    void Start()
    {
        if (StartDistributeButton == null)
        {
            StartDistributeButton = GameObject.Find("DistruibuteCardButton");
        }
        StartDistributeButton.GetComponent<Button>().onClick.AddListener(()=> 
        {
            StartDistributeButton_Click();
        });

        StartDistributeButton.SetActive(false);

        if (YaZhuButton == null)
        {
            YaZhuButton = GameObject.Find("YaZhuButton");
        }
        YaZhuButton.GetComponent<Button>().onClick.AddListener(()=> { YaZhuButton_Click(); });
        YaZhuButton.SetActive(false);

        if (PickupDiButton == null)
        {
            PickupDiButton = GameObject.Find("PickupDiButton");
        }
        PickupDiButton.GetComponent<Button>().onClick.AddListener(()=> { PickupDiButton_Click(); });
        PickupDiButton.SetActive(false);

        if (HideCardsButton == null)
        {
            HideCardsButton = GameObject.Find("HideCardsButton");
        }
        HideCardsButton.GetComponent<Button>().onClick.AddListener(()=> { HideCardsButton_Click(); });
        HideCardsButton.SetActive(false);

        if (PlayCardsButton == null)
        {
            PlayCardsButton = GameObject.Find("PlayCardsButton");
        }
        PlayCardsButton.GetComponent<Button>().onClick.AddListener(()=> { PlayCardsButton_Click(); });
        PlayCardsButton.SetActive(false);

        if (ResetCardsButton == null)
        {
            ResetCardsButton = GameObject.Find("ResetCardsButton");
        }
        ResetCardsButton.GetComponent<Button>().onClick.AddListener(() => { ResetCardsButton_Click(); });

        ResetCardsButton.SetActive(false);

        if (EnableAIButton == null)
        {
            EnableAIButton = GameObject.Find("EnableAIButton");
        }
        EnableAIButton.GetComponent<Button>().onClick.AddListener(()=> { EnableAIButton_Click(); });

        EnableAIButton.SetActive(false);

        if (MoveLeftButton == null)
        {
            MoveLeftButton = GameObject.Find("MoveLeftButton");
        }
        // The move buttons must already carry an EventTrigger component; pointer-down sends true
        // and pointer-up sends false to the same handler, which gives press-and-hold behaviour
        // instead of a single click.
        var eventTriggerleft = MoveLeftButton.GetComponent<EventTrigger>();
        AddEventTrigger(ref eventTriggerleft, MoveLeftButton_Press, EventTriggerType.PointerDown, true);
        AddEventTrigger(ref eventTriggerleft, MoveLeftButton_Press, EventTriggerType.PointerUp, false);
        MoveLeftButton.SetActive(false);

        if (MoveRightButton == null)
        {
            MoveRightButton = GameObject.Find("MoveRightButton");
        }
        var eventTriggerright = MoveRightButton.GetComponent<EventTrigger>();
        AddEventTrigger(ref eventTriggerright, MoveRightButton_Press, EventTriggerType.PointerDown, true);
        AddEventTrigger(ref eventTriggerright, MoveRightButton_Press, EventTriggerType.PointerUp, false);
        MoveRightButton.SetActive(false);

        // The four status texts are children of GlobalText and are only looked up together with
        // it.
        if (GlobalTextObj == null)
        {
            GlobalTextObj = GameObject.Find("GlobalText");
            MasterPlayerText = GlobalTextObj.transform.FindChild("MasterPlayer").GetComponent<Text>();
            ZhuText = GlobalTextObj.transform.FindChild("Zhu").GetComponent<Text>();
            TotalScoreText = GlobalTextObj.transform.FindChild("TotalScore").GetComponent<Text>();
            RankText = GlobalTextObj.transform.FindChild("Rank").GetComponent<Text>();
        }

        if (Text_Local == null)
        {
            Text_Local = GameObject.Find("Text_Local").GetComponent<Text>();
        }

    }

    void Update()
    {

    }

    public void AddLocalMessage(string content)
    {
        // Appends one line per call until ClearLocalMessage empties the log.
        Text_Local.text += (content + '\n');
    }

    public void ClearLocalMessage()
    {
        Text_Local.text = string.Empty;
    }

    /// <summary>
    /// Keeps the label before ':' and puts the matching player's name after it, so 'Label: P1'
    /// becomes 'Label: P3' when playerID is P3's ID; if no player in PhotonNetwork.playerList has
    /// that ID, the text stays as it was.
    /// </summary>
    public void UpdateMasterPlayer(int playerID)
    {
        string[] initText = MasterPlayerText.text.Split(':');
        foreach (var player in PhotonNetwork.playerList)
        {
            if (playerID == player.ID)
            {

                MasterPlayerText.text = initText[0] + ": " + player.name;
            }
        }
    }

    public void UpdateRank(bool isMyTeam, int rank)
    {
        // The text holds two 'label: value' halves split by '|', with my team's half on the left;
        // with 'A: 2|B: 3', UpdateRank(true, 5) gives 'A: 5|B: 3' and UpdateRank(false, 5) gives
        // 'A: 2|B: 5'.
        string[] initText = RankText.text.Split('|');

        // No '|' means there are not two halves to rewrite, so the method logs the problem and
        // leaves the text unchanged.
        if (initText.Length <= 1)
        {
            Debug.LogError("rank text is wrong, cannot update");
            return;
        }

        RankText.text = string.Empty;

        if (isMyTeam)
        {
            RankText.text += (initText[0].Split(':')[0] + ": " + rank);
            RankText.text += "|" + initText[1];
        }
        else
        {
            RankText.text += (initText[0]) + "|";
            RankText.text += (initText[1].Split(':')[0] + ": " + rank);
        }
    }

    public void UpdateZhu(int suit, int rank)
    {
        string[] initText = ZhuText.text.Split(':');

        // A negative suit or rank clears the value but keeps the label.
        if (suit < 0 || rank < 0)
        {
            ZhuText.text = initText[0] + ": ";
            return;
        }

        // The suit number is cast to Card.SUIT so that the enum's name is printed, followed by ' ,
        // ' and the rank.
        ZhuText.text = initText[0] + ": " + (Card.SUIT) suit + " , " + rank;
    }

    public void UpdateScore(int score)
    {
        string[] initText = TotalScoreText.text.Split(':');

        // The score is shown against DeckNum * 40; with DeckNum 2 and score 35, the value reads
        // '35/80'.
        TotalScoreText.text = initText[0] + ": " + score + "/" + DataManager.Instance.DeckNum * 40;
    }

    public void UIReadyToDistributeCard(System.Action DistributeCard)
    {
        DistributeCardCallback = DistributeCard;

        StartDistributeButton.SetActive(true);
    }

    /// <summary>
    /// The callback runs first and the button hides after it returns; the button can only be
    /// clicked after UIReadyToDistributeCard has stored a callback.
    /// </summary>
    void StartDistributeButton_Click()
    {
        DistributeCardCallback();

        StartDistributeButton.SetActive(false);
    }

    void ChangeState(GameManager.States newstate)
    {
        GameManager.Instance.ChangeGameState(newstate);
    }

    public void UIReadyToYaZhu(System.Action YaZhu)
    {
        YaZhuCallback = YaZhu;

        YaZhuButton.SetActive(true);
    }

    void YaZhuButton_Click()
    {
        YaZhuCallback();
        YaZhuButton.SetActive(false);
    }

    public void UIReadyToPickupDi(System.Action PickupDi)
    {
        PickupDiCallback = PickupDi;

        PickupDiButton.SetActive(true);
    }

    void PickupDiButton_Click()
    {
        PickupDiCallback();
        PickupDiButton.SetActive(false);
    }

    public void UIReadyToHideCards(System.Action HideCards)
    {
        HideCardsCallback = HideCards;

        HideCardsButton.SetActive(true);
    }

    public void UICancelHideCards()
    {
        HideCardsButton.SetActive(false);

        HideCardsCallback = null;
    }

    void HideCardsButton_Click()
    {
        HideCardsCallback();

        HideCardsButton.SetActive(false);
    }

    public void UIReadyToPlayCards(System.Action PlayCards)
    {
        PlayCardsCallBack = PlayCards;

        PlayCardsButton.SetActive(true);
    }

    public void UICancelPlayCards()
    {
        PlayCardsButton.SetActive(false);

        PlayCardsCallBack = null;
    }


    void PlayCardsButton_Click()
    {
        PlayCardsCallBack();

        PlayCardsButton.SetActive(false);
    }

    public void UIReadyToResetCards(System.Action ResetCards)
    {
        ResetCardsCallBack = ResetCards;

        ResetCardsButton.SetActive(true);
    }

    void ResetCardsButton_Click()
    {
        ResetCardsCallBack();

        ResetCardsButton.SetActive(false);
    }

    /// <summary>
    /// Unlike the other cancel methods, this one leaves ResetCardsCallBack in place, and the next
    /// UIReadyToResetCards replaces it.
    /// </summary>
    public void UICancelResetCardsButton()
    {
        ResetCardsButton.SetActive(false);
    }

    public void UIReadyToEnableAI(System.Action<bool> EnableAI)
    {
        EnableAICallBack = EnableAI;

        EnableAIButton.SetActive(true);

        // Resets the caption to the auto-play-off text, but leaves isAIEnabled as it is.
        EnableAIButton.GetComponentInChildren<Text>().text = "托管";
    }

    public void UIDisableAIButton()
    {
        isAIEnabled = false;

        EnableAIButton.SetActive(false);
    }

    /// <summary>
    /// Flips isAIEnabled, passes the new value to the callback and swaps the caption between the on
    /// and off texts; this button stays visible after a click.
    /// </summary>
    void EnableAIButton_Click()
    {
        if (!isAIEnabled)
        {
            isAIEnabled = true;

            EnableAICallBack(isAIEnabled);

            EnableAIButton.GetComponentInChildren<Text>().text = "取消托管";
        }
        else
        {
            isAIEnabled = false;

            EnableAICallBack(isAIEnabled);

            EnableAIButton.GetComponentInChildren<Text>().text = "托管";
        }
    }

    /// <summary>
    /// The coroutine is started and stopped by name because StopCoroutine(string) only stops
    /// coroutines that were started with the string overload.
    /// </summary>
    public void MoveLeftButton_Press(bool isPress)
    {
        if (isPress)
        {
            StartCoroutine("MoveLeftCo");
        }
        else
        {
            StopCoroutine("MoveLeftCo");
        }
    }

    /// <summary>
    /// Runs the callback once per frame while the button is held; the loop also ends when
    /// UICancelMoveLeft clears the callback.
    /// </summary>
    IEnumerator MoveLeftCo()
    {
        while (MoveLeftCallBack != null)
        {
            MoveLeftCallBack();

            yield return null;
        }
    }

    public void MoveRightButton_Press(bool isPress)
    {
        if (isPress)
        {
            StartCoroutine("MoveRightCo");
        }
        else
        {
            StopCoroutine("MoveRightCo");
        }
    }

    /// <summary>
    /// Runs the same per-frame loop as MoveLeftCo; it ends on pointer-up or when UICancelMoveRight
    /// clears MoveRightCallBack.
    /// </summary>
    IEnumerator MoveRightCo()
    {
        while (MoveRightCallBack != null)
        {
            MoveRightCallBack();

            yield return null;
        }
    }

    public void UIReadyToMoveLeft(System.Action MoveLeft)
    {
        MoveLeftCallBack = MoveLeft;

        MoveLeftButton.SetActive(true);
    }

    public void UICancelMoveLeft()
    {
        MoveLeftCallBack = null;

        MoveLeftButton.SetActive(false);
    }

    public void UIReadyToMoveRight(System.Action MoveRight)
    {
        MoveRightCallBack = MoveRight;

        MoveRightButton.SetActive(true);
    }

    public void UICancelMoveRight()
    {
        MoveRightCallBack = null;

        MoveRightButton.SetActive(false);
    }

    /// <summary>
    /// Each overload wraps the action in a new TriggerEvent and appends it as an entry for
    /// triggerType; this overload ignores the event data.
    /// </summary>
    void AddEventTrigger(ref EventTrigger eventTrigger, UnityEngine.Events.UnityAction action, EventTriggerType triggerType)
    {
        var tempEvent = new EventTrigger.TriggerEvent();

        tempEvent.AddListener(eventData => action());

        var tempEntry = new EventTrigger.Entry() { callback = tempEvent, eventID = triggerType };

        eventTrigger.delegates.Add(tempEntry);
    }

    void AddEventTrigger(ref EventTrigger eventTrigger, UnityEngine.Events.UnityAction<BaseEventData> action, EventTriggerType triggerType)
    {
        var tempEvent = new EventTrigger.TriggerEvent();

        tempEvent.AddListener(eventData => action(eventData));

        var tempEntry = new EventTrigger.Entry() { callback = tempEvent, eventID = triggerType };

        eventTrigger.delegates.Add(tempEntry);
    }

    void AddEventTrigger(ref EventTrigger eventTrigger, UnityEngine.Events.UnityAction<Toggle> action, EventTriggerType triggerType, Toggle toggle)
    {
        var tempEvent = new EventTrigger.TriggerEvent();

        tempEvent.AddListener(eventData => action(toggle));

        var tempEntry = new EventTrigger.Entry() { callback = tempEvent, eventID = triggerType };

        eventTrigger.delegates.Add(tempEntry);
    }

    /// <summary>
    /// The handler receives the isTrue value captured when the entry is added, so one bool handler
    /// can be registered twice with different fixed values, as the move buttons do.
    /// </summary>
    void AddEventTrigger(ref EventTrigger eventTrigger, UnityEngine.Events.UnityAction<bool> action, EventTriggerType triggerType, bool isTrue)
    {
        var tempEvent = new EventTrigger.TriggerEvent();

        tempEvent.AddListener(eventData=>action(isTrue));

        var tempEntry = new EventTrigger.Entry() { callback = tempEvent, eventID = triggerType };

        eventTrigger.delegates.Add(tempEntry);
    }

}
