using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.UtilsLib.FileRotate
{
    /// <summary>
    /// A rotated file consists of a collection of sequentially numbered files such that, at any given time, there is a
    /// 'target' file that is being written to (normally the file with the highest sequence number). Reads (usually)
    /// occur from the remaining files, preferring ones with the highest sequence number.
    /// <para>
    /// The files are addressed using a derived type of <see cref="IComposesSequencedFilePaths" />.
    /// </para>
    /// </summary>
    /// <remarks>
    /// This class is not thread safe.
    /// </remarks>
    public sealed class FileRotator
    {
        private readonly IComposesSequencedFilePaths m_filePathsComposer;
        private readonly TraceSource m_traceSource;
        private readonly RotatedFileStatus[] m_rotatedFileStatuses;
        
        /// <summary>
        /// Creates one status slot per cycled file. All slots start with no sequence number.
        /// </summary>
        public FileRotator(IComposesSequencedFilePaths filePathsComposer, uint cycledFileCount, TraceSource traceSource)
        {
            PriroraAssert.Assert(filePathsComposer != null, "filePathsComposer != null");
            PriroraAssert.Assert(cycledFileCount != 0, "cycledFileCount > 0");
            PriroraAssert.Assert(traceSource != null, "traceSource != null");

            m_filePathsComposer = filePathsComposer;
            m_traceSource = traceSource;
            m_rotatedFileStatuses = new RotatedFileStatus[cycledFileCount];
            for(uint i = 0; i < cycledFileCount; i++)
            {
                m_rotatedFileStatuses[i] = new RotatedFileStatus(m_traceSource);
            }
        }

        /// <summary>
        /// Call if we know the rotated file was in a valid state before. Can be subsequently called again by program
        /// if it then detects that the rotated file has become corrupt (via reset of RotatedFileStatus).
        /// </summary>
        public void InitialiseFromExistingSequenceNumbers()
        {
            var i = 0;
            // Keeps the newest distinct numbers, at most one per slot, so the slots fill in
            // descending order. Any slots left over stay free.
            foreach (var sequenceNumber in m_filePathsComposer.ExistingSequenceNumbers.Distinct().OrderByDescending(sequenceNumber => sequenceNumber).Take(m_rotatedFileStatuses.Length))
            {
                m_rotatedFileStatuses[i++].UpdateSequenceNumber(sequenceNumber);
            }
        }

        /// <summary>
        /// Returns copies of the statuses of the various files involved.
        /// Copies avoid intransaction changes to properties of the status messing up what the
        /// caller sees as the result of the operation, and thus having no valid record of the
        /// file status.
        /// </summary>
        public IEnumerable<RotatedFileStatus> AllFilesStatuses
        {
            get
            {
                // Each status is copied, including its events log, so callers get a snapshot that
                // later operations cannot change.
                return m_rotatedFileStatuses.Select(fileStatus => new RotatedFileStatus(fileStatus)).ToArray();
            }
        }

        public T ReadFromRotatedFile<T>(RotatedFileReadOperation<T> fileReadOperation, out ulong readSequenceNumber, out string readFilePath)
            where T : class
        {
            PriroraAssert.Assert(fileReadOperation != null);
            
            // Tries the newest non-corrupt file first. Slots without a number are dropped.
            var validStatuses = m_rotatedFileStatuses
                                    .OrderByDescendingSequenceNumber()
                                    .Where(fileStatus => !fileStatus.IsCorrupt)
                                    .ToArray();
            
            // Failed reads recorded here can mark statuses as corrupt, so the cleanup below must
            // run after this call.
            var retVal =  fileReadOperation.MakeReadAttempts(validStatuses, m_filePathsComposer, out readSequenceNumber, out readFilePath);

            // Delete any corrupt files. This will free up that file slot for a future write.
            // Usually we get here because the file system is corrupted on the drive so we won't further corrupt.
            // However, there is the unusual case where the data model fails to serialise due to some sort of model bug,
            // except we should have caught that bug during development...
            m_rotatedFileStatuses
                    .Where(rfs => rfs.IsCorrupt)
                    .ForEach(rfs =>
                                 {
                                     var path = m_filePathsComposer.ComposeFilePath(rfs.CurrentSequenceNumber.Value);
                                     m_traceSource?.TraceEvent(TraceEventType.Warning, 0, $"File rotator file '{path}' detected as corrupt: deleting");
                                     if (fileReadOperation.DeleteFile(rfs, path))
                                     {
                                         // The slot is cleared only when the delete succeeded.
                                         // Otherwise it stays corrupt and is reconsidered on the
                                         // next read or write.
                                         rfs.UpdateSequenceNumber(null); // release the slot for a future write.
                                     }
                                 });

            return retVal;
        }

        public bool WriteToRotatedFile<T>(RotatedFileWriteOperation<T> fileWriteOperation)
            where T : class
        {
            PriroraAssert.Assert(fileWriteOperation != null);
            // Ensures we write to the first empty file, or, failing that, the one with the lowest sequence number.
            // The aim is to preserve the most recent read copies of the file, which converge to be a duplicate
            // of the most recent file once the file update period has passed. Duplicates allow more robust bootstrap reads.
            // The aim is also to find broken files as soon as possible, preferably by writing to them.
            // If we write always to the most recent file then we are at constant risk of all the files being broken.
            // This technique acts as a basic file filesystem balancer.
            var targetFileStatus = m_rotatedFileStatuses
                                        .FirstOrDefault(rfs => rfs.IsCorrupt &&
                                                               rfs.CurrentSequenceNumber.Value == fileWriteOperation.SequenceNumber) // write the one we tried before
                                ?? m_rotatedFileStatuses.OrderByPreferenceForWriting().FirstOrDefault();

            PriroraAssert.Assert(targetFileStatus != null);
            var targetFileIsCorrupt = targetFileStatus.IsCorrupt;
            // Captured before the write, because a successful write replaces the slot's number.
            var previousCurrentSequenceNumber = targetFileStatus.CurrentSequenceNumber;

            var success = fileWriteOperation.MakeWriteAttempts(targetFileStatus, m_filePathsComposer);
            if (!success)
            {
                return false;
            }

            var currentSequenceNumber = targetFileStatus.CurrentSequenceNumber;

            // Deleting only when the number changed stops a rewrite of the same number from
            // deleting the file just written.
            if ((targetFileIsCorrupt || success) &&
                previousCurrentSequenceNumber != null &&
                currentSequenceNumber != null &&
                currentSequenceNumber != previousCurrentSequenceNumber)
            {
                // The slot now holds a newly written file, so the file it held before leaves the rotation.
                var filePath = m_filePathsComposer.ComposeFilePath(previousCurrentSequenceNumber.Value);
                m_traceSource?.TraceEvent(TraceEventType.Information, 0, $"File rotator file '{filePath}' going out of rotation: deleting");
                fileWriteOperation.DeleteFile(targetFileStatus, filePath);
            }

            return success;
        }
    }
}
