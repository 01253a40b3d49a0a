/*
 * Holds the names and paths that the wizard and the patch sets share. The replacement root is
 * resolved from the application's base directory when the class is first used, and under it each
 * script has a Good and a Bad folder; GetPatcher pairs these folders with the file names below,
 * row by row.
 */
using System;
using System.IO;

namespace Zaldaren.IEUpdater
{
    /// <summary>
    /// Names shared by the wizard and the patchers. The replacement folders ship beside the exe,
    /// so they are found whatever the working folder is.
    /// </summary>
    public static class StringConst
    {
        public const string APPLICATION_NAME = "Contoso Updater for Internet Explorer";

        /// <summary>
        /// Static initializers run in the order written, so this must stay above the folders built
        /// from it; moved below them, it would still be null when they are combined and
        /// Path.Combine would throw.
        /// </summary>
        private static readonly string REPLACEMENT_FOLDER = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReplacementFiles");

        /// <summary>
        /// With a base directory of C:\App\ this is C:\App\ReplacementFiles\Good\EN.
        /// </summary>
        public static readonly string GOOD_EN_FOLDER = Path.Combine(REPLACEMENT_FOLDER, "Good", "EN");
        public static readonly string BAD_EN_FOLDER = Path.Combine(REPLACEMENT_FOLDER, "Bad", "EN");
        public static readonly string GOOD_QM_FOLDER = Path.Combine(REPLACEMENT_FOLDER, "Good", "QM");
        public static readonly string BAD_QM_FOLDER = Path.Combine(REPLACEMENT_FOLDER, "Bad", "QM");
        public static readonly string GOOD_AP_FOLDER = Path.Combine(REPLACEMENT_FOLDER, "Good", "AP");
        public static readonly string BAD_AP_FOLDER = Path.Combine(REPLACEMENT_FOLDER, "Bad", "AP");
        public static readonly string GOOD_LMS_FOLDER = Path.Combine(REPLACEMENT_FOLDER, "Good", "LMS");
        public static readonly string BAD_LMS_FOLDER = Path.Combine(REPLACEMENT_FOLDER, "Bad", "LMS");
        public static readonly string GOOD_AICC_FOLDER = Path.Combine(REPLACEMENT_FOLDER, "Good", "AICC");
        public static readonly string BAD_AICC_FOLDER = Path.Combine(REPLACEMENT_FOLDER, "Bad", "AICC");

        public const string EN_JS_TO_REPLACE = "en.js";
        public const string QM_INSTALL_JS_TO_REPLACE = "install.js";
        public const string AP_JS_TO_REPLACE = "ap.js";
        public const string LMS_JS_TO_REPLACE = "lms.js";
        public const string AICC_JS_TO_REPLACE = "aicc.js";

        /// <summary>
        /// The course page that PresenterHtmlUpdater rewrites.
        /// </summary>
        public const string PRESENTER_HTML_TO_UPDATE = "player.html";
    }
}
