/*
 * Stand-in for the community IMGUI combo box script CheatManager uses. A button shows the current
 * entry and opens the list; a click on an entry of the open list selects it and closes the list.
 * Show draws it and returns the selected index.
 */
using UnityEngine;

public class ComboBox
{
    private Rect rect;
    private GUIContent buttonContent;
    private GUIContent[] listContent;
    private int selectedItemIndex;
    private bool isOpen;

    public ComboBox(Rect rect, GUIContent buttonContent, GUIContent[] listContent, string buttonStyle, string boxStyle, GUIStyle listStyle)
    {
        this.rect = rect;
        this.buttonContent = buttonContent;
        this.listContent = listContent;
    }

    public int Show()
    {
        if (GUI.Button(rect, buttonContent.text))
        {
            isOpen = !isOpen;
        }
        else if (isOpen)
        {
            for (int i = 0; i < listContent.Length; i++)
            {
                if (GUI.Button(new Rect(rect.x, rect.y + rect.height * (i + 1), rect.width, rect.height), listContent[i].text))
                {
                    selectedItemIndex = i;
                    buttonContent = listContent[i];
                    isOpen = false;
                }
            }
        }
        return selectedItemIndex;
    }
}
