/// <summary>
/// Turns a CS into a framed CS of cols by rows with the given margins through CS.createAsFrame, and
/// shows it through a Sprite at x, y, z. CreateFrame rebuilds both from originCS. ChangeSize calls
/// it only when the size differs, which replaces sprt.
/// </summary>
[System.Serializable]
public class Frame {
	public bool enabled=true;
	public CS originCS;
	public CS frameCS;
	public int leftMargin, rightMargin, topMargin, bottomMargin;
	public float x, y, z;
	public float crX, crY, crZ;
	public int cols, rows;
	public PeriodicTrans periodicT;
	public Sprite sprt;
	public Frame(CS cs, int leftM, int rightM, int topM, int bottomM, float xx, float yy, float zz, int w, int h){
		originCS=cs;
		leftMargin=leftM; rightMargin=rightM; topMargin=topM; bottomMargin=bottomM;
		x=crX=xx; y=crY=yy; z=crZ=zz;
		cols=w; rows=h;
		CreateFrame();
		periodicT=new PeriodicTrans();
		// The transform pivot is the frame's center, so 20 by 10 gives (10, 5); ChangeSize does
		// not update it.
		periodicT.cx=w*0.5f; periodicT.cy=h*0.5f; periodicT.cz=0;
	}
	
	public void CreateFrame() {
		frameCS=CS.createAsFrame(originCS, cols, rows, leftMargin, rightMargin, topMargin, bottomMargin);
		frameCS.t=new float[originCS.t.Length];
		for (int i=0; i<originCS.t.Length; ++i) {
			frameCS.t[i]=originCS.t[i];
		} 
		frameCS.sum_t=originCS.sum_t;
		sprt=new Sprite(frameCS, x, y, z);
	}

	public void ChangeSize(int newW, int newH){
		if (newH==rows && newW==cols) return;
		cols=newW; rows=newH;
		CreateFrame();
	}

	public void Draw(float t) {
		sprt.Draw(t);
	}
	public void Show(){
		sprt.Show();
	}
	public void Hide(){
		sprt.Hide();
	}
}
