/// <summary>
/// Whose turn it is; Player is the default zero value.
/// </summary>
public enum XyCombTurn { Player, Oponent }
