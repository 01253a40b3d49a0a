/*
 * Keeps a list of temporary file paths and deletes those that still exist, either on request or
 * when the pool is disposed or finalized; the disposal flag limits disposal to one deletion pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;

namespace ZipRename
{
    public class TempFilePool : List<string>, IDisposable
    {
        private bool disposed = false;

        #region Public Methods

        public void DeleteFiles()
        {
            // Paths that are already gone are skipped, and any exception from one delete is
            // swallowed so the remaining files are still tried.
            for (int i = 0; i < Count; i++)
            {
                String fn = this[i];
                if (File.Exists(fn))
                {
                    try
                    {
                        FileHelper.DeleteFile(fn);
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposing argument is not checked, so finalization also deletes the files.
            if (!this.disposed)
            {
                this.DeleteFiles();
            }
            this.disposed = true;
        }
        ~TempFilePool()
        {
            this.Dispose(false);
        }

        #endregion
    }
}
