namespace Zaldaren.IEUpdater.PatchSets
{
	/// <summary>
	/// Declared in Zaldaren.IEUpdater.PatchSets, apart from the other delegates in FileScanner.PatchSets.
	/// </summary>
	public delegate bool CheckFutureDelegate(string filename);
}
