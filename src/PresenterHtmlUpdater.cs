/*
 * Detects and patches HTML pages whose version line marks them as made by release 6.0 or earlier
 * with no update number, so that their IE6 flag also holds for MSIE versions above 6. CheckFile
 * and UpdateFile walk the file line by line through the same stages: find an old version line near
 * the top, then the browser marker line, then the old IE6 definition. CheckFile only reports
 * whether all of these were found. UpdateFile writes a patched copy to a temporary file and keeps
 * it only when the definition was found. In that copy the version line gets update number 1, so on
 * later runs the file no longer counts as old.
 */
using System;
using System.Text;
using System.IO;

namespace Zaldaren.IEUpdater
{
    /// <summary>
    /// Holds the first three dot-separated numbers of a version. A part missing from the text stays
    /// 0, so "6.0" reads as 6, 0, 0 and counts as having no update number.
    /// </summary>
    public struct VersionInfo
    {
        public int MajorVersion;
        public int MinorVersion;
        public int UpdateVersion;
    }


    class PresenterHtmlUpdater
    {
        /// <summary>
        /// Text that comes before the version number. It ends in a space, so the number starts
        /// right after it and runs to the next space.
        /// </summary>
        private const string VERSION_STRING = "Created using Zaldaren Presenter ";
        /// <summary>
        /// Line after which UpdateFile inserts the five IE6Above lines; in both methods the search
        /// for the IE6 definition starts only after it.
        /// </summary>
        private const string ADD_MARKER = "// Browser";
        /// <summary>
        /// Injected script: nIndex1 points just past "MSIE " and nIndex2 at the next dot. For an
        /// appVersion containing "MSIE 7.0" the substring is "7", so IE6Above becomes true; for
        /// "MSIE 5.5" it is "5" and stays false.
        /// </summary>
        private const string IE6ABOVE_LINE1 = "var IE6Above = false;";
        private const string IE6ABOVE_LINE2 = "var strVersion = navigator.appVersion;";
        private const string IE6ABOVE_LINE3 = "var nIndex1 = strVersion.indexOf(\"MSIE\") + 5;";
        private const string IE6ABOVE_LINE4 = "var nIndex2 = strVersion.indexOf(\".\", nIndex1)";
        private const string IE6ABOVE_LINE5 = "if (nIndex1 >= 0 && nIndex2 > nIndex1) { IE6Above = (Number(strVersion.substring(nIndex1, nIndex2)) >= 6); }";
        /// <summary>
        /// The old definition makes IE6 true only for "MSIE 6.", while the replacement ties it to
        /// IE6Above, so 6 and every later version count.
        /// </summary>
        private const string IE6_DEFINITION_FIND = "var IE6 = ((document.all)&&(navigator.appVersion.indexOf(\"MSIE 6.\")!=-1)) ? true : false;";
        internal const string IE6_DEFINITION_REPLACE = "var IE6 = IE6Above;";
        /// <summary>
        /// Only this text is removed, not the statement it guards: "if(NS4) x();" becomes " x();",
        /// which then runs every time.
        /// </summary>
        private const string REMOVE_CONDITION = "if(NS4)";

        public PresenterHtmlUpdater()
        {
        }

