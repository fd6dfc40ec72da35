/*
 * Input options for CAD documents that add rendering colors. Both constructors default the
 * background to white, and the foreground stays null unless set.
 */
using System.Drawing;

namespace GleamTech.DocumentUltimate
{
	public class CadInputOptions : InputOptions
	{
		private Color _renderBackgroundColorField;
		private Color? _renderForegroundColorField;

		public CadInputOptions() : base()
		{
			RenderBackgroundColor = Color.White;
		}

		public CadInputOptions(DocumentFormat format) : base(format)
		{
			RenderBackgroundColor = Color.White;
		}

		public Color RenderBackgroundColor
		{
			get
			{
				return this._renderBackgroundColorField;
			}
			set
			{
				this._renderBackgroundColorField = value;
			}
		}

		public Color? RenderForegroundColor
		{
			get
			{
				return this._renderForegroundColorField;
			}
			set
			{
				this._renderForegroundColorField = value;
			}
		}
	}
}
