/*
 * Builds two code-to-UV maps over one texture, one for each character set, each with its own cell
 * size and filled row by row in the same way as Font.
 */
using UnityEngine;
using System.Collections.Generic;

public class FontPair {

	public int CELL_WIDTH_1;
	public int CELL_HEIGHT_1;
	public int CELL_WIDTH_2;
	public int CELL_HEIGHT_2;
	public int LETTER_WIDTH_1;
	public int LETTER_HEIGHT_1;
	public int LETTER_WIDTH_2;
	public int LETTER_HEIGHT_2;
	public int[] CHARS_1;
	public int[] CHARS_2;

	public Dictionary<int, Vector2> mapCHRtoUV_1;
	public Dictionary<int, Vector2> mapCHRtoUV_2;
	public Texture2D tex;

	public FontPair( Texture2D tex2d, int[] chars1, int[] chars2, int w1, int h1, int lw1, int lh1, int w2, int h2, int lw2, int lh2 ) {

		int i, j, k;
		int charsInRow;
		int rowsNum;

		tex = tex2d;

		CHARS_1 = chars1;
		CHARS_2 = chars2;
		CELL_WIDTH_1 = w1;
		CELL_HEIGHT_1 = h1;
		CELL_WIDTH_2 = w2;
		CELL_HEIGHT_2 = h2;
		LETTER_WIDTH_1 = lw1;
		LETTER_HEIGHT_1 = lh1;
		LETTER_WIDTH_2 = lw2;
		LETTER_HEIGHT_2 = lh2;

		mapCHRtoUV_1 = new Dictionary<int, Vector2>();
		mapCHRtoUV_2 = new Dictionary<int, Vector2>();
		charsInRow = (int)Mathf.Floor(2048f / w1);
		rowsNum = (int)Mathf.Ceil((float)chars1.Length/(float)charsInRow);
		for( i = 0; i < rowsNum; i++ ) {
			for( j = 0; j < charsInRow; j++ ) {

				k = i*charsInRow + j;
				if( k >= chars1.Length ) {
					break;
				}
				// Cells per row are counted over 2048 pixels while u divides by 4096, so with
				// 32-pixel cells, column 63 gives u 0.492. v is 1-(i+1)*h1/2048, with the top row
				// first; the second set follows the same formula with its own sizes.
				mapCHRtoUV_1[ chars1[k] ] = new Vector2( j * w1 / 4096f, (rowsNum-i-1) * h1 / 2048f + 1 - rowsNum * h1 / 2048f );

			}
		}
		charsInRow = (int)Mathf.Floor(2048f / w2);
		rowsNum = (int)Mathf.Ceil((float)chars2.Length/(float)charsInRow);
		for( i = 0; i < rowsNum; i++ ) {
			for( j = 0; j < charsInRow; j++ ) {

				k = i*charsInRow + j;
				if( k >= chars2.Length ) {
					break;
				}
				mapCHRtoUV_2[ chars2[k] ] = new Vector2( j * w2 / 4096f, (rowsNum-i-1) * h2 / 2048f + 1 - rowsNum * h2 / 2048f );

			}
		}

	}

	/// <summary>
	/// Japanese and both Chinese codes share one name, Korean has its own, and every other language
	/// uses Latin. The result is the glow amount, an underscore, then that part.
	/// </summary>
	public static string GetFontName() {

		string lngName;
		switch( Globals.curLNG ) {
			case "jp":
			case "zh":
			case "zhc":
				lngName = "JPZH";
				break;
			case "kr":
				lngName = "KR";
				break;
			default:
				lngName = "Latin";
				break;
		}
		return Globals.fontGlowAmount.ToString() + "_" + lngName;

	}

}
