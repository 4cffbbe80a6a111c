/*
 * Callback delegate that reports a success flag along with an integer sid.
 */
using UnityEngine;

public delegate void CallbackEditLine(bool success, int sid);
