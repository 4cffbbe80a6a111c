/*
 * Parses a line-based sprite text format into named CS entries and keeps two lookups: cs holds
 * every base entry, and csLocal holds the entry currently chosen for each name. LoadFromString
 * runs a small state machine. In stage 0 it reads '+' headers, '$' locale lines and '%'
 * directives. After a '%', '%%' or '%%%' marker it reads exactly rows raw lines into the current
 * frame, then returns to stage 0. SwitchLocal repoints csLocal to a locale variant for each name,
 * and ApplyShaders visits every base and locale entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class CSprites {

	public Dictionary<string,CS> cs;
	public Dictionary<string,CS> csLocal;

	public CSprites() {

		cs = new Dictionary<string,CS>();
		csLocal = new Dictionary<string,CS>();

	}

	public void LoadFromRes( string resFileName ) {

		TextAsset textAsset;

		// The name is looked up under the Sprites resource folder, and the asset's whole text goes
		// to LoadFromString.
		textAsset = Resources.Load("Sprites/" + resFileName) as TextAsset;
		LoadFromString(textAsset.text);

	}

	public void LoadFromString( string text ) {


		string str;
		string strT;
		string[] parts;
		int stage;
		int curLine;

		string curCSName = "";
		// These count the frame blocks seen so far and start at -1, so the first '%' block fills
		// frame 0 and the second fills frame 1; each marker is checked against frames before its
		// counter is incremented. Every header and locale line resets them, so each locale variant
		// numbers its own frames from 0.
		int globalFrame = -1;
		int globalColorFrame = -1;
		int globalLightFrame = -1;
		int globalHeightsFrame = -1;
		int currentRow = -1;

		CS cchr = null;
		CS cchrLocal = null;

		stage = 0;
		curLine = -1;

		// Only leading whitespace is stripped here; in stages 1 to 3 the row handlers get the raw
		// line, with its leading spaces and line end untouched.
		foreach( string line in text.Split('\n') ) {

			str = line.TrimStart();
			curLine++;

			if( stage == 0 ) {
				// loading CSs

				if( str.Length > 0 && str[0] == '#' ) { // comments
					continue;
				}
				// A '$' line creates a locale variant of the last '+' entry under the trimmed,
				// lowercased code, and the directives and blocks that follow fill that variant
				// instead of the base. It needs an earlier '+' line, because cchr stays null until
				// one is read.
				if( str.Length > 0 && str[0] == '$' ) { // locale

					cchrLocal = cchr.createLocal( str.Substring(1).Trim().ToLower() );
					globalFrame = -1;
					globalColorFrame = -1;
					globalLightFrame = -1;
					globalHeightsFrame = -1;

				} else if( str.Length > 0 && str[0] == '+' ) { // new CS - entry point

					// A header is '+name a b c' with single spaces; a doubled space yields an
					// empty token and fails the count of four. int.Parse throws on non-numeric
					// text. Any error logs and returns, and the entries parsed so far stay loaded.
					parts = str.Substring(1).Trim().Split(' ');
					if( parts.Length != 4 ) {
						Debug.Log("Error parsing CS at line " + curLine.ToString() + "!");
						return;
					}
					if( this.cs.ContainsKey(parts[0]) ) {
						Debug.Log("Duplicate CS name at line " + curLine.ToString() + "!");
						return;
					}

					cchrLocal = new CS( int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]) );
					cchr = cchrLocal;
					cchrLocal.csName = parts[0];

					this.cs[ parts[0] ] = cchrLocal;
					// csLocal starts out pointing at the base entry, so lookups work before
					// SwitchLocal is ever called.
					this.csLocal[ parts[0] ] = cchrLocal;
					globalFrame = -1;
					globalColorFrame = -1;
					globalLightFrame = -1;
					globalHeightsFrame = -1;

				} else {

					strT = str.TrimEnd();
					parts = strT.Split(' ');

					if( strT == "%" ) {

						stage = 1;
						currentRow = -1;
						if( (globalFrame++) >= cchrLocal.frames ) {
							Debug.Log("Wrong frame number at line " + curLine.ToString() + "!");
							return;
						}

					} else if( strT == "%%" ) {

						stage = 2;
						currentRow = -1;
						if( (globalColorFrame++) >= cchrLocal.frames ) {
							Debug.Log("Wrong frame number at line " + curLine.ToString() + "!");
							return;
						}

					} else if( strT == "%%%" ) {

						stage = 3;
						currentRow = -1;
						if( (globalHeightsFrame++) >= cchrLocal.frames ) {
							Debug.Log("Wrong frame number at line " + curLine.ToString() + "!");
							return;
						}

					} else if( parts[0].ToLower() == "%time" ) {

						// Each Substring offset equals the keyword's length, so the handler gets
						// everything after the keyword, including the leading space: '%time 0.1'
						// passes ' 0.1'.
						cchrLocal.FillTimeByStr( str.Substring(5) );

					} else if( parts[0].ToLower() == "%color" ) {

						cchrLocal.SetColorsByStr( str.Substring(6) );

					} else if( parts[0].ToLower() == "%charcolor" ) {
							
						cchrLocal.SetCharColorsByStr( str.Substring(10) );

					} else if( parts[0].ToLower() == "%light" ) {

						// Each '%light' line fills the next light frame, counted separately from
						// the other block types.
						if( (globalLightFrame++) >= cchrLocal.frames ) {
							Debug.Log("Wrong frame number at line " + curLine.ToString() + "!");
							return;
						}
						cchrLocal.SetLightByStr( globalLightFrame, str.Substring(6) );

					} else if( parts[0].ToLower() == "%shader" ) {

						cchrLocal.AddShader( str.Substring(7) );

					} else if( parts[0].ToLower() == "%multi" ) {

						cchrLocal.SetupMulti( str.Substring(6), curLine );

					} else if( parts[0].ToLower() == "%periodicx" ) {

						cchrLocal.SetupPeriodixX( str.Substring(10), curLine );

					} else if( parts[0].ToLower() == "%periodicy" ) {

						cchrLocal.SetupPeriodixY( str.Substring(10), curLine );

					} else if( parts[0].ToLower() == "%periodicanglex" ) {

						cchrLocal.SetupPeriodixAngleX( str.Substring(15), curLine );

					} else if( parts[0].ToLower() == "%periodicangley" ) {

						cchrLocal.SetupPeriodixAngleY( str.Substring(15), curLine );

					} else if( parts[0].ToLower() == "%periodicanglez" ) {

						cchrLocal.SetupPeriodixAngleZ( str.Substring(15), curLine );

					} else if( parts[0].ToLower() == "%anchor" ) {

						cchrLocal.SetupAnchor( str.Substring(7), curLine );

					} else if( parts[0].ToLower() == "%lightnoself" && str.Substring(12).Trim().ToLower() == "true" ) {

						// These flags are set only when the argument reads 'true'; any other value
						// is ignored like an unknown directive, and nothing here clears a flag.
						cchrLocal.lightNoSelf = true;

					} else if( parts[0].ToLower() == "%lightno" && str.Substring(8).Trim().ToLower() == "true" ) {

						cchrLocal.lightNo = true;

					} else if( parts[0].ToLower() == "%dark" && str.Substring(5).Trim().ToLower() == "true" ) {

						cchrLocal.dark = true;

					} else if( parts[0].ToLower() == "%widealphanum" && str.Substring(13).Trim().ToLower() == "true" ) {

						cchrLocal.wideAlphaNum = true;

					}

				}

			} else if( stage == 1 ) {
				// char
				currentRow++;
				cchrLocal.FillCharRowByStr( globalFrame, currentRow, line );

				// A block ends after exactly rows lines: with rows 3, currentRow goes 0, 1, 2 and
				// stage returns to 0 on the third. Lines inside a block are never read as comments
				// or directives.
				if( currentRow >= cchrLocal.rows - 1 ) {
					stage = 0;
				}
			} else if( stage == 2 ) {
				// color
				currentRow++;
				cchrLocal.FillColorRowByStr( globalColorFrame, currentRow, line );

				if( currentRow >= cchrLocal.rows - 1 ) {
					stage = 0;
				}
			} else if( stage == 3 ) {
				// heights
				currentRow++;
				cchrLocal.FillHeightsByStr( globalHeightsFrame, currentRow, line );

				if( currentRow >= cchrLocal.rows - 1 ) {
					stage = 0;
				}
			}

		}

	}

	/// <summary>
	/// For each base name, csLocal takes the variant stored under the trimmed, lowercased code, or
	/// else the base, so a code that no entry has resets every name to its base.
	/// </summary>
	public void SwitchLocal( string lngStr ) {

		lngStr = lngStr.Trim().ToLower();

		foreach( string csName in this.cs.Keys ) {
			
			if( this.cs[csName].locals.ContainsKey(lngStr) ) {
				this.csLocal[csName] = this.cs[csName].locals[lngStr];
			} else {
				this.csLocal[csName] = this.cs[csName];
			}

		}

	}

	/// <summary>
	/// Shaders are applied to each base entry and then to every one of its locale variants,
	/// whichever one csLocal currently selects.
	/// </summary>
	public void ApplyShaders() {

		foreach( string csName in this.cs.Keys ) {

			this.cs[csName].ApplyShaders();
			foreach( string l in this.cs[csName].locals.Keys ) {
				this.cs[csName].locals[l].ApplyShaders();
			}

		}

	}

}
