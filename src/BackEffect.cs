/// <summary>
/// Builds and animates a background of characters taken from title on a 96-column by 30-row grid.
/// The constructor picks a variant by type and sets its periods, colors and random per-cell phase
/// tables. Variant 1 gets strand segments instead of tables. Update then redraws the whole effect
/// from the time t on each call. Variants 0 and 2 to 6 scale the base color by a falling and a
/// rising sawtooth offset per cell, and variant 1 draws 39 swaying strands with periodic bursts.
/// StartAppear arms a fade-in that only variant 2 reads.
/// </summary>
[System.Serializable]
public class BackEffect {
	public const int TYPE_TERMO_EMULATION = 3;
	
	public int type;
	public float x, y;
	/// <summary>
	/// Periods of the two sawtooth waves, in the units of t; variant 1 instead uses them as the
	/// times its next burst starts and ends.
	/// </summary>
	public float period1, period2;
	public float floatParam1;
	/// <summary>
	/// Variant 1 only: 39 strands of 16 segments each, with x the sway amplitude, y the angular
	/// speed, z the phase and w the segment length, set to 1.
	/// </summary>
	public System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector4>> v4 = new System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector4>>();
	/// <summary>
	/// color is the base for every variant; color2 to color4 are set only by variant 6, for the
	/// reflection, the horizon band and the band's reflection.
	/// </summary>
	public UnityEngine.Color color, color2, color3, color4;
	/// <summary>
	/// Indexed [row, column], 30 by 96 as in Update's loops; each value is a phase offset added to
	/// t/period before the fractional part is taken.
	/// </summary>
	public float[,] factors1;
	public float[,] factors2;
	public string title;
	/// <summary>
	/// An empty title makes drawing throw in every variant, by modulo by zero or index -1. Variant
	/// 1 reads title[0] to title[15], so it needs at least 16 characters.
	/// </summary>
	public int titleLen;
	public bool flag;
	/// <summary>
	/// First row drawn. It stays 0 except in variant 6, which sets 15; variant 4 ignores it and
	/// starts at row 6.
	/// </summary>
	public int horizonY;
	public int[] horizonLevels;
	public TxtWaveShader txtWaveShader;
	public bool appearFlag;
	public float appearTime;

