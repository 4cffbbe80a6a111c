/*
 * Draws whole numbers with ten digit sprites made once from the DIGIT0 to DIGIT9 sheets; Draw
 * moves and redraws the same sprite for each repeated digit.
 */
using UnityEngine;


public class BigDigits
{
	public Sprite[] digiSprts;
	public float margin = 2.0f;

	public BigDigits()
	{
		digiSprts = new Sprite[10];
		for (int i = 0; i < 10; i++)
		{
			digiSprts[i] = new Sprite(Globals.cSprites.cs["DIGIT" + i], 0, 0, 0, true);
		}
	}

	public void SetColor(Color c)
	{
		foreach (Sprite d in digiSprts)
		{
			d.stonedColor = c;
			for (int y = 0; y < d.cs.rows; y++)
			{
				for (int x = 0; x < d.cs.cols; x++)
				{
					if (d.cs.heights[0, y, x] < -0.2f)
					{
						d.cs.colors[0, y, x] = c;
					}
					else
					{
						// Cells at height -0.2 or above get the colour dimmed to 0.143 of it.
						d.cs.colors[0, y, x] = c * 0.143f;
					}
				}
			}
		}
	}

	public void Draw(int N, float x, float y, float z, int hAlign, float t, bool stoned = true, bool thsndGap = false)
	{
		string s = N.ToString();
		int cnt = Globals.GetDigitsCount(N);
		float w = 4.0f * cnt + (cnt - 1) * margin;

		float px = x;
		// Width w ignores thousands gaps: 3 digits with margin 2 give 4*3+2*2 = 16. hAlign 1 ends
		// the number at x, 3 centres it, and any other value starts it at x.
		if (hAlign == 1)
		{
			px -= w;
		}
		else if (hAlign == 3)
		{
			px -= 0.5f * w;
		}

		for (int i = 0; i < cnt; i++)
		{
			Sprite d = digiSprts[s[i] - '0'];
			d.x = px;
			d.y = y;
			d.z = z;
			if (stoned)
			{
				d.Draw(t, null, 1.0f);
			}
			else
			{
				d.Draw(t);
			}
			px += 4.0f + margin;
			// A 2-unit gap follows each digit that has a multiple of three digits after it: for 7
			// digits it follows i 0 and 3, giving 1 234 567.
			if (thsndGap && (cnt - i - 2) % 3 == 2)
			{
				px += 2.0f;
			}
		}
	}
}
