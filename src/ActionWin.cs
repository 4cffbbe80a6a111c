/// <summary>
/// Callbacks raised by a window and by a pushed button.
/// </summary>
public delegate void CallbackWindow(InfoWindow win);
// public delegate void CallbackPuchButton(Button btn);
