/// <summary>
/// Tutorial modes for battles; None is the default zero value.
/// </summary>
public enum BattleTutorialMode {
	None,
	SelectItem,
	SelectAction
}
