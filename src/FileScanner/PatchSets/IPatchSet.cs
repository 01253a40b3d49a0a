/*
 * Contract that tests filenames for a match and builds a MatchingFile from filename, local and
 * absolute paths.
 */
namespace Zaldaren.IEUpdater.FileScanner.PatchSets
{
	using Zaldaren.IEUpdater.FileScanner.Patcher.Design;

	public interface IPatchSet
	{
		bool DoesFilenameMatch(string filename);
		MatchingFile FindMatchingFile(string filename, string localPath, string absPath);
	}

}
