using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace JalviRio.ZalveRex.Rotator.Classes
{
    /// <summary>
    /// The device list, kept as XML: each device's Name, Address, Port, Presets, BackgroundImage
    /// and IsSimulator.
    /// </summary>
    public class Configuration
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Configuration));

        public static Configuration Current { get; private set; }
        public List<Client.Device> Devices { get; set; } = new List<Client.Device>();
        private string path;

        /// <summary>
        /// A missing file gives an empty device list; Save writes to the same path.
        /// </summary>
        public static void Load(string path)
        {
            if (File.Exists(path))
                using (var stream = File.OpenRead(path))
                    Current = (Configuration)Serializer.Deserialize(stream);
            else
                Current = new Configuration();
            Current.path = path;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
                Serializer.Serialize(stream, this);
        }
    }
}
