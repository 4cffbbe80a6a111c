/*
 * Builds and draws a 3D figure made of text characters. Each point has a model position, a
 * character code, a color, flag bits and an optional per-point animation, each kept at the same
 * index across parallel lists. Generator methods (sphere, column, tree, lathe from a sprite,
 * height grid, dodecahedron, antenna, file load) append entries to those lists, and deform methods
 * rewrite them in place. Each frame, Update advances the spin and calls DrawOnZBuffer, which
 * rotates every point, culls it against zCut, steps animations, shades it, blends any transition
 * or dispel motion, stores the screen position in pointsView and renders the character.
 * DrawCaptions paints the captions collected during that draw, and the editor methods use the last
 * pointsView to pick, recolor and reshape points.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

using static Globals;
using static MapEditor;

public class Sprite3D
{
	/// <summary>
	/// Flag bits OR-ed into flags[i]. FLAG_WIDE is passed to RenderChr as its wide argument.
	/// FLAG_ANIM means anims[i] rewrites the code and color each frame. FLAG_ELUMINATED skips the
	/// normal shading. FLAG_CAPTION makes the draw record a caption slot for the point.
	/// </summary>
	public static uint FLAG_WIDE = 1u;
	public static uint FLAG_ANIM = 2u;
	public static uint FLAG_ELUMINATED = 4u;
	public static uint FLAG_CAPTION = 8u;
	/// <summary>
	/// Equals the lightMode value whose branches in DrawOnZBuffer read per-point normals, horizon
	/// data and the rotation quaternion.
	/// </summary>
	public const int LIGHT_MODE_GROUND = 10;

	/// <summary>
	/// Model-space positions. The per-point lists that follow are read with the same index i as
	/// points, so an index must be valid in every list that DrawOnZBuffer touches for that point.
	/// </summary>
	public List<Vector3> points = new List<Vector3>();
	/// <summary>
	/// Screen-space positions written by DrawOnZBuffer. Generators seed them with the model
	/// positions, and the editor picks points by these values.
	/// </summary>
	public List<Vector3> pointsView = new List<Vector3>();
	/// <summary>
	/// Filled by GenerateColumn and DeformAsPumpkin and refined by CalcNormals; read only when
	/// lightMode is 10.
	/// </summary>
	public List<Vector3> normals = new List<Vector3>();

	public List<int> codes = new List<int>();
	public List<Color> colors = new List<Color>();
	public List<uint> flags = new List<uint>();
	/// <summary>
	/// Null for static points; DrawOnZBuffer dereferences anims[i] only when FLAG_ANIM is set.
	/// </summary>
	public List<CharAnim> anims = new List<CharAnim>();
	/// <summary>
	/// Per-point horizon data for the IsLit shadow test in lightMode 10; entries created with
	/// empty=true skip that test.
	/// </summary>
	public List<HorizonData> horizonts = new List<HorizonData>();

	public float x, y, z;

	/// <summary>
	/// Offsets from the last Update call made without useLastD; reused when useLastD is true.
	/// </summary>
	public float lastDX=0, lastDY=0, lastDZ=0;

	/// <summary>
	/// transitionFlag is true while a timed morph runs. transitionDone false with transitionFlag
	/// false pins the points to pointsTransition.
	/// </summary>
	public bool transitionFlag = false;
	public bool transitionDone = true;
	public float transitionTime = 0;
	public float transitionDur = 0;
	/// <summary>
	/// Per-point transition targets in model units; DrawOnZBuffer scales and offsets them the same
	/// way as pointsView.
	/// </summary>
	public List<Vector3> pointsTransition = new List<Vector3>();

	/// <summary>
	/// Used in place of colors when DrawOnZBuffer gets a waveShader, so it must then hold an entry
	/// per point.
	/// </summary>
	public List<Color> colorsShaded;

	/// <summary>
	/// When corruptFlag is set, corruptCount evenly spaced points are drawn in corruptColor.
	/// </summary>
	public bool corruptFlag = false;
	public float dispelTime = 0;
	public bool dispelFlag = false;
	public Color corruptColor = Color.grey;
	public int corruptCount = 1;

	public Texture2D redTex;
	public GameObjectSprite cursorGOS;
	public int cursorPointID=0;
	/// <summary>
	/// rotVector holds Euler angles in degrees, and dRotVector is their rate per unit of dt when
	/// rotFlag is on. lightVector is the directional light, and pointLightVector is recomputed on
	/// every draw from pointLightPos.
	/// </summary>
	public Vector3 rotVector, dRotVector, lightVector, pointLightVector, scaleVector;

	public bool cursorEnabled=true;
	public bool rotFlag, usePeriodic=false;

	/// <summary>
	/// Shared by all instances; editor input methods return at once while it is false.
	/// </summary>
	public static bool editor_on=false;

	/// <summary>
	/// lightFlag false draws every point at full color. lightMode picks the 0, 1 or 10 shading
	/// branch, and minColorK bounds how far shading can dim a point.
	/// </summary>
	public bool lightFlag=true;
	public int lightMode=0;
	public float minColorK=0.8f;

	public bool havePointLight=false;
	public Vector3 pointLightPos;
	public Color pointColor=Color.yellow;

	/// <summary>
	/// Index into indexedColors used by the editor brush and the cursor tint.
	/// </summary>
	public int colorID=0;
	public List<Color> indexedColors=new List<Color>();
	
	/// <summary>
	/// Points whose rotated z exceeds zCut are culled, unless zShadeFlag is set; then they are
	/// dimmed using zShadeFactor.
	/// </summary>
	public float zCut=0f;
	public bool zShadeFlag=false;
	public float zShadeFactor=0.2f;
	
	/// <summary>
	/// Time on the t clock that each animation frame stays. GenerateBySprite overwrites it with the
	/// sprite's first frame time.
	/// </summary>
	public float aninOneFrameDur=0.6f;
	
	/// <summary>
	/// captions is keyed by point index. The four lists below are per-frame slots, one added per
	/// AddCaption call and filled in draw order.
	/// </summary>
	public Dictionary<int, string> captions = new Dictionary<int, string>();
	public List<Vector2> captionsPos = new List<Vector2>();
	public List<float> captionDX = new List<float>();
	public List<float> captionDY = new List<float>();
	public List<int> captionsIdAtFrame = new List<int>();
	
	/// <summary>
	/// Number of slots filled by the last DrawOnZBuffer; DrawCaptions loops over this many.
	/// </summary>
	public int captionsCountAtFrame=0;
	public Color captionColor;
	public Color curCaptionColor;
	public float captionZ=0.5f;
	/// <summary>
	/// Point index whose caption is drawn in curCaptionColor; -1 matches none, since indices start
	/// at 0.
	/// </summary>
	public int curCaptionID=-1;
	
	/// <summary>
	/// Read at the start of every DrawOnZBuffer, so it must be assigned before the first draw even
	/// when usePeriodic is false.
	/// </summary>
	public PeriodicTrans periodicT;
	

	
	/// <summary>
	/// Sets the world position and creates the hidden editor cursor sprite, one character wide and
	/// a quarter character tall. It also sets the default spin rate, lights and scale, and builds
	/// the 33-entry editor palette.
	/// </summary>
	public Sprite3D(float xx = 0, float yy = 0, float zz = 0)
	{	
		x = xx;
		y = yy;
		z = zz;
		
		redTex = CreateColorTexture(Color.red);
		cursorGOS = new GameObjectSprite(CreatePixelSpriteWH(redTex, CHAR_WIDTH / PIXEL_WIDTH, 0.25f*CHAR_HEIGHT / PIXEL_HEIGHT));
		cursorGOS.SetPos(0,0,0);
		cursorGOS.Hide();
		
		rotVector = new Vector3(0,0,0);
		dRotVector = new Vector3(-13, -6, 0);
		lightVector = new Vector3(-5f,5f,-10f);
		scaleVector = new Vector3(1f, 1f, 1f);
		
		pointLightPos = new Vector3(40,15,-10);
		pointLightVector = new Vector3(5,-5,10);

		indexedColors.Add(Globals.HEX2Color("0091ff"));//47 dark bl
		indexedColors.Add(Globals.HEX2Color("004880"));//45 bl
		indexedColors.Add(Globals.HEX2Color("0000ff"));//51 neon-bl
		indexedColors.Add(Globals.HEX2Color("000091"));//35 bl-pr
		
		indexedColors.Add(Globals.HEX2Color("6200ff"));//55 neon-pr
		indexedColors.Add(Globals.HEX2Color("340088"));//33 pr
		indexedColors.Add(Globals.HEX2Color("aa00ff"));//48 pr to violet
		indexedColors.Add(Globals.HEX2Color("580084"));//35 pr to violet 580084
		
		indexedColors.Add(Globals.HEX2Color("ff00ff"));//50 violet
		indexedColors.Add(Globals.HEX2Color("810081"));//35 violet
		indexedColors.Add(Globals.HEX2Color("ff00a2"));//52 neon violet
		indexedColors.Add(Globals.HEX2Color("820052"));//34 violet to red
		
		indexedColors.Add(Globals.HEX2Color("ff0055"));//54 neon red
		indexedColors.Add(Globals.HEX2Color("83002b"));//32 bold red
		indexedColors.Add(Globals.HEX2Color("ff0000"));//49 neon bold red - brave heart
		indexedColors.Add(Globals.HEX2Color("850000"));//33 red - firebrick
		
		indexedColors.Add(Globals.HEX2Color("ff5e00"));//52 neon red to orange
		indexedColors.Add(Globals.HEX2Color("7e2e00"));//34 orange to red
		indexedColors.Add(Globals.HEX2Color("ffaa00"));//47 orange - captions
		indexedColors.Add(Globals.HEX2Color("7a5100"));//34 orange

		indexedColors.Add(Globals.HEX2Color("ffff00"));//44 grass
		indexedColors.Add(Globals.HEX2Color("767600"));//33 grass
		indexedColors.Add(Globals.HEX2Color("c4ff00"));//51 neon grass
		indexedColors.Add(Globals.HEX2Color("5b7700"));//30 grass - dark
		
		indexedColors.Add(Globals.HEX2Color("00ff00"));//50 neon green
		indexedColors.Add(Globals.HEX2Color("007c00"));//31 green
		indexedColors.Add(Globals.HEX2Color("00ffaa"));//49 neon blue-green
		indexedColors.Add(Globals.HEX2Color("007a51"));//31 blue-green

		indexedColors.Add(Globals.HEX2Color("00ffff"));//46 blue
		indexedColors.Add(Globals.HEX2Color("007979"));//29 blue
		indexedColors.Add(Globals.HEX2Color("ffffff"));//49 white
		indexedColors.Add(Globals.HEX2Color("818181"));//34 grey
		indexedColors.Add(Globals.HEX2Color("414141"));//25-25 dark grey
		
		// Tints the cursor texture with palette entry colorID (0 at this point), so the cursor
		// shows the current brush color.
		Globals.ChangeTextureColor(redTex, indexedColors[colorID]);
		
		captionColor = Globals.HEX2Color("ffaa00");
		curCaptionColor = Globals.HEX2Color("ffffff");
	}
	
	/// <summary>
	/// Registers caption text for point index id and adds one per-frame slot. The slot count caps
	/// how many FLAG_CAPTION points DrawOnZBuffer can record in one frame, since it writes
	/// captionsPos by slot without growing the lists. dx and dy belong to the slot, not to the id.
	/// Reusing an id overwrites the text but still adds a slot.
	/// </summary>
	public void AddCaption(int id, string s, float dx = 0, float dy = 0)
	{
		captions[id] = s;
		captionsPos.Add(new Vector2());
		captionsIdAtFrame.Add(0);
		captionDX.Add(dx);
		captionDY.Add(dy);
	}
	
	/// <summary>
	/// Appends count points on an ellipsoid with radii rx, ry, rz along a Fibonacci spiral. ay
	/// falls linearly from 1 to -1, r is the ring radius at that height, and theta advances by a
	/// fixed angle. count must be at least 2 because of the division by count-1; with count 5, ay
	/// goes 1, 0.5, 0, -0.5, -1. No normals or horizon entries are added.
	/// </summary>
	public void GenerateSphere(int count, float rx, float ry, float rz, string codeStr, Color color, bool isWide=false, int funny=0)
	{
		float pi = Mathf.PI;
		// π(√5-1) is 2π minus the classic golden angle π(3-√5), so the spiral has the same spacing
		// but turns the other way.
		float golden_angle = pi * (Mathf.Sqrt(5) - 1);
		
		int ccc;
		float ay, r, theta;
		float aa=1, bb=1;
		for (int i = 0; i < count; i++)
		{
			ccc = codeStr[Globals.Range(0,codeStr.Length)];
			ay = 1 - (((float)i) / (count - 1)) * 2;
			r = Mathf.Sqrt(1 - ay * ay);
			theta = golden_angle * i;
			
			points.Add(new Vector3(rx * Mathf.Cos(theta) * r, ry * ay, rz * Mathf.Sin(theta) * r));
			pointsView.Add(new Vector3(rx * Mathf.Cos(theta) * r, ry * ay, rz * Mathf.Sin(theta) * r));
			codes.Add(ccc);
			colors.Add(color);
			flags.Add(isWide ? FLAG_WIDE : 0);
			// funny 0 gives static points. funny 1 gives a two-frame blink of the same character
			// between full and 60% color, with the phase flipped on odd indices. funny 2 does the
			// same, except points whose Globals.Range(0f,1f) draw is under 0.1 become static and
			// self-lit.
			switch(funny)
			{
				case 0:
				{
					anims.Add(null);
					break;
				}
				case 1:
				{
					flags[flags.Count-1]|=FLAG_ANIM;
					if(i%2==0)
					{
						aa = 1f;
						bb = 0.6f;
					}
					else
					{
						aa = 0.6f;
						bb = 1f;
					}
					// The animation text lists frames as code,color pairs; this one has two
					// frames.
					anims.Add(new CharAnim(ccc.ToString()+","+Globals.Color2HEX(color*aa)+","+ccc.ToString()+","+Globals.Color2HEX(color*bb)));
					break;
				}
				case 2:
				{
					if(Globals.Range(0f,1f)<0.1f)
					{
						flags[flags.Count-1]|=FLAG_ELUMINATED;
						anims.Add(null);
					}
					else
					{
						flags[flags.Count-1]|=FLAG_ANIM;
						if(i%2==0)
						{
							aa = 1f;
							bb = 0.6f;
						}
						else
						{
							aa = 0.6f;
							bb = 1f;
						}
						anims.Add(new CharAnim(ccc.ToString()+","+Globals.Color2HEX(color*aa)+","+ccc.ToString()+","+Globals.Color2HEX(color*bb)));
					}
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Appends h rings stacked along y, each with n = round(2πr·dnst) points; r 5 and dnst 1 give n
	/// = 31. Characters come from the row patterns in s. When vCaption is non-empty, every column
	/// with j % tts == 1 carries one caption letter per row, pushed out by capRF and colored
	/// vCaptionC, and its two neighbours stay at the base radius. capCnt must be between 1 and n,
	/// since tts = n / capCnt is used as a modulus.
	/// </summary>
	public void GenerateColumn(int h, float r, float dnst, Color clr, string [] s, string vCaption, Color vCaptionC, int capCnt, float capRF, bool isWide=false, float rf=0)
	{
		int n = Mathf.RoundToInt(2 * Mathf.PI * r * dnst);
		int tts = n / capCnt;
		float xx, yy, zz, rr;
		float ccc;
		char chr;
		Color colr;
		
		for (int i = 0; i < h; i++)
		{
			float angleStep = 2 * Mathf.PI / n;
			
			// Centres the column on y = 0: h = 4 gives rows at 2, 1, 0 and -1.
			yy = (h/2.0f) - i;
			for (int j = 0; j < n; j++)
			{
				ccc = 1f;
				if(vCaption!="" && j%tts==1) 
				{
					chr = vCaption[i%vCaption.Length];
					ccc = capRF;
					colr = vCaptionC;
				}
				else 
				{
					// Row i uses pattern s[i % s.Length], and column j wraps within that pattern.
					chr = s[i%s.Length][j % s[i%s.Length].Length];
					
					if(chr=='X' || 
					   chr=='x' || 
					   chr=='H' ||
					   chr=='!')
					{	
						// These characters stand out 5 to 10 percent from the surface, giving it
						// relief.
						ccc*=Globals.Range(1.05f,1.1f);
					}
					
					if(vCaption!="")
					{
						if(j%tts==0 || j%tts==2) ccc = 1f;
					}
					
					colr = clr;
				}
				
				// rf tapers the radius row by row: with rf 0.01, row 10 sits at 90 percent of r.
				rr = r*(1-rf*i);
				xx = ccc * rr * Mathf.Sin(-j * angleStep);
				zz = ccc * rr * Mathf.Cos(-j * angleStep);
				points.Add(new Vector3(xx, yy, zz));
				pointsView.Add(new Vector3(xx, yy, zz));
				
				// The normal is the position with its horizontal part scaled by ccc cubed, so
				// raised characters get normals that lean further outward; y stays the row height.
				xx = ccc * ccc*ccc * rr * Mathf.Sin(-j * angleStep);
				zz = ccc * ccc*ccc * rr * Mathf.Cos(-j * angleStep);
				normals.Add(new Vector3(xx, yy, zz));
				// Empty horizon data makes DrawOnZBuffer skip the shadow test for these points.
				horizonts.Add(new HorizonData(){empty=true});
				
				codes.Add((int)chr);
				
				// Shades by (ccc-0.05)^9. A flat point (ccc 1) keeps about 63 percent of clr, and
				// a point raised by 1.1 gets about 155 percent. Caption letters keep vCaptionC
				// unchanged.
				if(!(vCaption!="" && j%tts==1)) colr*=(ccc-0.05f)*(ccc-0.05f)*(ccc-0.05f)*(ccc-0.05f)*(ccc-0.05f)*(ccc-0.05f)*(ccc-0.05f)*(ccc-0.05f)*(ccc-0.05f);
				colors.Add(colr);
				flags.Add(isWide ? FLAG_WIDE : 0);
				anims.Add(null);
			}
		}
	}


	/// <summary>
	/// Reshapes the existing points, taken as directions from the origin, into a pumpkin of radius
	/// r. Each point keeps its direction, its radius is cut by pole flattening and lobe grooves,
	/// and points near the top pole become a stem. normals and horizonts are rebuilt with one entry
	/// per point; the normal is the unit direction before deformation.
	/// </summary>
	public void DeformAsPumpkin(float r, float primaryLobeCount = 4) {
    // For positive y the result is in [0, y), so negative Atan2 angles map into the slice range.
    float modulo(float x, float y) {
        float z = x % y;
        return z < 0 ? z + y : z;
    }

    string pumpkinDots = "lij!:";
    int pumpkinDotsLength = pumpkinDots.Length;

    float stemMaxHeight = 0.4f;     // Max height of the stem

	float secondaryLobeFactor=1f;
	
	float secondBottomFactor = 0.2f;   // How much the wafer bellowes under the plane
	float secondaryLobeScale = 0.7f;       // Relative size of the 2nd radial bump (usually a little less)
	float stemWidth = 0.7f;               // Vertical lift of the stem

    // Width of one lobe is π / primaryLobeCount, so 4 gives 8 lobes around the y axis.
    float primeHalfSlice = (2 * Mathf.PI) / (2 * primaryLobeCount);                // Angular size of each primary slice

    // Clear lists
    normals.Clear();
    horizonts.Clear();

    for (int i = 0; i < points.Count; i++) {
        Vector3 point = points[i].normalized;
        normals.Add(point);
		horizonts.Add(new HorizonData(){empty=true});

        // Convert to spherical coordinates
        float angular1 = Mathf.Acos(point.y);
        // angular1 is the angle from the +y axis (0 at the top pole); angular2 is the azimuth
        // around y.
        float angular2 = Mathf.Atan2(point.z, point.x);

        Vector3 additional = Vector3.zero;

        // Primary flattening effect (top and bottom flattening)
        float h1 = secondBottomFactor * Mathf.Pow(Mathf.Abs(point.y), 4);
        // Secondary lobe effect - segments of a 2nd "wave"
        float positionInSlice = modulo(angular2, primeHalfSlice) / primeHalfSlice;
        // h1 = 0.2·|y|^4 is 0.2 at the poles and near 0 at the equator. h2 is 0 mid-slice and 0.25
        // at each slice border. So on the equator the radius factor 1 - h1 - h2 swings between 1
        // at lobe centres and 0.75 at the grooves.
        float h2 = secondaryLobeFactor * Mathf.Pow(positionInSlice - 0.5f, 2);  // Peaks at the center of the slice


        // Combine the two effects for non-periodic deformation
        float totalDistortion = 1 - h1 - h2;

		
		
        // Apply the overall distortion to the sphere
        points[i] = point * totalDistortion * r;
		// pointsView is kept equal to the new model position until the next draw replaces it.
		pointsView[i] = points[i];
		
        // Adding the stem effect
        if (angular1 < stemMaxHeight) {
			// Points within 0.4 rad of the top pole get the stem color and a random stem
			// character.
			colors[i]=Globals.HEX2Color("1B5E20");
			codes[i]=pumpkinDots[Globals.Range(0, pumpkinDotsLength)];
			
			// h runs from 0 at the pole to 1 at the stem edge. Near the pole the radius shrinks
			// toward 70 percent and the point is lifted by up to stemWidth. A small offset that
			// turns with angular2 twists the stem. The lobe groove term h2 is left out here.
			float h = angular1 / stemMaxHeight;
			totalDistortion=(1 - h1);
			float se = Mathf.Lerp(1f,secondaryLobeScale,1.0f-h);
			totalDistortion*=se;
            additional.y = stemWidth * (1.0f - h);
			float sa = angular2 * 0.5f;
			additional.x += 0.1f*Mathf.Sin(sa)*(1.0f - h);
			additional.z += 0.1f*Mathf.Cos(sa)*(1.0f - h);
            points[i] = ((point * totalDistortion) + additional) * r;
			pointsView[i] = points[i];
        }
    }
}



/// <summary>
/// Replaces each normals[i] with a normal fitted to nearby points, so normals must already hold one
/// entry per point. For each point it collects the other points within distance 2, keeps the 8
/// closest and weights them with a Gaussian of their distance. It then takes the eigenvector of the
/// smallest eigenvalue of their weighted covariance, the direction of least spread. Cost grows with
/// the square of the point count.
/// </summary>
public void CalcNormals()
{
	for (int i = 0; i < points.Count; i++)
	{
		Vector3 point = points[i];
		// Direction from the origin, used only to choose the sign of the result.
		Vector3 original= point.normalized;
		List<(Vector3, float)> closestPoints = new List<(Vector3, float)>();

		for (int j = 0; j < points.Count; j++)
		{
			if (j != i)
			{
				float dst = Vector3.Distance(point, points[j]);
				if (dst < 2)
				{
					closestPoints.Add((points[j], dst));
				}
			}
		}

		// Sort by distance and take the closest points
		closestPoints.Sort((a, b) => a.Item2.CompareTo(b.Item2));
		// The point itself is excluded, so a point with no neighbours yields a zero covariance.
		// The solver then returns the first axis, flipped to agree with original.
		closestPoints = closestPoints.GetRange(0, Mathf.Min(8, closestPoints.Count));

		// Compute the weighted centroid
		Vector3 weightedCentroid = Vector3.zero;
		float totalWeight = 0;

		for (int j = 0; j < closestPoints.Count; j++)
		{
			float w = WeightGaussian(closestPoints[j].Item2);
			// Neighbour positions enter as p·|p| rather than p, both here and in the covariance
			// below.
			weightedCentroid += closestPoints[j].Item1*closestPoints[j].Item1.magnitude * w;
			totalWeight += w;
		}

		// Guards against a zero total weight, for example when every neighbour's weight
		// underflows.
		weightedCentroid /= Mathf.Max(totalWeight, 1e-8f);

		// Build weighted covariance matrix
		float c00 = 0, c01 = 0, c02 = 0;
		float c11 = 0, c12 = 0, c22 = 0;

		for (int j = 0; j < closestPoints.Count; j++)
		{
			float w = WeightGaussian(closestPoints[j].Item2);
			Vector3 diff = closestPoints[j].Item1* closestPoints[j].Item1.magnitude - weightedCentroid;
			c00 += w*diff.x * diff.x;
			c01 += w*diff.x * diff.y;
			c02 += w*diff.x * diff.z;
			c11 += w*diff.y * diff.y;
			c12 += w*diff.y * diff.z;
			c22 += w*diff.z * diff.z;
		}
		// Compute normal (smallest eigenvector)
		Vector3 sn = SmallestEigenVectorSymmetric(c00, c01, c02, c11, c12, c22,24,1e-12f);
		
		// Flips the normal so it points away from the origin, like the point's own direction.
		if (Vector3.Dot(sn, original) < 0) sn = -sn; // Ensure correct orientation
		normals[i] = sn.normalized;
	}
	
}

/// <summary>
/// Gaussian falloff exp(-d²/(2σ²)). With the default σ 0.1, d 0.1 gives 0.61, d 0.3 gives 0.011 and
/// d 0.5 about 4e-6, so neighbours beyond a few tenths barely count.
/// </summary>
private static float WeightGaussian(float d, float sigma = 0.1f)
{
	float t = d / Mathf.Max(sigma, 1e-6f);
	return Mathf.Exp(-0.5f * t * t);
}

/// <summary>
/// Jacobi diagonalisation of a 3×3 symmetric matrix given by its six upper entries. Each pass picks
/// the off-diagonal entry of largest magnitude, rotates rows and columns p, q to zero it, and
/// applies the same rotation to V. It stops after maxIters passes or once every off-diagonal is
/// below eps. It returns the normalized column of V matching the smallest diagonal entry, or
/// Vector3.up if that column is near zero length.
/// </summary>
private static Vector3 SmallestEigenVectorSymmetric(
	float c00, float c01, float c02,
	float c11, float c12, float c22,
	int maxIters = 24, float eps = 1e-12f)
{
	// Symmetric matrix
	float[,] A = new float[,] {
		{ c00, c01, c02 },
		{ c01, c11, c12 },
		{ c02, c12, c22 }
	};

	// Eigenvector accumulation matrix V (row-major), start as identity
	float[,] V = new float[,] {
		{ 1f, 0f, 0f },
		{ 0f, 1f, 0f },
		{ 0f, 0f, 1f }
	};

	for (int iter = 0; iter < maxIters; iter++)
	{
		// --- find largest off-diagonal magnitude & its indices (p,q) ---
		int p = 0, q = 1;
		float max = Mathf.Abs(A[0, 1]);
		if (Mathf.Abs(A[0, 2]) > max) { p = 0; q = 2; max = Mathf.Abs(A[0, 2]); }
		if (Mathf.Abs(A[1, 2]) > max) { p = 1; q = 2; max = Mathf.Abs(A[1, 2]); }

		// convergence check: off-diagonals are small -> stop
		if (max < eps) break;

		// --- compute rotation angle to zero A[p,q] ---
		// formula: theta = 0.5 * atan2(2*A_pq, A_qq - A_pp)
		float app = A[p, p];
		float aqq = A[q, q];
		float apq = A[p, q];

		// The angle depends only on the pair (p,q); c and s form the plane rotation applied to A
		// and to V alike.
		float theta = 0.5f * Mathf.Atan2(2f * apq, (aqq - app));
		float c = Mathf.Cos(theta);
		float s = Mathf.Sin(theta);

		// --- apply Jacobi rotation to A: A' = R^T * A * R ---
		// Update A entries (we update symmetric entries)
		// We'll perform the in-place rotation using the standard formulas.

		// First, temporarily store rows p and q and k != p,q
		for (int k = 0; k < 3; k++)
		{
			// In a 3×3 matrix only one index k differs from p and q, so only its two cross entries
			// need rotating.
			if (k == p || k == q) continue;
			float aik = A[k, p];
			float aiq = A[k, q];
			// new values for off-diagonal entries with k
			A[k, p] = c * aik - s * aiq;
			A[p, k] = A[k, p];
			A[k, q] = s * aik + c * aiq;
			A[q, k] = A[k, q];
		}

		// New diagonal entries
		float new_app = c * c * app - 2 * s * c * apq + s * s * aqq;
		float new_aqq = s * s * app + 2 * s * c * apq + c * c * aqq;
		A[p, p] = new_app;
		A[q, q] = new_aqq;

		// zero out the rotated off-diagonals (they should be ~0)
		A[p, q] = 0f;
		A[q, p] = 0f;

		// --- accumulate eigenvectors: V = V * R (columns p,q updated) ---
		for (int i = 0; i < 3; i++)
		{
			float vip = V[i, p];
			float viq = V[i, q];
			V[i, p] = c * vip - s * viq;
			V[i, q] = s * vip + c * viq;
		}
	}

	// --- find smallest diagonal entry (eigenvalue) and its column in V (eigenvector) ---
	float a00 = A[0, 0], a11 = A[1, 1], a22 = A[2, 2];
	// Ties keep the lower index.
	int smallestIdx = 0;
	float smallestVal = a00;
	if (a11 < smallestVal) { smallestVal = a11; smallestIdx = 1; }
	if (a22 < smallestVal) { smallestVal = a22; smallestIdx = 2; }

	Vector3 evec = new Vector3((float)V[0, smallestIdx],
							  (float)V[1, smallestIdx],
							  (float)V[2, smallestIdx]);

	float n = evec.magnitude;
	if (n < 1e-8f)
	{
		// fallback to a stable up vector
		return Vector3.up;
	}
	return evec / n;
}


	
	/// <summary>
	/// Appends a tiered cone, one ring per row going down from y = 0, with ring radius moving from
	/// r1 to r2 over height rows. levels lists the rows where each tier starts; it must be
	/// ascending with its last entry at least height, because each row that reaches levels[lvl]
	/// advances to the next entry. fadeFactors needs at least 5 entries. Inside a tier the ring is
	/// pulled in by cc, which shrinks down the tier, giving each tier a flared skirt.
	/// </summary>
	public void GenerateTree(int height, float r1, float r2, string codeStr, string codeEdge, Color color, int [] levels, float levelsFactor, int branchCount, float brachFactor, bool isWide, float [] fadeFactors, int funny=0, float countFactor=1.3f, bool makeLamps=false)
	{
		float xx, yy, zz, ra, qq, cc, kf, zzz, aa, bb;
		float rStep = (r2-r1)/height;
		float angleStep = 2 * Mathf.PI;
		int ccc;
		int lvl=0;
		float qqq=0;
		int thisLvlBrCnt;
		int thisLvlBrIndex=0;
		bool ln;
		// Lamp colors, one picked at random whenever makeLamps places a lamp.
		Color [] lpc = {Globals.HEX2Color("c600ff"),Globals.HEX2Color("00cfe7"),Globals.HEX2Color("ff8800")};
		Color theColor=Color.white;
		for (int i = 0; i < height; i++)
		{
			ra = r1+rStep*i;
			// On entering a new tier, if its first ring would be narrower than 1, qqq raises it so
			// ra - cc is exactly 1 there. For example, ra 3 and levelsFactor 5 give qqq 3, cc 2
			// and ring radius 1.
			if(i>=levels[lvl])
			{
				lvl++;
				if(ra-levelsFactor<1f)
				{
					qqq=1-(ra-levelsFactor);
				}
				else qqq=0f;
			}
			cc=1f;
			if(lvl>0)
			{
				// thisLvlBrIndex is the row within the current tier. cc falls linearly from
				// levelsFactor - qqq at the tier's first row to (levelsFactor - qqq)/tierRows at
				// its last row, so the ring widens toward the tier's bottom.
				thisLvlBrIndex = (i-levels[lvl-1])%levels[lvl];
				cc=(levelsFactor-qqq)*(1f-(float)thisLvlBrIndex/(levels[lvl]-levels[lvl-1]));
			}else thisLvlBrIndex=i;
			
			// Point count follows the circumference, with at least one point. Ring radius 2 with
			// countFactor 1.3 gives floor(2π·2·1.3) = 16.
			thisLvlBrCnt = Mathf.FloorToInt(angleStep*(ra-cc)*countFactor);
			if(thisLvlBrCnt==0) thisLvlBrCnt=1;
			
			for (int j = 0; j < thisLvlBrCnt; j++)
			{
				
				
				// Brightness factor: fadeFactors[0] and [1] for the first two rows of the top
				// tier, [2] and [3] for those of later tiers, and [4] for the last row of any
				// tier. Other rows use 1.
				kf=1f;
				if(lvl>0 && thisLvlBrIndex==0 ) kf = fadeFactors[0];
				if(lvl>0 && thisLvlBrIndex==1 ) kf = fadeFactors[1];
				if(lvl==0)
				{
					if(thisLvlBrIndex==0 ) kf = fadeFactors[0];
					if(thisLvlBrIndex==1 ) kf = fadeFactors[1];
					if(thisLvlBrIndex==levels[lvl]-1 ) kf = fadeFactors[4];
				}else
				{
					if(thisLvlBrIndex==0 ) kf = fadeFactors[2];
					if(thisLvlBrIndex==1 ) kf = fadeFactors[3];
					if(thisLvlBrIndex==levels[lvl]-levels[lvl-1]-1 ) kf = fadeFactors[4];
				}
				
				
				// zzz is the number of points per branch. qq = |sin(jπ/zzz)|^½ is 0 at branch
				// borders and 1 mid-branch. Scaling x, y and z by it pushes mid-branch points
				// outward and down, more so where cc is small.
				zzz=((float)thisLvlBrCnt/branchCount);
				qq = Mathf.Sin(j*Mathf.PI/zzz);
				qq*=qq;
				qq = Mathf.Sqrt(Mathf.Sqrt(qq));
				
				yy = -i;
				xx = (ra-cc) * Mathf.Sin(j * angleStep/thisLvlBrCnt);
				zz = (ra-cc) * Mathf.Cos(j * angleStep/thisLvlBrCnt);
				
				xx *= 1+(levelsFactor-cc) * 0.01f*qq*brachFactor;
				yy *= 1+(levelsFactor-cc) * 0.01f*qq*brachFactor;
				zz *= 1+(levelsFactor-cc) * 0.01f*qq*brachFactor;
				
				// A lamp goes on rows with kf of at least 1, at every 15th point, offset by the
				// row index so lamps stagger from row to row.
				ln=false;
				if(makeLamps)
				{
					if (kf>=1f && j%15==thisLvlBrIndex)
					{
						ln=true;
					}
				}
				
				// Rows brightened past 1.9 use random codeEdge characters. Otherwise codeStr is
				// spread across each branch by position, and the 0.999 keeps the index below
				// codeStr.Length.
				if(codeEdge!="" && kf>1.9f)
				{
					ccc = codeEdge[Globals.Range(0,codeEdge.Length)];
				}else ccc = codeStr[Mathf.FloorToInt((j%zzz)/zzz*codeStr.Length*0.999f)];
				// Lamps show character code 105, 'i'.
				if(ln) ccc=105;
				
				points.Add(new Vector3(xx, yy, zz));
				pointsView.Add(new Vector3(xx, yy, zz));
				codes.Add(ccc);
				if(ln)
				{
					theColor=lpc[Globals.Range(0,lpc.Length)];
					colors.Add(theColor);
				}else colors.Add(color*kf);
				flags.Add(isWide ? FLAG_WIDE : 0);
				switch(funny)
				{
					case 0:
					{
						anims.Add(null);
						break;
					}
					case 1:
					{
						flags[flags.Count-1]|=FLAG_ANIM;
						if(i%2==0)
						{
							aa = 1f;
							bb = 0.6f;
						}
						else
						{
							aa = 0.6f;
							bb = 1f;
						}
						anims.Add(new CharAnim(ccc.ToString()+","+Globals.Color2HEX(color*aa*kf)+","+ccc.ToString()+","+Globals.Color2HEX(color*bb*kf)));
						break;
					}
					case 2:
					{
						// This mode dims harder than GenerateSphere (1 to 0.2 and 0.5 to 1), and
						// lamps are always self-lit. The non-short-circuit | makes the random draw
						// happen for lamps too.
						if((Globals.Range(0f,1f)<0.1f)|ln)
						{
							flags[flags.Count-1]|=FLAG_ELUMINATED;
							anims.Add(null);
						}
						else
						{
							flags[flags.Count-1]|=FLAG_ANIM;
							if(i%2==0)
							{
								aa = 1f;
								bb = 0.2f;
							}
							else
							{
								aa = 0.5f;
								bb = 1f;
							}
							anims.Add(new CharAnim(ccc.ToString()+","+Globals.Color2HEX(color*aa*kf)+","+ccc.ToString()+","+Globals.Color2HEX(color*bb*kf)));
						}
						break;
					}
				}
				// The lamp animation spells L, i, g, h, t, '.' in the lamp color, with each
				// frame's color prefixed '+' so it is self-lit. It replaces whatever the funny
				// switch added.
				if(ln)
				{
					flags[flags.Count-1]|=FLAG_ANIM;
					anims[anims.Count-1]=new CharAnim(
					(int)'L'+",+"+Globals.Color2HEX(theColor)+","+
					(int)'i'+",+"+Globals.Color2HEX(theColor)+","+
					(int)'g'+",+"+Globals.Color2HEX(theColor)+","+
					(int)'h'+",+"+Globals.Color2HEX(theColor)+","+
					(int)'t'+",+"+Globals.Color2HEX(theColor)+","+
					(int)'.'+",+"+Globals.Color2HEX(theColor)+""
					);
				}
			}
		}
	}
	
	/// <summary>
	/// Lathes a character sprite around the x axis. Each of the cols columns becomes a ring at x
	/// from -length/2 in steps of length/cols, so the last ring sits one step short of +length/2.
	/// Each row becomes a point around that ring. Ring radius is Globals.CubicSplineY evaluated at
	/// x from r1, r2, angle1 and angle2, minus the first frame's height map times hScale. A
	/// multi-frame sprite makes every point animated, with one code,color pair per frame.
	/// </summary>
	public void GenerateBySprite(CS cs, float length, float r1, float r2, float angle1, float angle2, float hScale, bool horizontal, bool isWide=false, string illumiStr="")
	{
		float xx, yy, zz;
		int ccc, janim;
		string st, ss;
		int fr = cs.frames;
		int rw = cs.rows;
		int clns = cs.cols;
		float dx = length / clns;
		float angleStep = 2*Mathf.PI/rw;
		if(fr>1)
		{
			// The sprite's first frame time becomes this object's frame duration for all its
			// animations.
			aninOneFrameDur = cs.t[0];
		}
		for(int j=0;j<clns;j++)
		{
			xx = -length*0.5f+j*dx;
			for (int i = 0; i < rw; i++)
			{
				float yyy, ra;
				yyy = Globals.CubicSplineY(-length*0.5f,r1,length*0.5f,r2,angle1,angle2,xx);
				ra = yyy-cs.heights[0,i,j]*hScale;
				
				
				yy = ra*Mathf.Sin(i*angleStep);
				zz = ra*Mathf.Cos(i*angleStep);
				
				points.Add(new Vector3(xx, yy, zz));
				pointsView.Add(new Vector3(xx, yy, zz));
				codes.Add(cs.codes[0,i,j]);
				colors.Add(cs.colors[0,i,j]);
				flags.Add(isWide ? FLAG_WIDE : 0);
				// Characters found in illumiStr are self-lit; in the animation string their code
				// and color get a '+' prefix per frame.
				if(illumiStr.IndexOf((char)cs.codes[0,i,j])>=0)
				{
					flags[flags.Count-1]|=FLAG_ELUMINATED;
				}
				if(fr==1)
				{
					anims.Add(null);
				}else
				{
					flags[flags.Count-1]|=FLAG_ANIM;
					st="";
					for(janim=0;janim<fr;janim++)
					{
						ss = illumiStr.IndexOf((char)cs.codes[janim,i,j])>=0 ? "+":"";
						st+=ss+cs.codes[janim,i,j].ToString()+","+ss+Globals.Color2HEX(cs.colors[janim,i,j]);
						if(janim<fr-1) st+=",";
						
					}
					anims.Add(new CharAnim(st));
				}
				
			}
		}
	}
	
	/// <summary>
	/// Turns a height grid into stacked rings. Grid row i becomes a ring at y = rows/2 - i, and its
	/// nonzero cells are spread around it at radius 0.3·height. The angular step divides by the
	/// count of positive cells in the row, and rows with none are skipped. When idxs is given, it
	/// maps (column, row) of each placed cell to its point index.
	/// </summary>
	public void GenerateByHeights(
									float [,] heights, 
									Color [,] clrs, 
									char [,] cds, 
									Dictionary<Vector2Int,int> idxs=null,
									bool isWide=false)
	{
		int j, n;
		float xx, yy, zz, angle;
		int rowsCount = heights.GetLength(0);
		int colsCount = heights.GetLength(1);
		float length = rowsCount*1f;
		float rr = 0.3f;
		float dy = length/rowsCount;
		for(int i=0;i<rowsCount;i++)
		{
			n=0;
			for(j=0;j<colsCount;j++)
			{
				if(heights[i,j]>0) n++;
			}
			if(n==0) continue;
			angle = 2*Mathf.PI/n;
			yy = length*0.5f-i*dy;
			n=0;
			float hhh;
			for(j=0;j<colsCount;j++)
			{
				if(heights[i,j]!=0)
				{
					hhh=heights[i,j]*rr;
					xx = hhh*Mathf.Sin(n*angle);
					zz = hhh*Mathf.Cos(n*angle);
					
					
					points.Add(new Vector3(xx, yy, zz));
					pointsView.Add(new Vector3(xx, yy, zz));
					codes.Add(cds[i,j]);
					colors.Add(clrs[i,j]);
					flags.Add(isWide ? FLAG_WIDE : 0);
					anims.Add(null);
					if(idxs!=null) idxs[new Vector2Int(j,i)] = points.Count-1;
					n++;
				}
			}
		}
	}
	
	/// <summary>
	/// Places 2D points on the plane of a pentagon. The centre is the mean of the five vertices,
	/// the x axis runs along the first edge, and the y axis is the second edge made orthogonal to
	/// it. Each point lands at centre + scaleFactor·(px·x + py·y), then the whole position is
	/// multiplied by heightFactor about the origin; 1.1 moves it 10 percent outward. Returns an
	/// empty array unless exactly five vertices are given and the first three are not collinear.
	/// </summary>
	public Vector3[] MapSquarePointsToDodecahedronFace(Vector2[] points, Vector3[] faceVertices, float scaleFactor = 0.6f, float heightFactor = 1)
	{
		// Cross product helper
		Vector3 Cross(Vector3 v, Vector3 w)
		{
			return new Vector3(
				v.y * w.z - v.z * w.y,
				v.z * w.x - v.x * w.z,
				v.x * w.y - v.y * w.x
			);
		}

		// Dot product helper
		float Dot(Vector3 v, Vector3 w)
		{
			return v.x * w.x + v.y * w.y + v.z * w.z;
		}
		
		// Magnitude helper
		float Magnitude(float x,float y,float z)
		{
			return Mathf.Sqrt(x * x + y * y + z * z);
		}

		// Check if we have 5 vertices for pentagon
		if (faceVertices.Length != 5)
		{
			return new Vector3[0];
		}

		// Calculate face center
		Vector3 center = new Vector3(0, 0, 0);
		foreach (var v in faceVertices)
		{
			center.x += v.x;
			center.y += v.y;
			center.z += v.z;
		}
		center.x /= 5;
		center.y /= 5;
		center.z /= 5;

		// Calculate plane basis vectors
		// We'll use the first three vertices to determine the plane orientation
		Vector3 p1 = faceVertices[0];
		Vector3 p2 = faceVertices[1];
		Vector3 p3 = faceVertices[2];

		// Calculate normal vector of the plane (cross product)
		Vector3 edge1 = p2 - p1;
		Vector3 edge2 = p3 - p1;

		// Cross product to find normal
		Vector3 normal = Cross(edge1, edge2);

		// Reject a degenerate face
		if (Magnitude(normal.x, normal.y, normal.z) < 0.0001f)
		{
			return new Vector3[0];
		}

		// Use the first edge as x-axis and compute an orthogonal y-axis
		Vector3 xDir = edge1 * (1 / Magnitude(edge1.x, edge1.y, edge1.z));

		// Orthogonalize the second edge against the x-axis for the y-axis
		Vector3 normalComponentInEdgePlane = xDir * Dot(edge2, xDir);
		Vector3 yDir = edge2 - normalComponentInEdgePlane;
		yDir *= (1 / Magnitude(yDir.x, yDir.y, yDir.z));

		// Map each point:
		// Position = center + scalePoint.x * xDirection + scalePoint.y * yDirection

		Vector3[] result = new Vector3[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			// Get original 2D point coordinates
			float scalePointX = points[i].x;
			float scalePointY = points[i].y;
			
			// Scale the points
			scalePointX *= scaleFactor;
			scalePointY *= scaleFactor;
			
			// Map to 3D using the basis vectors
			Vector3 mappedPoint = center + scalePointX * xDir + scalePointY * yDir;
			
			// Scale the height by the height factor
	
			result[i] =  mappedPoint*heightFactor;
		}

		return result;
	}

	/// <summary>
	/// Moves each vertex toward the centroid by factor: 0.2 moves it a fifth of the way, and 1
	/// collapses all onto the centroid. Returns a new array and leaves the input unchanged.
	/// </summary>
	public Vector3[] PullTowardsCenter(Vector3[] vertices, float factor)
	{
		if (vertices == null || vertices.Length == 0)
			return new Vector3[0];

		// Calculate the centroid of the vertices
		Vector3 center = Vector3.zero;
		foreach (var vertex in vertices)
		{
			center += vertex;
		}
		center /= vertices.Length;

		// Pull each vertex towards the center based on the factor
		Vector3[] result = new Vector3[vertices.Length];
		for (int i = 0; i < vertices.Length; i++)
		{
			result[i] = Vector3.Lerp(vertices[i], center, factor);
		}

		return result;
	}
	
	/// <summary>
	/// Appends a wireframe dodecahedron of circumradius size: self-lit dots at the vertices and
	/// lines along the edges. Options add per-face rings of characters (putChars), inset inner
	/// pentagons (innerStr), lines from face centres to the origin, and 'ZERO ' rings on faces 1
	/// and 10. The vertex table is at unit scale, and every added point is multiplied by size.
	/// glyphs and specs, when given, receive the point indices of the face characters.
	/// </summary>
	public void GenerateDodecahedron(float size, bool drawLineToCenter=true, string innerStr="", List<List<(char,Color)>> putChars=null, Vector3 [] vCenters=null, List<List<int>> glyphs=null, List<int> specs=null, char specChr='-', float zeroR=-1)
	{
		// Twenty unit-length vertices: the eight cube corners at ±1/√3, plus twelve points that
		// each have one zero coordinate.
		Vector3[] dodecahedronDD = {
			// Original 8 corners
			new Vector3(0.57735f, 0.57735f, 0.57735f),
			new Vector3(0.57735f, 0.57735f, -0.57735f),
			new Vector3(0.57735f, -0.57735f, 0.57735f),
			new Vector3(0.57735f, -0.57735f, -0.57735f),
			new Vector3(-0.57735f, 0.57735f, 0.57735f),
			new Vector3(-0.57735f, 0.57735f, -0.57735f),
			new Vector3(-0.57735f, -0.57735f, 0.57735f),
			new Vector3(-0.57735f, -0.57735f, -0.57735f),

			// Remaining 12 vertices (rotated coordinates)
			new Vector3(0.000000f, 0.934172f, 0.356822f),
			new Vector3(0.000000f, 0.934172f, -0.356822f),
			new Vector3(0.000000f, -0.934172f, 0.356822f),
			new Vector3(0.000000f, -0.934172f, -0.356822f),
			new Vector3(0.356822f, 0.000000f, 0.934172f),
			new Vector3(0.356822f, 0.000000f, -0.934172f),
			new Vector3(-0.356822f, 0.000000f, 0.934172f),
			new Vector3(-0.356822f, 0.000000f, -0.934172f),
			new Vector3(0.934172f, 0.356822f, 0.000000f),
			new Vector3(0.934172f, -0.356822f, 0.000000f),
			new Vector3(-0.934172f, 0.356822f, 0.000000f),
			new Vector3(-0.934172f, -0.356822f, 0.000000f),
		};
		
		
		
		
		// Find edges by calculating distance between vertices
		List<(int, int)> edges = new List<(int, int)>();
		// Edges are vertex pairs whose distance matches the unit edge length 0.7136 within 1e-4.
		for (int i = 0; i < dodecahedronDD.Length; i++)
		{
			for (int j = i + 1; j < dodecahedronDD.Length; j++)
			{
				Vector3 diff = dodecahedronDD[j] - dodecahedronDD[i];
				float distanceZ = Mathf.Sqrt(diff.x*diff.x+diff.y*diff.y+diff.z*diff.z);
				
				// Use a small epsilon for floating-point comparison
				if (Mathf.Abs(distanceZ - 0.7136f) < 0.0001f)
				{
					edges.Add((i, j));
				}
			}
		}
		
		// Each row lists the five vertex indices of one face; the face-based passes below read
		// these rows.
		int [,] faces = {
			{0, 16, 1, 9, 8},
			{12, 0, 16, 17, 2},
			{8, 0, 12, 14, 4},
			{1, 16, 17, 3, 13},
			{9, 1, 13, 15, 5},
			{10, 11, 3, 17, 2},
			{2, 12, 14, 6, 10},
			{3, 11, 7, 15, 13},
			{6, 14, 4, 18, 19},
			{4, 8, 9, 5, 18},
			{5, 15, 7, 19, 18},
			{6, 19, 7, 11, 10}
		};
		
		// Generate points
		string pattern = "....................................";
		// Vertex dots take their character from pattern, indexed by vertex number.
		for (int i = 0; i < dodecahedronDD.Length; i++)
		{
			var point = new Vector3(dodecahedronDD[i].x *size,  dodecahedronDD[i].y *size,  dodecahedronDD[i].z *size);
			f_add(point, pattern[i], Globals.HEX2Color("7395ff"), FLAG_ELUMINATED);
		}
		for (int i = 0; i < edges.Count; i++)
		{
			// Edge lines get 1.7 characters per unit length at the final scale and skip one slot
			// at each end, so they do not overlap the vertex dots.
			f_drwline(dodecahedronDD[edges[i].Item1], dodecahedronDD[edges[i].Item2], Globals.HEX2Color("5b4fff"), 1, "+", 1.7f, false, 1);
		}
		
		if(putChars!=null)
		{
			Vector3 [] vv;
			
			Vector3[] square = new Vector3[5];
			// putChars[src] supplies the characters for face src, placed on a circle at 0.24 of
			// unit scale and lifted 10 percent outward. The loop stops at the shorter of
			// edges.Count and putChars.Count.
			for (int src = 0; src < edges.Count; src++)
			{
				if(src>=putChars.Count) break;
				List<(char,Color)> nnn = putChars[src];
				int cnt = nnn.Count;
				// Each face opens a new glyph list, even when its character list is empty.
				if(glyphs!=null) glyphs.Add(new ());
				Vector2 [] grid = new Vector2[cnt];
				for (int i = 0; i < grid.Length; i++)
				{
					grid[i] = new Vector2(Mathf.Sin(i*2*Mathf.PI / grid.Length),Mathf.Cos(i*2*Mathf.PI / grid.Length));
				}
				
				for (int i = 0; i < 5; i++)
				{
					square[i] = new Vector3(dodecahedronDD[faces[src,i]].x,  dodecahedronDD[faces[src,i]].y,  dodecahedronDD[faces[src,i]].z);
				}
				
				vv = MapSquarePointsToDodecahedronFace(grid,  square, 0.24f, 1.1f);  
				for (int i = 0; i < vv.Length; i++)
				{
					var point = new Vector3(vv[i].x *size,  vv[i].y *size,  vv[i].z *size);
					f_add(point, nnn[i].Item1, nnn[i].Item2, 0);
					if(glyphs!=null)
					{
						glyphs[glyphs.Count-1].Add(codes.Count-1);
					}
					// Characters equal to specChr get FLAG_CAPTION, so AddCaption must have
					// supplied enough slots for them.
					if(specs!=null && nnn[i].Item1==specChr) 
					{
						specs.Add(codes.Count-1);
						flags[codes.Count-1]|=FLAG_CAPTION;
					}
				}
			}
			
		}
		
		
		if(innerStr!="")
		{
			// Specify your face
			int nFaces = 12;  // Assuming dodecahedron has 12 faces
			Vector3[] square = new Vector3[5];
			

			// Add the dodecahedron
			for (int src = 0; src < nFaces; src++)
			{
				for (int i = 0; i < 5; i++)
				{
					square[i] = new Vector3(dodecahedronDD[faces[src,i]].x,  dodecahedronDD[faces[src,i]].y,  dodecahedronDD[faces[src,i]].z);
				}
				
				// The vertices pulled 20 percent toward the face centre form the inner pentagon.
				square = PullTowardsCenter(square, 0.2f);
				
				for (int i = 0; i < square.Length; i++)
				{
					var point = new Vector3(square[i].x *size,  square[i].y *size,  square[i].z *size); 
					f_add(point, (int)'.', Globals.HEX2Color("440088"), 0);
				}
				for (int i = 0; i < 5; i++)
				{
					f_drwline(square[i], square[i<4?i+1:0], Globals.HEX2Color("111111"), 1, innerStr, 1.2f, false, 1);
				}
				
				
				
			}
		}
		
		// Face centres are averaged at unit scale, not multiplied by size, before being stored in
		// vCenters, which needs at least 12 entries.
		if(drawLineToCenter || vCenters!=null)
		{
			int nFaces = 12;  // Assuming dodecahedron has 12 faces
			for (int src = 0; src < nFaces; src++)
			{
				Vector3 center = new ();
				for (int i = 0; i < 5; i++)
				{
					center += new Vector3(dodecahedronDD[faces[src,i]].x,  dodecahedronDD[faces[src,i]].y,  dodecahedronDD[faces[src,i]].z);
				}
				center/=5;
				if(vCenters!=null) vCenters[src]=center;
				if(drawLineToCenter) f_drwline(center, Vector3.zero, Globals.HEX2Color("220044"), 1, "i", 1f, false, 1);
			}
		}
		
		// 50 points on a circle of radius zeroR repeat 'ZERO ' ten times on each of faces 1 and
		// 10, lifted 30 percent outward.
		if(zeroR>0)
		{
			string zz="ZERO ";
			Vector3[] square = new Vector3[5];
			Vector2[] grid = new Vector2[50];
			for (int i = 0; i < grid.Length; i++)
			{
				grid[i] = new Vector2(Mathf.Sin(i*2*Mathf.PI / grid.Length),Mathf.Cos(i*2*Mathf.PI / grid.Length));
			}
			
			
			for (int i = 0; i < 5; i++)
			{
				square[i] = new Vector3(dodecahedronDD[faces[1,i]].x,  dodecahedronDD[faces[1,i]].y,  dodecahedronDD[faces[1,i]].z);
			}
			
			Vector3[]    vv = MapSquarePointsToDodecahedronFace(grid,  square, zeroR, 1.3f);  
			for (int i = 0; i < vv.Length; i++)
			{
				var point = new Vector3(vv[i].x *size,  vv[i].y *size,  vv[i].z *size);
				f_add(point, zz[i%zz.Length], Globals.HEX2Color("ff6600"), 0);
			}
			
			for (int i = 0; i < 5; i++)
			{
				square[i] = new Vector3(dodecahedronDD[faces[10,i]].x,  dodecahedronDD[faces[10,i]].y,  dodecahedronDD[faces[10,i]].z);
			}
			
			vv = MapSquarePointsToDodecahedronFace(grid,  square, zeroR, 1.3f);  
			for (int i = 0; i < vv.Length; i++)
			{
				var point = new Vector3(vv[i].x *size,  vv[i].y *size,  vv[i].z *size);
				f_add(point, zz[i%zz.Length],  Globals.HEX2Color("ff6600"), 0);
			}
		}
		
		// Helper method to draw a line with optional animation
		void f_drwline(Vector3 p1, Vector3 p2, Color c, int z1 = 1, string pat = "*", float d = 1.0f, bool doAnim = false, float aC = 1)
		{
			// Walks from p2 (t = 0) to p1 over pointsPerEdge = round(size·dist·d) slots, skipping
			// z1 slots at each end. The pattern is stretched over the slots: with 5 slots and a
			// one-character pattern, ccc is 0.249 and slots 1 to 3 all use index 0.
			float dist = Mathf.Sqrt((p2.x - p1.x)*(p2.x - p1.x) + (p2.y - p1.y)*(p2.y - p1.y) + (p2.z - p1.z)*(p2.z - p1.z));
			int pointsPerEdge = Mathf.RoundToInt(size*dist * d);
			float ccc = ((float)(pat.Length) / (float)(pointsPerEdge-1)) - 0.001f;
			
			for (int j = z1; j < pointsPerEdge-z1; j++)
			{
				float t = (float)j / (pointsPerEdge - 1);
				var x = p1 * t + p2 * (1 - t);
				var augmentedPoint = new Vector3(x.x *size,  x.y *size,  x.z *size);
				
				// If animation is needed, pass the animation string
				char chr = pat[Mathf.FloorToInt(ccc*j)];
				if(!doAnim)
				{
					f_add(augmentedPoint, pat[Mathf.FloorToInt(ccc*j)], c, 0);
				}
				else
				{
					// Animated lines give every point a frame list with one frame per drawn slot.
					// Only the frame at the point's own slot is self-lit and colored c·aC, so
					// while the points' frame counters stay in step, a highlight runs along the
					// line.
					string stp = "";
					
					for(int jj=0;jj<pointsPerEdge-z1*2;jj++)
					{
						string ss="";
						if(jj+z1==j) ss="+";
						stp += ((int)chr).ToString()+","+ss+Globals.Color2HEX(jj+z1==j ? c*aC:c);
						if(jj < pointsPerEdge-z1*2-1) stp+=",";
					}
					f_add(augmentedPoint,chr, c, Sprite3D.FLAG_ANIM, new CharAnim(stp));
				}
			}
		}
		
		// Appends one entry each to points, pointsView, codes, colors, flags and anims; normals
		// and horizonts are not extended.
		void f_add(Vector3 vec, int code, Color col, uint fl, CharAnim cAni=null)
		{
			points.Add(vec);
			pointsView.Add(vec);
			codes.Add(code);
			colors.Add(col);
			flags.Add(fl);
			anims.Add(cAni);
		}
	}

	
	/// <summary>
	/// Appends the points scaled by 60 as code 42 ('*'), in a fixed color times eight times
	/// Globals.rho(0,0,x,z) of the unscaled point. Flags are 0, so DrawOnZBuffer never reads anims
	/// for them.
	/// </summary>
	public void GenerateByPoints(Vector3 [] pts)
	{
		float xx, yy, zz;
		for (int i = 0; i < pts.Length; i++)
		{
			xx = pts[i].x*60;
			yy = pts[i].y*60;
			zz = pts[i].z*60;
			points.Add(new Vector3(xx,yy,zz));
			pointsView.Add(new Vector3(xx,yy,zz));
			codes.Add(42);
			colors.Add(Globals.HEX2Color("ff5500")*Globals.rho(0,0,pts[i].x,pts[i].z)*8);
			flags.Add(0);
		}
	}
	
	/// <summary>
	/// Appends two point sets, each shifted in y by dy and then scaled by scale. The first set uses
	/// random chars1 characters in c1, the second uses c2. Both colors are multiplied by
	/// shadeColorF·Globals.rho(0,0,x,z) of the unscaled point.
	/// </summary>
	public void GenerateByPoints(Vector3 [] pts1, Vector3 [] pts2, string chars1, string chars2, Color c1, Color c2, float shadeColorF, float scale, float dy=0f)
	{
		float xx, yy, zz;
		string budaSmiles="haiiiir!";
		float agl;
		for (int i = 0; i < pts1.Length; i++)
		{
			xx = pts1[i].x*scale;
			yy = (pts1[i].y+dy)*scale;
			zz = pts1[i].z*scale;
			points.Add(new Vector3(xx,yy,zz));
			pointsView.Add(new Vector3(xx,yy,zz));
			codes.Add((int)(chars1[Globals.Range(0,chars1.Length)]));
			colors.Add(c1*Globals.rho(0,0,pts1[i].x,pts1[i].z)*shadeColorF);
			flags.Add(0);
		}
		
		for (int i = 0; i < pts2.Length; i++)
		{
			xx = pts2[i].x*scale;
			yy = (pts2[i].y+dy)*scale;
			zz = pts2[i].z*scale;
			// Vector2.Angle returns 0 to 180 degrees. So second-set points more than 35° from the
			// (0,-1) direction in the x-z plane take budaSmiles characters, and the rest take
			// chars2.
			agl = Vector2.Angle(new Vector2(0,-1),new Vector2(pts2[i].x,pts2[i].z));
			points.Add(new Vector3(xx,yy,zz));
			pointsView.Add(new Vector3(xx,yy,zz));
			if(agl>35 && agl<305) codes.Add((int)budaSmiles[Globals.Range(0,budaSmiles.Length)]);
			else codes.Add((int)(chars2[Globals.Range(0,chars2.Length)]));
			colors.Add(c2*Globals.rho(0,0,pts2[i].x,pts2[i].z)*shadeColorF);
			flags.Add(0);
		}
	}
	
	
	/// <summary>
	/// Appends a self-lit dish of 6 rings of 12 points. Ring j sits at height scale·0.9·j/6 + dy
	/// with radius scale·√((j+1)/6). Around each ring the characters of str run in reverse, one per
	/// point, so cnt2 cannot exceed its 12 characters. Each ring is closed with dashed lines, and
	/// four struts run from ring 1 to a tip at (0, 1.7·scale, 0).
	/// </summary>
	public void GenerateAntena(float scale, float dy=0f)
	{
		int cnt = 6;
		int cnt2 = 12;
		
		float xx, yy, zz;
		float hhh;
		float hf = 0.9f;
		string str = "ParabolicEye";
		Vector3 [,] prevPts = new Vector3[cnt,cnt2];
		Vector3 prevPt;
		Vector3 prev2Pt;
		for(int j=0;j<cnt;j++)
		{
			
			hhh = (float)(j+1)/(float)cnt;
			hhh=Mathf.Sqrt(hhh);
			// The first two rings are cut to 60 percent: j 0 gives √(1/6)·0.6 ≈ 0.245 of scale,
			// while j 5 gives the full scale.
			if(j<2) hhh*=0.6f;
			
			for(int i=0;i<cnt2;i++)
			{
				xx = scale*hhh * Mathf.Sin(i*Mathf.PI*2/cnt2);
				yy = scale*hf*((float)j/(float)cnt)+dy;
				zz = scale*hhh * Mathf.Cos(i*Mathf.PI*2/cnt2);
				prevPts[j,i]=new Vector3(xx, yy, zz);
				
				points.Add(new Vector3(xx, yy, zz));
				pointsView.Add(new Vector3(xx, yy, zz));
				codes.Add(str[cnt2-i-1]);
				colors.Add(Globals.HEX2Color("1cc3ff"));
				flags.Add(FLAG_ELUMINATED);
				
				if(i>0)
				{
					prevPt = prevPts[j,i];
					prev2Pt = prevPts[j,i-1];
					f_drwline(prevPt, prev2Pt, Globals.HEX2Color("1cc3ff"), 1, "-!", 1.7f, false);
					
				}
				if(i==cnt2-1)
				{
					prevPt = prevPts[j,i];
					prev2Pt = prevPts[j,0];
					f_drwline(prev2Pt, prevPt, Globals.HEX2Color("1cc3ff"), 1, "-!", 1.7f, false);
				}
			}
		}
			
		f_drwline(prevPts[1,0], new Vector3(0,scale*1.7f,0), Globals.HEX2Color("1cc3ff"), 1, "-+x#", 1.2f);
		f_drwline(prevPts[1,2], new Vector3(0,scale*1.7f,0), Globals.HEX2Color("1cc3ff"), 1, "-+x#", 1.2f);
		f_drwline(prevPts[1,5], new Vector3(0,scale*1.7f,0), Globals.HEX2Color("1cc3ff"), 1, "-+x#", 1.2f);
		f_drwline(prevPts[1,8], new Vector3(0,scale*1.7f,0), Globals.HEX2Color("1cc3ff"), 1, "-+x#", 1.2f);
		
		// Helper method to draw a line with optional animation
		void f_drwline(Vector3 p1, Vector3 p2, Color c, int z1 = 1, string pat = "*", float d = 1.0f, bool doAnim = false, float aC = 1)
		{
			float dist = Mathf.Sqrt((p2.x - p1.x)*(p2.x - p1.x) + (p2.y - p1.y)*(p2.y - p1.y) + (p2.z - p1.z)*(p2.z - p1.z));
			// Unlike the dodecahedron helper, this one works in final units: slots = round(dist·d)
			// with no size factor.
			int pointsPerEdge = Mathf.RoundToInt(dist * d);
			float ccc = ((float)(pat.Length) / (float)(pointsPerEdge-1)) - 0.001f;
			
			for (int k = z1; k < pointsPerEdge-z1; k++)
			{
				float t = (float)k / (pointsPerEdge - 1);
				var p = p1 * t + p2 * (1 - t);
				var augmentedPoint = new Vector3(p.x, p.y, p.z);
				
				char chr = pat[Mathf.FloorToInt(ccc*k)];
				if(!doAnim)
				{
					f_add(augmentedPoint, pat[Mathf.FloorToInt(ccc*k)], c, 0);
				}
				else
				{
					string stp = "";
					
					for(int jj=0;jj<pointsPerEdge-z1*2;jj++)
					{
						string ss="";
						if(jj+z1==k) ss="+";
						stp += ((int)chr).ToString()+","+ss+Globals.Color2HEX(jj+z1==k ? c*aC:c);
						if(jj < pointsPerEdge-z1*2-1) stp+=",";
					}
					f_add(augmentedPoint,chr, c, Sprite3D.FLAG_ANIM, new CharAnim(stp));
				}
			}
		}
		
		void f_add(Vector3 vec, int code, Color col, uint fl, CharAnim cAni=null)
		{
			points.Add(vec);
			pointsView.Add(vec);
			codes.Add(code);
			colors.Add(col);
			flags.Add(fl);
			anims.Add(cAni);
		}
	}
	
	
	
	/// <summary>
	/// Edits points within R (by Globals.rho) of any of the six axis points at ±sphereRadius. It
	/// scales their position by scale, recolors them c, and optionally swaps in random strCodes
	/// characters. With makeLight it also makes them self-lit and stops their animation. Without
	/// makeLight, an animated point's code and color are overwritten again by its next frame.
	/// </summary>
	public void Tweak1(float sphereRadius, float R, float scale, Color c, string strCodes="", bool makeLight=false)
	{
		List<Vector3> l = new List<Vector3>();
		l.Add(new Vector3(sphereRadius,0,0));
		l.Add(new Vector3(-sphereRadius,0,0));
		l.Add(new Vector3(0,sphereRadius,0));
		l.Add(new Vector3(0,-sphereRadius,0));
		l.Add(new Vector3(0,0,sphereRadius));
		l.Add(new Vector3(0,0,-sphereRadius));
		
		List<Vector3> ssPts = l;
		bool zzz=false;
		Vector3 vv;
		for(int i=0;i<points.Count;i++)
		{
			zzz=false;
			for(int j=0;j<ssPts.Count;j++)
			{
				if(Globals.rho(points[i].x,points[i].y,points[i].z,ssPts[j].x,ssPts[j].y,ssPts[j].z)<R)
				{
					zzz=true;
					break;
				}
			}
			
			if(zzz) 
			{
				vv=new Vector3(points[i].x*scale,points[i].y*scale,points[i].z*scale);
				points[i]=vv;
				pointsView[i]=vv;
				colors[i]=c;
				if(strCodes!="") codes[i] = (int)strCodes[Globals.Range(0,strCodes.Length)];
				if(makeLight) 
				{
					flags[i]|=Sprite3D.FLAG_ELUMINATED;
					flags[i]&=~Sprite3D.FLAG_ANIM;
				}
				
			}
			
			
		}
	}
	
	/// <summary>
	/// Builds a Fibonacci-sphere target for each point, on the same spiral as GenerateSphere, then
	/// matches greedily. Each point in index order takes the nearest target still free, which is
	/// then removed, so every target is used once. Cost is quadratic in the point count, and at
	/// least two points are needed because of the division by Count - 1. transitionDone is left
	/// alone, so nothing changes until StartTransition.
	/// </summary>
	public void AddTransitionSphere(float rx, float ry, float rz)
	{
		float pi = Mathf.PI;
		float golden_angle = pi * (Mathf.Sqrt(5) - 1);
		
		List<Vector3> trnsPoints = new List<Vector3>(); 
		float ay, r, theta, dist;
		float distMin;
		int distMinIndex = 0;
		for (int i = 0; i < points.Count; i++)
		{
			ay = 1 - (((float)i) / (points.Count - 1)) * 2;
			r = Mathf.Sqrt(1 - ay * ay);
			theta = golden_angle * i;
			trnsPoints.Add(new Vector3(rx * Mathf.Cos(theta) * r, ry * ay, rz * Mathf.Sin(theta) * r));
		}
		
		for(int ii=0;ii<points.Count;ii++)
		{
			distMin = 1000000;
			distMinIndex = 0;
			for(int kk=0;kk<trnsPoints.Count;kk++)
			{
				dist = Mathf.Sqrt( (points[ii].x-trnsPoints[kk].x)*(points[ii].x-trnsPoints[kk].x)+
								(points[ii].y-trnsPoints[kk].y)*(points[ii].y-trnsPoints[kk].y)+
								(points[ii].z-trnsPoints[kk].z)*(points[ii].z-trnsPoints[kk].z));
				if(dist < distMin)
				{
					distMin = dist;
					distMinIndex = kk;
				}
			}
			
			pointsTransition.Add((trnsPoints[distMinIndex]));
			trnsPoints.RemoveAt(distMinIndex);
		}
		
		
		
	}
	
	/// <summary>
	/// Lays out transition targets on a c × r grid, w wide and h tall, centred at (dx, dy), with z
	/// = dz minus heights[0,row,col]·hScale. Nothing happens if the grid has fewer cells than
	/// points, or if heights does not have r rows and c columns per frame. Points fill column by
	/// column: with r 10, point 23 goes to column 2, row 3.
	/// </summary>
	public void AddTransitionFlat(int c, int r, float w, float h, float dx = 0, float dy = 0, float dz = 0, float [,,] heights = null, float hScale=0)
	{
		if(c*r<points.Count) return;
		
		if(heights!=null)
		{
			if(
			heights.GetLength(0)==0 ||
			heights.GetLength(1)!=r ||
			heights.GetLength(2)!=c) return;
		}
		
		bool endFlag=false;
		float ccw = w/c;
		float chh = h/r;
		
		float hh=0;
		for(int j=0;j<c;j++)
		{
			for(int i=0;i<r;i++)
			{
				// Fills column by column and stops once every point has its target.
				if(j*r+i >= points.Count)
				{
					endFlag=true;
					break;
				}
				if(heights!=null)
				{
					hh = heights[0,i,j]*hScale;
				}
				pointsTransition.Add(new Vector3(dx-w*0.5f+ccw*j, dy+h*0.5f-chh*i,dz-hh));
				
			}
			if(endFlag) break;
		}
		
		// With transitionFlag still false, this makes DrawOnZBuffer hold every point at its flat
		// target until StartTransition morphs it into shape.
		transitionDone=false;
	}

	/// <summary>
	/// t is measured against Globals.frameStartTime. Over dur the points move from pointsTransition
	/// (progress 0) to their normal positions (progress 1), eased by Globals.easingQuad, so
	/// pointsTransition must be filled first.
	/// </summary>
	public void StartTransition(float t, float dur)
	{
		transitionFlag=true;
		transitionTime=t;
		transitionDur=dur;
		transitionDone=false;
	}
	
	/// <summary>
	/// The start is taken from Globals.frameStartTime, while DrawOnZBuffer measures elapsed time
	/// from the t it is given, so both must run on the same clock.
	/// </summary>
	public void StartDispel()
	{
		dispelTime = Globals.frameStartTime;
		dispelFlag=true;
	}
	
	/// <summary>
	/// Appends points from resource Sprites3D/fileName, one per line as
	/// 'x,y,z;code,color[,code,color...]', with coordinates scaled by rx, ry, rz. A '+' before the
	/// first code sets FLAG_WIDE, and one before the first color sets FLAG_ELUMINATED;
	/// '0,1,0;+88,+ffffff' gives a wide, self-lit point. An even field count above two builds an
	/// animation from the whole second part, whose first pair also sets the static code and color.
	/// Lines lacking ';' or three coordinates are skipped.
	/// </summary>
	public void LoadFromRes(string fileName, float rx=1f, float ry=1f, float rz=1f)
	{
		string [] spl;
		string [] strs = Globals.LoadStringFromRes("Sprites3D/"+fileName).Split("\n");
		for(int i=0;i<strs.Length;i++)
		{
			var ss = strs[i].Trim().Split(";");
			if(ss.Length>=2)
			{
				spl = ss[0].Trim().Split(",");
				var ss2 = ss[1].Trim().Split(",");
				if(spl.Length==3 && ss2.Length>=2)
				{
					
					points.Add(new Vector3(rx*Globals.StrToFloat(spl[0].Trim()),ry*Globals.StrToFloat(spl[1].Trim()),rz*Globals.StrToFloat(spl[2].Trim())));
					pointsView.Add(new Vector3(rx*Globals.StrToFloat(spl[0].Trim()),ry*Globals.StrToFloat(spl[1].Trim()),rz*Globals.StrToFloat(spl[2].Trim())));
					// A caption registered with AddCaption for file line number i, which counts
					// skipped lines too, adds FLAG_CAPTION below; captions therefore have to be
					// added before loading.
					flags.Add(0);
					
					if(ss2[0][0]=='+')
					{
						codes.Add(Globals.StrToInt(ss2[0].Substring(1).Trim()));
						flags[flags.Count-1]|=FLAG_WIDE;
					}else codes.Add(Globals.StrToInt(ss2[0].Trim()));
					
					if(ss2[1][0]=='+')
					{
						colors.Add(Globals.HEX2Color(ss2[1].Substring(1).Trim()));
						flags[flags.Count-1]|=FLAG_ELUMINATED;
					}else colors.Add(Globals.HEX2Color(ss2[1].Trim()));
					
					if(ss2.Length>2 && ss2.Length%2==0)
					{
						anims.Add(new CharAnim(ss[1].Trim()));
						flags[flags.Count-1]|=FLAG_ANIM;
					}else anims.Add(null);
					
					//captions
					if(captions.ContainsKey(i)) flags[flags.Count-1]|=FLAG_CAPTION;
				}
			}
		}
	}
	
	/// <summary>
	/// Writes the format LoadFromRes reads, one line per point. Animated points write their frames
	/// in place of codes[i] and colors[i], with '+' taken from each frame's own flags. A one-frame
	/// animation therefore reloads as a static point. The text goes next to the executable via
	/// Globals.SaveStrToFileNearEXE, not to the resource path LoadFromRes reads.
	/// </summary>
	public void SaveToFile(string fileName)
	{
		
		string ss="";
		for(int i=0;i<points.Count;i++)
		{
			ss = ss + 
			Globals.FloatToStr(points[i].x)+","+
			Globals.FloatToStr(points[i].y)+","+
			Globals.FloatToStr(points[i].z)+";";
			if((flags[i]&FLAG_ANIM) > 0)
			{
				for(int j=0;j<anims[i].frames.Count;j++)
				{
					ss += ((anims[i].frames[j].flags&FLAG_WIDE) > 0 ? "+":"")+ 
							anims[i].frames[j].code.ToString()+","+
							((anims[i].frames[j].flags&FLAG_ELUMINATED) > 0 ? "+":"")+ 
							Globals.Color2HEX(anims[i].frames[j].color)+
							(j<anims[i].frames.Count-1 ? ",":"\n");
				}
			}else{ss = ss 	+(((flags[i]&FLAG_WIDE) > 0 ? "+":"")+codes[i].ToString())+","+
							(((flags[i]&FLAG_ELUMINATED) > 0 ? "+":"")+ Globals.Color2HEX(colors[i]))
						+'\n';
				}
		}
		
		Globals.SaveStrToFileNearEXE(ss, fileName);
	}
	
	/// <summary>
	/// Draws every point for one frame at offset (dx, dy, dz), applying the optional quaternion
	/// first and then the Euler angles ax, ay, az in degrees. Per point it culls by z against zCut
	/// and halfy, records caption slots, steps the animation, shades, blends transition and dispel
	/// motion, and writes pointsView. It then renders the character or, if oneChars is given,
	/// appends it there. Screen x is stretched by 1.8 relative to y and z.
	/// </summary>
	public void DrawOnZBuffer(float dx, float dy, float dz, float ax=0f, float ay=0f, float az=0f, float t=0f, List<OneChar> oneChars=null, int halfy=0, Quaternion? rotation=null, TxtWaveShader waveShader=null)
	{
		Vector3 vvv, ppp;
		Vector3 lll = new Vector3(0f,0f,1f);
		float cy = 0;
		int chr;
		float len = 1;
		float pcx = periodicT.cx;
		float pcy = -periodicT.cy;
		float pcz = periodicT.cz;
		float osc=.0f;
		Color ccc;
		float aaa, dd;
		float tr=0;
		// tr is progress from Globals.frameStartTime. Once it reaches 1 the transition ends, and
		// from this frame on the points draw in place.
		if(transitionFlag)
		{
			tr = (Globals.frameStartTime - transitionTime)/transitionDur;
			if(tr>=1) 
			{
				transitionFlag=false;
				transitionDone=true;
			}
			else tr=Globals.easingQuad(tr);
		}
		
		captionsCountAtFrame=0;
		
		// Point-light direction relative to this draw's offset.
		pointLightVector = new Vector3(pointLightPos.x-dx,pointLightPos.y-dy,pointLightPos.z-dz);
		
		for (int i = 0; i < codes.Count; i++)
		{
			if(rotation!=null)
			{
				// In lightMode 10 the normal is rotated the same way as the point, but only when a
				// quaternion is given.
				vvv = Quaternion.Euler(ax,ay,az)*rotation.Value*points[i];
				if(lightMode == 10)
				{
					lll = Quaternion.Euler(ax,ay,az)*rotation.Value*normals[i];
				}
			}else{
				vvv = Quaternion.Euler(ax,ay,az)*points[i];
			}
			
			
			if(cursorEnabled)
			{
				if(i==cursorPointID)
				{
					// The cursor uses the same 1.8 x stretch as pointsView but no scaleVector. It
					// is placed before culling, so it follows hidden points too.
					cursorGOS.SetPos(dx+1.8f*vvv.x,dy+vvv.y-0.5f,0);
				}
			}
			
			// halfy > 0 keeps only points with z ≤ zCut, and halfy < 0 only those beyond zCut. In
			// every case, points beyond zCut are then dropped unless zShadeFlag is set.
			if(halfy>0 && vvv.z>zCut) continue;
			if(halfy<0 && vvv.z<=zCut) continue;
			if(vvv.z>zCut) 
			{
				if(!zShadeFlag) continue;
			}
			
			if((flags[i] & FLAG_CAPTION) > 0)
			{
				// The caption anchor sits 10 percent further out than the point, in view scale but
				// without transition or dispel offsets; captionsPos needs a free slot here.
				ppp = vvv*1.1f;
				ppp = new Vector3(dx+1.8f*ppp.x*scaleVector.x,dy+ppp.y*scaleVector.y,dz+ppp.z);
				captionsPos[captionsCountAtFrame] = new Vector2(ppp.x,ppp.y);
				captionsIdAtFrame[captionsCountAtFrame]=i;
				captionsCountAtFrame++;
			}
				
			// Frames advance once t passes nextFrameTime. The frame's code, color and wide and
			// self-lit bits are copied into the point's own lists, so later steps, the editor and
			// SaveToFile see the current frame.
			if((flags[i]&FLAG_ANIM)>0 && t>=anims[i].nextFrameTime)
			{
				anims[i].nextFrameTime = t + aninOneFrameDur;
				anims[i].frameID++;
				if(anims[i].frameID>=anims[i].frames.Count) anims[i].frameID=0;
				codes[i] = anims[i].frames[anims[i].frameID].code;
				colors[i] = anims[i].frames[anims[i].frameID].color;
				
				if((anims[i].frames[anims[i].frameID].flags & FLAG_ELUMINATED) == 0) flags[i]&=~FLAG_ELUMINATED;
				else flags[i]|=FLAG_ELUMINATED;
				
				if((anims[i].frames[anims[i].frameID].flags & FLAG_WIDE) == 0) flags[i]&=~FLAG_WIDE;
				else flags[i]|=FLAG_WIDE;
			}
			chr = codes[i];
			
			if(usePeriodic)
			{
				// periodicT works around its centre (cx, -cy, cz): shift there, transform, shift
				// back.
				vvv = new Vector3(vvv.x-pcx,vvv.y-pcy,vvv.z-pcz);
				ppp = periodicT.Transform(vvv, t);
				vvv = new Vector3(ppp.x+pcx,ppp.y+pcy,ppp.z+pcz);
				if(lightMode == 10)
				{
					lll = new Vector3(vvv.x-pcx,vvv.y-pcy,vvv.z-pcz);
					ppp = periodicT.Transform(lll, t);
					lll = new Vector3(ppp.x+pcx,ppp.y+pcy,ppp.z+pcz);
				}
			}
			
			if(lightFlag && ((flags[i]&FLAG_ELUMINATED)==0))
			{
				switch(lightMode)
				{
					case 0:
					{
						// Angle in degrees, with len = (1 - min(angle/90,
						// minColorK))·6·√(1/(2·angle)) capped at 1. Angle 30 gives 0.667·0.775 ≈
						// 0.52; angle 0 makes the root infinite, which is capped to 1.
						osc = Vector3.Angle(vvv,lightVector);
						len = osc/90;
						if(len>minColorK) len=minColorK;
						len=1-len;
						len*= 6*Mathf.Sqrt(1/(2*osc));
						if(len>1f) len=1;
						break;
					}
					case 1:
					{
						// Same curve using only x and z; lightVector converts implicitly to a
						// Vector2 of its x and y.
						osc = Vector2.Angle(new Vector2(vvv.x, vvv.z),lightVector);
						len = osc/90;
						if(len>minColorK) len=minColorK;
						len=1-len;
						len*= 6*Mathf.Sqrt(1/(2*osc));
						if(len>1f) len=1;
						break;
					}
					case 10:
					{
						// Lambert term raised to the 8th power, scaled by 1.5 and floored at
						// minColorK. A dot of 0.9 gives 0.43·1.5 ≈ 0.65, which the default floor
						// raises to 0.8.
						aaa = Mathf.Max(0,Vector3.Dot(lll.normalized,lightVector.normalized));
						aaa*=aaa;
						aaa*=aaa;
						aaa*=aaa;
						len = aaa*1.5f;
						if(len<minColorK) len=minColorK;
						break;
					}
				}
				
			}
			else len=1;
			
			
			if(zShadeFlag && vvv.z>zCut)
			{
				// Points beyond zCut are scaled by 1/(distance·zShadeFactor). At 10 units with
				// factor 0.2 that is 0.5, while at 2 units it is 2.5, a brightening.
				cy=1/((vvv.z-zCut)*zShadeFactor);
				if(cy>=0) len*=cy;
			}
			
			if(waveShader==null) 
			{
				ccc = colors[i]*len;
			}else{
				// colorsShaded must have been filled whenever a waveShader is passed.
				ccc = colorsShaded[i]*len;
			}
			
			
			if((flags[i]&FLAG_ELUMINATED)>0 && lightMode==10)
			{
				// In lightMode 10, self-lit points fade by the squared dot product of their
				// direction with Vector3.back (0,0,-1).
				aaa = Mathf.Clamp(Vector3.Dot(vvv.normalized, Vector3.back),0,1);
				aaa*=aaa;
				ccc*=aaa;
			}
			
			if(lightMode==10 && !horizonts[i].empty)
			{
				// IsLit receives the light turned back into model space by the inverse quaternion,
				// so rotation must be non-null here. Points whose light is blocked keep a quarter
				// of their color.
				if(
					!IsLit(horizonts[i], Quaternion.Inverse(rotation.Value)*lightVector, 0.3f*Mathf.Deg2Rad)
					) 
				{
					ccc*=0.25f;
				}
			}
			
			
			if(havePointLight && vvv.z<zCut)
			{
				
				if(lightMode==0)
				{
					osc = Vector2.Angle(vvv,pointLightVector);
					// The point light adds pointColor·osc, where osc = (1 -
					// angle/90)·16·√(1/angle). It is damped by the gap between screen y and
					// pointLightVector.z and clamped to [0,1].
					osc = (1-osc/90)*16*Mathf.Sqrt(1/(1*osc));
					osc*= 1/(1+ 5*Mathf.Abs(dy+vvv.y*scaleVector.y - pointLightVector.z));
					if(osc>1) osc=1;
					if(osc<0) osc=0;
					ccc = new Color(ccc.r+pointColor.r*osc,ccc.g+pointColor.g*osc,ccc.b+pointColor.b*osc);
				}else if(lightMode==1)
				{
					osc = Vector2.Angle(new Vector2(vvv.x, vvv.z), pointLightVector);
					osc = (1-osc/90)*16*Mathf.Sqrt(1/(1*osc));
					osc*= 1/(1+ 5*Mathf.Abs(dy+vvv.y*scaleVector.y - pointLightVector.z));
					if(osc>1) osc=1;
					if(osc<0) osc=0;
					ccc = new Color(ccc.r+pointColor.r*osc,ccc.g+pointColor.g*osc,ccc.b+pointColor.b*osc);
				}else if(lightMode==10)
				{
					aaa = Mathf.Max(0,Vector3.Dot(lll,pointLightVector.normalized));
					
					if(lightMode==10 && !horizonts[i].empty)
					{
						if(
							!IsLit(horizonts[i], Quaternion.Inverse(rotation.Value)*pointLightVector, 0.3f*Mathf.Deg2Rad)
							) 
						{
							osc=0;
						}
					}
					
					
					aaa*=aaa;
					aaa*=aaa;
					aaa*=aaa;
					ccc = new Color(ccc.r+1*pointColor.r*aaa,ccc.g+1*pointColor.g*aaa,ccc.b+1*pointColor.b*aaa);
				}
			}
			
			if(corruptFlag)
			{
				// Integer division marks corruptCount evenly spaced indices when corruptCount is
				// at most the point count. With 100 points and corruptCount 4, those are indices
				// 24, 49, 74 and 99.
				if((i*corruptCount/codes.Count) < ((i+1)*corruptCount/codes.Count)) ccc = corruptColor;
			}
				
			// Screen position is the offset plus the scaled rotated point, with x stretched by
			// 1.8.
			pointsView[i] = new Vector3(dx+1.8f*vvv.x*scaleVector.x,dy+vvv.y*scaleVector.y,dz+vvv.z*scaleVector.z);
			
			if(transitionFlag) 
			{
				if(i<pointsTransition.Count) 
				{
					// Blends from the scaled transition target at tr 0 to the screen position at
					// tr 1.
					vvv = new Vector3(pointsView[i].x*tr+(pointsTransition[i].x*scaleVector.x+dx)*(1-tr),
										pointsView[i].y*tr+(pointsTransition[i].y*scaleVector.y+dy)*(1-tr),
										pointsView[i].z*tr+(pointsTransition[i].z*scaleVector.z+dz)*(1-tr));
					pointsView[i]=vvv;
				}
			}else{
				if(!transitionDone)
				{
					// Before StartTransition runs, points sit on their targets, so
					// pointsTransition must then cover every point.
					pointsView[i] = new Vector3(pointsTransition[i].x*scaleVector.x+dx,pointsTransition[i].y*scaleVector.y+dy,pointsTransition[i].z*scaleVector.z+dz);
				}
			}
			
			if(dispelFlag)
			{
				// Each point starts late by (13 - y)·(0.4 - 0.05·elapsed), with y the rotated
				// model height; at y 3, dd = 1.5·elapsed - 4, so it starts near elapsed 2.67.
				// After starting it flashes ten times brighter for 0.05. It then blends by
				// 0.2·dd², which reaches 1 at dd ≈ 2.24, toward a swaying target near screen y 31.
				dd = t-dispelTime;
				dd-= (13-vvv.y)*(0.4f-dd*0.05f);
				if(dd>0)
				{
					if(dd<0.05f) ccc*=10;
					aaa = dd*dd*0.2f;
					vvv = new Vector3(pointsView[i].x*(1-aaa)+((40-dd*40)*Mathf.Sin(dd*(20-aaa*20)+pointsView[i].z*5)*scaleVector.x+dx) * (aaa),
									pointsView[i].y*(1-aaa)+((31+Mathf.Sin(dd*10)*5)*scaleVector.y+dy) * (aaa),
									pointsView[i].z*(1-aaa)+((pointsView[i].z)*scaleVector.z+dz) * (aaa));
					pointsView[i]=vvv;
				}
			}
			
			if(oneChars==null)
			{
				
				if (waveShader!=null)
				{
					
					var xy = waveShader.GerstnerLitePoint(new (pointsView[i].x, pointsView[i].y), t);
					// Characters whose wave-displaced x comes back below -0.99 are not drawn.
					if(xy.x>=-0.99f) RenderChr(chr, xy.x,xy.y , pointsView[i].z , ccc, (flags[i] & FLAG_WIDE) != 0, true, false);
				}else RenderChr(chr, pointsView[i].x,pointsView[i].y , pointsView[i].z , ccc, (flags[i] & FLAG_WIDE) != 0, true, false);
			}else{
				// Collects the character for the caller instead of rendering it.
				oneChars.Add(new OneChar(chr, pointsView[i].x, pointsView[i].y, pointsView[i].z , ccc, t));
			
			}
		}
	}
	
	/// <summary>
	/// When rotFlag is set, advances rotVector by dRotVector·dt; DrawOnZBuffer reads these as Euler
	/// degrees, so the default spins 13 degrees per unit of dt about x. It then draws at the sprite
	/// position plus either the given offset, which is stored, or the stored one when useLastD is
	/// true. aax, aay and aaz add to the spin angles.
	/// </summary>
	public void Update(float t, float dt, float aax=0f, float aay=0f, float aaz=0f, float dx = 0, float dy = 0, float dz = 0, List<OneChar> oneChars=null, int halfy=0, bool useLastD=false, Quaternion? rotation=null, TxtWaveShader waveShader=null)
	{
		if(rotFlag)
		{
			rotVector = new Vector3(rotVector.x + dt*dRotVector.x,
								rotVector.y + dt*dRotVector.y,
								rotVector.z + dt*dRotVector.z);
		}
		if(useLastD)
		{
			DrawOnZBuffer(x + lastDX, y + lastDY, z + lastDZ, rotVector.x + aax, rotVector.y + aay, rotVector.z + aaz, t, oneChars, halfy, rotation, waveShader);
		}else{
			DrawOnZBuffer(x + dx, y + dy, z + dz, rotVector.x + aax, rotVector.y + aay, rotVector.z + aaz, t, oneChars, halfy, rotation, waveShader);
			lastDX=dx;
			lastDY=dy;
			lastDZ=dz;
		}
		
	}
	
	/// <summary>
	/// Paints captions for the slots filled by the last draw, so it must run after DrawOnZBuffer in
	/// the same frame. onlyStr '-' draws all of them. Otherwise only captions whose raw text equals
	/// onlyStr are drawn, and the rest may get a sign marker instead. With getFromRes the text is
	/// passed through S before drawing.
	/// </summary>
	public void DrawCaptions(string onlyStr="-", bool getFromRes=true, Dictionary<string, bool> signs=null)
	{
		for(int i=0;i<captionsCountAtFrame;i++)
		{
			if(onlyStr=="-" || captions[captionsIdAtFrame[i]]==onlyStr)
			{
				string ss;
				if(getFromRes)
				{
					ss = S(captions[captionsIdAtFrame[i]]);
				}else
				{
					ss = captions[captionsIdAtFrame[i]];
				}
				// Integer half length centres the text: 5 characters start 2 columns left of the
				// anchor.
				float dd = ss.Length/2;
				
				if(curCaptionID==captionsIdAtFrame[i])
				{
					for(int j=0;j<ss.Length;j++)
					{
						Globals.RenderChr((int)ss[j], captionsPos[i].x-dd+j+captionDX[i],captionsPos[i].y+captionDY[i],captionZ, curCaptionColor, true, true, false);
					}
				}else{
					
					for(int j=0;j<ss.Length;j++)
					{
						Globals.RenderChr((int)ss[j], captionsPos[i].x-dd+j+captionDX[i],captionsPos[i].y+captionDY[i],captionZ, captionColor, true, true, false);
					}
				}
			}else
			{
				// signs must hold every caption text that reaches here, since it is read by
				// indexer. A true entry draws '*' alternating between green and COLOR_CREY_1 every
				// half unit of frameStartTime, surrounded by a 3×3 ring of black '#' at captionZ +
				// 0.01.
				if(signs!=null && signs[captions[captionsIdAtFrame[i]]])
				{
					
						Globals.RenderString("###",captionsPos[i].x+captionDX[i]-1,captionsPos[i].y+captionDY[i]+1,captionZ+0.01f, Color.black, false, true, false, false);
						Globals.RenderChr(35,captionsPos[i].x+captionDX[i]-1,captionsPos[i].y+captionDY[i],captionZ+0.01f, Color.black, false, true, false);
						Globals.RenderChr(42,captionsPos[i].x+captionDX[i],captionsPos[i].y+captionDY[i],captionZ, (int)(Globals.frameStartTime*2f)%2==0 ? Color.green:COLOR_CREY_1, false, true, false);
						Globals.RenderChr(35,captionsPos[i].x+captionDX[i]+1,captionsPos[i].y+captionDY[i],captionZ+0.01f, Color.black, false, true, false);
						Globals.RenderString("###",captionsPos[i].x+captionDX[i]-1,captionsPos[i].y+captionDY[i]-1,captionZ+0.01f, Color.black, false, true, false, false);
						
				}
			}
		}
	}
	
	/// <summary>
	/// Writes a typed character and the brush color into the cursor point, ignoring control
	/// characters and a hidden cursor. Any animation is dropped, since its next frame would
	/// otherwise overwrite the edit.
	/// </summary>
	public void onCharacterInput(char ch)
	{
		if(!editor_on) return;
		if(ch<' ' || !cursorGOS.enabled) return;
		codes[cursorPointID]=ch;
		colors[cursorPointID]=indexedColors[colorID];
		if((flags[cursorPointID]&FLAG_ANIM)>0)
		{
			flags[cursorPointID]&=~FLAG_ANIM;
			anims[cursorPointID]=null;
		}
	}
	
	public void MoveCursorUp()
	{
		MoveCursor(0,1);
	}
	
	public void MoveCursorDown()
	{
		MoveCursor(0,-1);
	}
	
	public void MoveCursorRight()
	{
		MoveCursor(1,0);
	}
	
	public void MoveCursorLeft()
	{
		MoveCursor(-1,0);
	}
	
	/// <summary>
	/// Step input: with Left Ctrl held it rotates the view, with Left Shift it rolls about z, and
	/// otherwise it moves the cursor point.
	/// </summary>
	public void MoveCursor(float dx, float dy)
	{
		if(!editor_on) return;
		if(Keyboard.current[Key.LeftCtrl].isPressed)
		{
			RotateXY(dx,dy);
			return;
		}
		if(Keyboard.current[Key.LeftShift].isPressed)
		{
			RotateZ(dx);
			return;
		}
		FindCursorNear(dx,dy);
	}
	
	/// <summary>
	/// Moves the cursor to the point, other than itself, whose last screen position is nearest to
	/// the current one shifted by (dx, dy), keeping z. If no point lies that way, the nearest point
	/// in any direction still wins.
	/// </summary>
	public void FindCursorNear(float dx, float dy)
	{
		if(!editor_on) return;
		int index=0;
		float r;
		float rMin = 1000000;
		for(int i=0;i<codes.Count;i++)
		{
			if(i==cursorPointID) continue;
			r = Globals.rho(pointsView[cursorPointID].x+dx,pointsView[cursorPointID].y+dy,pointsView[cursorPointID].z,
						pointsView[i].x,pointsView[i].y,pointsView[i].z);
			if(r<rMin) 
			{
				rMin=r;
				index=i;
			}
		}
		
		cursorPointID=index;
	}
	
	/// <summary>
	/// Each step turns 3 degrees: horizontal input turns about y, and vertical input turns about x
	/// with the sign reversed.
	/// </summary>
	public void RotateXY(float dx, float dy)
	{
		rotVector = new Vector3(rotVector.x - dy*3, rotVector.y + dx*3, rotVector.z);
		
		Debug.Log("ax: "+rotVector.x.ToString()+", ay: "+rotVector.y.ToString()+", az: "+rotVector.z.ToString());
	}
	
	public void RotateZ(float dz)
	{
		rotVector = new Vector3(rotVector.x, rotVector.y, rotVector.z + dz*3);
		
		Debug.Log("ax: "+rotVector.x.ToString()+", ay: "+rotVector.y.ToString()+", az: "+rotVector.z.ToString());
	}
	


	
	/// <summary>
	/// Bulges outward around the cursor. A plain press affects a 0.1 radius, Shift 2, Ctrl 4 and
	/// Alt 6, checked in that order.
	/// </summary>
	public void MakeHigher()
	{
		if(!editor_on) return;
		if(Keyboard.current[Key.LeftShift].isPressed) {MakeLevelChange(2f, 1.025f); return;}
		if(Keyboard.current[Key.LeftCtrl].isPressed) {MakeLevelChange(4f, 1.025f); return;}
		if(Keyboard.current[Key.LeftAlt].isPressed) {MakeLevelChange(6f, 1.025f); return;}
		MakeLevelChange(0.1f, 1.025f);
	}
	
	public void MakeLower()
	{
		if(!editor_on) return;
		if(Keyboard.current[Key.LeftShift].isPressed) {MakeLevelChange(2f, 0.975f); return;}
		if(Keyboard.current[Key.LeftCtrl].isPressed) {MakeLevelChange(4f, 0.975f); return;}
		if(Keyboard.current[Key.LeftAlt].isPressed) {MakeLevelChange(6f, 0.975f); return;}
		MakeLevelChange(0.1f, 0.975f);
	}
	
	
	
	/// <summary>
	/// Scales the model position of each point within screen distance r of the cursor. The scale is
	/// the full factor at the cursor and fades to 1 at distance r, so factor 1.025 at half radius
	/// gives 1.0125. Distances come from the last draw's pointsView, and this method runs even with
	/// the editor off.
	/// </summary>
	public void MakeLevelChange(float r, float factor)
	{
		float rr;
		float ddd;
		Vector3 vvv;
		for(int i=0;i<codes.Count;i++)
		{
			rr = Globals.rho(pointsView[cursorPointID].x, pointsView[cursorPointID].y, pointsView[cursorPointID].z,
						pointsView[i].x,pointsView[i].y,pointsView[i].z);
			if(rr<=r) 
			{
				vvv = points[i];
				ddd = rr/r;
				points[i]=vvv * (factor*(1-ddd)+ddd);
			}
		}
	}
	

	/// <summary>
	/// Steps the brush color forward, wrapping to 0, and retints the cursor.
	/// </summary>
	public void ColorNext()
	{
		if(!editor_on) return;
		
		colorID++;
		if(colorID>=indexedColors.Count) colorID=0;
		Globals.ChangeTextureColor(redTex, indexedColors[colorID]);
	}
	
	/// <summary>
	/// Steps the brush color back, wrapping from 0 to the last palette entry.
	/// </summary>
	public void ColorPrev()
	{
		if(!editor_on) return;
		
		colorID--;
		if(colorID<0) colorID=indexedColors.Count-1;
		Globals.ChangeTextureColor(redTex, indexedColors[colorID]);
	}
	
	/// <summary>
	/// Paints the brush color onto the cursor point and drops its animation, so the color stays.
	/// </summary>
	public void Colorize()
	{
		if(!editor_on) return;
		colors[cursorPointID] = indexedColors[colorID];
		if((flags[cursorPointID]&FLAG_ANIM)>0)
		{
			flags[cursorPointID]&=~FLAG_ANIM;
			anims[cursorPointID]=null;
		}
	}
	
	/// <summary>
	/// Flips the self-lit bit of the cursor point. An animated point also loses its animation,
	/// because animation frames rewrite that bit.
	/// </summary>
	public void ToggleEluminated()
	{
		if(!editor_on) return;
		if((flags[cursorPointID]&FLAG_ELUMINATED)>0) 
		{
			flags[cursorPointID]&=~FLAG_ELUMINATED;
		}else
		{
			flags[cursorPointID]|=FLAG_ELUMINATED;
		}
		if((flags[cursorPointID]&FLAG_ANIM)>0)
		{
			flags[cursorPointID]&=~FLAG_ANIM;
			anims[cursorPointID]=null;
		}
	}
	
	/// <summary>
	/// Switches shading for the whole sprite, not one point.
	/// </summary>
	public void ToggleShadedEluminated()
	{
		if(!editor_on) return;
		lightFlag = !lightFlag;
	}
	
	public void ToggleRotated()
	{
		if(!editor_on) return;
		rotFlag = !rotFlag;
	}
	
	public void PrintCurrentID()
	{
		if(!editor_on) return;
		Debug.Log("ID: "+cursorPointID.ToString());
	}
	
	/// <summary>
	/// Selects the point nearest (x, y) on screen among points with screen z ≥ 0; when none
	/// qualifies, index 0 is chosen.
	/// </summary>
	public void MouseClick( float x, float y)
	{
		if(!editor_on) return;
		int index=0;
		float r;
		float rMin = 1000000;
		for(int i=0;i<codes.Count;i++)
		{
			if(pointsView[i].z<0) continue;
			r = Globals.rho(x,y,pointsView[i].x,pointsView[i].y);
			if(r<rMin) 
			{
				rMin=r;
				index=i;
			}
		}
		
		cursorPointID=index;
	}
	
	/// <summary>
	/// Shows or hides the cursor sprite; while it is hidden, onCharacterInput ignores typing.
	/// </summary>
	public void ToggleCursor()
	{
		if(!editor_on) return;
		if(cursorGOS.enabled)
		{
			cursorGOS.Hide();
		}else
		{
			cursorGOS.Show();
		}
	}
	
	/// <summary>
	/// Makes sixteen random bumps. Each moves the cursor to a random point and scales points within
	/// a radius drawn from 5 to 11 by a factor drawn from 0.9 to 1.1. cursorPointID is left on the
	/// last random point, and editor_on is not checked.
	/// </summary>
	public void RandomDeform()
	{
		for(int i=0;i<16;i++)
		{
			cursorPointID=Globals.Range(0,codes.Count);
			MakeLevelChange(Globals.Range(5f,11f), Globals.Range(0.9f,1.1f));
		}
	}
}
