/// <summary>
/// Kinds of dialogue node: container, text group, option or action.
/// </summary>
public enum DialogueNodeKind { Container, TextGroup, Option, Action }
