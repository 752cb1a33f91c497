/*
 * Defines PrerequisiteState and the abstract Prerequisite. Each subclass supplies names, a state
 * check, a download URL and an install step, and by default has no prerequisites of its own.
 * Equality goes by value, meaning the same runtime type, DisplayName and FileName, so Distinct and
 * List.IndexOf treat separately created instances as the same.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PaintDotNet.Setup
{
    public enum PrerequisiteState
    {
        NotInstalledOrAllUsers,
        Installed
    }

    public abstract class Prerequisite
    {
        public abstract string DisplayName
        {
            get;
        }

        public abstract string FileName
        {
            get;
        }

        public virtual IEnumerable<Prerequisite> EnumeratePrerequisites()
        {
            return Enumerable.Empty<Prerequisite>();
        }

        public abstract PrerequisiteState GetState();

        public abstract Uri GetDownloadUrl(EventHandler<ProgressEventArgs> progressCallback, CancellationToken cancelToken);

        public abstract InstallResult Install(string path);

        public override bool Equals(object obj)
        {
            // The type check keeps two different subclasses from ever being equal, even when their
            // names match.
            return obj is Prerequisite other
                && other.GetType() == this.GetType()
                && other.DisplayName == this.DisplayName
                && other.FileName == this.FileName;
        }

        public override int GetHashCode()
        {
            // The hash uses the same two names as Equals, so equal objects always hash alike.
            return this.DisplayName.GetHashCode() ^ this.FileName.GetHashCode();
        }
    }
}
