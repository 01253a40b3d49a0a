/*
 * Builds the wizard's shared PatcherController lazily and hands the same object to every page
 * through Instance. One progress object is given to both the controller and the zip set, so both
 * report into it. Each script set and the page set is added to the controller and to the zip set
 * alike, so the very same set objects are used for loose files and for files inside zips.
 */
using Zaldaren.IEUpdater.FileScanner.Patcher;
using Zaldaren.IEUpdater.FileScanner.Patcher.Design;
using Zaldaren.IEUpdater.FileScanner.Patcher.Files;
using Zaldaren.IEUpdater.FileScanner.PatchSets;
using Zaldaren.IEUpdater.PatchSets;

namespace Zaldaren.IEUpdater
{
    /// <summary>
    /// The wizard's one PatcherController, made on first use with its own progress object and
    /// every patch set: the five scripts, the course page, and a zip set holding all of them.
    /// </summary>
    public static class GetPatcher
    {
        private static PatcherController instance;

        public static PatcherController Instance
        {
            get
            {
                // Only the first read builds the controller; later reads return it, so the pages'
                // event subscriptions and the scan they start share one progress object.
                if (instance == null)
                {
                    instance = CreatePatcher();
                }
                return instance;
            }
        }

        private static PatcherController CreatePatcher()
        {
            PatcherProgress progress = new PatcherProgress();
            PatcherController patcher = new PatcherController(progress);
            ZipPatchSet zipSet = new ZipPatchSet(progress);
            // Each row is good folder, bad folder, file name; row 0 is Good/EN, Bad/EN and
            // "en.js", and every row gets StudioFutureJS.CheckFile as its extra check.
            string[,] scripts =
            {
                { StringConst.GOOD_EN_FOLDER, StringConst.BAD_EN_FOLDER, StringConst.EN_JS_TO_REPLACE },
                { StringConst.GOOD_QM_FOLDER, StringConst.BAD_QM_FOLDER, StringConst.QM_INSTALL_JS_TO_REPLACE },
                { StringConst.GOOD_AP_FOLDER, StringConst.BAD_AP_FOLDER, StringConst.AP_JS_TO_REPLACE },
                { StringConst.GOOD_LMS_FOLDER, StringConst.BAD_LMS_FOLDER, StringConst.LMS_JS_TO_REPLACE },
                { StringConst.GOOD_AICC_FOLDER, StringConst.BAD_AICC_FOLDER, StringConst.AICC_JS_TO_REPLACE }
            };
            for (int i = 0; i < scripts.GetLength(0); i++)
            {
                IPatchSet scriptSet = new ReplaceFilePatchSet(scripts[i, 0], scripts[i, 1], scripts[i, 2], StudioFutureJS.CheckFile);
                patcher.AddPatchSet(scriptSet);
                // The same set object goes into both, not a copy of it.
                zipSet.AddPatchSet(scriptSet);
            }
            IPatchSet pageSet = new UpdateFilePatchSet(PresenterHtmlUpdater.CheckFile, PresenterHtmlUpdater.UpdateFile, StringConst.PRESENTER_HTML_TO_UPDATE);
            patcher.AddPatchSet(pageSet);
            zipSet.AddPatchSet(pageSet);
            // Added last, after every set it holds, as ZaldarenAppFixer does.
            patcher.AddPatchSet(zipSet);
            return patcher;
        }
    }
}
