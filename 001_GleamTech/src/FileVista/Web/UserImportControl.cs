/*
 * Wraps a new UserImport component so it can be placed as a Web Forms control.
 */
using GleamTech.AspNet;
using GleamTech.AspNet.UI;
using GleamTech.AspNet.WebForms;

namespace GleamTech.FileVista.Web
{
	public class UserImportControl : ComponentControl<UserImport>
	{
		public UserImportControl()
			: base(new UserImport())
		{
		}
	}
}
