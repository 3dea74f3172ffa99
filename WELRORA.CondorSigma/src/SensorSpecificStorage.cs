/*
 * Holds per-sensor calibration and handling settings: four tool-to-camera offset vectors, four
 * labelled positions, clean-tool procedure parameters, and a test counter with its warning limits.
 * The constructor creates every nested vector and position so that ReadXml can fill them in place,
 * while CleanToolProcedureParameters stays null until it is assigned or read. ReadXml and WriteXml
 * move the settings to and from XML element by element under the same element names. Equals and
 * GetHashCode cover the same fields, so two copies can be checked for differences. The two
 * computed flags turn the counter and its limits into tool-change warnings.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Globalization;
using System.Text;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
   /// <summary>
   /// Some properties raise PropertyChanged through the base class when they change; the others are
   /// plain auto-properties, so bindings see updates only to the notifying ones.
   /// </summary>
   public class SensorSpecificStorage : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<SensorSpecificStorage>, ISensorSpecificInfo
   {
        private BaseXYZPVector _offsetFromToolToCameraLeft;
        public BaseXYZPVector OffsetFromToolToCameraLeft
        {
            get => _offsetFromToolToCameraLeft;
            set
            {
                // The check uses whatever != means for BaseXYZPVector, which is reference
                // comparison unless that type overloads it, so assigning a value that counts as
                // equal raises no notification.
                if (_offsetFromToolToCameraLeft != value)
                {
                    _offsetFromToolToCameraLeft = value;
                    base.OnPropertyChanged(nameof(OffsetFromToolToCameraLeft));
                }
            }
        }

        /// <summary>
        /// Unlike the left offset, the remaining offsets and all positions are auto-properties and
        /// raise no change notification.
        /// </summary>
        public BaseXYZPVector OffsetFromToolToCameraRight { set; get; }

        public BaseXYZPVector OffsetFromToolToCameraLeftLeft { set; get; }

        public BaseXYZPVector OffsetFromToolToCameraRightRight { set; get; }

        public SensorSpecificPosition InitialPosition { set; get; }
        public SensorSpecificPosition UnloadPosition { set; get; }
        public SensorSpecificPosition CleanPosition { set; get; }

        /// <summary>
        /// Stays null after construction. WriteXml and GetHashCode skip it while it is null, and
        /// ReadXml replaces it with the instance from FromXml rather than filling it in place.
        /// </summary>
        private CleanToolProcedureParameters _cleanToolProcedureParameters;
        public CleanToolProcedureParameters CleanToolProcedureParameters
        {
            get => _cleanToolProcedureParameters;
            set
            {
                if (_cleanToolProcedureParameters != value)
                {
                    _cleanToolProcedureParameters = value;
                    base.OnPropertyChanged(nameof(CleanToolProcedureParameters));
                }
            }
        }

        public SensorSpecificPosition TouchdownTestPosition { set; get; }

        /// <summary>
        /// Master switch for both computed tool-change flags: when it is false they are false
        /// whatever the counter says.
        /// </summary>
        private bool _enableWarningAfterNrOfTests;
        public bool EnableWarningAfterNrOfTests
        {
            get => _enableWarningAfterNrOfTests;
            set
            {
                if (_enableWarningAfterNrOfTests != value)
                {
                    _enableWarningAfterNrOfTests = value;
                    OnPropertyChanged(nameof(EnableWarningAfterNrOfTests));
                }
            }
        }

        private int _allowedNrOfTests;
        public int AllowedNrOfTests
        {
            get => _allowedNrOfTests;
            set
            {
                if (_allowedNrOfTests != value)
                {
                    _allowedNrOfTests = value;
                    OnPropertyChanged(nameof(AllowedNrOfTests));
                }
            }
        }

        /// <summary>
        /// How many tests before AllowedNrOfTests the early warning begins.
        /// </summary>
        private int _warningMargin;
        public int WarningMargin
        {
            get => _warningMargin;
            set
            {
                if (_warningMargin != value)
                {
                    _warningMargin = value;
                    OnPropertyChanged(nameof(WarningMargin));
                }
            }
        }

        /// <summary>
        /// Written with the round-trip format and read with the invariant culture, so the stored
        /// text does not depend on the machine's decimal separator.
        /// </summary>
        private double _calibrationMaxWorkAreaZ;
        public double CalibrationMaxWorkAreaZ
        {
            get => _calibrationMaxWorkAreaZ;
            set
            {
                if (_calibrationMaxWorkAreaZ != value)
                {
                    _calibrationMaxWorkAreaZ = value;
                    OnPropertyChanged(nameof(CalibrationMaxWorkAreaZ));
                }
            }
        }

        /// <summary>
        /// Running count of tests, compared against AllowedNrOfTests. This class only stores it and
        /// notifies on change; nothing here increments it.
        /// </summary>
        private int _nrOfTests;
        public int NrOfTests
        {
            get => _nrOfTests;
            set
            {
                if (_nrOfTests != value)
                {
                    _nrOfTests = value;
                    OnPropertyChanged(nameof(NrOfTests));
                }
            }
        }

#pragma warning disable CA1822 // Mark members as static
        /// <summary>
        /// True from AllowedNrOfTests minus WarningMargin onward: with 100 allowed and a margin of
        /// 10, the warning starts at NrOfTests 90, while ToolChangeNeeded stays false until 100.
        /// </summary>
        public bool ShouldShowToolChangeWarning => EnableWarningAfterNrOfTests && NrOfTests >= AllowedNrOfTests - WarningMargin;

        /// <summary>
        /// Same comparison without the margin, so it turns true only once the count reaches the
        /// full allowance.
        /// </summary>
        public bool ToolChangeNeeded => EnableWarningAfterNrOfTests && NrOfTests >= AllowedNrOfTests;
#pragma warning restore CA1822 // Mark members as static

        /// <summary>
        /// Explicit interface member that gives ISensorSpecificInfo callers only the vector part of
        /// the touchdown position. It dereferences the position, which the constructor creates.
        /// </summary>
        BaseXYZVector ISensorSpecificInfo.TouchdownTestPosition => TouchdownTestPosition.Vector;

        /// <summary>
        /// Every nested object except CleanToolProcedureParameters is created here. ReadXml depends
        /// on this because it calls ReadXml on these existing instances instead of creating new
        /// ones. Each position receives its own label string.
        /// </summary>
        public SensorSpecificStorage()
        {
            OffsetFromToolToCameraLeft = new BaseXYZPVector();
            OffsetFromToolToCameraRight = new BaseXYZPVector();
            OffsetFromToolToCameraLeftLeft = new BaseXYZPVector();
            OffsetFromToolToCameraRightRight = new BaseXYZPVector();
            InitialPosition = new SensorSpecificPosition("Initial position");
            UnloadPosition = new SensorSpecificPosition("Unload position");
            CleanPosition = new SensorSpecificPosition("Clean position");
            TouchdownTestPosition = new SensorSpecificPosition("Touchdown test position");
        }

        /// <summary>
        /// True only while both the initial and the unload positions still hold their default
        /// values; a change to either one makes it false.
        /// </summary>
        internal bool InitialAndUnloadPositionHaveDefaultValues()
        {
            if (!this.InitialPosition.HasDefaultValue())
                return false;

            if (!this.UnloadPosition.HasDefaultValue())
                return false;

            return true;
        }
        #region IXmlSerializable Member

        /// <summary>
        /// Returning null is the usual IXmlSerializable answer when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// Reads the child elements of the current element until it meets an end tag that does not
        /// belong to a nested object, and takes that tag as the end of this element. Each node is
        /// handled in its own try block. A parse failure goes to Utils.HandleException, the
        /// property keeps its value, and reading continues with the next node.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                try
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Empty elements such as <NrOfTests /> carry no value and are passed
                            // over, so the property keeps its current value.
                            if (!reader.IsEmptyElement)
                            {
                                var elementName = reader.Name;
                                switch (elementName)
                                {
                                    case "OffsetFromToolToCameraLeft":
                                        // Nested vectors and positions are filled in place, so
                                        // they must already exist; the constructor ensures they
                                        // do.
                                        OffsetFromToolToCameraLeft.ReadXml(reader);
                                        break;
                                    case "OffsetFromToolToCameraRight":
                                        OffsetFromToolToCameraRight.ReadXml(reader);
                                        break;
                                    case "OffsetFromToolToCameraLeftLeft":
                                        OffsetFromToolToCameraLeftLeft.ReadXml(reader);
                                        break;
                                    case "OffsetFromToolToCameraRightRight":
                                        OffsetFromToolToCameraRightRight.ReadXml(reader);
                                        break;
                                    case "InitialPosition":
                                        InitialPosition.ReadXml(reader, elementName);
                                        break;
                                    case "UnloadPosition":
                                        UnloadPosition.ReadXml(reader, elementName);
                                        break;
                                    case "CleanPosition":
                                        CleanPosition.ReadXml(reader, elementName);
                                        break;
                                    case "CleanToolProcedureParameters":
                                        // This is the only nested object read by replacing the
                                        // instance, so the setter raises PropertyChanged when the
                                        // new instance differs.
                                        CleanToolProcedureParameters = CleanToolProcedureParameters.FromXml(reader);
                                        break;
                                    case "TouchdownTestPosition":
                                        TouchdownTestPosition.ReadXml(reader, elementName);
                                        break;
                                    case "EnableWarningAfterNrOfTests":
                                        // bool.Parse accepts the True/False text that WriteXml
                                        // writes, ignoring case.
                                        EnableWarningAfterNrOfTests = bool.Parse(reader.ReadString());
                                        break;
                                    // Both element names are accepted and set WarningMargin.
                                    case "WarnAfterNrOfTests":
                                    case "WarningMargin":
                                        WarningMargin = int.Parse(reader.ReadString());
                                        break;
                                    // Both spellings are accepted for the allowance.
                                    case "AllowedNrOfTest":
                                    case "AllowedNrOfTests":
                                        AllowedNrOfTests = int.Parse(reader.ReadString());
                                        break;
                                    case "CalibrationMaxWorkAreaZ":
                                        // Parsed with the invariant culture to match the format
                                        // WriteXml uses.
                                        CalibrationMaxWorkAreaZ = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                        break;
                                    case "NrOfTests":
                                        NrOfTests = int.Parse(reader.ReadString());
                                        break;
                                    // ToolWidth and ToolDepth are parsed but not stored. Reading
                                    // them consumes their content, so these elements do not reach
                                    // the unhandled-element handler.
                                    case "ToolWidth":
                                        double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                        break;
                                    case "ToolDepth":
                                        double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                        break;
                                    default:
                                        // Any other element name is passed, together with this
                                        // type, to XmlUtils.HandleUnhandledElement.
                                        XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
                                        break;
                                }
                            }
                            break;

                        case XmlNodeType.EndElement:
                            // End tags of nested vectors and positions are consumed and the loop
                            // goes on. Any other end tag is taken as the close of this object's
                            // own element; it is consumed and reading stops, which leaves the
                            // caller's reader positioned after it.
                            switch (reader.Name)
                            {
                                case "OffsetFromToolToCameraLeft":
                                case "OffsetFromToolToCameraRight":
                                case "OffsetFromToolToCameraLeftLeft":
                                case "OffsetFromToolToCameraRightRight":
                                case "InitialPosition":
                                case "UnloadPosition":
                                case "CleanPosition":
                                case "TouchdownTestPosition":
                                    reader.ReadEndElement();
                                    break;

                                default:
                                    reader.ReadEndElement();
                                    return;
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// Writes each non-null nested object wrapped in its own element, then the scalar values,
        /// and the clean-tool parameters last. The element names match the ones ReadXml switches
        /// on. Null objects are left out entirely, so reading the XML back keeps the instances the
        /// constructor created.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // OffsetFromToolToCamera
            if (OffsetFromToolToCameraLeft != null)
            {
                writer.WriteStartElement("OffsetFromToolToCameraLeft");
                OffsetFromToolToCameraLeft.WriteXml(writer);
                writer.WriteEndElement(); // OffsetFromToolToCameraLeft
            }

            // OffsetFromToolToCamera
            if (OffsetFromToolToCameraRight != null)
            {
                writer.WriteStartElement("OffsetFromToolToCameraRight");
                OffsetFromToolToCameraRight.WriteXml(writer);
                writer.WriteEndElement(); // OffsetFromToolToCameraRight
            }

            // OffsetFromToolToCamera
            if (OffsetFromToolToCameraLeftLeft != null)
            {
                writer.WriteStartElement("OffsetFromToolToCameraLeftLeft");
                OffsetFromToolToCameraLeftLeft.WriteXml(writer);
                writer.WriteEndElement(); // OffsetFromToolToCameraLeftLeft
            }

            // OffsetFromToolToCamera
            if (OffsetFromToolToCameraRightRight != null)
            {
                writer.WriteStartElement("OffsetFromToolToCameraRightRight");
                OffsetFromToolToCameraRightRight.WriteXml(writer);
                writer.WriteEndElement(); // OffsetFromToolToCameraRightRight
            }

            // InitialPosition
            if (InitialPosition != null)
            {
                writer.WriteStartElement("InitialPosition");
                InitialPosition.WriteXml(writer);
                writer.WriteEndElement();
            }
            // UnloadPosition
            if (UnloadPosition != null)
            {
                writer.WriteStartElement("UnloadPosition");
                UnloadPosition.WriteXml(writer);
                writer.WriteEndElement();
            }

            // CleanPosition
            if (CleanPosition != null)
            {
                writer.WriteStartElement("CleanPosition");
                CleanPosition.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (TouchdownTestPosition != null)
            {
                writer.WriteStartElement("TouchdownTestPosition");
                TouchdownTestPosition.WriteXml(writer);
                writer.WriteEndElement(); // TouchdownTestPosition
            }

            // Scalars are always written, even at their default values, so reloading the XML
            // overwrites every counter and limit.
            writer.WriteElementString("EnableWarningAfterNrOfTests", EnableWarningAfterNrOfTests.ToString());
            writer.WriteElementString("AllowedNrOfTests", AllowedNrOfTests.ToString());
            writer.WriteElementString("WarningMargin", WarningMargin.ToString());
            // The "R" round-trip format with the invariant culture lets ReadXml parse the same
            // double back.
            writer.WriteElementString("CalibrationMaxWorkAreaZ", CalibrationMaxWorkAreaZ.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("NrOfTests", NrOfTests.ToString());

            // CleanToolProcedureParameters
            if (CleanToolProcedureParameters != null)
            {
                writer.WriteStartElement("CleanToolProcedureParameters");
                CleanToolProcedureParameters.WriteXml(writer);
                writer.WriteEndElement(); // CleanToolProcedureParameters
            }
        }
        #endregion

        #region IEquatable implementation
        /// <summary>
        /// Scalars are compared first and the nested objects after them through Utils.Equals; the
        /// first difference returns false.
        /// </summary>
        public bool Equals(SensorSpecificStorage other)
        {
            // Exact double comparison: values that differ only in the last bit count as different,
            // and a NaN on both sides also compares as different.
            if (CalibrationMaxWorkAreaZ != other.CalibrationMaxWorkAreaZ)
                return false;

            if (EnableWarningAfterNrOfTests != other.EnableWarningAfterNrOfTests)
                return false;

            if (WarningMargin != other.WarningMargin)
                return false;

            if (AllowedNrOfTests != other.AllowedNrOfTests)
                return false;

            if (NrOfTests != other.NrOfTests)
                return false;

            // take into account Nulls
            if (!Utils.Equals<BaseXYZPVector>(this.OffsetFromToolToCameraLeft, other.OffsetFromToolToCameraLeft))
                return false;

            if (!Utils.Equals<BaseXYZPVector>(this.OffsetFromToolToCameraRight, other.OffsetFromToolToCameraRight))
                return false;

            if (!Utils.Equals<BaseXYZPVector>(this.OffsetFromToolToCameraLeftLeft, other.OffsetFromToolToCameraLeftLeft))
                return false;

            if (!Utils.Equals<BaseXYZPVector>(this.OffsetFromToolToCameraRightRight, other.OffsetFromToolToCameraRightRight))
                return false;

            if (!Utils.Equals<SensorSpecificPosition>(this.InitialPosition, other.InitialPosition))
                return false;

            if (!Utils.Equals<SensorSpecificPosition>(this.UnloadPosition, other.UnloadPosition))
                return false;

            if (!Utils.Equals<SensorSpecificPosition>(this.CleanPosition, other.CleanPosition))
                return false;

            if (!Utils.Equals<SensorSpecificPosition>(this.TouchdownTestPosition, other.TouchdownTestPosition))
                return false;

            if (!Utils.Equals<CleanToolProcedureParameters>(this.CleanToolProcedureParameters, other.CleanToolProcedureParameters))
                return false;

            return true;
        }

        /// <summary>
        /// Any object that is not a SensorSpecificStorage, including null, gives false before the
        /// typed overload is reached.
        /// </summary>
        public override bool Equals(object other)
        {
            if (!(other is SensorSpecificStorage))
                return false;

            return this.Equals((SensorSpecificStorage)other);
        }
        /// <summary>
        /// Combines the hashes of the fields Equals compares and skips null nested objects. Two
        /// instances that Equals treats as equal therefore get the same hash, as long as the nested
        /// types hash consistently with their own equality.
        /// </summary>
        public override int GetHashCode()
        {
            // Starting at zero and mixing with XOR makes the result independent of field order;
            // two fields with the same hash cancel each other out.
            var calcHash = 0;

            // calc hash takes into account nulls
            calcHash ^= CalibrationMaxWorkAreaZ.GetHashCode();
            calcHash ^= NrOfTests.GetHashCode();
            calcHash ^= AllowedNrOfTests.GetHashCode();
            calcHash ^= WarningMargin.GetHashCode();
            calcHash ^= EnableWarningAfterNrOfTests.GetHashCode();

            if (OffsetFromToolToCameraLeft != null)
                calcHash ^= OffsetFromToolToCameraLeft.GetHashCode();

            if (OffsetFromToolToCameraRight != null)
                calcHash ^= OffsetFromToolToCameraRight.GetHashCode();

            if (OffsetFromToolToCameraLeftLeft != null)
                calcHash ^= OffsetFromToolToCameraLeftLeft.GetHashCode();

            if (OffsetFromToolToCameraRightRight != null)
                calcHash ^= OffsetFromToolToCameraRightRight.GetHashCode();

            if (InitialPosition != null)
                calcHash ^= InitialPosition.GetHashCode();

            if (UnloadPosition != null)
                calcHash ^= UnloadPosition.GetHashCode();

            if (CleanPosition != null)
                calcHash ^= CleanPosition.GetHashCode();

            if (TouchdownTestPosition != null)
                calcHash ^= TouchdownTestPosition.GetHashCode();

            if (CleanToolProcedureParameters != null)
                calcHash += CleanToolProcedureParameters.GetHashCode();

            return calcHash;
        }
        #endregion

        /// <summary>
        /// Builds a one-line summary. Each offset appears as "Name: value;" only when it differs
        /// from its default, and the four positions always follow, separated by semicolons and
        /// rendered by their own ToString.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            if (!OffsetFromToolToCameraLeft.IsDefault())
            {
                builder.AppendFormat("{0}: {1};", "OffsetFromToolToCameraLeft", OffsetFromToolToCameraLeft);
            }
            if (!OffsetFromToolToCameraRight.IsDefault())
            {
                builder.AppendFormat("{0}: {1};", "OffsetFromToolToCameraRight", OffsetFromToolToCameraRight);
            }
            if (!OffsetFromToolToCameraLeftLeft.IsDefault())
            {
                builder.AppendFormat("{0}: {1};", "OffsetFromToolToCameraLeftLeft", OffsetFromToolToCameraLeftLeft);
            }
            if (!OffsetFromToolToCameraRightRight.IsDefault())
            {
                builder.AppendFormat("{0}: {1};", "OffsetFromToolToCameraRightRight", OffsetFromToolToCameraRightRight);
            }

            builder.Append(InitialPosition);
            builder.Append(';');
            builder.Append(UnloadPosition);
            builder.Append(';');
            builder.Append(CleanPosition);
            builder.Append(';');
            builder.Append(TouchdownTestPosition);

            return builder.ToString();
        }
   }

}
