/// <summary>
/// Special selection modes during the game; None is the default value.
/// </summary>
public enum XyCombSpecMode {
	None,
	SelectEdge,
	SelectMyCard,
	SelectOppCard,
	SelectGlyph
}
