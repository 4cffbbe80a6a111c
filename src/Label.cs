/// <summary>
/// Lays out a string as words on lines and draws each character through a PeriodicTrans around the
/// label's center. The string is the resource Globals.S(id) unless isNotRes is set. Calc splits the
/// text into per-word lists of text, color, trailing space and position relative to x, y, with
/// optional wrapping and, when isRich, inline color and line-break tags. Draw reads those lists
/// each call. OnLNGChange re-runs Calc for resource labels.
/// </summary>
[System.Serializable]
public class Label {
	public string id;
	public float x, y, z;
	public float crX, crY, crZ;
	public int alignH, alignV; // 0 left, 1 right, 3 center; 5 bottom
	public bool wordWrap;
	public int wrapWidth=1;
	public bool isWide, isNotRes, isRich, isLight, isDark;
	public bool enabled=true;
	public UnityEngine.Color color;
	public System.Collections.Generic.List<string> strs= new System.Collections.Generic.List<string>();
	public System.Collections.Generic.List<UnityEngine.Vector2> poses=new System.Collections.Generic.List<UnityEngine.Vector2>();
	public System.Collections.Generic.List<UnityEngine.Color> colors=new System.Collections.Generic.List<UnityEngine.Color>();
	public System.Collections.Generic.List<float> spaces=new System.Collections.Generic.List<float>();
	public System.Collections.Generic.List<bool> CRs=new System.Collections.Generic.List<bool>();
	public float ax=0.0f, ay=0.0f, az=0.0f;
	public bool rotated=false;
	public PeriodicTrans periodicT;
	public int maxW=0; 
	public int tag=0;

	public float left, top;
	public Label(string sid, float xx, float yy, float zz, UnityEngine.Color c, int alH, int alV,
		bool wrapWords=false, int wrapW=1, bool wide=false, bool noRes=false, bool rich=false,
		bool light=false, bool dark=false
	){
		id=sid; x=crX=xx; y=crY=yy; z=crZ=zz; color=c; alignH=alH; alignV=alV; 
		wordWrap=wrapWords; if (wrapW<=0) wrapW=1; wrapWidth=wrapW; isWide=wide; isNotRes=noRes; isRich=rich;
		isLight=light; isDark=dark;
		periodicT=new PeriodicTrans();
		Calc();
	}
	
