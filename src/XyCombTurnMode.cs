/// <summary>
/// Phases within one turn, from glyph selection through rolling to card action.
/// </summary>
public enum XyCombTurnMode { SelectGlyph, SelectSecondGlyph, WaitRoll, SelectCardAction }
