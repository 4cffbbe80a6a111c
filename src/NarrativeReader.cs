/// <summary>
/// Callback delegates taking a narrative dialog, a string id, or an integer id.
/// </summary>
public delegate void CallbackNarrative(NarrativeDialog dlg);
public delegate void CallbackMiniDialog(string id);
public delegate void CallbackBattleProg(int id);
