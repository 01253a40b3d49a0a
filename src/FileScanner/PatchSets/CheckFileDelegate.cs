/*
 * Signature for callbacks that take a filename and return a boolean.
 */
namespace Zaldaren.IEUpdater.FileScanner.PatchSets
{
	public delegate bool CheckFileDelegate(string filename);

}
