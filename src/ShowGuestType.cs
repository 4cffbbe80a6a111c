/// <summary>
/// Six guest show types, including Empty; Cubic is the default value.
/// </summary>
public enum ShowGuestType
{
	Cubic,
	Dragon,
	Drone,
	Empty,
	Garpy,
	Fly
}
