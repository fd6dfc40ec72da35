/*
 * Defines option objects that hold settings with no logic beyond defaults. An abstract Watermark
 * carries placement, size, rotation, opacity, layering, visibility and page range, and
 * TextWatermark adds text, alignment, font and colour. Input options for word-processing documents
 * and output options for the Xpz format sit alongside them. Nearly every property is a plain
 * wrapper that stores whatever it is given without checks, so no ranges are enforced here.
 */
using System.Drawing;
using System.Text;

namespace GleamTech.DocumentUltimate
{
	/// <summary>
	/// Adds text content and styling to the base watermark settings; Text and Font stay null until
	/// they are assigned.
	/// </summary>
	public sealed class TextWatermark : Watermark
	{
		private string _text;

		private TextAlignment _textAlignment;

		private Font _font;

		private Color _fontColor;

		private bool _useFontSize;

		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
			}
		}

		public TextAlignment TextAlignment
		{
			get
			{
				return _textAlignment;
			}
			set
			{
				_textAlignment = value;
			}
		}

		public Font Font
		{
			get
			{
				return _font;
			}
			set
			{
				_font = value;
			}
		}

		public Color FontColor
		{
			get
			{
				return _fontColor;
			}
			set
			{
				_fontColor = value;
			}
		}

		public bool UseFontSize
		{
			get
			{
				return _useFontSize;
			}
			set
			{
				_useFontSize = value;
			}
		}
	}
	/// <summary>
	/// Holds the placement and display settings shared by the watermark kinds; the internal
	/// constructor means only types in this assembly can derive from it.
	/// </summary>
	public abstract class Watermark
	{
		private HorizontalAlignment _horizontalAlignment;

		private VerticalAlignment _verticalAlignment;

		private double _horizontalDistance;

		private double _verticalDistance;

		private bool _distanceIsPercentage;

		private double _width;

		private double _height;

		private bool _sizeIsPercentage;

		private double _rotation;

		private double _opacity;

		private bool _inBackground;

		private bool _annotationMode;

		private bool _printVisible;

		private bool _screenVisible;

		private PageRange _pageRange;

		public HorizontalAlignment HorizontalAlignment
		{
			get
			{
				return _horizontalAlignment;
			}
			set
			{
				_horizontalAlignment = value;
			}
		}

		public VerticalAlignment VerticalAlignment
		{
			get
			{
				return _verticalAlignment;
			}
			set
			{
				_verticalAlignment = value;
			}
		}

		public double HorizontalDistance
		{
			get
			{
				return _horizontalDistance;
			}
			set
			{
				_horizontalDistance = value;
			}
		}

		public double VerticalDistance
		{
			get
			{
				return _verticalDistance;
			}
			set
			{
				_verticalDistance = value;
			}
		}

		public bool DistanceIsPercentage
		{
			get
			{
				return _distanceIsPercentage;
			}
			set
			{
				_distanceIsPercentage = value;
			}
		}

		public double Width
		{
			get
			{
				return _width;
			}
			set
			{
				_width = value;
			}
		}

		public double Height
		{
			get
			{
				return _height;
			}
			set
			{
				_height = value;
			}
		}

		public bool SizeIsPercentage
		{
			get
			{
				return _sizeIsPercentage;
			}
			set
			{
				_sizeIsPercentage = value;
			}
		}

		public double Rotation
		{
			get
			{
				return _rotation;
			}
			set
			{
				_rotation = value;
			}
		}

		public double Opacity
		{
			get
			{
				return _opacity;
			}
			set
			{
				_opacity = value;
			}
		}

		public bool InBackground
		{
			get
			{
				return _inBackground;
			}
			set
			{
				_inBackground = value;
			}
		}

		public bool AnnotationMode
		{
			get
			{
				return _annotationMode;
			}
			set
			{
				_annotationMode = value;
			}
		}

		public bool PrintVisible
		{
			get
			{
				return _printVisible;
			}
			set
			{
				_printVisible = value;
			}
		}

		public bool ScreenVisible
		{
			get
			{
				return _screenVisible;
			}
			set
			{
				_screenVisible = value;
			}
		}

		public PageRange PageRange
		{
			get
			{
				// The first read creates and caches a range built from "all". Setting null makes
				// the next read create it again, so the getter never returns null.
				return _pageRange ?? (_pageRange = new PageRange("all"));
			}
			set
			{
				_pageRange = value;
			}
		}

		internal Watermark()
		{
			// Opacity starts at 100.0 and both visibility flags start true; every other setting
			// keeps its zero or false default, including rotation, distances and size.
			Opacity = 100.0;
			PrintVisible = true;
			ScreenVisible = true;
		}
	}
	/// <summary>
	/// Both constructors set UpdateFields to true; FieldFileName and Encoding stay null until they
	/// are assigned.
	/// </summary>
	public class WordProcessingInputOptions : InputOptions
	{
		private string _fieldFileName;

		private bool _updateFields;

		private Encoding _encoding;

		public string FieldFileName
		{
			get
			{
				return _fieldFileName;
			}
			set
			{
				_fieldFileName = value;
			}
		}

		public bool UpdateFields
		{
			get
			{
				return _updateFields;
			}
			set
			{
				_updateFields = value;
			}
		}

		public Encoding Encoding
		{
			get
			{
				return _encoding;
			}
			set
			{
				_encoding = value;
			}
		}

		public WordProcessingInputOptions()
		{
			UpdateFields = true;
		}

		/// <summary>
		/// Passes the format to the base InputOptions constructor, whereas the parameterless
		/// constructor uses the base default.
		/// </summary>
		public WordProcessingInputOptions(DocumentFormat format)
			: base(format)
		{
			UpdateFields = true;
		}
	}
	/// <summary>
	/// Fixes the format to Xpz through the base constructor; Password stays null and
	/// HighQualityEnabled stays false until set.
	/// </summary>
	public class XpzOutputOptions : OutputOptions
	{
		private string _password;

		private bool _highQualityEnabled;

		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				_password = value;
			}
		}

		public bool HighQualityEnabled
		{
			get
			{
				return _highQualityEnabled;
			}
			set
			{
				_highQualityEnabled = value;
			}
		}

		public XpzOutputOptions()
			: base(DocumentFormat.Xpz)
		{
		}
	}
}
