/*
 * Scan results for one file; errorNotScanned is zero, so unset values read as not scanned.
 */
namespace Zaldaren.IEUpdater.FileScanner.Patcher.Design
{
	public enum MatchingFileStatus
	{
		errorNotScanned,
		unrecognized,
		needsUpdating,
		upToDate,
		invalidZip,
		passwordProtectedZip
	}
}
