/// <summary>
/// Tutorial step kinds: pauses, input blocking, waits, selections, windows, boss talk, completion.
/// </summary>
public enum TutorialStepType
{
	Pause,
	Block,
	Unblock,
	Wait,
	WaitEndTurn,
	WaitStartTurn,
	WaitMakeAction,
	SelectItem,
	SelectAction,
	ShowWin,
	HideWin,
	ShowBossTalk,
	HideBossTalk,
	LocComplete
}
