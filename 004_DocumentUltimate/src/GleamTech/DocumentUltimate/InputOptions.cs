namespace GleamTech.DocumentUltimate
{
	/// <summary>
	/// Represents the options for document input.
	/// </summary>
	public class InputOptions
	{
		/// <summary>
		/// InputContext detects the format from the file name when this is DocumentFormat.Unknown.
		/// </summary>
		DocumentFormat _format;
		/// <summary>
		/// Null means no password is supplied.
		/// </summary>
		string _password;
		
		/// <summary>
		/// Creates a new instance of <see cref="InputOptions"/>.
		/// </summary>
		public InputOptions()
		{
		}
		
		/// <summary>
		/// Gets or sets the input format.
		/// Required only for text-based input files.
		/// </summary>
		public DocumentFormat Format
		{
			get { return _format; }
			set { _format = value; }
		}
		
		/// <summary>
		/// Password of the password protected document.
		/// </summary>
		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		/// <summary>
		/// Creates a new instance of <see cref="InputOptions"/> with given input format.
		/// </summary>
		public InputOptions(DocumentFormat format)
		{
			Format = format;
		}
	}
}
