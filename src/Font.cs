/*
 * Maps character codes to the texture coordinates of their cells in a font atlas filled row by row
 * from the top left, and names the font to load for the current language and glow setting.
 */
using UnityEngine;
using System.Collections.Generic;

public class Font {

	public int CELL_WIDTH;
	public int CELL_HEIGHT;
	public int LETTER_WIDTH;
	public int LETTER_HEIGHT;
	public int[] CHARS;

	public Dictionary<int, Vector2> mapCHRtoUV;
	public Texture2D tex;

	public Font( Texture2D tex2d, int[] chars, int w, int h, int lw, int lh, float width = 2048f, float height = 2048f ) {

		tex = tex2d;

		CELL_WIDTH = w;
		CELL_HEIGHT = h;
		LETTER_WIDTH = lw;
		LETTER_HEIGHT = lh;
		CHARS = chars;

		int i, j, k;
		int charsInRow = (int)Mathf.Floor(width / w);
		int rowsNum = (int)Mathf.Ceil((float)chars.Length/(float)charsInRow);

		mapCHRtoUV = new Dictionary<int, Vector2>();
		for( i = 0; i < rowsNum; i++ ) {
			for( j = 0; j < charsInRow; j++ ) {

				k = i*charsInRow + j;
				if( k >= chars.Length ) {
					break;
				}
				// v equals 1-(i+1)*h/height, the lower edge of row i: 32-pixel cells in a 2048
				// texture give v 0.984375 for row 0. A repeated code keeps its last cell.
				mapCHRtoUV[ chars[k] ] = new Vector2( j * w / width, (rowsNum-i-1) * h / height + 1 - rowsNum * h / height );

			}
		}

	}

	/// <summary>
	/// jp, zh, zhc and kr get their own fonts; any other language uses a Latin font named with the
	/// glow amount.
	/// </summary>
	public static string GetWideFontName() {

		switch( Globals.curLNG ) {
			case "jp":
				return "JP";
			case "zh":
				return "ZH";
			case "zhc":
				return "ZHC";
			case "kr":
				return "KR";
			default:
				return "Latin_" + Globals.fontGlowAmount.ToString();
		}
	
	}

	/// <summary>
	/// The ASCII font name depends only on the glow amount, not on the language.
	/// </summary>
	public static string GetFontName() {

		return "ASCII_" + Globals.fontGlowAmount.ToString();

	}

}
