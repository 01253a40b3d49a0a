/*
 * Patcher source kinds; Local is zero, so an unset value reads as Local.
 */
namespace Zaldaren.IEUpdater.FileScanner.Patcher.Design
{
	public enum PatcherType
	{
		Local,
		Ftp,
		Zip
	}
}
