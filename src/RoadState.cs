/// <summary>
/// Display states for a map road; Normal is the default value.
/// </summary>
public enum RoadState
{
	Normal,
	Highlighted,
	Hidden,
	Damaged
}
