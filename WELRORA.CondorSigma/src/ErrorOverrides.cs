using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// How the program handles an error of a given number instead of as the error says: its
    /// severity, whether it is shown in a message box or sounds the buzzer, and the stack light
    /// state it sets. Read from ErrorOverrides.xml beside the program, e.g.
    /// &lt;ErrorOverrides&gt;&lt;ErrorOverride CombinedErrorNumber="..." ErrorSeverity="Critcal"
    /// ShowInMessageBox="true" SoundBuzzer="false"&gt;&lt;StacklightState .../&gt;&lt;/ErrorOverride&gt;&lt;/ErrorOverrides&gt;.
    /// </summary>
    public class ErrorOverrides
    {
        public ErrorSeverity ErrorSeverity { get; set; }

        public bool ShowInMessageBox { get; set; }

        public bool SoundBuzzer { get; set; }

        /// <summary>
        /// The stack light state the error sets; null leaves the stack light as it is.
        /// </summary>
        public IStacklightState StacklightState { get; set; }

        /// <summary>
        /// The overrides of the file by error number; attributes left out take the defaults (Error, no
        /// message box, no buzzer, no stack light state).
        /// </summary>
        /// <exception cref="XmlException">The file is no valid XML.</exception>
        public static IDictionary<string, ErrorOverrides> ReadConfigFile(string path)
        {
            var overrides = new Dictionary<string, ErrorOverrides>();
            var stacklightStateSerializer = new XmlSerializer(typeof(WELRORA.SigmaInterfaces.StacklightState));
            foreach (XElement element in XDocument.Load(path).Root.Elements("ErrorOverride"))
            {
                var errorNumber = (string)element.Attribute("CombinedErrorNumber");
                if (string.IsNullOrEmpty(errorNumber))
                    continue;

                XElement state = element.Element(nameof(StacklightState));
                overrides[errorNumber] = new ErrorOverrides
                {
                    ErrorSeverity = (ErrorSeverity)Enum.Parse(typeof(ErrorSeverity), (string)element.Attribute("ErrorSeverity") ?? nameof(ErrorSeverity.Error), true),
                    ShowInMessageBox = (bool?)element.Attribute("ShowInMessageBox") ?? false,
                    SoundBuzzer = (bool?)element.Attribute("SoundBuzzer") ?? false,
                    StacklightState = state == null ? null : (IStacklightState)stacklightStateSerializer.Deserialize(state.CreateReader())
                };
            }
            return overrides;
        }
    }
}
