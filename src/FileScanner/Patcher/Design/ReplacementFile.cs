/*
 * Immutable record pairing a file name with two hash strings, set only by the constructor and
 * read-only to outside code.
 */
namespace Zaldaren.IEUpdater.FileScanner.Patcher.Design
{
    public class ReplacementFile
    {
        public ReplacementFile(string filename, string bad, string good)
        {
            FileName = filename;
            BadHash = bad;
            GoodHash = good;
        }

        public string FileName { get; private set; }
        public string BadHash { get; private set; }
        public string GoodHash { get; private set; }

    }
}
