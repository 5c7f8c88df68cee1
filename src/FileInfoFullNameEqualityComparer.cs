/*
 * Treats two FileInfo objects as equal when their FullName strings match ordinally, case included,
 * and hashes that same string so hashing agrees with equality.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PRIRORA.UtilsLib
{
	public class FileInfoFullNameEqualityComparer : IEqualityComparer<FileInfo>
	{
		public bool Equals(FileInfo x, FileInfo y)
		{
			return x.FullName.Equals(y.FullName, StringComparison.Ordinal);
		}

		public int GetHashCode(FileInfo obj)
		{
			return obj.FullName.GetHashCode();
		}
	}
}
