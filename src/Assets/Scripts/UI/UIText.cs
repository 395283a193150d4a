/*
 * Serializable settings for one line of text: content, color, alignment and font size.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[Serializable]
public class UITextData {
    public string text = string.Empty;
    public Color color = Color.white;
    public TextAlignment align;
    public int fontSize = 30;
}