	public BackEffect(int tp, string s) {
		float SQR(float v){
			return v*v;
		}
		type=tp;
		title=s;
		titleLen=title.Length;
		factors1=new float[30, 96];
		factors2=new float[30, 96];
		float a, b;
		switch (type){
			case 0:
				period1=9;
				period2=15;
				color=Globals.HEX2Color("0b0014");
				float aa, cc;
				for (int j=0; j<30; ++j){
					a=(Globals.Range(0f,95f)/96.0f-1);
					aa=SQR(a);
					cc=Globals.Range(0.1f, 1);
					for (int i=0; i<96; ++i){
						factors1[j, i]=UnityEngine.Mathf.Sin(0.01f*(j-12-16*UnityEngine.Mathf.Sin(0.05f*i))*UnityEngine.Mathf.Sin(0.2f*i+3.14159f/2f));
						b=0.5f+0.5f*UnityEngine.Mathf.Sin(i/79.0f*2*3.14159f);
						// factors2 = 1 - frac(5·b·cc), where b cycles between 0 and 1 every 79
						// columns and cc is drawn once per row; b=0.5 and cc=0.5 give 1.25,
						// fraction 0.25, result 0.75.
						factors2[j, i]=1-(b*5*cc)%1;
					}
				}
				break;
			case 2:
				period1=9;
				period2=15;
				color=Globals.HEX2Color("100030");
				float dd;
				for (int i=0; i<96; ++i){
					a=(Globals.Range(0f,29f)/29.0f);
					a=UnityEngine.Mathf.Sqrt(a);
					cc=Globals.Range(0.1f, 1);
					for (int j=0; j<30; ++j){
						dd=0.5f+j/30f;
						b=(j*cc*dd/30+a)%2;
						factors1[j, i]=b;
						factors2[j, i]=UnityEngine.Mathf.Sin(0.2f*j*dd)*0.5f+UnityEngine.Mathf.Sin(0.15f*i*dd+1.570795f*1.2f)*0.5f;
					}
				}
				break;
			// Variants 3 to 6 share this formula. dd = 0.1 + (row+column)/126 runs from 0.1 at
			// cell (0,0) to about 1.08 at row 29, column 95. Both sine terms can be negative, so
			// factors2 can drop below zero.
			case 3:
				period1=20;
				period2=7;
				color=Globals.HEX2Color("10001c");
				for (int i=0; i<96; ++i){
					a=(Globals.Range(0f,29f)/29.0f);
					a=UnityEngine.Mathf.Sqrt(a);
					cc=Globals.Range(0.1f, 1);
					for (int j=0; j<30; ++j){
						dd=0.1f+(j+i)/126f;
						b=(j*cc/30+a)%2;
						factors1[j, i]=b;
						factors2[j, i]=UnityEngine.Mathf.Sin(0.2f*j/dd)*0.5f+UnityEngine.Mathf.Sin(0.15f*i*dd+1.570795f*1.2f)*0.5f*dd;
					}
				}
				break;
			case 1:
				color=Globals.HEX2Color("4800c6");
				period1=5;
				period2=2;
				flag=false;
				x=55;
				y=11;
				floatParam1=0;
				for (int i=0; i<39; ++i){
					v4.Add(new System.Collections.Generic.List<UnityEngine.Vector4>());
					for (int j=0; j<16; j++){
						v4[i].Add(new UnityEngine.Vector4(Globals.Range(0.1f+0.05f*j, 0.5f+0.05f*j), Globals.Range(0.4f, 1f), Globals.Range(0, 6.29f), 1f));
					}
				}
				break;
				
			case 4:
				period1=20;
				period2=7;
				color=Globals.HEX2Color("000a2e");
				for (int i=0; i<96; ++i){
					a=(Globals.Range(0f,29f)/29.0f);
					a=UnityEngine.Mathf.Sqrt(a);
					cc=Globals.Range(0.1f, 1);
					for (int j=0; j<30; ++j){
						dd=0.1f+(j+i)/126f;
						b=(j*cc/30+a)%2;
						factors1[j, i]=b;
						factors2[j, i]=UnityEngine.Mathf.Sin(0.2f*j/dd)*0.5f+UnityEngine.Mathf.Sin(0.15f*i*dd+1.570795f*1.2f)*0.5f*dd;
					}
				}
				break;
			case 5:
				period1=17;
				period2=9;
				color=Globals.HEX2Color("000b14");
				for (int i=0; i<96; ++i){
					a=(Globals.Range(0f,29f)/29.0f);
					a=UnityEngine.Mathf.Sqrt(a);
					cc=Globals.Range(0.1f, 1);
					for (int j=0; j<30; ++j){
						dd=0.1f+(j+i)/126f;
						b=(j*cc/30+a)%2;
						factors1[j, i]=b;
						factors2[j, i]=UnityEngine.Mathf.Sin(0.2f*j/dd)*0.5f+UnityEngine.Mathf.Sin(0.15f*i*dd+1.570795f*1.2f)*0.5f*dd;
					}
				}
				break;
			case 6:
                horizonY=15;
				period1=17;
				period2=29;

				color=Globals.HEX2Color("4FD3C4")*0.2f;
				color2=Globals.HEX2Color("0B3D91")*0.2f;
				color3=Globals.HEX2Color("FF5522");
				color4=Globals.HEX2Color("401020");
				txtWaveShader=new TxtWaveShader(
					new UnityEngine.Vector2(1,1),
					new UnityEngine.Vector2(0.86f, 0.5f),
					horizonY,
					2.9f,
					0.05f,1.4f,1.2f,1.6f);
				horizonLevels=new int[96];
				for (int i=0; i<96; ++i){
					horizonLevels[i]=Globals.Range(0,3)+Globals.Range(0,3);
					a=(Globals.Range(0f,29f)/29.0f);
					a=UnityEngine.Mathf.Sqrt(a);
					cc=Globals.Range(0.1f, 1);
					for (int j=0; j<30; ++j){
						dd=0.1f+(j+i)/126f;
						b=(j*cc/30+a)%2;
						factors1[j, i]=b;
						factors2[j, i]=UnityEngine.Mathf.Sin(0.2f*j/dd)*0.5f+UnityEngine.Mathf.Sin(0.15f*i*dd+1.570795f*1.2f)*0.5f*dd;
					}
				}
				break;
		}

	}

	
	
	public void StartAppear(){
		appearFlag=true;
		appearTime=Globals.frameStartTime;
		
	}