        public static bool CheckFile(string strFileName)
        {
            bool isOld = false;
            int nLine = 0;
            bool done_checking_version = false;
            bool done_adding_version_test = false;
            string line = "";

            VersionInfo oVersion;
            oVersion.MajorVersion = 0;
            oVersion.MinorVersion = 0;
            oVersion.UpdateVersion = 0;

            FileStream oStream = File.OpenRead(strFileName);
            StreamReader oRdr = new StreamReader(oStream);

            try
            {
                do
                {
                    // ReadLine returns null on an empty file, which then reads as one empty line.
                    line = oRdr.ReadLine() ?? "";
                    nLine++;
                    if (!done_checking_version)
                    {
                        // if not checked yet, see if this is version string line
                        if (line.IndexOf(VERSION_STRING) >= 0)
                        {
                            // read version: could be "4.0.0.0" or "5.0.0 (Dev)"
                            oVersion = ParseVersionString(line);
                            // if version is 6.0 or older without update number then flag it
                            if (((oVersion.MajorVersion <= 5) || (oVersion.MajorVersion == 6 && oVersion.MinorVersion == 0)) && oVersion.UpdateVersion == 0)
                            {
                                // this file created by older version
                                done_checking_version = true;
                            }
                        }
                        else if (nLine > 15)
                            break;
                        // As in UpdateFile, nothing after the version line counts until it is old.
                        continue;
                    }
                    // Reached only after an old version line. The marker line itself is skipped,
                    // so the definition search starts on the next line.
                    if (!done_adding_version_test)
                    {
                        if (line.IndexOf(ADD_MARKER) >= 0)
                        {
                            done_adding_version_test = true;
                            continue;
                        }
                        else if (nLine <= 50)
                            continue;
                        else
                            break;
                    }
                    // The first line containing the old definition anywhere in it ends the scan
                    // with true.
                    if (line.IndexOf(IE6_DEFINITION_FIND) >= 0)
                    {
                        isOld = true;
                        break;
                    }
                    if (nLine > 100)
                        break;

                } while (!oRdr.EndOfStream);
            }
            finally
            {
                // close current
                oRdr.Close();
                // Closing in finally releases the file even when ParseVersionString throws.
                oStream.Close();
            }

            return isOld;
        }

        public static VersionInfo ParseVersionString(string strVersion)
        {
            VersionInfo oVersion;
            string version_only = "";

            // Precondition: the string contains VERSION_STRING followed by a space; otherwise
            // versionEnd is -1 and Substring throws.
            int versionStart = strVersion.IndexOf(VERSION_STRING) + VERSION_STRING.Length;
            int versionEnd = strVersion.IndexOf(" ", versionStart);
            oVersion.MajorVersion = 0;
            oVersion.MinorVersion = 0;
            oVersion.UpdateVersion = 0;

            version_only = strVersion.Substring(versionStart, versionEnd - versionStart);
            // split into array by dot delimiter
            string[] pieces = version_only.Split(new Char[] { '.' });
            if (pieces.Length >= 1)
                oVersion.MajorVersion = Convert.ToInt32(pieces[0]);
            if (pieces.Length >= 2)
                oVersion.MinorVersion = Convert.ToInt32(pieces[1]);
            if (pieces.Length >= 3)
                oVersion.UpdateVersion = Convert.ToInt32(pieces[2]);

            return oVersion;
        }

        public static string UpdateVersionString(string strVersion, int nMajorVersion, int nMinorVersion, int nUpdateVersion)
        {
            string newVersion = "";
            int versionStart = strVersion.IndexOf(VERSION_STRING) + VERSION_STRING.Length;
            int versionEnd = strVersion.IndexOf(" ", versionStart);

            newVersion = strVersion.Substring(0, versionStart) + nMajorVersion.ToString() + "." + nMinorVersion.ToString() + "." + nUpdateVersion.ToString() + strVersion.Substring(versionEnd);

            return newVersion;
        }

