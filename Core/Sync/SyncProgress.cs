using System;

namespace Valdefen.TalbeNo.Core.Sync
{
    public class SyncProgress
    {
        public enum ProgressStatus
        {
            /// <summary>
            /// A sync started or ended.
            /// </summary>
            StateChange,
            Sync
        }

        public SyncProgress(ProgressStatus status, double? progress)
        {
            Status = status;
            Progress = progress;
        }

        public ProgressStatus Status { get; }

        /// <summary>
        /// A percentage; NaN while the progress can't be measured.
        /// </summary>
        public double? Progress { get; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(SyncProgress progress)
        {
            Progress = progress;
        }

        public SyncProgress Progress { get; }
    }
}
