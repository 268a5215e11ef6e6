namespace Jalromex.World
{
	// All possible action types for a trigger
	public enum TriggerActionType
	{
		/// <summary>
		/// None is zero, so a default TriggerActionType is None.
		/// </summary>
		None,
		Activate,
		Deactivate,
		ToggleActiveState,
	}
}
