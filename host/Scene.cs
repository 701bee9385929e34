/*
 * The host's stand-in for the game scene the Unity editor would hold: the seats around the table,
 * the cameras, the UI, the manager objects with their scripts, the avatar and card prefabs and the
 * seat highlight material, under the names the scripts look up.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scene
{
    public const int GameManagerViewID = 1;
    public const int AppManagerViewID = 2;

    public static readonly string[] ButtonNames =
    {
        "DistruibuteCardButton", "YaZhuButton", "PickupDiButton", "HideCardsButton", "PlayCardsButton",
        "ResetCardsButton", "EnableAIButton", "MoveLeftButton", "MoveRightButton"
    };

    public static readonly string[] TextNames = { "MasterPlayer", "Zhu", "TotalScore", "Rank", "Text_Local", "MessageText" };

    public static GameObject[] Seats = new GameObject[4];
    public static GameObject TurnIndicator;

    public static void Build()
    {
        AddCardPrefabs();
        Engine.AddResource("Materials/HightlightMaterial", new Material { name = "HightlightMaterial" });

        new GameObject("Background Camera");
        new GameObject("PlayCard Camera");
        TurnIndicator = new GameObject("PlayingCardMyTurnIndicator");
        GameObject cardCamera = new GameObject("Card Camera");
        cardCamera.AddComponent<CardCamera>();
        AddBound(cardCamera, CardCameraBound.Side.Left, -1);
        AddBound(cardCamera, CardCameraBound.Side.Right, 1);

        // Seat i sits 100 units from the centre, turned i * 90 degrees, facing the table.
        GameObject seats = new GameObject("Seats");
        for (int i = 0; i < 4; i++)
        {
            GameObject seat = Child(seats, "Seat_" + i, Quaternion.Euler(0, i * 90, 0) * new Vector3(0, 0, -100));
            seat.transform.eulerAngles = new Vector3(0, i * 90, 0);
            seat.AddComponent<BoxCollider>().size = new Vector3(20, 20, 20);
            seat.AddComponent<MeshRenderer>().material = new Material { name = "SeatMaterial" };
            seat.AddComponent<OnSeatSelect>();
            Child(seat, "cardLineUpPoint", new Vector3(0, 10, 8));
            Child(seat, "hideCardPoint", new Vector3(0, -50, 0));
            Seats[i] = seat;
        }

        foreach (string name in ButtonNames)
        {
            GameObject button = new GameObject(name);
            button.AddComponent<Button>();
            if (name.StartsWith("Move"))
                button.AddComponent<EventTrigger>();
        }
        Child(GameObject.Find("EnableAIButton"), "Text", Vector3.zero).AddComponent<Text>();

        GameObject globalText = new GameObject("GlobalText");
        Child(globalText, "MasterPlayer", Vector3.zero).AddComponent<Text>().text = "Master: ";
        Child(globalText, "Zhu", Vector3.zero).AddComponent<Text>().text = "Zhu: ";
        Child(globalText, "TotalScore", Vector3.zero).AddComponent<Text>().text = "Score: ";
        Child(globalText, "Rank", Vector3.zero).AddComponent<Text>().text = "Our rank: -|Their rank: -";
        new GameObject("Text_Local").AddComponent<Text>();
        new GameObject("MessageText").AddComponent<Text>();

        GameObject avatar = new GameObject("Avatar");
        Child(avatar, "Name", new Vector3(0, 12, 0)).AddComponent<TextMesh>();
        Child(avatar, "Head", new Vector3(0, 10, 0)).AddComponent<LookAtCamera>();
        Engine.KeepAsPrefab(avatar);

        GameObject dataManager = new GameObject("DataManager");
        dataManager.AddComponent<AllCards>();
        dataManager.AddComponent<DataManager>();
        new GameObject("UIManager").AddComponent<UIManager>();

        GameObject gameManager = new GameObject("GameManager");
        gameManager.AddComponent<PhotonView>().viewID = GameManagerViewID;
        gameManager.AddComponent<GameManager>().playerPrefab = avatar;

        GameObject appManager = new GameObject("AppManager");
        appManager.AddComponent<PhotonView>().viewID = AppManagerViewID;
        appManager.AddComponent<InRoomChat>();
        appManager.AddComponent<AppManager>();

        new GameObject("CheatManager").AddComponent<CheatManager>();
    }

    // Blank card prefabs named so that the part after the first '_' is the rank: 2 to 14 for the
    // four suits, 0 small and 1 large for the jokers.
    private static void AddCardPrefabs()
    {
        foreach (string suit in new[] { "Diamonds", "Hearts", "Clubs", "Spades" })
        {
            for (int rank = 2; rank <= 14; rank++)
                AddCardPrefab(suit, rank);
        }
        AddCardPrefab("Jokers", 0);
        AddCardPrefab("Jokers", 1);
    }

    private static void AddCardPrefab(string folder, int rank)
    {
        GameObject card = new GameObject(folder + "_" + rank);
        card.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        Engine.KeepAsPrefab(card);
        Engine.AddResource("Prefabs/Cards/" + folder, card);
    }

    // A trigger box beside the card view, where a hand wider than the view crosses it and a
    // shorter one does not.
    private static void AddBound(GameObject cardCamera, CardCameraBound.Side side, int sign)
    {
        GameObject bound = Child(cardCamera, side + "Bound", new Vector3(sign * 90, -10, 10));
        BoxCollider box = bound.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(100, 40, 30);
        bound.AddComponent<CardCameraBound>().side = side;
    }

    private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.localPosition = localPosition;
        return child;
    }
}
