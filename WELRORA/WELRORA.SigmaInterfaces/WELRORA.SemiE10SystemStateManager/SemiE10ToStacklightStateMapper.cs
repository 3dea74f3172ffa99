/*
 * Turns SEMI E10 sub-states into stack light states by looking them up in a list of mappings, each
 * keyed by the enum type name plus the member. The default constructor adds a green entry for each
 * productive-time value, a yellow entry for each standby-time value and a blue entry for
 * engineering-time Detailed. Any other sub-state gets null. Cloning copies each entry, so an
 * edited ViewModel of a clone leaves this mapper unchanged. ReadXml replaces the whole list with
 * the Mapping elements that WriteXml writes, each carrying a SystemState attribute and a
 * serialized StacklightState.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SemiE10SystemStateManager
{
    /// <summary>
    /// Maps the SEMI E10 system sub-states to stack light states. By default productive time shows
    /// green, standby time yellow and engineering time blue. Stored in the PC configuration as the
    /// content of its element.
    /// </summary>
    public class SemiE10ToStacklightStateMapper : ISemiE10ToStacklightStateMapper, IXmlSerializable
    {
        /// <summary>
        /// A single static serializer is reused for the StacklightState of each mapping, in both
        /// ReadXml and WriteXml.
        /// </summary>
        private static readonly XmlSerializer StateSerializer = new XmlSerializer(typeof(StacklightState));

        /// <summary>
        /// ReadXml swaps in a new collection, so a ViewModel reference taken before a read keeps
        /// showing the old list.
        /// </summary>
        private ObservableCollection<SemiE10StacklightMapping> _mappings;

        /// <summary>
        /// The editable list of mappings (<see cref="SemiE10StacklightMapping"/>).
        /// </summary>
        public object ViewModel
        {
            get { return _mappings; }
        }

        /// <summary>
        /// The default mapping.
        /// </summary>
        public SemiE10ToStacklightStateMapper()
        {
            _mappings = new ObservableCollection<SemiE10StacklightMapping>(
                Enum.GetValues(typeof(SystemStateSubStateProductiveTime)).Cast<Enum>().Select(s => Mapping(s, green: StacklightLampMode.On))
                .Concat(Enum.GetValues(typeof(SystemStateSubStateStandbyTime)).Cast<Enum>().Select(s => Mapping(s, yellow: StacklightLampMode.On)))
                .Concat(new[] { Mapping(SystemStateSubStateEngineeringTime.Detailed, blue: StacklightLampMode.On) }));
        }

        /// <summary>
        /// Only an ObservableCollection of SemiE10StacklightMapping is accepted, because the cast
        /// throws for any other object. Each entry is cloned, so the new mapper shares no mapping
        /// objects with the source.
        /// </summary>
        private SemiE10ToStacklightStateMapper(object viewModel)
        {
            _mappings = new ObservableCollection<SemiE10StacklightMapping>(((ObservableCollection<SemiE10StacklightMapping>)viewModel).Select(m => m.Clone()));
        }

        private static SemiE10StacklightMapping Mapping(Enum subState, StacklightLampMode green = StacklightLampMode.Off, StacklightLampMode yellow = StacklightLampMode.Off, StacklightLampMode blue = StacklightLampMode.Off)
        {
            return new SemiE10StacklightMapping
            {
                SystemState = Key(subState),
                StacklightState = new StacklightState { Green = green, Yellow = yellow, Blue = blue }
            };
        }

        private static string Key(Enum subState)
        {
            // The type name has no namespace. For example,
            // SystemStateSubStateEngineeringTime.Detailed gives the key
            // "SystemStateSubStateEngineeringTime.Detailed".
            return subState.GetType().Name + "." + subState;
        }

        public IStacklightState GetStacklightState(Enum subState)
        {
            if (subState == null)
                return null;
            string key = Key(subState);
            // If keys repeat, the first match wins. No match gives null, and SystemStateManager
            // then leaves the stack light as it is.
            return _mappings.FirstOrDefault(m => m.SystemState == key)?.StacklightState;
        }

        /// <summary>
        /// A deep copy, so the copy can be edited without changing this mapper.
        /// </summary>
        public object Clone()
        {
            // The constructor clones each entry of this list.
            return new SemiE10ToStacklightStateMapper(_mappings);
        }

        /// <summary>
        /// A new mapper with the mappings of an edited <see cref="ViewModel"/>.
        /// </summary>
        public object Clone(object viewModel)
        {
            return new SemiE10ToStacklightStateMapper(viewModel);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var mappings = new ObservableCollection<SemiE10StacklightMapping>();
            // This must be read before ReadStartElement, which moves the reader past the start
            // tag.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmpty)
            {
                reader.MoveToContent();
                while (reader.NodeType == XmlNodeType.Element)
                {
                    // Elements with other names are skipped, so unknown content does not stop the
                    // read.
                    if (reader.LocalName == "Mapping")
                    {
                        string systemState = reader.GetAttribute("SystemState");
                        bool emptyMapping = reader.IsEmptyElement;
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        StacklightState state = null;
                        if (!emptyMapping)
                        {
                            // A Mapping without a child element gets a default StacklightState.
                            if (reader.NodeType == XmlNodeType.Element)
                                state = (StacklightState)StateSerializer.Deserialize(reader);
                            reader.MoveToContent();
                            reader.ReadEndElement();
                        }
                        mappings.Add(new SemiE10StacklightMapping { SystemState = systemState, StacklightState = state ?? new StacklightState() });
                    }
                    else
                    {
                        reader.Skip();
                    }
                    reader.MoveToContent();
                }
                reader.ReadEndElement();
            }
            // The list is assigned only after the whole element has been read, so a read that
            // throws partway leaves the old mappings in place.
            _mappings = mappings;
        }

        public void WriteXml(XmlWriter writer)
        {
            var noNamespaces = new XmlSerializerNamespaces();
            // An empty prefix and namespace keep the xmlns declarations off each StacklightState
            // element.
            noNamespaces.Add(string.Empty, string.Empty);
            foreach (var mapping in _mappings)
            {
                // Only the content is written here, because the enclosing element is written by
                // the caller of IXmlSerializable.
                writer.WriteStartElement("Mapping");
                writer.WriteAttributeString("SystemState", mapping.SystemState);
                StateSerializer.Serialize(writer, mapping.StacklightState, noNamespaces);
                writer.WriteEndElement();
            }
        }
    }
}
