/*
 * Holds light descriptions and per-cell text shaders. TextLight stores a coloured light's
 * position, radius and optional angle values, either given directly or parsed from a key:value
 * string. TShader parses a shader name followed by numbers, and Apply then runs one pass over
 * every frame, row and column of a CS grid. The passes dim cells by their distance into runs of
 * capital or non-space codes, lower heights inside non-space runs, or darken rows downwards with
 * optional greying.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

//--------------------------------------------------------------------------------------------------------------
public struct TextLight
{

	public float x;
	public float y;
	public float r;
	public float angle;
	public float a;
	public float ka;
	public Color color;
	/// <summary>
	/// angled is true for the constructors that take angle and a, and for parsed strings that name
	/// angle, a or ka; ka stays -1 unless given.
	/// </summary>
	public bool angled;

	public TextLight(Color c, float xx, float yy, float rr)
	{
		color = c;
		x = xx;
		y = yy;
		r = rr;
		angle = 0.0f;
		a = 0.0f;
		angled = false;
		ka = -1.0f;
	}

	public TextLight(Color c, float xx, float yy, float rr, float angle_, float aa)
	{
		color = c;
		x = xx;
		y = yy;
		r = rr;
		angle = angle_;
		a = aa;
		angled = true;
		ka = -1.0f;
	}
	public TextLight(Color c, float xx, float yy, float rr, float angle_, float aa, float kaa)
	{
		color = c;
		x = xx;
		y = yy;
		r = rr;
		angle = angle_;
		a = aa;
		angled = true;
		ka = kaa;
	}

	public TextLight(string str)
	{
		string s, val;
		// Format is space-separated key:value items, such as "color:ff8800 x:3 r:5". An item
		// with no colon, such as the empty item a double space gives, is skipped.
		string[] items = str.Trim().Split(' ',StringSplitOptions.None);
		// Keys that are absent keep these defaults, so an empty string yields an opaque black
		// light at 0,0 with radius 0.
		color = new Color(0,0,0,1);
		x = 0;
		y = 0;
		r = 0;
		angle = 0.0f;
		a = 0.0f;
		angled = false;
		ka = -1.0f;
		foreach(string item in items)
		{
			string[] pairs = item.Split(':', StringSplitOptions.None);
			if (pairs.Length < 2)
			{
				continue;
			}
			// Keys match in any case and unknown keys are ignored. Only the first two colon parts
			// count, so x:1:2 sets x to 1. float.Parse with the invariant culture needs a dot as
			// the decimal mark.
			s = pairs[0].Trim().ToLower();
			val = pairs[1].Trim();
			if (s == "color")
			{
				// Only red, green and blue change, so the alpha of 1 set above stays.
				SetColorByHEX(ref color, ref val);
			}
			if (s == "x")
			{
				x = float.Parse(val, CultureInfo.InvariantCulture);
			}
			if (s == "y")
			{
				y = float.Parse(val, CultureInfo.InvariantCulture);
			}
			if (s == "r")
			{
				r = float.Parse(val, CultureInfo.InvariantCulture);
			}
			if (s == "angle")
			{
				angle = float.Parse(val, CultureInfo.InvariantCulture);
				angled = true;
			}
			if (s == "a")
			{
				a = float.Parse(val, CultureInfo.InvariantCulture);
				angled = true;
			}
			if (s == "ka")
			{
				ka = float.Parse(val, CultureInfo.InvariantCulture);
				angled = true;
			}
		}
	}

	public String AsString()
	{
		// ka is left out of this text.
		return "color: "+color.r.ToString("N2")+"  "+color.g.ToString("N2")+"  "+color.b.ToString("N2")+"  x: " + x +"  y: " + y+"  r: "+r+ "  angle: "+angle+"  a: "+a + "  << "+angled;
	}

	public static void SetColorByHEX(ref Color c, ref string str)
	{
		// Any length other than six, or a non-hex character, gives black; alpha is never touched.
		// ff8800 gives 1, 0.533 and 0.
		if (str.Length != 6)
		{
			c.r = c.g = c.b = 0.0f;
		}
		else
		{
			try
			{
				c.r = (float)int.Parse(str.Substring(0, 2), System.Globalization.NumberStyles.HexNumber) / 255.0f;
				c.g = (float)int.Parse(str.Substring(2, 2), System.Globalization.NumberStyles.HexNumber) / 255.0f;
				c.b = (float)int.Parse(str.Substring(4, 2), System.Globalization.NumberStyles.HexNumber) / 255.0f;
			}
			catch (Exception ex)
			{
				Debug.Log("Error convering HEX to Color in SetColorByHEX: " + ex.Message);
				c.r = c.g = c.b = 0.0f;
			}
		}
	}
}

//--------------------------------------------------------------------------------------------------------------
public class TShader
{

	/// <summary>
	/// type 0 means no shader: an unknown name returns before param is created, and Apply then does
	/// nothing.
	/// </summary>
	public int type;
	public List<float> param;

	public TShader(in string str)
	{
		string[] items = str.Trim().Split(' ', StringSplitOptions.None);
		if (items.Length == 0)
		{
			return;
		}
		switch (items[0].Trim().ToLower())
		{
			case "capitalbright":
				type = 1;
				break;
			case "zconvex":
				type = 2;
				break;
			case "nonspacebright":
				type = 3;
				break;
			case "shadow":
				type = 4;
				break;
			default:
				Debug.Log("No such shader name: '" + items[0].Trim().ToLower() + "'!");
				return;
		}
		param = new List<float>();
		if (items.Length < 2)
		{
			return;
		}

		for (int i = 0; i < items.Length - 1; i ++)
		{
			param.Add(float.Parse((items[i + 1].Trim()), CultureInfo.InvariantCulture));
		}
	}

	public void Apply(CS cs)
	{
		switch (type)
		{
			case 1:
				ShaderCapitalBright(cs);
				break;
			case 2:
				ShaderZConvex(cs);
				break;
			case 3:
				ShaderNonSpaceBright(cs);
				break;
			case 4:
				ShaderShadow(cs);
				break;
		}
	}

	public void ShaderCapitalBright(CS cs) // param[0] - max shift
	{
		float k = 5.0f;
		if (param.Count > 0)
		{
			k = param[0];
		}

		int prev, next;
		float kCap;
		for (int f = 0; f < cs.frames; f ++)
		{
			for (int y = 0; y < cs.rows; y++)
			{
				for (int x = 0; x < cs.cols; x++)
				{
					prev = 0;
					next = 0;
					// kCap runs from 1-0.1k up to 1. With k 5 on the row abCDEfg at the D, prev
					// and next are both 2, so kCap is 0.5+0.2 = 0.7; a lower-case cell counts 0
					// and gets 0.5.
					kCap = 1.0f - k * 0.1f;

					// The left scan stops before column 0, so a cell in column 0 has prev 0 and
					// always gets the lowest factor.
					int px = x;
					while ((px > 0) && (cs.codes[f, y, px] == CodeToUpper(cs.codes[f, y, px])))
					{
						prev += 1;
						px -= 1;
					}

					px = x;
					while ((px < cs.cols) && (cs.codes[f, y, px] == CodeToUpper(cs.codes[f, y, px])))
					{
						next += 1;
						px += 1;
					}

					kCap += Mathf.Min(prev, next, k) * 0.1f;

					cs.colors[f, y, x].r *= kCap;
					cs.colors[f, y, x].g *= kCap;
					cs.colors[f, y, x].b *= kCap;
				}
			}
		}
	}

	/// <summary>
	/// Works like ShaderCapitalBright, but counts runs of non-space codes instead of codes that
	/// equal their upper case.
	/// </summary>
	public void ShaderNonSpaceBright(CS cs) // param[0] - max shift
	{
		float k = 5.0f;
		if (param.Count > 0)
		{
			k = param[0];
		}

		int prev, next;
		float kCap;
		for (int f = 0; f < cs.frames; f++)
		{
			for (int y = 0; y < cs.rows; y++)
			{
				for (int x = 0; x < cs.cols; x++)
				{
					prev = 0;
					next = 0;
					kCap = 1.0f - k * 0.1f;

					int px = x;
					while ((px > 0) && (cs.codes[f, y, px] != (int)' '))
					{
						prev += 1;
						px -= 1;
					}

					px = x;
					while ((px < cs.cols) && (cs.codes[f, y, px] != (int)' '))
					{
						next += 1;
						px += 1;
					}

					kCap += Mathf.Min(prev, next, k) * 0.1f;

					cs.colors[f, y, x].r *= kCap;
					cs.colors[f, y, x].g *= kCap;
					cs.colors[f, y, x].b *= kCap;
				}
			}
		}
	}

	public void ShaderZConvex(CS cs) // param[0] - Z per step
	{
		float z = 0.1f;
		if (param.Count > 0)
		{
			z = param[0];
		}

		int prev, next;
		for (int f = 0; f < cs.frames; f++)
		{
			for (int y = 0; y < cs.rows; y++)
			{
				for (int x = 0; x < cs.cols; x++)
				{
					prev = 0;
					next = 0;

					int px = x;
					while ((px > 0) && (cs.codes[f, y, px] != (int)' '))
					{
						prev += 1;
						px -= 1;
					}

					px = x;
					while ((px < cs.cols) && (cs.codes[f, y, px] != (int)' '))
					{
						next += 1;
						px += 1;
					}

					// Heights fall by the smaller run count times z. A 5-letter word in columns 2
					// to 6 with z 0.1 drops its middle letter by 0.3, its end letters by 0.1, and
					// spaces not at all.
					cs.heights[f, y, x] -= (Mathf.Min(prev, next)) * z;
				}
			}
		}
	}

	public void ShaderShadow(CS cs) // param[0] - depth k, param[1] - unlight steep
	{
		float k = 1.0f;
		float bw;
		float ulight = -1.0f;
		if (param.Count > 0)
		{
			k = param[0];
		}
		if (param.Count > 1)
		{
			ulight = param[1];
		}

		Color c;
		for (int f = 0; f < cs.frames; f++)
		{
			for (int y = 0; y < cs.rows; y++)
			{
				for (int x = 0; x < cs.cols; x++)
				{
					// Rows darken with y by the factor 1-k*y/rows: with k 1 and 10 rows, row 0 is
					// unchanged and row 5 is halved. Unity's Color times float scales alpha too.
					c = cs.colors[f, y, x] * (1.0f - k * (float)y / (float)cs.rows);
					if (ulight > 0.0)
					{
						// A positive ulight blends toward the weighted grey bw, fully at 1 and
						// halfway at 0.5; the new Color gets alpha 1.
						bw = 0.3f * c.r + 0.6f * c.g + 0.1f * c.b;
						c = new Color(c.r + ulight * (bw - c.r), c.g + ulight * (bw - c.g), c.b + ulight * (bw - c.b));
					}
					cs.colors[f, y, x] = c;
				}
			}
		}
	}
	/// <summary>
	/// Uppercases through a one-character string. Codes with no upper case, such as digits, spaces
	/// and punctuation, come back equal and so count as capitals in ShaderCapitalBright.
	/// </summary>
	public static int CodeToUpper(int code)
	{
		return ((char)code).ToString().ToUpper()[0];
	}
}

//--------------------------------------------------------------------------------------------------------------
