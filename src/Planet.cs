/*
 * Builds and draws a planet: a large 3D sprite with one caption per location, and a small light
 * sphere circling it. Locations live in parallel lists sharing one index, so entry k of locIDs,
 * locRes, locState, locCompleted, locScreenIDs, locConnect, locHint and locAngles all describe
 * location k. CreatePlanet fills them for planetLastHope and stores the large sprite in
 * Globals.sprtEditor3D. Draw moves the small sphere on a sine and cosine path, aims the large
 * sprite's lighting at it and picks the drawing order from the sign of the cosine.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
public class Planet {
  public const int
    planetLastHope = 1;

  public int type;

  public BackEffect backEffect;

  public Sprite3D sprt3D, sprt3Dsmall;

  public List<Vector3> locAngles;

  /// <summary>
  /// locIDs repeats the caption IDs passed to sprt3D.AddCaption in CreatePlanet, in the same order,
  /// so the two must change together.
  /// </summary>
  public List<int>    locIDs;
  public List<string> locRes;
  public List<int>    locState;
  public List<int>    locCompleted;
  public List<int>    locScreenIDs;
  /// <summary>
  /// Each entry lists indices of other locations; the lists aren't mirrored, as entry 3 names 2 but
  /// entry 2 doesn't name 3.
  /// </summary>
  public List<int[]>  locConnect;
  public List<int>    locHint;

  public int locAnglesID;

  /// <summary>
  /// Draw passes ax+amx, ay+amy and az as rotation arguments to sprt3D.Update.
  /// </summary>
  public float ax, ay, az, ax1, ay1, az1, ax2, ay2, az2;

  public bool  rotateFlag;
  public float rotateTime;

  public float amx, amy, mx, my;

  public Planet() {
    locAngles     = new List<Vector3>();

    locIDs        = new List<int>();
    locRes        = new List<string>();
    locState      = new List<int>();
    locCompleted  = new List<int>();
    locScreenIDs  = new List<int>();
    locConnect    = new List<int[]>();
    locHint       = new List<int>();
  }

  public void Draw(float t, float dt) {
    // With 0.5*t the path repeats every 4π, about 12.6 units of t. At t=0, s=0 and c=1, so the
    // small sphere is level with the large one, 15 lower in z, at scale 0.8.
    float s = Mathf.Sin(0.5f*t);
    float c = Mathf.Cos(0.5f*t);
    sprt3Dsmall.x = sprt3D.x + s * 30f;
    sprt3Dsmall.y = sprt3D.y - s *  7f;
    sprt3Dsmall.z = sprt3D.z - c * 15f;
    // The light vector's x and y are the small sphere's offset from the large sprite, so the lit
    // side follows the sphere.
    sprt3D.lightVector.x = sprt3Dsmall.x - sprt3D.x;
    sprt3D.lightVector.y = sprt3Dsmall.y - sprt3D.y;
    sprt3D.lightVector.z = c * 15f;

    // Scale runs from 0.8 at c=1 to 1.2 at c=-1.
    sprt3Dsmall.scaleVector.x  = 1 - 0.2f * c;
    sprt3Dsmall.scaleVector.y  = 1 - 0.2f * c;
    sprt3Dsmall.scaleVector.z  = 1 - 0.2f * c;

    // The large sprite's position plus lightVector, which in x and y is exactly the small sphere's
    // position.
    sprt3D.pointLightPos = new Vector3(sprt3D.lightVector.x + sprt3D.x, sprt3D.lightVector.y + sprt3D.y, sprt3D.lightVector.z + sprt3D.z);

    // For c<0 the large sprite and its captions are drawn before the small sphere; otherwise the
    // small sphere goes first. RenderNextLayer sits between them with the first argument flipped
    // in each case.
    if (c < 0) {
      sprt3D.Update(t, dt, ax+amx, ay+amy, az, 0, 0, 0);
      Globals.RenderNextLayer(false, false);
      sprt3D.DrawCaptions("-", true);
      Globals.RenderNextLayer(true, false);
      sprt3Dsmall.Update(t, dt, 0, 0, 0, 0, 0, 0);
      return;
    }
    // When c is 0.9 or more the small sphere is not updated this frame.
    if (c < 0.9f) sprt3Dsmall.Update(t, dt, 0, 0, 0, 0, 0, 0);
    Globals.RenderNextLayer(true, false);
    sprt3D.Update(t, dt, ax+amx, ay+amy, az, 0, 0, 0);
    Globals.RenderNextLayer(false, false);
    sprt3D.DrawCaptions("-", true);
  }

  /// <summary>
  /// Resets every hint to 0 and keeps the list length.
  /// </summary>
  public void ClearHint() {
    for (int i = 0; i < locHint.Count; i++) {
      locHint[i] = 0;
    }
  }

  /// <summary>
  /// For any other type every list stays empty and sprt3D stays null, and that null is what goes
  /// into Globals.sprtEditor3D.
  /// </summary>
  public static Planet CreatePlanet(int tp) {
    Planet planet = new Planet();
    planet.type = tp;

    if (planet.type == planetLastHope) {
      planet.backEffect = new BackEffect(2, "A?n*o+m:a~l,y.");
      planet.sprt3Dsmall = new Sprite3D(10, 22, 20);
      planet.sprt3Dsmall.GenerateSphere(80, 2, 2, 2, "L*i*g*h*t*", Globals.HEX2Color("ffdf05"), false, 1);
      planet.sprt3Dsmall.ToggleCursor();
      planet.sprt3Dsmall.rotFlag = true;
      planet.sprt3Dsmall.lightFlag = false;
      planet.sprt3Dsmall.dRotVector = new Vector3(-20, -90, 0);

      // These fifteen name keys fix the location count; each list below adds one entry per
      // location in this order.
      planet.locRes.Add("locnameSea");
      planet.locRes.Add("locnameInn");
      planet.locRes.Add("locnameShops");
      planet.locRes.Add("locnameHarpy");
      planet.locRes.Add("locnameBush");
      planet.locRes.Add("locnameForest");
      planet.locRes.Add("locnamePlasma");
      planet.locRes.Add("locnameHighway");
      planet.locRes.Add("locnameCosmoport");
      planet.locRes.Add("locnameHospital");
      planet.locRes.Add("locnameTotems");
      planet.locRes.Add("locnameRift");
      planet.locRes.Add("locnameExcavations");
      planet.locRes.Add("locnameInduction");
      planet.locRes.Add("locnameBank");

      planet.locScreenIDs.Add( 19);
      planet.locScreenIDs.Add( 16);
      planet.locScreenIDs.Add( 14);
      planet.locScreenIDs.Add(  2);
      planet.locScreenIDs.Add(  2);
      planet.locScreenIDs.Add(  2);
      planet.locScreenIDs.Add(  2);
      planet.locScreenIDs.Add( 11);
      planet.locScreenIDs.Add(  2);
      planet.locScreenIDs.Add(  2);
      planet.locScreenIDs.Add(  2);
      planet.locScreenIDs.Add(  2);
      planet.locScreenIDs.Add(  2);
      planet.locScreenIDs.Add(  2);
      planet.locScreenIDs.Add(  2);

      planet.locCompleted.Add( 0);
      planet.locCompleted.Add(-1);
      planet.locCompleted.Add(-1);
      planet.locCompleted.Add( 0);
      planet.locCompleted.Add( 0);
      planet.locCompleted.Add( 0);
      planet.locCompleted.Add( 0);
      planet.locCompleted.Add( 0);
      planet.locCompleted.Add(-1);
      planet.locCompleted.Add(-1);
      planet.locCompleted.Add( 0);
      planet.locCompleted.Add( 0);
      planet.locCompleted.Add( 0);
      planet.locCompleted.Add( 0);
      planet.locCompleted.Add(-1);

      // Entries 8 to 14 have no connections.
      planet.locConnect.Add(new int[]{1});
      planet.locConnect.Add(new int[]{0,2,3,4});
      planet.locConnect.Add(new int[]{1,7,5});
      planet.locConnect.Add(new int[]{1,2});
      planet.locConnect.Add(new int[]{1});
      planet.locConnect.Add(new int[]{2,6});
      planet.locConnect.Add(new int[]{5,8});
      planet.locConnect.Add(new int[]{2,8});
      planet.locConnect.Add(new int[]{});
      planet.locConnect.Add(new int[]{});
      planet.locConnect.Add(new int[]{});
      planet.locConnect.Add(new int[]{});
      planet.locConnect.Add(new int[]{});
      planet.locConnect.Add(new int[]{});
      planet.locConnect.Add(new int[]{});

      // Each caption ID equals locIDs at the same index, and its text is that location's locRes
      // key.
      planet.sprt3D = new Sprite3D(56, 13.5f, 20);
      planet.sprt3D.AddCaption(1333, planet.locRes[ 0], 0, 0);
      planet.sprt3D.AddCaption( 469, planet.locRes[ 1], 0, 0);
      planet.sprt3D.AddCaption(  13, planet.locRes[ 2], 0, 0);
      planet.sprt3D.AddCaption( 234, planet.locRes[ 3], 0, 0);
      planet.sprt3D.AddCaption( 885, planet.locRes[ 4], 0, 0);
      planet.sprt3D.AddCaption( 271, planet.locRes[ 5], 0, 0);
      planet.sprt3D.AddCaption( 507, planet.locRes[ 6], 0, 0);
      planet.sprt3D.AddCaption( 285, planet.locRes[ 7], 0, 0);
      planet.sprt3D.AddCaption( 879, planet.locRes[ 8], 0, 0);
      planet.sprt3D.AddCaption(1950, planet.locRes[ 9], 0, 0);
      planet.sprt3D.AddCaption(1394, planet.locRes[10], 0, 0);
      planet.sprt3D.AddCaption(1844, planet.locRes[11], 0, 0);
      planet.sprt3D.AddCaption(1732, planet.locRes[12], 0, 0);
      planet.sprt3D.AddCaption( 823, planet.locRes[13], 0, 0);
      planet.sprt3D.AddCaption(1059, planet.locRes[14], 0, 0);

      planet.locIDs.Add(1333);
      planet.locIDs.Add( 469);
      planet.locIDs.Add(  13);
      planet.locIDs.Add( 234);
      planet.locIDs.Add( 885);
      planet.locIDs.Add( 271);
      planet.locIDs.Add( 507);
      planet.locIDs.Add( 285);
      planet.locIDs.Add( 879);
      planet.locIDs.Add(1950);
      planet.locIDs.Add(1394);
      planet.locIDs.Add(1844);
      planet.locIDs.Add(1732);
      planet.locIDs.Add( 823);
      planet.locIDs.Add(1059);

      planet.locAngles.Add(new Vector3( 18,  -3, -42));
      planet.locAngles.Add(new Vector3(-21,  39, -15));
      planet.locAngles.Add(new Vector3(-60,  60, -48));
      planet.locAngles.Add(new Vector3(-48, -27,   0));
      planet.locAngles.Add(new Vector3( 60,  81,  -3));
      planet.locAngles.Add(new Vector3(-150, -90, 66));
      planet.locAngles.Add(new Vector3(-129, -30, 15));
      planet.locAngles.Add(new Vector3(-120, -27, 72));
      planet.locAngles.Add(new Vector3(-156,  -3, 18));
      planet.locAngles.Add(new Vector3(-174,  63, 66));
      planet.locAngles.Add(new Vector3(-183, 111, 153));
      planet.locAngles.Add(new Vector3(  57,  -15,  0));
      planet.locAngles.Add(new Vector3(  54, -153,-102));
      planet.locAngles.Add(new Vector3( -21, -36, -30));
      planet.locAngles.Add(new Vector3( -99, -78,   0));

      // Location 0 starts at state 2, location 1 at 1 and all others at 0.
      planet.locState.Add(2);
      planet.locState.Add(1);
      planet.locState.Add(0);
      planet.locState.Add(0);
      planet.locState.Add(0);
      planet.locState.Add(0);
      planet.locState.Add(0);
      planet.locState.Add(0);
      planet.locState.Add(0);
      planet.locState.Add(0);
      planet.locState.Add(0);
      planet.locState.Add(0);
      planet.locState.Add(0);
      planet.locState.Add(0);
      planet.locState.Add(0);
      // Hints are sized from locRes, so their count follows the name list.
      for (int i = 0; i < planet.locRes.Count; i++) {
        planet.locHint.Add(0);
      }

      planet.sprt3D.LoadFromRes("sprt3d", 1, 1, 1);
      planet.sprt3D.dRotVector = new Vector3(0, 0, 0);
      planet.sprt3D.rotFlag    = true;
      planet.sprt3D.minColorK  = 0.6f;
    }
    Globals.sprtEditor3D = planet.sprt3D;
    return planet;
  }
}
