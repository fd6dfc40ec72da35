using GleamTech.IO;
using GleamTech.Util;

namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Represents the context of a combined input/output conversion.
    /// </summary>
    public class ConversionContext
    {
        /// <summary>
        /// The InputContext for the conversion. Underlying object is provided by the conversion system.
        /// </summary>
        public InputContext InputContext { get; internal set; }

        /// <summary>
        /// The OutputContext for the conversion. Underlying object is provided by the conversion system.
        /// </summary>
        public OutputContext OutputContext { get; internal set; }

        /// <summary>
        /// The current page number of the conversion.
        /// </summary>
        public int CurrentPageNumber { get; internal set; }

        /// <summary>
        /// The final page number of the conversion found after the first round of conversion.
        /// </summary>
        public int FinalPageNumber { get; internal set; }
    }
}
