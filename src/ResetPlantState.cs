/// <summary>
/// Reset plant states, Default or Destroyed, followed by a Count sentinel.
/// </summary>
public enum ResetPlantState
{
	Default = 0,
	Destroyed,
	Count
}
