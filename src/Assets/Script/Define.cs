/*
 * Pairs a text with an integer weight.
 */
using UnityEngine;

public class Word
{
    public string text = null;
    public int weight = 0;
    public Word(string text, int weight)
    {
        this.text = text;
        this.weight = weight;
    }
}
