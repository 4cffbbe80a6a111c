/// <summary>
/// Four shop kinds, with Swap as the default zero value.
/// </summary>
public enum ShopTypes
{
	Swap,
	Schematic,
	Gear,
	Mech
}
