/*
 * Singleton that draws debug text messages over the screen with IMGUI. The static ShowMessage
 * calls collect messages into one list. LateUpdate marks the list as stale, so the first message
 * posted in the next frame clears the old batch. OnGUI draws the current batch top to bottom
 * inside a rectangle given as fractions of the screen size.
 */
using UnityEngine;
using System.Collections.Generic;
using AwesomeEngine.Core.Managers;

public class DebugGui : Manager<DebugGui>
{
    public GUIStyle style;
    public Vector2 viewportPosition = new Vector2(0.02f, 0.02f);
    public Vector2 viewportSize = new Vector2(1, 1);
    public float lineSpacing = 0.05f;

    private List<DebugGuiMessage> messages = new List<DebugGuiMessage>();
    private bool dumpMessages;

    public static void ShowMessage(DebugGuiMessage message)
    {
        // If no new message arrives, the flag stays set and the last batch keeps being drawn.
        if (Instance.dumpMessages)
        {
            Instance.messages.Clear();
            Instance.dumpMessages = false;
        }

        Instance.messages.Add(message);
    }

    private void LateUpdate()
    {
        this.dumpMessages = true;
    }

    public static void ShowMessage(string msg)
    {
        DebugGui.ShowMessage(new DebugGuiMessage()
        {
            text = msg,
            color = Color.white
        });
    }

    public static void ShowMessage(string msg, Color color)
    {
        DebugGui.ShowMessage(new DebugGuiMessage()
        {
            text = msg,
            color = color
        });
    }

    private void OnGUI()
    {
        if (messages.Count == 0)
        {
            return;
        }            

        if (messages.Count > 20)
        {
            Debug.LogWarning("Displaying too many DebugGuiMessages!");
        }

        Vector2 screenSize = new Vector2(Screen.width, Screen.height);
        Rect rect = new Rect(
            screenSize.x * viewportPosition.x,
            screenSize.y * viewportPosition.y,
            viewportSize.x * screenSize.x,
            viewportSize.y * screenSize.y
        );

        foreach (var msg in this.messages)
        {
            // The shared style's text colour is changed for each message before that message is
            // drawn.
            this.style.normal.textColor = msg.color;
            GUI.Label(rect, msg.text, this.style);
            int lineCount = msg.text.Split('\n').Length;

            // With a screen height of 1080 and spacing 0.05, each line takes 54 pixels, so a
            // two-line message moves the next one down by 108.
            rect.y += lineSpacing * screenSize.y * lineCount;
        }
    }
}
