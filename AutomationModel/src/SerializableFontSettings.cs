using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using WELRORA.UtilsManaged45;

namespace AutomationModel
{
	/// <summary>
	/// XmlSerializer-friendly font settings. WPF types are marked XmlIgnore and are carried by the
	/// string properties instead.
	/// </summary>
	[Serializable]
	public class SerializableFontSettings : SimpleINotifyPropertyChangedImplementation
	{
		private double _fontSize = 16;
		private Brush _textColor = Brushes.White;
		private Brush _backgroundColor = Brushes.Red;
		private FontFamily _fontFamily = new FontFamily("Segoe UI");
		private FontStyle _fontStyle = FontStyles.Normal;
		private FontWeight _fontWeight = FontWeights.Bold;

		//use the following property instead of this one to make it work with XmlSerializer
		public string FontFamilyName
		{
			get
			{
				// Returns the first localized family name. Throws if the family has no names.
				return FontFamily.FamilyNames.Values.First();
			}
			set
			{
				FontFamily = new FontFamily(value);

			}
		}

		public double FontSize
		{
			get
			{
				return _fontSize;
			}

			set
			{
				_fontSize = value;
				OnPropertyChanged(nameof(FontSize));
			}
		}

		public bool Bold
		{
			get
			{
				// Any weight other than Bold reads as false, so setting true and then false yields
				// Regular, not the original weight.
				return FontWeight == FontWeights.Bold;
			}
			set
			{
				FontWeight = (value == false) ? FontWeights.Regular : FontWeights.Bold;
			}
		}

		public bool Italic
		{
			get
			{
				return FontStyle == FontStyles.Italic;
			}
			set
			{
				FontStyle = (value == false) ? FontStyles.Normal : FontStyles.Italic;
			}
		}

		//use the following property instead of this one to make it work with xmlseralizer
		public string TextColorHex
		{
			get { return _textColorHex; }
			set
			{
				_textColorHex = value;
				// Throws if the string is not a valid brush. Only the field is set, so no change
				// notification is raised.
				_textColor = (SolidColorBrush)new BrushConverter().ConvertFrom(value);
			}
		}

		/// <summary>
		/// Stays null until a color is assigned, so a default instance serializes no TextColorHex
		/// while _textColor is White.
		/// </summary>
		private string _textColorHex;

		//use the following property instead of this one to make it work with xmlseralizer
		public string BackgroundColorHex
		{
			get { return _backgroundColorHex; }
			set
			{
				_backgroundColorHex = value;
				_backgroundColor = (SolidColorBrush)new BrushConverter().ConvertFrom(value);
			}
		}
		private string _backgroundColorHex;

		[XmlIgnore]
		public Brush TextColor
		{
			get
			{
				return _textColor;
			}
			set
			{
				_textColor = value;
				// Keeps the hex string in sync so the next serialization writes this color.
				_textColorHex = new BrushConverter().ConvertToString(value);
				OnPropertyChanged(nameof(TextColor));
			}
		}

		[XmlIgnore]
		public Brush BackgroundColor
		{
			get
			{
				return _backgroundColor;
			}
			set
			{
				_backgroundColor = value;
				_backgroundColorHex = new BrushConverter().ConvertToString(BackgroundColor);
				OnPropertyChanged(nameof(BackgroundColor));
			}
		}

		[XmlIgnore]
		public FontFamily FontFamily
		{
			get
			{
				return _fontFamily;
			}
			set
			{
				_fontFamily = value;
				OnPropertyChanged(nameof(FontFamily));
			}
		}

		[XmlIgnore]
		public FontStyle FontStyle
		{
			get
			{
				return _fontStyle;
			}
			set
			{
				_fontStyle = value;
				OnPropertyChanged(nameof(FontStyle));
			}
		}

		/// <summary>
		/// Like the other WPF-typed properties, this one is marked XmlIgnore and is carried by Bold
		/// for XmlSerializer.
		/// </summary>
		[XmlIgnore]
		public FontWeight FontWeight
		{
			get
			{
				return _fontWeight;
			}
			set
			{
				_fontWeight = value;
				OnPropertyChanged(nameof(FontWeight));
			}
		}
	}
}
