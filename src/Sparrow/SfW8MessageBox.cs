/*
 * Stores the title, text and button labels of the last requested message box in static fields and
 * declares static events for the yes and no answers.
 */
using System;

public class SfW8MessageBox : UnityEngine.MonoBehaviour
{
    private static string _title = null;
    private static string _message = null;
    private static string _yes = null;
    private static string _no = null;

    public static event Action onYes;
    public static event Action onNo;

    /// <summary>
    /// Each call overwrites all four stored strings, so only the latest request is kept.
    /// </summary>
    public static void ShowMessage(string title, string message, string yes, string no)
    {
        _title = title;
        _message = message;
        _yes = yes;
        _no = no;
    }
}
