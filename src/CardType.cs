/// <summary>
/// Twelve card kinds; Reroll is the default zero value.
/// </summary>
public enum CardType { Reroll, Block, Plus, Initiative, Double, Swap, Erase, Wildcard, Neighbor, Overcharge, Mirror, Freeze }
