/*
 * Simulates and draws a character-based fire as a cloud of dots, each with a position in dots and
 * a life value at the same index in dotValues. Calc spawns dots at burn points on a timer, drops
 * dots that leave the area or burn out, then moves and fades the rest using Perlin noise and a
 * scrolling mask built from figures. Draw runs Calc and renders each dot as a pattern character
 * and palette color picked by its life. FireJet also appends dots directly, so the two lists must
 * stay equal in length.
 */
using UnityEngine;
using System.Collections.Generic;

public class Fire {

	public List<Vector2> dots = new List<Vector2>();
	public List<float> dotValues = new List<float>();
	public int cols;
	public int rows;
	public float x;
	public float y;
	public float z;

	public List<float> burnPointsX = new List<float>();
	public List<float> burnPointsY = new List<float>();

	public float perlinScale = 0.135f;
	public float perlinTimeFactorY = 0.1f;
	public float perlinTimeFactorX = 0.3f;
	public float perlinStickness = 20f;
	public float speed = 3f;
	public float fadeSpeed = 3f;
	/// <summary>
	/// This is the next time Calc may spawn dots; it starts at 0, so the first Calc with burn
	/// points present spawns at once.
	/// </summary>
	public float burnTime;
	public float burnInterval;
	public float burnCount;
	public float speedX;

	public int patternStrCols;
	public int patternStrRows;
	public string[] patternStr = new string[] {
		".:*%)&(#fF",
		"@:*=+&(#f@",
		".:*)+&(#lL",
		".:%=+&(#l%",
		"!:*=+&(#aA",
		".%*=+)(#a&",
		".:*=+&(#mM",
		"%:*s+&()m#",
		".)*%+&(#eE",
		".:*=<&(#e!"
	};
	public List<Color> colors = new List<Color>();

	public float[,] figures;
	public int figCols;
	public int figRows;

	public Fire( int c, int r, float xx, float yy, float zz, bool makeBottomFire = true, int bottomFireBottomMargin = 1 ) {

		int i,j;
		string[] figuresStr;

		cols = c;
		rows = r;
		x = xx;
		y = yy;
		z = zz;

		patternStrCols = patternStr[0].Length;
		patternStrRows = patternStr.Length;

		// performance
		burnInterval = 1f/60f;
		burnCount = 5f;

		if( makeBottomFire ) {
			// Burn points cover columns 1 to cols-2 on a single row: cols 10 gives eight points,
			// and the default margin of 1 puts them at y 0.
			for( j = 1; j < cols-1; j++ ) {
				burnPointsX.Add(j);
				burnPointsY.Add( bottomFireBottomMargin - 1 );
			}
		}
	
		colors.Add(Globals.ColorByHEX("181818"));
		colors.Add(Globals.ColorByHEX("2e0097"));
		colors.Add(Globals.ColorByHEX("8f0051"));
		colors.Add(Globals.ColorByHEX("f10d0b"));
		colors.Add(Globals.ColorByHEX("ff6e00"));
		colors.Add(Globals.ColorByHEX("ffd401"));

		figuresStr = new string[] {
										"                                        ",
										"                                        ",
										"                                        ",
										"          000                           ",
										"        000000                          ",
										"        000000                          ",
										"        0000         000       0000     ",
										"         00         000          000    ",
										"                   0000            0000 ",
										"                    000             000 ",
										"                     0            0000  ",
										"                                    00  ",
										"                                        ",
										"                                00      ",
										"                               0000     ",
										"                             00000      ",
										"     000                     0000       ",
										"    00000                     00000     ",
										"   000000                       000     ",
										"     000                                "
									};

		figRows = figuresStr.Length;
		figCols = figuresStr[0].Length;
		figures = new float[ figRows, figCols ];
		// A space becomes 1 and any other character becomes 0. Calc multiplies speed and fading by
		// this value, so '0' cells slow dots to half speed and stop their fading.
		for( i = 0; i < figRows; i++ ) {
			for( j = 0; j < figCols; j++ ) {
				if( figuresStr[i][j] == ' ' ) {
					figures[i,j] = 1f;
				} else {
					figures[i,j] = 0f;
				}
			}
		}

	}

	/// <summary>
	/// Draw indexes this list, so it needs at least one color: index 0 is used for dying dots and
	/// the last index for dots at full life.
	/// </summary>
	public void SetColors( params Color[] clrs ) {
	
		colors.Clear();
		for( int c = 0; c < clrs.Length; c++ ) {
			colors.Add(clrs[c]);
		}

	}

	/// <summary>
	/// Every row must be at least as long as the first, since Draw reads up to column
	/// patternStrCols-1 from whichever row it picks.
	/// </summary>
	public void SetPatterStr( string[] pStr ) {
	
		patternStr = pStr;
		patternStrCols = patternStr[0].Length;
		patternStrRows = patternStr.Length;

	}

