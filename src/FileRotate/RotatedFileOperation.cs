/*
 * Base class for rotated file reads and writes. It holds the injected existence-check and delete
 * callbacks and an optional trace source. It offers a delete step that records its outcome in a
 * file status's event log.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.UtilsLib.FileRotate
{
    public abstract class RotatedFileOperation
    {
        protected RotatedFileOperation(Func<string, bool> fileExists, Action<string> deleteFile)
        {
            FileExistsFunc = fileExists;
            DeleteFileFunc = deleteFile;
        }

        public TraceSource TraceSource { get; set; }

        private Func<string, bool> FileExistsFunc { get; }
        private Action<string> DeleteFileFunc { get; }

        /// <summary>
        /// Returns true when the file did not exist (logging nothing), when the existence check
        /// threw, or after a successful delete (logging SuccessfulDelete). Returns false only when
        /// the delete callback throws, which logs FailedDelete.
        /// </summary>
        internal bool DeleteFile(RotatedFileStatus status, string filePath)
        {
            try
            {
                if (!FileExistsFunc(filePath))
                {
                    return true;
                }
            
            }
            catch(Exception e)
            {
                TraceMessage(TraceEventType.Error, $"File rotator failed to check existence of '{filePath}' with {e}");
                return true; // nothing to delete
            }
            
            try
            {
                TraceMessage(TraceEventType.Information, $"File rotator deleting '{filePath}'");
                DeleteFileFunc(filePath);
                status.LogEventNow(FileEvent.SuccessfulDelete, filePath);
                return true;
            }
            catch (Exception e)
            {
                TraceMessage(TraceEventType.Error, $"File rotator failed to delete '{filePath}' with {e}");
                status.LogEventNow(FileEvent.FailedDelete, filePath);
            }
            return false;
        }

        protected void TraceMessage(TraceEventType eventType, string format, params object[] args)
        {
            // A null TraceSource makes tracing do nothing.
            TraceSource?.TraceEvent(eventType, 0, format, args);
        }
    }
}
