/*
 * Deletes a directory and everything under it when a using block ends; Dispose does nothing if the
 * directory is already gone.
 */
using System;
using System.IO;

namespace PaintDotNet.Setup
{
    public sealed class DeleteDirectoryOnDispose
        : IDisposable
    {
        private readonly string path;

        public DeleteDirectoryOnDispose(string path)
        {
            this.path = path;
        }

        public void Dispose()
        {
            if (Directory.Exists(this.path))
            {
                Directory.Delete(this.path, true);
            }
        }
    }
}
