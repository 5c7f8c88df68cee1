/*
 * Checks FileRotator. It writes to a fixed number of slots, drops the oldest file, and reads the
 * newest file that can be read. NumberedFiles maps sequence numbers to "n.txt" in a temporary
 * folder. Shared read and write operations use plain file calls, and the read turns the content
 * "corrupt" into a failed read. The tests cover restarting from existing files, corrupt files,
 * failed writes and how statuses are ordered.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.UtilsLib.FileRotate;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class FileRotatorTests
    {
        /// <summary>
        /// Numbered files "1.txt", "2.txt" ... in one folder.
        /// </summary>
        private sealed class NumberedFiles : IComposesSequencedFilePaths
        {
            private readonly string m_folder;

            public NumberedFiles(string folder)
            {
                m_folder = folder;
            }

            /// <summary>
            /// Every .txt name in the folder must parse as a ulong, or this enumeration throws.
            /// </summary>
            public IEnumerable<ulong> ExistingSequenceNumbers =>
                Directory.GetFiles(m_folder, "*.txt").Select(path => ulong.Parse(Path.GetFileNameWithoutExtension(path)));

            public string ComposeFilePath(ulong sequenceNumber)
            {
                return Path.Combine(m_folder, sequenceNumber + ".txt");
            }
        }

        /// <summary>
        /// A file whose whole text is "corrupt" throws InvalidDataException, which the rotator is
        /// expected to record as FailedRead before it deletes the file.
        /// </summary>
        private static readonly RotatedFileReadOperation<string> s_read = new RotatedFileReadOperation<string>(
            path => File.ReadAllText(path) is var text && text != "corrupt" ? text : throw new InvalidDataException(path),
            File.Exists,
            File.Delete);

        private static bool Write(FileRotator rotator, ulong sequenceNumber, string text)
        {
            // The write delegate always reports success, so these writes fail only if the rotator
            // itself refuses them.
            return rotator.WriteToRotatedFile(new RotatedFileWriteOperation<string>(text, sequenceNumber, (data, path) =>
            {
                File.WriteAllText(path, data);
                return true;
            }, File.Exists, File.Delete));
        }

        private static string[] FileNames(string folder)
        {
            return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name).ToArray();
        }

        [Fact]
        public void WritesRotateThroughTheFilesAndReadsTakeTheNewest()
        {
            using var temp = new TempFolder();
            var folder = temp.FullName;
            var trace = TestSupport.CreateTrace(out _);
            // There are two slots, so the third write replaces the file holding sequence 1.
            var rotator = new FileRotator(new NumberedFiles(folder), 2, trace);

            Assert.True(Write(rotator, 1, "one"));
            Assert.True(Write(rotator, 2, "two"));
            Assert.True(Write(rotator, 3, "three"));

            Assert.Equal(new[] { "2.txt", "3.txt" }, FileNames(folder));
            Assert.Equal("three", rotator.ReadFromRotatedFile(s_read, out var sequenceNumber, out var path));
            Assert.Equal(3UL, sequenceNumber);
            Assert.Equal(Path.Combine(folder, "3.txt"), path);

            // A new rotator on the same folder must call InitialiseFromExistingSequenceNumbers to
            // find 2.txt and 3.txt; then writing 4 drops 2.txt, the oldest.
            var restarted = new FileRotator(new NumberedFiles(folder), 2, trace);
            restarted.InitialiseFromExistingSequenceNumbers();
            Assert.Equal("three", restarted.ReadFromRotatedFile(s_read, out sequenceNumber, out _));
            Assert.True(Write(restarted, 4, "four"));
            Assert.Equal(new[] { "3.txt", "4.txt" }, FileNames(folder));

            using var untracedTemp = new TempFolder();
            // A null trace is accepted, and with one slot only the newest file survives.
            var untraced = new FileRotator(new NumberedFiles(untracedTemp.FullName), 1, null);
            Assert.True(Write(untraced, 1, "one"));
            Assert.True(Write(untraced, 2, "two"));
            Assert.Equal(new[] { "2.txt" }, FileNames(untracedTemp.FullName));
        }

        [Fact]
        public void ACorruptFileIsDroppedAndItsSlotIsWrittenNext()
        {
            using var temp = new TempFolder();
            var folder = temp.FullName;
            var rotator = new FileRotator(new NumberedFiles(folder), 2, TestSupport.CreateTrace(out _));
            Write(rotator, 1, "one");
            Write(rotator, 2, "corrupt");

            // The newest file, 2.txt, is corrupt, so the read falls back to sequence 1 and 2.txt
            // is deleted, leaving that slot's status with no sequence number.
            Assert.Equal("one", rotator.ReadFromRotatedFile(s_read, out var sequenceNumber, out _));
            Assert.Equal(1UL, sequenceNumber);
            Assert.Equal(new[] { "1.txt" }, FileNames(folder));
            var statuses = rotator.AllFilesStatuses.ToArray();
            Assert.Contains(statuses, status => status.CurrentSequenceNumber == null && status.EventsLog.HasEvent(FileEvent.FailedRead) && status.EventsLog.HasEvent(FileEvent.SuccessfulDelete));

            // Sequence 3 goes into the slot freed by the deleted file, so 1.txt is kept.
            Write(rotator, 3, "three");
            Assert.Equal(new[] { "1.txt", "3.txt" }, FileNames(folder));
            // A fresh rotator that is not initialised from the folder reads nothing, even though
            // 1.txt and 3.txt exist, and reports an empty path and sequence 0.
            Assert.Null(new FileRotator(new NumberedFiles(folder), 1, TestSupport.CreateTrace(out _)).ReadFromRotatedFile(s_read, out sequenceNumber, out var noPath));
            Assert.Equal(("", 0UL), (noPath, sequenceNumber));
        }

        [Fact]
        public void AFailedWriteLeavesTheSlotAsItWas()
        {
            using var temp = new TempFolder();
            var folder = temp.FullName;
            var rotator = new FileRotator(new NumberedFiles(folder), 1, TestSupport.CreateTrace(out _));
            Write(rotator, 1, "one");

            // A write delegate that returns false makes the write fail, and the slot keeps
            // sequence 1 with FailedWrite as its latest event.
            Assert.False(rotator.WriteToRotatedFile(new RotatedFileWriteOperation<string>("two", 2, (data, path) => false, File.Exists, File.Delete)));

            var status = rotator.AllFilesStatuses.Single();
            Assert.Equal(1UL, status.CurrentSequenceNumber);
            Assert.Equal(FileEvent.FailedWrite, status.EventsLog.MostRecentEvent.Event);
            // EventCount must match the length of AllEvents, and a new log starts at 0.
            Assert.Equal(status.EventsLog.AllEvents.Length, status.EventsLog.EventCount);
            Assert.Equal(0, new FileEventsLog().EventCount);
            Assert.Equal("one", rotator.ReadFromRotatedFile(s_read, out _, out _));
        }

        [Fact]
        public void StatusesAreOrderedByTheirLatestSuccessfulRead()
        {
            var trace = TestSupport.CreateTrace(out _);
            var a = new RotatedFileStatus(trace);
            var b = new RotatedFileStatus(trace);
            var unread = new RotatedFileStatus(trace);
            a.LogEventNow(FileEvent.SuccessfulRead, "a");
            b.LogEventNow(FileEvent.SuccessfulRead, "b");
            a.LogEventNow(FileEvent.SuccessfulRead, "a");

            // a's second read is the latest, so b comes first; a status with no successful read is
            // left out of the ordering.
            Assert.Equal(new[] { b, a }, new[] { a, b, unread }.OrderByLeastRecentlyRead());
        }
    }
}
