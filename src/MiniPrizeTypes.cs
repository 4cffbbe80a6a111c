/// <summary>
/// Three kinds of mini prize; Cartridge is the default value.
/// </summary>
public enum MiniPrizeTypes
{
	Cartridge,
	Schematic,
	Thing
}