	public void Update(float t, float dt) {
		float a, b, f, g;
		UnityEngine.Color chrCol, chrCol2;
		switch (type){
			case 0:
				for (int j=horizonY; j<30; ++j){
					for (int i=0; i<96; ++i){
						// f falls from 1 toward 0 over each period1 and g rises over each period2.
						// With t=4.5, period1=9 and factors1=0.25, f = 1-(0.5+0.25) = 0.25. C# %
						// keeps the dividend's sign, so a negative sum gives a negative g.
						f=1-(t/period1+factors1[j, i])%1;
						g=(t/period2+factors2[j, i])%1;
						chrCol=color*f*g;
						// Variant 0 gives each cell a fixed character by reading title row by row
						// and wrapping; with 10 characters, row 1, column 3 takes index 99 % 10 =
						// 9.
						if (Globals.backColorID==0)	Globals.RenderChr(title[(j*96+i)%titleLen], i, j, 51, chrCol, false, true, false);
						else {
							// When Globals.backColorID is not 0, cells whose RGB sum is at most
							// 0.13 are not drawn; variant 6 has no such check.
							if (chrCol.r+chrCol.g+chrCol.b>0.13f) {
								Globals.RenderChr(title[(j*96+i)%titleLen], i, j, 51, chrCol, false, true, false);
							}
						}
					}
				}
				break;
			case 2:
				for (int j=horizonY; j<30; ++j){
					for (int i=0; i<96; ++i){
						f=1-(t/period1+factors1[j, i])%1;
						g=(t/period2+factors2[j, i])%1;
						chrCol=color*f*g;
						// Within one time unit of StartAppear, a cell whose RGB sum is at least
						// 0.3 times the elapsed time is drawn black. The darkest cells therefore
						// show first, and brighter ones follow as the threshold rises.
						if (appearFlag){
							if (t-appearTime>=1) {
								appearFlag=false;
							}
							if(chrCol.r+chrCol.g+chrCol.b>=0.3f*(t-appearTime)) {
								chrCol=UnityEngine.Color.black;
							}
						}
						// The character is picked by brightness f*g; 8 characters and f*g=0.4 give
						// index 3. The clamp sends a negative product to index 0.
						if (Globals.backColorID==0)	Globals.RenderChr(title[UnityEngine.Mathf.Min(UnityEngine.Mathf.Max((int)(f*g*titleLen),0),titleLen-1)], i, j, 51, chrCol, false, true, false);
						else {
							if (chrCol.r+chrCol.g+chrCol.b>0.13f) {
								Globals.RenderChr(title[UnityEngine.Mathf.Min(UnityEngine.Mathf.Max((int)(f*g*titleLen),0),titleLen-1)], i, j, 51, chrCol, false, true, false);
							}
						}
					}
				}
				break;
			case 3:
			case 5:
				for (int j=horizonY; j<30; ++j){
					for (int i=0; i<96; ++i){
						f=1-(t/period1+factors1[j, i])%1;
						g=(t/period2+factors2[j, i])%1;
						chrCol=color*f*g;
						if (Globals.backColorID==0)	Globals.RenderChr(title[UnityEngine.Mathf.Min(UnityEngine.Mathf.Max((int)(f*g*titleLen),0),titleLen-1)], i, j, 51, chrCol, false, true, false);
						else {
							if (chrCol.r+chrCol.g+chrCol.b>0.13f) {
								Globals.RenderChr(title[UnityEngine.Mathf.Min(UnityEngine.Mathf.Max((int)(f*g*titleLen),0),titleLen-1)], i, j, 51, chrCol, false, true, false);
							}
						}
					}
				}
				break;
			case 4:
				// Variant 4 scales g by 0.04*(row-3), which runs from 0.12 at row 6 to 1.04 at row
				// 29.
				for (int j=6; j<30; ++j){
					for (int i=0; i<96; ++i){
						f=1-(t/period1+factors1[j, i])%1;
						g=((t/period2+factors2[j, i])%1)*(0.04f*(j-3));
						chrCol=color*f*g;
						if (Globals.backColorID==0)	Globals.RenderChr(title[UnityEngine.Mathf.Min(UnityEngine.Mathf.Max((int)(f*g*titleLen),0),titleLen-1)], i, j, 51, chrCol, false, true, false);
						else {
							if (chrCol.r+chrCol.g+chrCol.b>0.13f) {
								Globals.RenderChr(title[UnityEngine.Mathf.Min(UnityEngine.Mathf.Max((int)(f*g*titleLen),0),titleLen-1)], i, j, 51, chrCol, false, true, false);
							}
						}
					}
				}
				break;
			case 6:
				for (int j=horizonY; j<30; ++j){
					for (int i=0; i<96; ++i){
						f=1-(t/period1+factors1[j, i])%1;
						g=(t/period2+factors2[j, i])%1;
						chrCol=color*f*g;
						chrCol2=color2*f*g;
						var chr=title[UnityEngine.Mathf.Min(UnityEngine.Mathf.Max((int)(f*g*titleLen),0),titleLen-1)];
						if (j-horizonY<horizonLevels[i]){
							var ff=0.1f;
							// j*333+i*i*555 is a whole number, so the test passes while floor(t/2)
							// sits on one residue mod 11. Each band cell flashes for 2 time units
							// out of every 22.
							if (UnityEngine.Mathf.Floor(j*333+i*i*555+t*0.5f)%11==0) ff=1;
							chrCol=color3*ff;
							chrCol2=color4*ff;
							chr='=';
						}
						Globals.RenderChr(chr, i, j, 51, chrCol, false, true, false);
						// Holds for every row drawn here (j-15 is at most 14). Row j is mirrored
						// to 2*horizonY-j-1, so 15 maps to 14 and 29 to 0, and GerstnerLitePoint
						// then displaces it.
						if (j-horizonY<horizonY){
							UnityEngine.Vector2 ttt=txtWaveShader.GerstnerLitePoint(new UnityEngine.Vector2(i, horizonY+horizonY-j-1), t);
							Globals.RenderChr(chr, ttt.x, ttt.y, 51, chrCol2, false, true, false);
						}
					}
				}
				break;
			case 1:
				float speed=0;
				// The first burst starts when t reaches 5; each burst lasts 2 time units, and the
				// next is due 5 after the start. speed = sin(π(period2-t)²/4) is 0 at both ends,
				// peaks at 1 when √2 remain and is about 0.71 with 1 left.
				if (!flag){
					if (t>=period1){
						flag=true;
						period1=t+5;
						period2=t+2;
					}
				} else {
					if (t>=period2){	
						flag=false;
					} else {
						speed=UnityEngine.Mathf.Sin(UnityEngine.Mathf.PI*(period2-t)*(period2-t)*0.25f);
					}
				}
				floatParam1+=dt*speed*4;
				for (int i=0; i<v4.Count; ++i){
					// Integer division by 13 puts the strands in 3 groups of 13; with x=55 and
					// y=11, strand 14 starts at (58, 5).
					var fx=x+(i%13)*2+i/13;
					var fy=y-(i/13)*6;
					a=UnityEngine.Mathf.PI/2+0.2f*UnityEngine.Mathf.Sin(0.5f*t+0.5f*i)*(1-speed)+UnityEngine.Mathf.PI*speed*(0.17f*(3-i/13));
					var jj=UnityEngine.Mathf.FloorToInt((t*10+i*777)%v4[i].Count);
					for (int j=0; j<v4[i].Count; ++j){
						a+=v4[i][j].x*UnityEngine.Mathf.Sin(v4[i][j].y*(t+floatParam1)+v4[i][j].z)*(1-speed*0.5f)+0.5f*Globals.easingQuad(speed)*(j)/v4.Count;
						b=v4[i][j].w;
						fx+=(1+1.5f*speed)*b*UnityEngine.Mathf.Cos(a);
						fy+=b*UnityEngine.Mathf.Sin(a);
						// Brightness ramps as (j+1)/16 along a strand and steps by group: integer
						// i/13 gives 0.333, 0.667 and 1.0 for groups 0 to 2. The segment jj, which
						// cycles at 10 per time unit, is three times brighter.
						chrCol=color*(((float)j+1)/v4[i].Count)*(0.333f+i/13/3f)*((j==jj)?3:1);
						if (Globals.backColorID==0)	Globals.RenderChr(title[j], fx, fy, 10-0.1f*j, chrCol, false, true, false);
						else {
							if (chrCol.r+chrCol.g+chrCol.b>0.13f) {
								Globals.RenderChr(title[j], fx, fy, 10-0.1f*j, chrCol, false, true, false);
							}
						}
					}
				}
				break;
		}
	}

}
