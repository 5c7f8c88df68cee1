/*
 * Writes one data value to the file path for a given sequence number through an injected writer
 * callback. On success, it moves the slot's status to that number.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.UtilsLib.FileRotate
{
    public class RotatedFileWriteOperation<T> : RotatedFileOperation
    {
        private readonly T m_data;
        private readonly Func<T, string, bool> m_writeToFile;
        public RotatedFileWriteOperation(T data,
                                         ulong sequenceNumber,
                                         Func<T, string, bool> writeToFile,
                                         Func<string, bool> fileExists,
                                         Action<string> deleteFile) : base(fileExists, deleteFile)
        {
            PriroraAssert.Assert(writeToFile != null);
            m_data = data;
            m_writeToFile = writeToFile;
            SequenceNumber = sequenceNumber;
        }

        public ulong SequenceNumber { get; }

        internal bool MakeWriteAttempts(RotatedFileStatus status, IComposesSequencedFilePaths sequencedFilePathsComposer)
        {
            var filePath = sequencedFilePathsComposer.ComposeFilePath(SequenceNumber);
            // Any existing file at the new path is removed first. If that delete fails, the write
            // is not tried and the status keeps its number.
            if (!DeleteFile(status, filePath))
            {
                return false;
            }
                
            try
            {
                // A writer that returns false and a writer that throws both end in FailedWrite,
                // with the sequence number left unchanged.
                if (m_writeToFile(m_data, filePath))
                {
                    TraceMessage(TraceEventType.Information, $"File rotator wrote to '{filePath}'");
                    // The slot takes the new number only after the data is written, so the caller
                    // can compare the old and new numbers to decide whether the previous file left
                    // the rotation.
                    status.UpdateSequenceNumber(SequenceNumber);
                    status.LogEventNow(FileEvent.SuccessfulWrite, filePath);
                    return true;
                }
                else
                {
                    TraceMessage(TraceEventType.Error, $"File rotator failed to write to '{filePath}'");
                }
            }
            catch (Exception e)
            {
                TraceMessage(TraceEventType.Error, $"File rotator failed to write to '{filePath}' with {e}");
            }
            
            status.LogEventNow(FileEvent.FailedWrite, filePath);
            return false;
            
        }
    }
}