	public void Calc() {
		// Words, positions and maxW are rebuilt from scratch on each call.
		maxW=0;
		string s=isNotRes ? id : Globals.S(id), str;
		int curX=0, curY=1;
		string[] ss, sss;
		int i, j;
		int takenCRs=0;
		int wrapW=wordWrap ? wrapWidth : s.Length;
		UnityEngine.Color curColor=color;
		bool makeCR=false;
		System.Collections.Generic.List<int> ws =new System.Collections.Generic.List<int>();
		System.Collections.Generic.List<int> wids =new System.Collections.Generic.List<int>();
		// Advances curX past the word; if it overflows wrapW or a break is pending, records the
		// finished line's width in ws and starts a new line. wids stores each word's line index.
		void add_word(string addS){
			curX=curX+addS.Length;
			if (curX>wrapW || makeCR) {
				ws.Add(curX-addS.Length-1);
				curY++; curX=addS.Length;
			}
		
			if (curX>maxW) maxW=curX; 
			strs.Add(addS);
			colors.Add(curColor);
			wids.Add(curY-1);
			spaces.Add(1);
			curX=curX+1;
			makeCR=false;
		}
		// Turns the first '#' and first ';' into a space plus a marker: seven apart (as in
		// #123456;) gives '₪', three apart gives '€'. The loop stops once the first pair matches
		// neither distance.
		if (isRich) {
			char[] chrs=s.ToCharArray();
			bool res;
			do {				
				res=false;
				i=System.Array.IndexOf(chrs, '#');
				j=System.Array.IndexOf(chrs, ';');
				if (i>=0 && j>=0 && j-i==7) {
					chrs[i]=' ';
					chrs[j]='₪';
					res=true;
				}
				if (i>=0 && j>=0 && j-i==3) {
					chrs[i]=' ';
					chrs[j]='€';
					res=true;
				}
			} while (res);
			s=new string(chrs);
		}
		ss=s.Split(' ');
		strs.Clear(); poses.Clear(); colors.Clear(); spaces.Clear(); CRs.Clear();
		for (int k=0; k<ss.Length; ++k) { 
			str=ss[k];
			if (isRich) { // color selecting
				// A '€' tag removes itself and the two characters before it, and puts this word on
				// a new line.
				i=str.IndexOf('€');
				j=str.IndexOf('₪');
				if (i>=0 && (i<j || j<0)) {
					j=i-2;
					if (i>=0 && j>=0){
						str=str.Remove(j, 3);
						makeCR=true;
					}
				}
				else if (j>=0 && (i<0 || j<i)) {
					// A '₪' tag parses the six characters before it as the color for this and
					// later words. It also drops the previous word's trailing space; takenCRs
					// counts these and is later taken off maxW.
					i=j-6;
					if (i>=0 && j>=0){
						curColor=Globals.HEX2Color(str.Substring(i, 6));
						str=str.Remove(i,7);
						if (k>0 && k<=spaces.Count){
							spaces[k-1]=0;
							takenCRs++;
						}
					}
				}
			}
			// Words longer than wrapW are cut into wrapW-sized pieces; with wrapW 4, "abcdefghij"
			// becomes "abcd", "efgh" and "ij".
			while (str.Length>wrapW){
				sss=new string[2];
				sss[0]=str.Substring(0, str.Length>wrapW ? wrapW : 0);
				str=str.Substring(str.Length-1>wrapW ? wrapW : str.Length-1);
				add_word(sss[0]);
			}
			if (str.Length>0) add_word(str);
		}
		ws.Add(curX-1);

		if (isRich ){
			maxW-=takenCRs;
			wrapW=wordWrap ? wrapWidth : maxW;
		}
		left=x; top=y;
		if (alignH==1) left=x-maxW;
		else if (alignH==3) left=x-maxW*0.5f;
		if(alignV==5) top=y+curY-1;
		periodicT.cx=maxW*0.5f; periodicT.cy=curY*0.5f; periodicT.cz=1.7f;
        // find poses
		float xxx=left, yy=top;
		// Text with no non-empty word leaves wids empty, and wids[0] throws.
		int curLine=0, curW=wids[0];
		// Shifts each line by maxW+1 minus its width; with maxW 10 and a 6-wide line, right
		// alignment starts at x-5 and ends at x.
		if (alignH==1) xxx= xxx-(-1-maxW+ws[curLine]);
		else if (alignH==3) xxx= xxx-(-1-maxW+ws[curLine])*0.5f;
			
		for (int k=0; k<strs.Count; ++k){
			poses.Add(new UnityEngine.Vector2(xxx-x, yy-y));
			xxx=xxx+strs[k].Length+spaces[k];
			// A word that opens a new line has its pose overwritten with the new line's start.
			if (curW!=wids[k]){
				xxx=left;
				yy=yy-1;
				curW=wids[k];
				curLine++;
				if (alignH==1) xxx= xxx-(-1-maxW+ws[curLine]);
				else if (alignH==3) xxx= xxx-(-1-maxW+ws[curLine])*0.5f;
				poses[k]=new UnityEngine.Vector2(xxx-x, yy-y);
				xxx=xxx+strs[k].Length+spaces[k];
			}				
		}
	}
	
	public void OnLNGChange() {
		if (!isNotRes) Calc();
	}
	public void Draw(float t) {
		UnityEngine.Vector3 axis;
		float chrx=0, chry=0, chrz=0, cx, cy, cz;
		// Pivot is the layout center: cx is half of maxW, cy half the line count, and cz sits 1.7
		// behind z.
		cx=left+periodicT.cx;
		cy=top-periodicT.cy;
		cz=z+periodicT.cz;
		for (int i=0; i<strs.Count; ++i) {
			for (int j=0; j<strs[i].Length; j++) {
				chrx=x+poses[i].x+j;
				chry=y+poses[i].y;
				chrz=z;
				axis=new UnityEngine.Vector3(chrx-cx, chry-cy, chrz-cz);
				var vv3=periodicT.Transform(in axis, t, rotated, ax, ay, az);
				chrx=vv3.x+cx;
				chry=vv3.y+cy;
				chrz=vv3.z+cz;
				Globals.RenderChr((int)strs[i][j], chrx, chry, chrz, colors[i], isWide, isLight, isDark);
			}
		}
	}
}
