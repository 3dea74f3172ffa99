/*
 * Holds one fiducial's name, order, position offset, image bytes and exposure bytes, and saves or
 * loads them as an XML file. ExportFiducial writes through WriteXml. Byte arrays are stored as
 * Base64 and the offset as x, y, z and p children, and a null array or null offset is left out.
 * ImportFiducial reads through ReadXml, which sets each known element it meets until a
 * BaseFiducial end tag or the end of input. Equality looks at name and order only.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel
{
	public class BaseFiducial : SimpleINotifyPropertyChangedImplementation, IEquatable<BaseFiducial>
	{
		#region Public properties

		private string _fiducialName;

		public string FiducialName
		{
			get { return _fiducialName; }
			set
			{
				// The event is raised only on a real change, so assigning the same name again
				// notifies no one.
				if (_fiducialName != value)
				{
					_fiducialName = value;
					OnPropertyChanged(nameof(FiducialName));
				}
			}
		}

		public string Name
		{
			get { return FiducialName; }
		}

		private int _order;

		public int Order
		{
			get { return _order; }
			set
			{
				if (_order != value)
				{
					_order = value;
					OnPropertyChanged(nameof(Order));
				}
			}
		}


		private Position _relativePositionOffset;

		public Position RelativePositionOffset
		{
			get { return _relativePositionOffset; }
			set
			{
				// Unlike FiducialName and Order, this setter notifies on every assignment, even
				// when the same value is set again.
				_relativePositionOffset = value;
				OnPropertyChanged(nameof(RelativePositionOffset));
			}
		}

		private byte[] _fiducialImage;

		public byte[] FiducialImage
		{
			get { return _fiducialImage; }
			set
			{
				_fiducialImage = value;
				OnPropertyChanged(nameof(FiducialImage));
			}
		}

		/// <summary>
		/// A plain auto-property, so changing it raises no property-change notification.
		/// </summary>
		public byte[] ExposureParameters { get; set; }

		#endregion

		#region Constructors

		public BaseFiducial()
		{
		}

		public BaseFiducial(string name, int cnt) : this()
		{
			// For example, name "Fid" and cnt 2 give FiducialName "Fid 2" and Order 2, and the
			// offset starts as a new Position.
			var fiducialName = $"{name} {cnt}";
			Order = cnt;
			FiducialName = fiducialName;
			RelativePositionOffset = new Position();
		}

		#endregion

		#region Public methods

		public void ExportFiducial(string pathFileName)
		{
			using (var writer = XmlWriter.Create(pathFileName, Utils.MyXmlWriterSettings))
			{
				WriteXml(writer);
			}
		}

		public void ImportFiducial(string pathFileName)
		{
			// A missing file is ignored without error, and every property keeps its current value.
			if (File.Exists(pathFileName))
			{
				using (var reader = XmlReader.Create(pathFileName))
				{
					ReadXml(reader);
				}
			}
		}

		#endregion

		#region IXMLSerializable members


		public XmlSchema GetSchema()
		{
			return null;
		}

		public virtual void ReadXml(XmlReader reader)
		{
			// Elements with other names fall through the inner switch and are ignored.
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						switch (reader.Name)
						{
							case nameof(FiducialName):
								FiducialName = reader.ReadElementString();
								break;
							case nameof(ExposureParameters):
								ExposureParameters = Convert.FromBase64String(reader.ReadElementString());
								break;
							case nameof(FiducialImage):
								FiducialImage = Convert.FromBase64String(reader.ReadElementString());
								break;
							case nameof(RelativePositionOffset):
								RelativePositionOffset = Position.FromXml(reader);
								break;
							case nameof(Order):
								// int.Parse throws if the Order text is not an integer.
								Order = int.Parse(reader.ReadElementString());
								break;
						}

						break;
					case XmlNodeType.EndElement:
						// If this end tag never appears, the loop still stops when Read reaches
						// the end of the input.
						if (reader.Name == nameof(BaseFiducial))
						{
							return;
						}

						break;
				}
			}
		}

		public virtual void WriteXml(XmlWriter writer)
		{
			// Writes the runtime type name as the root, but ReadXml stops only on BaseFiducial.
			writer.WriteStartElement(GetType().Name);
			writer.WriteElementString(nameof(FiducialName), FiducialName);
			if (ExposureParameters != null)
			{
				writer.WriteElementString(nameof(ExposureParameters), Convert.ToBase64String(ExposureParameters));
			}

			if (FiducialImage != null)
			{
				writer.WriteElementString(nameof(FiducialImage), Convert.ToBase64String(FiducialImage));
			}

			if (RelativePositionOffset != null)
			{
				// Child elements x, y, z and p, as Position.FromXml reads them on import.
				writer.WriteStartElement(nameof(RelativePositionOffset));
				writer.WriteElementString("x", XmlConvert.ToString(RelativePositionOffset.x));
				writer.WriteElementString("y", XmlConvert.ToString(RelativePositionOffset.y));
				writer.WriteElementString("z", XmlConvert.ToString(RelativePositionOffset.z));
				writer.WriteElementString("p", XmlConvert.ToString(RelativePositionOffset.p));
				writer.WriteEndElement();
			}

			// Order is written on every export, after the optional elements.
			writer.WriteElementString(nameof(Order), Order.ToString());
			writer.WriteEndElement();
		}

		#endregion

		#region Equality

		/// <summary>
		/// other must not be null, because its members are read without a check. Image, exposure
		/// data and offset take no part in the comparison.
		/// </summary>
		public bool Equals(BaseFiducial other)
		{
			if (FiducialName != other.FiducialName)
			{
				return false;
			}

			if (Order != other.Order)
			{
				return false;
			}

			return true;
		}

		#endregion

	}
}
