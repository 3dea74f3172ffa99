using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The logged-in user: the culture used for texts and numbers and the operator level that
    /// decides what the user may do.
    /// </summary>
    public class User : IUser, IXmlSerializable
    {
        /// <summary>
        /// Operator levels from lowest to highest.
        /// </summary>
        public enum OperatorLevels
        {
            None,
            Operator,
            Expert,
            Engineer
        }

        public string Name { get; set; }

        /// <summary>
        /// True for the maker's own service user, who sees the maker's options.
        /// </summary>
        public bool IsWELRORAUser { get; set; }

        /// <summary>
        /// The culture of numbers and dates.
        /// </summary>
        public CultureInfo Culture { get; set; }

        /// <summary>
        /// The language of the texts.
        /// </summary>
        public CultureInfo UICulture { get; set; }

        /// <summary>
        /// The password as stored (bytes of its text); null for none.
        /// </summary>
        public byte[] Password { get; set; }

        public UnitSettings UserUnitSettings { get; set; } = new UnitSettings();

        public OperatorLevels OperatorLevel { get; set; }

        /// <summary>
        /// The joystick speed the user may use; below Slow the joysticks stay off.
        /// </summary>
        public OperatorJoystickSpeedRequestLevel JoystickSpeedLevel { get; set; }

        /// <summary>
        /// True from the Expert level up (the supervisor's rights: e.g. resolving errors).
        /// </summary>
        public bool IsSupervisor => OperatorLevel >= OperatorLevels.Expert;

        /// <summary>
        /// True at the Engineer level.
        /// </summary>
        public bool IsEngineer => OperatorLevel >= OperatorLevels.Engineer;

        /// <summary>
        /// True for the maker's own user at the Engineer level, who sees the developer's options.
        /// </summary>
        public bool IsDeveloper => IsWELRORAUser && IsEngineer;

        #region IXmlSerializable (e.g. the users in a system backup)

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
            {
                return;
            }
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                string name = reader.LocalName;
                string text = reader.ReadElementContentAsString();
                switch (name)
                {
                    case "Name": Name = text; break;
                    case "IsWELRORAUser": IsWELRORAUser = XmlConvert.ToBoolean(text); break;
                    case "Culture": Culture = text.Length == 0 ? null : new CultureInfo(text); break;
                    case "UICulture": UICulture = text.Length == 0 ? null : new CultureInfo(text); break;
                    case "Password": Password = text.Length == 0 ? null : Convert.FromBase64String(text); break;
                    case "ForceUnit": UserUnitSettings.ForceUnit = text; break;
                    case "LengthUnit": UserUnitSettings.LengthUnit = text; break;
                    case "OperatorLevel": OperatorLevel = (OperatorLevels)Enum.Parse(typeof(OperatorLevels), text); break;
                    case "JoystickSpeedLevel": JoystickSpeedLevel = (OperatorJoystickSpeedRequestLevel)Enum.Parse(typeof(OperatorJoystickSpeedRequestLevel), text); break;
                }
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Name", Name ?? string.Empty);
            writer.WriteElementString("IsWELRORAUser", XmlConvert.ToString(IsWELRORAUser));
            writer.WriteElementString("Culture", Culture?.Name ?? string.Empty);
            writer.WriteElementString("UICulture", UICulture?.Name ?? string.Empty);
            writer.WriteElementString("Password", Password == null ? string.Empty : Convert.ToBase64String(Password));
            writer.WriteElementString("ForceUnit", UserUnitSettings?.ForceUnit ?? string.Empty);
            writer.WriteElementString("LengthUnit", UserUnitSettings?.LengthUnit ?? string.Empty);
            writer.WriteElementString("OperatorLevel", OperatorLevel.ToString());
            writer.WriteElementString("JoystickSpeedLevel", JoystickSpeedLevel.ToString());
        }

        #endregion
    }
}
