/*
 * Wraps a GameObject and its MeshRenderer so callers can set visibility, alpha, position and scale
 * directly. Hide and Show also record the state in wasEnabled, while HideTemp changes only the
 * renderer. As a result, wasEnabled keeps the last state chosen through Show or Hide.
 */
using UnityEngine;

public class GameObjectSprite {
    public GameObject go;
    public MeshRenderer mr;
    /// <summary>
    /// The creation position is stored only; nothing here applies it to the transform.
    /// </summary>
    public float xCr, yCr, zCr;
    public bool enabled {
        get { return this.mr.enabled; }
        set { this.mr.enabled = value; }
    }

    public float ww = 1f, hh = 1f;
    public bool wasEnabled = true;

    public GameObjectSprite(GameObject go_, MeshRenderer mr_) {
        this.go = go_;
        this.mr = mr_;
    }

    public GameObjectSprite((GameObject, MeshRenderer) tup) {
        this.go = tup.Item1;
        this.mr = tup.Item2;
    }

    public void Hide() {
        this.enabled = false;
        this.wasEnabled = false;
    }
    public void HideTemp() {
        this.enabled = false;
    }
    public void Show() {
        this.enabled = true;
        this.wasEnabled = true;
    }

    public void SetCreationPos(float x, float y, float z) {
        this.xCr = x;
        this.yCr = y;
        this.zCr = z;
    }
    public void SetAlpha(float a) {
        // Setting sharedMaterial changes the colour for every renderer using that material, and
        // any tint is replaced by white.
        this.mr.sharedMaterial.color = new Color(1, 1, 1, a);
    }
    public void SetPos(float x, float y, float z) {
        this.go.transform.position = Globals.UnitVector(x, y, z);
    }
    public void SetScale(float x, float y, float z = 1) {
        this.go.transform.localScale = new Vector3(x, y, z);
    }
}
