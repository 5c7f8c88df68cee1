/*
 * Static helpers that write a T to a file or stream and read it back with BinaryFormatter,
 * XmlSerializer or DataContractSerializer. File writers create a missing parent folder, overwrite
 * any existing file through an exclusive 16 KB-buffered stream, and flush to disk before closing;
 * file readers open read-only while letting others read. XmlSerializer instances come from
 * XmlSerializerManager, keyed by T and the extra types.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace PRIRORA.UtilsLib
{
	[Serializable]
	[DataContract]
	public class FileSerializableObject<T> where T : class
	{
		/// <summary>
		/// Write buffer size used when serializing to a file.
		/// </summary>
		const int WriteBufferLen = 16 * 1024;

		#region Serialize/Deserialize
		public static void SerializeViaBinaryFormatter(T data, string fullFilePath)
		{
			CreateFolderPath(fullFilePath);
			using (var fs = new FileStream(fullFilePath, FileMode.Create, FileAccess.Write, FileShare.None, WriteBufferLen, FileOptions.None))
			{
				new BinaryFormatter().Serialize(fs, data);
				// Flush(true) pushes operating system buffers to the disk, not only the stream's
				// own buffer, before the file is closed.
				fs.Flush(true);
			}
		}

		public static T DeserializeViaBinaryFormatter(string fullFilePath, SerializationBinder serializationBinder = null)
		{
			using (var fs = new FileStream(fullFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				var formatter = new BinaryFormatter();
				// Without a binder the formatter resolves types from the assembly and type names
				// recorded in the stream.
				if (serializationBinder != null)
				{
					formatter.Binder = serializationBinder;
				}
				return (T)formatter.Deserialize(fs);
			}
		}

		public static void SerializeViaXmlSerializer(T data, string fullFilePath, Type[] extraTypes = null)
		{
			CreateFolderPath(fullFilePath);
			using (var fs = new FileStream(fullFilePath, FileMode.Create, FileAccess.Write, FileShare.None, WriteBufferLen, FileOptions.None))
			{
				var xs = XmlSerializerManager.GetXmlSerializer(typeof(T), extraTypes);
				xs.Serialize(fs, data);
				fs.Flush(true);
			}
		}

		public static void SerializeViaDataContractSerializer(T data, string fullFilePath, Type[] extraTypes = null)
		{
			CreateFolderPath(fullFilePath);
			using (var fs = new FileStream(fullFilePath, FileMode.Create, FileAccess.Write, FileShare.None, WriteBufferLen, FileOptions.None))
			{
				// A null extraTypes becomes an empty array for the serializer constructor.
				var ds = new DataContractSerializer(typeof(T), extraTypes ?? Array.Empty<Type>());
				ds.WriteObject(fs, data);
				fs.Flush(true);
			}
		}

		/// <summary>
		/// Writes at the stream's current position and leaves flushing and closing the stream to
		/// the caller.
		/// </summary>
		public static void SerializeToStreamViaXmlSerializer(T data, Stream s, Type[] extraTypes = null)
		{
			var xs = XmlSerializerManager.GetXmlSerializer(typeof(T), extraTypes);
			xs.Serialize(s, data);
		}

		public static T DeserializeViaDataContractSerializer(string fullFilePath, Type[] extraTypes = null)
		{
			using (var fs = new FileStream(fullFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				DataContractSerializer ds = new DataContractSerializer(typeof(T), extraTypes ?? Array.Empty<Type>());

				var obj = (T)ds.ReadObject(fs);
				// An object implementing IXmlDeserializationCallback is handed the serializer that
				// produced it once reading finishes.
				if (obj is IXmlDeserializationCallback deserializationCallback)
				{
					deserializationCallback.OnXmlDeserialization(ds);
				}
				return obj;
			}
		}

		public static T DeserializeViaXmlSerializer(string fullFilePath, Type[] extraTypes = null)
		{
			using (var fs = new FileStream(fullFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				var xs = XmlSerializerManager.GetXmlSerializer(typeof(T), extraTypes);
				var obj = (T)xs.Deserialize(fs);
				if (obj is IXmlDeserializationCallback deserializationCallback)
				{
					deserializationCallback.OnXmlDeserialization(xs);
				}
				return obj;
			}
		}

		/// <summary>
		/// Unlike the file reader, this sends no IXmlDeserializationCallback notification.
		/// </summary>
		public static T DeserializeFromStreamViaXmlSerializer(Stream s, Type[] extraTypes = null)
		{
			var xs = XmlSerializerManager.GetXmlSerializer(typeof(T), extraTypes);
			return (T)xs.Deserialize(s);
		}
		#endregion

		private static void CreateFolderPath(string fullFilePath)
		{
			var folderPath = Path.GetDirectoryName(fullFilePath);
			// GetDirectoryName gives an empty string for a bare file name and null for a root
			// path; in both cases no folder is created.
			if ((Directory.Exists(folderPath) == false) && (!String.IsNullOrEmpty(folderPath)))
				Directory.CreateDirectory(folderPath);
		}
	}
}