        public static bool UpdateFile(string strFileName)
        {
            bool isOld = false;
            int nLine = 0;
            bool done_checking_version = false;
            bool done_adding_version_test = false;
            bool done_with_definition = false;
            string line = "";

            string strDir = Path.GetDirectoryName(strFileName);
            string strName = Path.GetFileNameWithoutExtension(strFileName);
            string strExt = Path.GetExtension(strFileName);
            // Names are probed until one is not on disk: temp.html, then temp0.html, temp1.html;
            // likewise page_backup.html, then page_backup0.html.
            string strTempFileName = strDir + "\\temp.html";
            string strBackupFileName = strDir + "\\" + strName + "_backup" + strExt;
            int nTryBackup = 0;

            VersionInfo oVersion;
            oVersion.MajorVersion = 0;
            oVersion.MinorVersion = 0;
            oVersion.UpdateVersion = 0;

            // The reader and the writer are given the same encoding, so unchanged lines go back
            // out in the encoding they were read with.
            Encoding encoding = Encoding.Default;

            FileStream oStream = File.OpenRead(strFileName);
            StreamReader oRdr = new StreamReader(oStream, encoding);

            // make file names unique
            while (File.Exists(strTempFileName))
            {
                strTempFileName = strDir + "\\temp" + nTryBackup.ToString() + ".html";
                nTryBackup++;
            }
            // Reset so the backup suffixes also start at 0.
            nTryBackup = 0;
            while (File.Exists(strBackupFileName))
            {
                strBackupFileName = strDir + "\\" + strName + "_backup" + nTryBackup.ToString() + strExt;
                nTryBackup++;
            }

            // open temp stream to write
            FileStream oStreamTemp = File.Create(strTempFileName);
            StreamWriter oWrtr = new StreamWriter(oStreamTemp, encoding);

            try
            {
                do
                {
                    // A null from ReadLine becomes an empty line, so an empty input yields a
                    // one-line copy, which is deleted because isOld stays false.
                    line = oRdr.ReadLine() ?? "";
                    nLine++;
                    // A version line that is not old is copied as it is and the search goes on.
                    if (!done_checking_version)
                    {
                        // if not checked yet, see if this is version string line
                        if (line.IndexOf(VERSION_STRING) >= 0)
                        {
                            // read version: could be "4.0.0.0" or "5.0.0 (Dev)"
                            oVersion = ParseVersionString(line);
                            // if version is 6.0 or older without update number then flag it
                            if (((oVersion.MajorVersion <= 5) || (oVersion.MajorVersion == 6 && oVersion.MinorVersion == 0)) && oVersion.UpdateVersion == 0)
                            {
                                // this file created by older version
                                done_checking_version = true;
                                // For example "6.0 (Dev)" becomes "6.0.1 (Dev)".
                                line = UpdateVersionString(line, oVersion.MajorVersion, oVersion.MinorVersion, 1);
                            }
                        }
                        else if (nLine > 15)
                            break;

                        // write this line to new html
                        oWrtr.WriteLine(line);
                    }
                    else
                    {
                        if (!done_adding_version_test)
                        {
                            // write current line
                            oWrtr.WriteLine(line);
                            if (line.IndexOf(ADD_MARKER) >= 0)
                            {
                                done_adding_version_test = true;
                                // add the new lines after current
                                oWrtr.WriteLine(IE6ABOVE_LINE1);
                                oWrtr.WriteLine(IE6ABOVE_LINE2);
                                oWrtr.WriteLine(IE6ABOVE_LINE3);
                                oWrtr.WriteLine(IE6ABOVE_LINE4);
                                oWrtr.WriteLine(IE6ABOVE_LINE5);

                            }
                            if (nLine > 60)
                                break;

                        }
                        else if (!done_with_definition)
                        {
                            // The whole line, indentation included, becomes the replacement. Only
                            // this step sets isOld.
                            if (line.IndexOf(IE6_DEFINITION_FIND) >= 0)
                            {
                                isOld = true;
                                done_with_definition = true;
                                line = IE6_DEFINITION_REPLACE;
                            }
                            oWrtr.WriteLine(line);
                        }
                        else
                        {
                            // now we need to remove non targetted browser conditions
                            if (oVersion.MajorVersion <= 4)
                            {
                                // Later lines are copied; the NS4 text is stripped only when the
                                // major version is 4 or below, and Replace removes every
                                // occurrence on the line.
                                if (line.IndexOf(REMOVE_CONDITION) >= 0)
                                {
                                    line = line.Replace(REMOVE_CONDITION, "");
                                }
                            oWrtr.WriteLine(line);
                            }
                            else
                            {
                                oWrtr.WriteLine(line);
                            }
                        }

                    }
                } while (!oRdr.EndOfStream);
            }
            catch
            {
                // drop the partial copy
                oWrtr.Close();
                // The writer is closed first so its handle no longer holds the temp file when it
                // is deleted; finally closes it again, which has no further effect.
                ZipRename.FileHelper.DeleteFile(strTempFileName);
                throw;
            }
            finally
            {
                // close current
                oRdr.Close();
                oStream.Close();
                // close temp
                oWrtr.Close();
                oStreamTemp.Close();
            }

            // replace html with the updated copy, otherwise drop the temp file
            if (isOld)
            {
                // This runs after the finally block, so both streams are closed and this method
                // holds neither file open.
                ZipRename.FileHelper.ReplaceFile(strTempFileName, strFileName, strBackupFileName);
                // also remove backup file
                ZipRename.FileHelper.DeleteFile(strBackupFileName);
            }
            else
            {
                ZipRename.FileHelper.DeleteFile(strTempFileName);
            }

            return isOld;
        }
    }
}
