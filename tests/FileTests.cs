/*
 * Checks the file helpers. It compares FileInfo objects by full name, saves and loads a Preset
 * through the binary, XML and DataContract serializers, and watches file and folder sizes. Preset
 * records whether an XML deserialization callback ran, which shows which load paths invoke it. The
 * size check relies on the shared FileSizeMonitor.Instance, so it stops its monitoring in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Serialization;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class FileTests
    {
        [Serializable]
        [DataContract]
        public class Preset : IXmlDeserializationCallback
        {
            [DataMember]
            public string Name { get; set; }

            [DataMember]
            public int Level { get; set; }

            [XmlIgnore]
            public bool Rebuilt { get; set; }

            public void OnXmlDeserialization(object serializer)
            {
                Rebuilt = true;
            }
        }

        [Fact]
        public void FilesCompareByFullName()
        {
            var folder = Path.GetTempPath();
            var comparer = new FileInfoFullNameEqualityComparer();
            var file = new FileInfo(Path.Combine(folder, "a.txt"));
            // FileInfo resolves the "." segment in FullName, so both objects name the same file.
            var sameFile = new FileInfo(Path.Combine(folder, ".", "a.txt"));

            Assert.True(comparer.Equals(file, sameFile));
            Assert.Equal(comparer.GetHashCode(file), comparer.GetHashCode(sameFile));
            // Names that differ only in case are expected to compare unequal.
            Assert.False(comparer.Equals(file, new FileInfo(Path.Combine(folder, "A.txt"))));
            Assert.Single(new HashSet<FileInfo>(new[] { file, sameFile }, comparer));
        }

        [Fact]
        public void ObjectsAreSavedAndLoadedAsBinaryXmlAndDataContract()
        {
            using var temp = new TempFolder();
            // The nested folder does not exist yet, so the save calls must create it for these
            // writes to succeed.
            var folder = Path.Combine(temp.FullName, "nested");
            var preset = new Preset { Name = "Vocal", Level = 7 };

            FileSerializableObject<Preset>.SerializeViaBinaryFormatter(preset, Path.Combine(folder, "preset.bin"));
            var fromBinary = FileSerializableObject<Preset>.DeserializeViaBinaryFormatter(Path.Combine(folder, "preset.bin"));
            Assert.Equal(("Vocal", 7), (fromBinary.Name, fromBinary.Level));

            FileSerializableObject<Preset>.SerializeViaXmlSerializer(preset, Path.Combine(folder, "preset.xml"));
            var fromXml = FileSerializableObject<Preset>.DeserializeViaXmlSerializer(Path.Combine(folder, "preset.xml"));
            // Loading XML from a file sets Rebuilt, and the DataContract load below does too, so
            // the callback ran on both paths.
            Assert.Equal(("Vocal", 7, true), (fromXml.Name, fromXml.Level, fromXml.Rebuilt));

            FileSerializableObject<Preset>.SerializeViaDataContractSerializer(preset, Path.Combine(folder, "preset.dc.xml"));
            var fromDataContract = FileSerializableObject<Preset>.DeserializeViaDataContractSerializer(Path.Combine(folder, "preset.dc.xml"));
            Assert.Equal(("Vocal", 7, true), (fromDataContract.Name, fromDataContract.Level, fromDataContract.Rebuilt));

            using var stream = new MemoryStream();
            FileSerializableObject<Preset>.SerializeToStreamViaXmlSerializer(preset, stream);
            stream.Position = 0;
            var fromStream = FileSerializableObject<Preset>.DeserializeFromStreamViaXmlSerializer(stream);
            // The stream-based XML load leaves Rebuilt false, so that path does not invoke the
            // callback.
            Assert.Equal(("Vocal", 7, false), (fromStream.Name, fromStream.Level, fromStream.Rebuilt));

            using var nameStream = new MemoryStream();
            // The Preset write goes to a stream that is then discarded; it only has to accept an
            // extra known type without throwing.
            FileSerializableObject<Preset>.SerializeToStreamViaXmlSerializer(preset, new MemoryStream(), new[] { typeof(string) });
            FileSerializableObject<string>.SerializeToStreamViaXmlSerializer("Vocal", nameStream, new[] { typeof(Preset) });
            nameStream.Position = 0;
            Assert.Equal("Vocal", FileSerializableObject<string>.DeserializeFromStreamViaXmlSerializer(nameStream, new[] { typeof(Preset) }));
        }

        [Fact]
        public void FileSizeMonitorRaisesItsEventsOnceAFileOrFolderIsTooLarge()
        {
            // FileLengthToDiskSize maps 1000 bytes to 1050.
            Assert.Equal(1050, FileSizeUtils.FileLengthToDiskSize(1000));
            using var temp = new TempFolder();
            var folder = temp.FullName;
            var file = Path.Combine(folder, "big.log");
            File.WriteAllBytes(file, new byte[1000]);
            File.WriteAllBytes(Path.Combine(folder, "ignored.dat"), new byte[5000]);
            using var fileTooLarge = new ManualResetEventSlim();
            using var folderTooLarge = new ManualResetEventSlim();
            using var ignoredTooLarge = new ManualResetEventSlim();
            var monitor = FileSizeMonitor.Instance;

            // The only .log file is 1000 bytes, and the filter excludes the 5000-byte ignored.dat.
            // The test expects the 1050 limit never to be reported while both 1000 limits are.
            monitor.StartMonitoringDirectory(folder, info => info.Extension == ".log", 1050, (sender, args) => ignoredTooLarge.Set());
            monitor.StartMonitoringFile(file, 1000, (sender, args) => fileTooLarge.Set());
            monitor.StartMonitoringDirectory(folder, info => info.Extension == ".log", 1000, (sender, args) => folderTooLarge.Set());
            try
            {
                // Reporting is not immediate, so each event is awaited for up to 15 seconds.
                Assert.True(fileTooLarge.Wait(15000));
                Assert.True(folderTooLarge.Wait(15000));
                Assert.False(ignoredTooLarge.IsSet);
            }
            finally
            {
                // The monitor is a shared instance, so both registrations are removed even when an
                // assertion fails.
                monitor.StopMonitoringFile(file);
                monitor.StopMonitoringDirectory(folder);
            }
        }
    }
}
