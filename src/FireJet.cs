/*
 * Emits a jet of dots from startPoint around a given angle for fireDur seconds after Start, moving
 * each dot along its direction at a speed that decays until it reaches stopSpeed. Draw both spawns
 * and moves dots, keeping dotPos, dotV and dotT aligned by index. A stopped dot is removed and, if
 * LinkFire was called, handed to that Fire as a new dot. Draw does nothing before Start, and it
 * switches the jet off once the duration is over and no dots remain.
 */
using UnityEngine;
using System.Collections.Generic;

public class FireJet {

	public Vec2 startPoint;
	public float angle;
	public float angleR;
	public float startSpeed;
	public float startSpeedR;

	public bool isWork;
	public float genTime;
	public float fireTime;

	public Fire linkedFire;
	public bool fireLinked;

	public List<Vec3> dotPos = new List<Vec3>();
	/// <summary>
	/// For each dot, x and y hold its direction, z its current speed, and w the speed it loses per
	/// second.
	/// </summary>
	public List<Vec4> dotV = new List<Vec4>();
	public List<float> dotT = new List<float>();
	public float fireDur = 1;
	public float genDur = 1f/60f;
	public int genCount = 1;
	public float slowdownSpeed = 1;
	public float stopSpeed = 0.5f;
	public string patternStr = ":%@*=<>==-";
	public List<Color> colors = new List<Color>();

	public FireJet() {
	
		startPoint = new Vec2(0,0);

		colors.Add(Globals.ColorByHEX("ffd401"));
		colors.Add(Globals.ColorByHEX("ff6e00"));
		colors.Add(Globals.ColorByHEX("f10d0b"));
		colors.Add(Globals.ColorByHEX("8f0051"));
		colors.Add(Globals.ColorByHEX("2e0097"));

	}

	public void Start( float sX, float sY, float a, float ar, float speed, float speedR, float fDur,
						float gDur = 1f/60f, int gCount = 1, float slowdown = 1, float sSpeed = 0.5f ) {
	
		this.isWork = true;
		this.startPoint.x = sX;
		this.startPoint.y = sY;
		this.angle = a;
		this.angleR = ar;
		this.startSpeed = speed;
		this.startSpeedR = speedR;
		// Draw compares its t with this start time, so both must come from the same clock. Dots
		// from an earlier run are kept and go on moving.
		this.fireTime = Globals.frameStartTime;
		this.fireDur = fDur;
		this.genTime = 0;
		this.genDur = gDur;
		this.genCount = gCount;
		this.slowdownSpeed = slowdown;
		this.stopSpeed = sSpeed;

	}

	public void LinkFire( Fire fire ) {

		this.fireLinked = true;
		this.linkedFire = fire;

	}

	public void Draw( float t, float dt ) {

		int i;

		if( !this.isWork ) {
			return;
		}
		if( t > this.fireTime+this.fireDur && this.dotPos.Count == 0 ) {
			this.isWork = false;
			return;
		}

		Color clrr;

		float angle2;
		float ang2p;

		// fireProg runs from 1 at Start down to 0 at the end of fireDur.
		float fireProg = 1 - (t-this.fireTime)/this.fireDur;
		float speedK;

		if( t > this.genTime && t < this.fireTime+this.fireDur ) {

			this.genTime = t + this.genDur;

			// speedK ramps up and back down. fireProg 1 gives 0.1, and near 0.1 speedK reaches
			// about 1. In the last tenth, fireProg is remapped to 1-10*fireProg, so speedK falls
			// back to 0.1 at the end. Because fireProg is overwritten here, dots passed to a
			// linked fire later in the same frame use the remapped value.
			if( fireProg > 0.1f ) {
				speedK = 0.1f + (1f - fireProg*fireProg*fireProg)*0.9f;
			} else {
				fireProg = 1f - fireProg*10f;
				speedK = 0.1f + (1f - fireProg*fireProg*fireProg)*0.9f;
			}

			for( int g = 0; g < this.genCount; g++ ) {
	
				// Spread grows as speedK falls: at speedK 0.1 it is a hundred times angleR; an
				// angleR of 0 gives no spread.
				angle2 = angle + Globals.Range( -this.angleR / (speedK*speedK), this.angleR / (speedK*speedK) );
				ang2p = 3.14159f * angle2 / 180;

				// kp shrinks as a dot strays from the centre angle and as speedK rises: with no
				// deviation and speedK 1 it is 4/3.25, about 1.23. That value is stored negated as
				// the depth, then rounded to a 0.2 step, giving 1.2.
				float kp = 4f / (3f + (angleR != 0 ? Mathf.Abs(angle - angle2)/angleR : 0f) + speedK*0.5f - 0.25f);
				this.dotPos.Add( new Vec3( this.startPoint.x, this.startPoint.y, -kp ) );
				kp = Mathf.Round(kp * 5) / 5;
				// The x direction is stretched by 1.7 relative to y. The rounded kp of 1.2 adds
				// 1.2^3*5 = 8.64 to slowdownSpeed.
				this.dotV.Add( new Vec4(
												1.7f * Mathf.Cos(ang2p),
												1.0f * Mathf.Sin(ang2p),
												startSpeed * speedK * kp + Globals.Range( -this.startSpeedR, this.startSpeedR ),
												this.slowdownSpeed + kp*kp*kp*5
											) );
				this.dotT.Add( t );

			}

		}

		for( i = 0; i < this.dotPos.Count; i++ ) {
	
			// Speed drops by w per second. At or below stopSpeed the dot is removed, and i steps
			// back to recheck the shifted slot.
			this.dotV[i].z -= dt * this.dotV[i].w;

			if( this.dotV[i].z <= this.stopSpeed ) {
				if( this.fireLinked ) {
					this.linkedFire.dots.Add( new Vector2( this.dotPos[i].x, this.dotPos[i].y ) );
					this.linkedFire.dotValues.Add( 1-fireProg );
				}
				this.dotPos.RemoveAt(i);
				this.dotV.RemoveAt(i);
				this.dotT.RemoveAt(i);
				i--;
				continue;
			}

			this.dotPos[i].x += dt * this.dotV[i].x * this.dotV[i].z;
			this.dotPos[i].y += dt * this.dotV[i].y * this.dotV[i].z;

			// Faster dots take later colours and pattern characters, each clamped to the last
			// entry: speed 20 gives colour index 1 and character index 4.
			clrr = this.colors[ Mathf.Min( this.colors.Count-1, Mathf.FloorToInt(this.dotV[i].z*0.09f) ) ];

			Globals.RenderChr(
								(int)this.patternStr[ Mathf.Min( this.patternStr.Length-1, Mathf.FloorToInt(this.dotV[i].z*0.2f) ) ],
								this.dotPos[i].x, dotPos[i].y, this.dotPos[i].z,
								clrr,
								false, true, false
			);

		}

	}

}
