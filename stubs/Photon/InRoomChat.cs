/*
 * Part of the Photon stand-in: PUN's in-room chat script, reduced to what AppManager calls.
 * AddLine keeps the line and OnGUI shows the kept lines on screen.
 */
using System.Collections.Generic;
using UnityEngine;

public class InRoomChat : MonoBehaviour
{
    public List<string> messages = new List<string>();

    public void AddLine(string newLine)
    {
        messages.Add(newLine);
    }

    void OnGUI()
    {
        for (int i = 0; i < messages.Count; i++)
            GUI.Label(new Rect(0, Screen.height - 20 * (messages.Count - i), Screen.width, 20), messages[i]);
    }
}
