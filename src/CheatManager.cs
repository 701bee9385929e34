/*
 * Debug restart menu toggled with the C key. Opening it builds two dropdowns, one of ranks and one
 * of the players in the Photon room, and its Restart button asks GameManager to restart for all
 * players with the chosen player's ID and rank. Instance creates the object on first access and
 * keeps it across scene loads.
 */
using UnityEngine;
using System;

public class CheatManager : MonoBehaviour {
    private static CheatManager _instance;

    public static CheatManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject container = new GameObject("CheatManager");
                DontDestroyOnLoad(container);
                _instance = container.AddComponent<CheatManager>();
            }

            return _instance;
        }
    }

    GUIStyle listStyle = new GUIStyle();

    GUIContent[] rankList;
    ComboBox rankDropdownControl;

    GUIContent[] playerList;
    ComboBox playerDropdownControl;

    float buttonWidth;
    float buttonHeight = 20;

    bool isCheatMenuActive = false;

    // Use this for initialization
    void Start () {
        buttonWidth = Screen.width / 6f;
	}

    void CreateDropDown()
    {
        listStyle.normal.textColor = Color.white;
        // Reuses an existing hover background or creates a 2x2 texture, so hover and onHover share
        // one texture.
        Texture2D texture = listStyle.hover.background != null ? listStyle.hover.background : new Texture2D(2, 2);
        listStyle.hover.background = listStyle.onHover.background = texture;
        listStyle.padding.left = listStyle.padding.right = listStyle.padding.top = listStyle.padding.bottom = 4;

        int rankCount = Enum.GetNames(typeof(Card.RANK)).Length;
        // The first two RANK names, Small and Large, are left out, so list entry i stands for rank
        // i + 2; for example, entry 0 is Two.
        rankList = new GUIContent[rankCount - 2];
        for (int i = 2; i < rankCount; ++i)
        {
            rankList[i - 2] = new GUIContent(Enum.GetNames(typeof(Card.RANK))[i]);
        }
        rankDropdownControl = new ComboBox(new Rect(Screen.width / 6f, Screen.height / 6f, buttonWidth, buttonHeight), rankList[0], rankList, "button", "box", listStyle);

        // The player names are a snapshot taken when the menu opens.
        playerList = new GUIContent[PhotonNetwork.playerList.Length];
        for (int i = 0; i < PhotonNetwork.playerList.Length; ++i)
        {
            var player = PhotonNetwork.playerList[i];
            playerList[i] = new GUIContent(player.name);
        }
        playerDropdownControl = new ComboBox(new Rect(Screen.width / 6f + buttonWidth, Screen.height / 6f, buttonWidth, buttonHeight), playerList[0], playerList, "button", "box", listStyle);
    }

    void OnGUI()
    {
        if (isCheatMenuActive)
        {
            // Show runs, and its result is logged, on every OnGUI event while the menu is open.
            int selectedItemIndex = rankDropdownControl.Show();
            Debug.Log("Cheat menu new rank: " + rankList[selectedItemIndex]);

            int playerIndex = playerDropdownControl.Show();
            Debug.Log("Cheat menu new player: " + playerList[playerIndex]);

            if (GUI.Button(new Rect(Screen.width / 6f + buttonWidth * 2, Screen.height / 6f, buttonWidth, buttonHeight), "Restart"))
            {
                // playerIndex indexes the live PhotonNetwork.playerList, which matches the
                // dropdown only if the room hasn't changed since the menu opened. Adding 2 turns
                // the list entry back into its RANK value.
                GameManager.Instance.RestartForAllPlayersCheat(PhotonNetwork.playerList[playerIndex].ID, selectedItemIndex + 2);
                isCheatMenuActive = false;
            }
        }
    }

    // Update is called once per frame
    void Update () {
        if (Input.GetKeyDown(KeyCode.C))
        {
            // The dropdowns are rebuilt only when the menu opens, so each opening picks up the
            // current players.
            if (!isCheatMenuActive)
            {
                CreateDropDown();
            }
            isCheatMenuActive = !isCheatMenuActive;
        }
	}
}
