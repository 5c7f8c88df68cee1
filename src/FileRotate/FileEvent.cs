/*
 * Outcomes of file reads, writes and deletes, each either successful or failed.
 */
namespace PRIRORA.UtilsLib.FileRotate;

public enum FileEvent {
    SuccessfulRead,
    SuccessfulWrite,
    SuccessfulDelete,
    FailedRead,
    FailedWrite,
    FailedDelete,
}
