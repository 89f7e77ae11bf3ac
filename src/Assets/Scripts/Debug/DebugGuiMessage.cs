/*
 * A text and the colour to draw it in, as one value.
 */
using UnityEngine;

public struct DebugGuiMessage
{
    public string text;
    public Color color;
}
