/*
 * Deletes one file when a using block ends; Dispose does nothing if the file no longer exists.
 */
using System;
using System.IO;

namespace PaintDotNet.Setup
{
    public sealed class DeleteFileOnDispose
        : IDisposable
    {
        private readonly string path;

        public DeleteFileOnDispose(string path)
        {
            this.path = path;
        }

        public void Dispose()
        {
            if (File.Exists(this.path))
            {
                File.Delete(this.path);
            }
        }
    }
}
