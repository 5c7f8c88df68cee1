/*
 * Pads a byte length by 5% and truncates, so 1000 bytes gives 1050.
 */
namespace PRIRORA.UtilsLib
{
	public static class FileSizeUtils
	{
		public static long FileLengthToDiskSize(long fileLength)
		{
			return (long)(fileLength * 1.05);
		}
	}
}
