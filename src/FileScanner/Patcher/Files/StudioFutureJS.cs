using System.IO;

namespace Zaldaren.IEUpdater.FileScanner.Patcher.Files
{
    /// <summary>
    /// Recognises a script that matches no known hash but already carries the corrected IE6Above
    /// test, as later releases write it.
    /// </summary>
    public static class StudioFutureJS
    {
        public static bool CheckFile(string filename)
        {
            return File.ReadAllText(filename).Contains(PresenterHtmlUpdater.IE6_DEFINITION_REPLACE);
        }
    }
}
