using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using WELRORA.SemiE10SystemStateManager;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The configuration of this PC, kept in one XML file: the MEF modules to compose, the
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
        /// The modules always composed; null until they have been located.
        /// </summary>
        public List<MEFAssemblyNameAndPath> MEFAssembliesFixed { get; set; }

        /// <summary>
        /// The modules composed when selected; null until they have been located.
        /// </summary>
        public List<SelectableMEFAssemblyNameAndPath> MEFAssembliesOptional { get; set; }

        /// <summary>
        /// The modules always composed on a developer machine; null until they have been located.
        /// </summary>
        public List<MEFAssemblyNameAndPath> MEFAssembliesFixedDeveloperMachine { get; set; }

        /// <summary>
        /// The optional modules found on a developer machine; null until they have been located.
        /// </summary>
        public List<SelectableMEFAssemblyNameAndPath> MEFAssembliesOptionalDeveloperMachine { get; set; }

        /// <summary>
        /// Which stack light state shows which SEMI E10 system state; the default mapping until one is stored.
        /// </summary>
        public ISemiE10ToStacklightStateMapper SemiE10ToStacklightStateMapper { get; set; } = new SemiE10ToStacklightStateMapper();

        /// <summary>
        /// Where the stage goes when the tester starts; null when the database holds none. Taken from
        /// the database (<see cref="GetInitialAndUnloadPositionFromDatabase"/>), not stored in the file.
        /// </summary>
        public Position InitialPosition { get; private set; }

        /// <summary>
        /// Where the stage goes to load and unload samples (and to be cleaned); null when the database
        /// holds none. Taken from the database, not stored in the file.
        /// </summary>
        public Position UnloadPosition { get; private set; }

        /// <summary>
        /// Takes the initial and unload position of the tester from its settings in the database; a
        /// tester the database does not know has none.
        /// </summary>
        public void GetInitialAndUnloadPositionFromDatabase(ITester tester)
        {
            TSET_TesterSettings testerSettings = tester == null ? null : DataRepository.GetInstance().TryGetTesterSettingFromSerialNr(tester.SerialNumber);
            InitialPosition = testerSettings?.TSET_InitialPosition;
            UnloadPosition = testerSettings?.TSET_UnloadPosition;
        }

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

            config.MEFAssembliesFixed = ReadModules(root, "MEFAssembliesFixed", () => new MEFAssemblyNameAndPath());
            config.MEFAssembliesOptional = ReadModules(root, "MEFAssembliesOptional", () => new SelectableMEFAssemblyNameAndPath());
            config.MEFAssembliesFixedDeveloperMachine = ReadModules(root, "MEFAssembliesFixedDeveloperMachine", () => new MEFAssemblyNameAndPath());
            config.MEFAssembliesOptionalDeveloperMachine = ReadModules(root, "MEFAssembliesOptionalDeveloperMachine", () => new SelectableMEFAssemblyNameAndPath());

            XElement mapper = root.Element("SemiE10ToStacklightStateMapper");
            if (mapper != null && config.SemiE10ToStacklightStateMapper is IXmlSerializable serializableMapper)
            {
                ReadXmlSerializable(mapper, serializableMapper);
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

                    WriteModules(writer, "MEFAssembliesFixed", MEFAssembliesFixed);
                    WriteModules(writer, "MEFAssembliesOptional", MEFAssembliesOptional);
                    WriteModules(writer, "MEFAssembliesFixedDeveloperMachine", MEFAssembliesFixedDeveloperMachine);
                    WriteModules(writer, "MEFAssembliesOptionalDeveloperMachine", MEFAssembliesOptionalDeveloperMachine);

                    if (SemiE10ToStacklightStateMapper is IXmlSerializable serializableMapper)
                    {
                        writer.WriteStartElement("SemiE10ToStacklightStateMapper");
                        serializableMapper.WriteXml(writer);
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

        /// <summary>
        /// The modules listed in the named element (each in an element named after its class); null
        /// when the element is missing.
        /// </summary>
        private static List<T> ReadModules<T>(XElement root, string name, Func<T> create) where T : MEFAssemblyNameAndPath
        {
            XElement list = root.Element(name);
            return list?.Elements(typeof(T).Name).Select(element => ReadXmlSerializable(element, create())).ToList();
        }

        /// <summary>
        /// Writes the modules in the named element; nothing for no list.
        /// </summary>
        private static void WriteModules<T>(XmlWriter writer, string name, List<T> modules) where T : MEFAssemblyNameAndPath
        {
            if (modules == null)
                return;

            writer.WriteStartElement(name);
            foreach (var module in modules)
            {
                writer.WriteStartElement(typeof(T).Name);
                module.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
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
