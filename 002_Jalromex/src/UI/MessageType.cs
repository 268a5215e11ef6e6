namespace Jalromex.UI
{
	// Possible UI message types
	public enum MessageType
	{
		/// <summary>
		/// None is zero, so a default MessageType is None.
		/// </summary>
		None,
		WindowDragStart,
		WindowDragEnd,
		Close,
		User,
		OnResize,
	}
}
