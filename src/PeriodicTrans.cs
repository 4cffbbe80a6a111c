/*
 * Produces time-driven motion. PiecewiseMover loops through eased segments between point pairs.
 * PeriodicTrans rotates a vector by sine-driven Euler angles and adds sine offsets to x and y.
 * Segments must be added before GetValue is called, and GetValue must get times that do not go
 * backwards.
 */
using System.Collections.Generic;
using UnityEngine;

public class PiecewiseMover {
    /// <summary>
    /// Time at which the current segment began.
    /// </summary>
    public float segTime;
    public int curSegment;
    public List<Vector3> pointA = new List<Vector3>();
    public List<Vector3> pointB = new List<Vector3>();
    public List<int> modes = new List<int>();
    public List<float> times = new List<float>();

    public void AddSegment(Vector3 vA, Vector3 vB, int m, float t) {
        this.pointA.Add(vA);
        this.pointB.Add(vB);
        this.modes.Add(m);
        this.times.Add(t);
    }

    /// <summary>
    /// Each segment lasts times[i] seconds. A call past the segment's end advances exactly one
    /// segment, wrapping to the first, and returns that segment's start point. segTime becomes t,
    /// so overshoot is dropped: with a 2 s segment begun at 0, a call at t = 2.1 starts the next
    /// segment at 2.1.
    /// </summary>
    public Vector3 GetValue(float t) {
        float seg = this.times[this.curSegment];
		float v = (t - this.segTime) / seg;
		Vector3 v1, v2;

		if (v >= 1f) {
            curSegment++;
            if (curSegment >= times.Count) {
				curSegment = 0;
            }
            segTime = t;
            return pointA[curSegment];
		}

        v1 = pointA[curSegment];
        v2 = pointB[curSegment];

        // Mode 0 or any unlisted mode keeps linear interpolation.
        switch (modes[curSegment]) {
            case 1:
                v = Globals.easingQuad(v);
                break;
            case 2:
                v = Globals.easingQuad(v) * Globals.easingQuad(v);
                break;
            case 3:
                v = Mathf.Sqrt(Globals.easingQuad(v));
                break;
            case 4:
                v = Globals.easingBounce(v);
                break;
        }

        return new Vector3(
            v1.x * (1f - v) + v2.x * v,
            v1.y * (1f - v) + v2.y * v,
			v1.z * (1f - v) + v2.z * v
		);
    }
}

public struct PeriodicTrans {
    public bool periodicXFlag;
    public bool periodicYFlag;
    public bool periodicAngleFlag;

    public float rx1, ax1, px1;
    public float rx2, ax2, px2;
    public float ry1, ay1, py1;
    public float ry2, ay2, py2;
    public float rax, aax, pax;
    public float ray, aay, pay;
    public float raz, aaz, paz;

    public float cx, cy, cz;
    public float ax10, ay10, az10;

    /// <summary>
    /// Zeroes every amplitude and clears all flags, so Transform returns v unchanged when rotate is
    /// false.
    /// </summary>
    public PeriodicTrans(bool clear=true) {
        this.periodicXFlag = false;
        this.periodicYFlag = false;
        this.periodicAngleFlag = false;

        this.rx1 = 0f;
        this.ax1 = 0f;
        this.px1 = 0f;

        this.rx2 = 0f;
        this.ax2 = 0f;
        this.px2 = 0f;

        this.ry1 = 0f;
        this.ay1 = 0f;
        this.py1 = 0f;

        this.ry2 = 0f;
        this.ay2 = 0f;
        this.py2 = 0f;

        this.rax = 0f;
        this.aax = 0f;
        this.pax = 0f;

        this.ray = 0f;
        this.aay = 0f;
        this.pay = 0f;

        this.raz = 0f;
        this.aaz = 0f;
        this.paz = 0f;

        this.cx = 0f;
        this.cy = 0f;
        this.cz = 0f;

        this.ax10 = 0f;
        this.ay10 = 0f;
        this.az10 = 0f;
    }

    /// <summary>
    /// x gets the sum of two sines, r * sin(a * t + p); with rx1 = 2, ax1 = π and px1 = 0, t = 0.5
    /// adds 2.
    /// </summary>
    public void SetPeriodicX(float rx1_, float ax1_, float px1_, float rx2_, float ax2_, float px2_) {
        this.periodicXFlag = true;
        this.rx1 = rx1_;
        this.ax1 = ax1_;
        this.px1 = px1_;

        this.rx2 = rx2_;
        this.ax2 = ax2_;
        this.px2 = px2_;
    }

    public void SetPeriodicY(float ry1_, float ay1_, float py1_, float ry2_, float ay2_, float py2_) {
        this.periodicYFlag = true;
        this.ry1 = ry1_;
        this.ay1 = ay1_;
        this.py1 = py1_;

        this.ry2 = ry2_;
        this.ay2 = ay2_;
        this.py2 = py2_;
    }

    /// <summary>
    /// Each angle setter raises the shared flag, and axes left unset keep zero amplitude, so they
    /// add no rotation.
    /// </summary>
    public void SetPeriodicAngleX(float rax_, float aax_, float pax_ = 0f) {
        this.periodicAngleFlag = true;
        this.rax = rax_;
        this.aax = aax_;
        this.pax = pax_;
    }

    public void SetPeriodicAngleY(float ray_, float aay_, float pay_ = 0f) {
        this.periodicAngleFlag = true;
        this.ray = ray_;
        this.aay = aay_;
        this.pay = pay_;
    }

    public void SetPeriodicAngleZ(float raz_, float aaz_, float paz_ = 0f) {
        this.periodicAngleFlag = true;
        this.raz = raz_;
        this.aaz = aaz_;
        this.paz = paz_;
    }

    /// <summary>
    /// Order of steps: the optional fixed rotation, then the periodic rotation, then the x and y
    /// offsets; z is never offset.
    /// </summary>
    public Vector3 Transform(in Vector3 v, float t, bool rotate=false, float angX=0, float angY=0, float angZ=0) {
        Vector3 v3;
        float val, val2;

        v3 = !rotate ? v : Quaternion.Euler(angX, angY, angZ) * v;

        // The angles used are stored in ax10, ay10 and az10, and because this is a struct, those
        // writes land in whichever copy the call was made on.
        v3 = !this.periodicAngleFlag ? v3 : 
            Quaternion.Euler(
                this.ax10 = this.rax * Mathf.Sin(this.aax * t + this.pax),
                this.ay10 = this.ray * Mathf.Sin(this.aay * t + this.pay),
                this.az10 = this.raz * Mathf.Sin(this.aaz * t + this.paz)) * v3;

        val = v3.x;
        val2 = v3.y;

        if (this.periodicXFlag) {
            val += this.rx1 * Mathf.Sin(this.ax1 * t + this.px1) + this.rx2 * Mathf.Sin(this.ax2 * t + this.px2);
        }

        if (this.periodicYFlag) {
            val2 += this.ry1 * Mathf.Sin(this.ay1 * t + this.py1) + this.ry2 * Mathf.Sin(this.ay2 * t + this.py2);
        }

        return new Vector3(
            val, val2, v3.z
        );
    }
}
