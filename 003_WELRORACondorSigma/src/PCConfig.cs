using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The configuration of this PC, kept in one XML file: the optional MEF modules, the
    /// additional information for picture file names and the positions and counters kept per sensor.
    /// </summary>
    public class PCConfig
    {
        private const string RootElement = "PCConfig";
        private readonly object _storeLock = new object();

        public PCConfig(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// The file the configuration is read from and stored to.
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// The optional modules found on a developer machine; null until they have been located.
        /// </summary>
        public List<SelectableMEFAssemblyNameAndPath> MEFAssembliesOptionalDeveloperMachine { get; set; }

        /// <summary>
        /// The encoded description of what is added to picture file names; null when nothing is added.
        /// </summary>
        public byte[] AdditionalPathInformation { get; set; }

        /// <summary>
        /// The storage of each sensor, by serial number; lock it while changing or reading it.
        /// </summary>
        public Dictionary<string, SensorSpecificStorage> SensorSpecificStorages { get; } = new Dictionary<string, SensorSpecificStorage>();

        /// <summary>
        /// Reads the configuration from the file; a missing file gives an empty configuration.
        /// </summary>
        public static PCConfig Load(string filePath)
        {
            var config = new PCConfig(filePath);
            if (!File.Exists(filePath))
                return config;

            XElement root = XDocument.Load(filePath).Root;

            XElement mef = root.Element("MEFAssembliesOptionalDeveloperMachine");
            if (mef != null)
            {
                config.MEFAssembliesOptionalDeveloperMachine = mef.Elements("SelectableMEFAssemblyNameAndPath")
                    .Select(element => ReadXmlSerializable(element, new SelectableMEFAssemblyNameAndPath()))
                    .ToList();
            }

            XElement additional = root.Element("AdditionalPathInformation");
            if (additional != null)
            {
                config.AdditionalPathInformation = Convert.FromBase64String(additional.Value);
            }

            XElement storages = root.Element("SensorSpecificStorages");
            if (storages != null)
            {
                foreach (XElement sensor in storages.Elements("Sensor"))
                {
                    var serialNumber = (string)sensor.Attribute("SerialNumber");
                    if (!string.IsNullOrEmpty(serialNumber))
                    {
                        config.SensorSpecificStorages[serialNumber] = ReadXmlSerializable(sensor, new SensorSpecificStorage());
                    }
                }
            }
            return config;
        }

        /// <summary>
        /// Writes the configuration to its file. The file is replaced only once it is written
        /// completely, so a failure leaves the previous one.
        /// </summary>
        public void Store()
        {
            lock (_storeLock)
            {
                var directory = Path.GetDirectoryName(Path.GetFullPath(FilePath));
                Directory.CreateDirectory(directory);
                var tempFile = FilePath + ".tmp";

                using (XmlWriter writer = XmlWriter.Create(tempFile, Utils.MyXmlWriterSettings))
                {
                    writer.WriteStartElement(RootElement);

                    if (MEFAssembliesOptionalDeveloperMachine != null)
                    {
                        writer.WriteStartElement("MEFAssembliesOptionalDeveloperMachine");
                        foreach (var assembly in MEFAssembliesOptionalDeveloperMachine)
                        {
                            writer.WriteStartElement("SelectableMEFAssemblyNameAndPath");
                            assembly.WriteXml(writer);
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }

                    if (AdditionalPathInformation != null)
                    {
                        writer.WriteElementString("AdditionalPathInformation", Convert.ToBase64String(AdditionalPathInformation));
                    }

                    writer.WriteStartElement("SensorSpecificStorages");
                    // Storages are added under this lock when a sensor is first asked for.
                    lock (SensorSpecificStorages)
                    {
                        foreach (var pair in SensorSpecificStorages)
                        {
                            writer.WriteStartElement("Sensor");
                            writer.WriteAttributeString("SerialNumber", pair.Key);
                            pair.Value.WriteXml(writer);
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }

                if (File.Exists(FilePath))
                {
                    File.Replace(tempFile, FilePath, null);
                }
                else
                {
                    File.Move(tempFile, FilePath);
                }
            }
        }

        private static T ReadXmlSerializable<T>(XElement element, T item) where T : System.Xml.Serialization.IXmlSerializable
        {
            using (XmlReader reader = element.CreateReader())
            {
                reader.MoveToContent();
                item.ReadXml(reader);
            }
            return item;
        }
    }
}
