/*
 * Serializable description of one file-list grid column: its name, language key, type, alignment
 * and size. All values are fixed at construction except Size, which also has a public setter.
 */
#region Imports

using System;
using System.Reflection;

#endregion

namespace GleamTech.Web.UI
{
    [Serializable]
    public class FileManagerGridColumn
    {
        #region Constructors

        public FileManagerGridColumn(
            string name, string languageKey, string type, bool rightAlign, int size)
        {
            Name = name;

            LanguageKey = languageKey;

            Type = type;

            RightAlign = rightAlign;

            Size = size;
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        public string LanguageKey { get; private set; }

        public string Type { get; private set; }

        public bool RightAlign { get; private set; }

        /// <summary>
        /// The only property that can change after construction.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public int Size { get; set; }

        #endregion
    }
}
