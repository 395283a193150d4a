/// <summary>
/// Chooses how many event results are shown and how a single one is picked.
/// </summary>
public enum EventResultShowType
{
	All = 0,
	Enabled,
	RandomEnabledOne,
	OrderEnabledOne,
}
