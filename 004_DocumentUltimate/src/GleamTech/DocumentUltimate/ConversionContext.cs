/*
 * Groups a conversion's input and output contexts with its current and final page numbers. All
 * setters are internal, so code outside the assembly can only read this state. The page numbers
 * are zero until set.
 */
namespace GleamTech.DocumentUltimate
{
	public class ConversionContext
	{
		private InputContext _inputContextField;
		private OutputContext _outputContextField;
		private int _currentPageNumberField;
		private int _finalPageNumberField;

		public InputContext InputContext
		{
			get
			{
				return this._inputContextField;
			}
			internal set
			{
				this._inputContextField = value;
			}
		}

		public OutputContext OutputContext
		{
			get
			{
				return this._outputContextField;
			}
			internal set
			{
				this._outputContextField = value;
			}
		}

		public int CurrentPageNumber
		{
			get
			{
				return _currentPageNumberField;
			}
			internal set
			{
				_currentPageNumberField = value;
			}
		}

		public int FinalPageNumber
		{
			get
			{
				return this._finalPageNumberField;
			}
			internal set
			{
				this._finalPageNumberField = value;
			}
		}
	}
}
