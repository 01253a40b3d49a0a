namespace Zaldaren.IEUpdater.PatchSets
{
	/// <summary>
	/// Declared in a different namespace from the other delegates in this folder.
	/// </summary>
	public delegate bool CheckFutureDelegate(string filename);
}
