/// <summary>
/// Five terrain kinds; Forest is the default zero value.
/// </summary>
public enum TerrainType
{
	Forest,
	Sea,
	Desert,
	Plain,
	Mountain
}
