/*
 * Contract to list existing sequence numbers and map any number to its file path.
 */
using System.Collections.Generic;

namespace PRIRORA.UtilsLib.FileRotate;

public interface IComposesSequencedFilePaths {
    IEnumerable<ulong> ExistingSequenceNumbers { get; }
    string ComposeFilePath(ulong sequenceNumber);
}