	public void Calc( float t, float dt ) {
	
		int chrI;
		int chrJ;
		float nch1;
		float nch2;
		float nchx;
		float vx;
		float vy;
		float fV;
		float fireYperlinT;
		float progressF;

		// The vertical noise speed wobbles with sin(t); with the default factor of 0.1 it ranges
		// from 0.04 to 0.16.
		fireYperlinT = this.perlinTimeFactorY + 0.06f * Mathf.Sin(t);

		// Each interval spawns burnCount dots at randomly picked burn points. Each dot's life is
		// 0.75 plus a quarter of a noise value, so it lands around 0.75 to 1.
		if( t >= burnTime && burnPointsX.Count > 0 ) {
			burnTime = t + burnInterval;
			for( int l = 0; l < burnCount; l++ ) {
				int r;
				r = Globals.Range(0,burnPointsX.Count);
				dots.Add( new Vector2(burnPointsX[r],burnPointsY[r]) );
				dotValues.Add( 0.75f + 0.25f*Mathf.PerlinNoise(
												this.perlinScale*burnPointsX[r]+10.0f+t*this.perlinTimeFactorX,
												1.7f*this.perlinScale*burnPointsY[r]+t*fireYperlinT
											)
							);

			}

		}

		for( int j = 0; j < dots.Count; j++ ) {

			// Dots above y 30, outside x -1 to 96, or with no life left are removed; j steps back
			// so the element shifted into slot j is still checked.
			if( dots[j].y > 30 || dots[j].x < -1 || dots[j].x > 96 || dotValues[j] <= 0 ) {
				
				// hit top screen? off-left/right? faded? - delete it
				dots.RemoveAt(j);
				dotValues.RemoveAt(j);
				j--;

			}

		}

		for( int k = 0; k < dots.Count; k++ ) {

			chrJ = Mathf.RoundToInt(dots[k].x);
			chrI = Mathf.RoundToInt(dots[k].y);

			// Noise is sampled at the dot's column and at its left and right neighbours on the
			// same row. The right-minus-left difference pushes the dot sideways, and the squared
			// centre sample sets how fast it fades.
			nch1 = Mathf.PerlinNoise( 
									this.perlinScale*(chrJ-1)+10.0f+t*this.perlinTimeFactorX,
									1.7f*this.perlinScale*chrI+t*fireYperlinT
								);
			nch2 = Mathf.PerlinNoise( 
									this.perlinScale*(chrJ)+10.0f+t*this.perlinTimeFactorX,
									1.7f*this.perlinScale*chrI+t*fireYperlinT
								);
			nchx = Mathf.PerlinNoise( 
									this.perlinScale*(chrJ+1)+10.0f+t*this.perlinTimeFactorX,
									1.7f*this.perlinScale*chrI+t*fireYperlinT
								);

			nch2 *= nch2;

			int curX = (chrJ < 0 ? 0 : chrJ);
			int curY = (chrI < 0 ? 0 : chrI);
			// Negative coordinates are clamped to 0 before the modulo. The mask row scrolls 5 rows
			// per second: a dot at y 10 when t is 1 reads row 5, at column curX modulo figCols.
			fV = figures[ Mathf.Abs(Mathf.FloorToInt(curY - t*5))%figRows, curX%figCols ];

			progressF = 1;
			// Below life 0.2 the noise drift shrinks in proportion, so life 0.1 gives half the
			// drift; speedX is then added unscaled.
			if( dotValues[k] < 0.2 ) {
				progressF = dotValues[k]*5;
			}

			vx = dt * (nchx - nch1) * this.perlinStickness * progressF + dt*speedX;
			// Upward speed is halved on mask cells and varies by up to a quarter along x.
			vy = dt * this.speed * (0.5f+0.5f*fV) * (1f+0.25f*Mathf.Sin(dots[k].x*0.2f));

			dots[k] = new Vector2(
									dots[k].x + vx,
									dots[k].y + vy
								);

			// Fading is proportional to the current life, so life decays roughly exponentially,
			// and it stops on mask cells where fV is 0.
			dotValues[k] -= dt * (this.fadeSpeed*nch2*dotValues[k]) * fV;

		}

	}

	public void Draw( float t, float dt ) {

		this.Calc( t, dt );

		float lifeF;
		float lifeFC;
		float lifeFC2;
		int sY;
		float colorCount;

		colorCount = this.colors.Count;

		Globals.RenderNextLayer();

		for( int j = 0; j < dots.Count; j++ ) {

			lifeF = Mathf.Clamp(dotValues[j],0f,1f);
			// Each step maps v to 1-(1-v)^2, which lifts middle values: life 0.5 gives lifeFC 0.75
			// and lifeFC2 0.9375, and lifeFC2 then scales the colour's brightness.
			lifeFC = Mathf.Clamp(1-(1-lifeF)*(1-lifeF),0f,1f);
			lifeFC2 = Mathf.Clamp(1-(1-lifeFC)*(1-lifeFC),0f,1f);

			// The pattern row follows the dot's column, and x below 0 uses row 0 so the modulo
			// stays non-negative. The character column follows lifeFC, and the -0.01 keeps lifeFC
			// 1 on the last column: with 10 columns, 0.75*9.99 gives index 7.
			sY = (dots[j].x < 0 ? 0 : ((int)(dots[j].x + 2)%this.patternStrRows) );
			// The colour index follows lifeF the same way: 6 colours at life 0.5 give 2.995, which
			// is index 2.
			Globals.RenderChr(
									(int)this.patternStr[sY][(int)(lifeFC*(this.patternStrCols-0.01f))],
									dots[j].x, dots[j].y, this.z - 0.1f - lifeF, this.colors[(int)(lifeF*(colorCount-0.01f))] * lifeFC2,
									false, true, false
								);

		}

	}

}
