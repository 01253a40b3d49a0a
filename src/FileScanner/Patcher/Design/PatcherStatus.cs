/*
 * Patcher lifecycle states; idle is zero, so an unset status reads as idle.
 */
namespace Zaldaren.IEUpdater.FileScanner.Patcher.Design
{
	public enum PatcherStatus
	{
		idle,
		scanning,
		updating,
		complete,
		cancelled
	}
}
