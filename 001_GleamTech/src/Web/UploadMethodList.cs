using System;
using System.Collections.Generic;
using System.Linq;

namespace GleamTech.Web
{
    /// <summary>
    /// The upload methods offered, in order of preference. Its text form is the names separated by
    /// "," (e.g. "Ajax,Browser"); names that are not an <see cref="UploadMethod"/> are skipped.
    /// </summary>
    public class UploadMethodList : List<UploadMethod>
    {
        public static UploadMethodList Parse(string value)
        {
            var list = new UploadMethodList();
            foreach (var name in (value ?? string.Empty).Split(','))
            {
                UploadMethod method;
                if (Enum.TryParse(name.Trim(), true, out method) && !list.Contains(method))
                    list.Add(method);
            }

            return list;
        }

        public override string ToString()
        {
            return string.Join(",", this.Select(m => m.ToString()));
        }
    }
}
