/// <summary>
/// Game outcome for the player: win, draw or defeat.
/// </summary>
public enum XyCombGameCompleteStatus { Win, Draw, Defeat }
