/*
 * Callback delegate that hands a Unity Sprite to the caller.
 */
using UnityEngine;

public delegate void CallbackGetSprite(Sprite sprite);
