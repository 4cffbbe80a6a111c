/*
 * Holds reflection-based call records. DelayCall bundles a target, its method, its arguments, a
 * time and scheduling fields. MethodCall pairs an object with a method and invokes it on demand.
 */
using System.Reflection;
using UnityEngine;

public struct DelayCall {
    public object obj;
    public MethodInfo method;
    public float t;
    public object[] parameters;

    public string mName;
    public bool onScreen;
    public int ticksToCall;

    public DelayCall(object o, MethodInfo m, float tt, object[] p, string mN = "") {
        this.obj = o;
        this.method = m;
        this.t = tt;
        this.parameters = p;

        this.mName = mN;
        this.onScreen = false;
      // A negative count is the default set here; the field is left at -1 unless other code
      // changes it.
      this.ticksToCall = -1;
    }
}

public struct MethodCall {
  public object obj;
  public MethodInfo method;

  public MethodCall (object o, MethodInfo m) {
    this.obj = o;
    this.method = m;
  }

  public MethodCall (object o, string n) {
    this.obj = o;
    // GetMethod by name finds only public methods and throws if the name is overloaded.
    this.method = o.GetType().GetMethod(n);
  }

  public object Call (params object[] parameters) {
    return this.method.Invoke(this.obj, parameters);
  }
}
