/*
 * Stores and reads a player's game state as a Photon custom property under the GameState key, so
 * each player's state is shared with the room.
 */
using UnityEngine;
using System.Collections;

internal static class PlayerExtensions
{
    public const string GAMESTATE = "GameState";

    public static GameManager.States GetGameState(this PhotonPlayer player)
    {
        object gameState;

        if (player.customProperties.TryGetValue(GAMESTATE, out gameState))
        {
            return (GameManager.States)((int)gameState);
        }

        // A player who has no GameState property yet reports BeforeSelectSeat.
        return GameManager.States.BeforeSelectSeat;
    }

    public static void SetGameState(this PhotonPlayer player, GameManager.States state)
    {
        if (!PhotonNetwork.connectedAndReady)
        {
            Debug.LogWarning("SetGameState was called in state: " + PhotonNetwork.connectionStateDetailed + ". Not connectedAndReady.");
        }

        //SharedSet: applied to all other players as well
        var customProperties = new ExitGames.Client.Photon.Hashtable { { GAMESTATE, state } };

        player.SetCustomProperties(customProperties);
    }
}
