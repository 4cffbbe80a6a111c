/*
 * Small mutable vectors of two to four float or int components. Because they are classes,
 * assigning one shares the instance. OneChar therefore builds pos and posCr separately, so moving
 * pos leaves the starting point intact.
 */
using UnityEngine;

public class Vec2 {
    public float x, y;
    public Vec2(float xx, float yy) {
        this.x = xx;
        this.y = yy;
    }
}
public class Vec3 {
    public float x, y, z;
    public Vec3(float xx, float yy, float zz) {
        this.x = xx;
        this.y = yy;
        this.z = zz;
    }
}
public class Vec4 {
    public float x, y, z, w;
    public Vec4(float xx, float yy, float zz, float ww) {
        this.x = xx;
        this.y = yy;
        this.z = zz;
        this.w = ww;
    }
}

/// <summary>
/// The integer variants store whole-number components.
/// </summary>
public class Vec2Int {
    public int x, y;
    public Vec2Int(int xx, int yy) {
        this.x = xx;
        this.y = yy;
    }
}
public class Vec3Int {
    public int x, y, z;
    public Vec3Int(int xx, int yy, int zz) {
        this.x = xx;
        this.y = yy;
        this.z = zz;
    }
}
public class Vec4Int {
    public int x, y, z, w;
    public Vec4Int(int xx, int yy, int zz, int ww) {
        this.x = xx;
        this.y = yy;
        this.z = zz;
        this.w = ww;
    }
}
