/// <summary>
/// Screen ids the title menu switches to (the ids the screens register with).
/// </summary>
public enum ScreenENM
{
    editorTitle = 5,
    selectLevel = 24,
    xyComb = 25,
    moreInfoScr = 28,
    wishList = 29,
    tutorialLocation = 30
}
