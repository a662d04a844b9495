namespace Tangram.UI
{
	/// <summary>
	/// Delegate used to call back on the state when the full-version dialog closes
	/// </summary>
	public delegate void FullVersionTeaserDialogClosedDelegate(int selectedChoice);
}
