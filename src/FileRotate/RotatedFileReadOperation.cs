/*
 * Reads a rotated file through an injected reader callback, trying candidate files in the order
 * given. It logs each outcome on that file's status, so failed reads feed the corruption test in
 * RotatedFileStatus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.UtilsLib.FileRotate
{
    public class RotatedFileReadOperation<T> : RotatedFileOperation
    {
        private readonly Func<string, T> m_readFromFile;

        public RotatedFileReadOperation(Func<string, T> readFromFile,
                                        Func<string, bool> fileExists,
                                        Action<string> deleteFile) : base(fileExists, deleteFile)
        {
            m_readFromFile = readFromFile;
        }

        /// <summary>
        /// Makes one read attempt for each specified file in sequence, stopping at the first read success
        /// </summary>
        internal T MakeReadAttempts(IEnumerable<RotatedFileStatus> validStatuses,
                                    IComposesSequencedFilePaths filePathsComposer,
                                    out ulong readSequenceNumber,
                                    out string readFilePath)
        {
            // Statuses without a sequence number have no file path, so they are skipped.
            var statusesWithNumbers = validStatuses.Where(fs => fs.CurrentSequenceNumber.HasValue);
            foreach (var status in statusesWithNumbers)
            {
                var filePath = filePathsComposer.ComposeFilePath(status.CurrentSequenceNumber.Value);

                TraceMessage(TraceEventType.Verbose, $"File rotation attempting read from '{filePath}'");
                try
                {
                    // Any exception from the reader counts as a failed read, and the loop moves on
                    // to the next candidate. When called from FileRotator, that candidate is the
                    // next older valid file.
                    var retVal = m_readFromFile(filePath);
                    status.LogEventNow(FileEvent.SuccessfulRead, filePath);
                    readSequenceNumber = status.CurrentSequenceNumber.Value;
                    readFilePath = filePath;
                    return retVal;
                }
                catch (Exception e)
                {
                    TraceMessage(TraceEventType.Error, $"File rotation failed to read from '{filePath}' with {e}");
                    status.LogEventNow(FileEvent.FailedRead, filePath);
                }
            }

            // Reached when every candidate failed or none was given: the result is default(T),
            // with sequence number 0 and an empty path.
            readSequenceNumber = 0;
            readFilePath = string.Empty;
            return default(T);
        }
    }
}
