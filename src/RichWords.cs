/*
 * Value type pairing word, colour and alignment lists with line count and width.
 */
using System.Collections.Generic;
using UnityEngine;

public struct RichWords
{
	public List<string> words;
	public List<Color> colors;
	public List<int> align;
	public int linesCount;
	public int maxWidth;
}
