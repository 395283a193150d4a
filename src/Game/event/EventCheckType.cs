/// <summary>
/// Names the occasions that trigger an event check, from time units to actions.
/// </summary>
public enum EventCheckType
{
	Year = 0,
	Season,
	Hour,
	Minute,
	OnAction,
	NewGame,
}
