using System;
using System.Diagnostics;
using GleamTech.FileProviders;
using GleamTech.Util;

namespace GleamTech.DocumentUltimate
{
    /// <summary>
    /// Document conversion result.
    /// </summary>
    public class DocumentConverterResult
    {
        /// <summary>
        /// The timer starts when the result is created and stops the moment OutputFiles is first
        /// assigned. ElapsedTime therefore keeps growing until then.
        /// </summary>
        private readonly Stopwatch _stopwatch;
        private string[] _outputFiles;
        private AttachmentInfo[] _attachmentInfos;

        /// <summary>
        /// Initializes the <see cref="DocumentConverterResult" /> class.
        /// </summary>
        internal DocumentConverterResult()
        {
            _stopwatch = new Stopwatch();

            _stopwatch.Start();
        }

        /// <summary>
        /// Gets the output files.
        /// </summary>
        public string[] OutputFiles
        {
            get { return _outputFiles; }
            internal set
            {
                // A second assignment calls Stop again, which leaves the elapsed time unchanged.
                _stopwatch.Stop();

                _outputFiles = value;
            }
        }

        /// <summary>
        /// Gets the elapsed time.
        /// </summary>
        public TimeSpan ElapsedTime => _stopwatch.Elapsed;

        internal AttachmentInfo[] Attachments { get { return _attachmentInfos; } set { _attachmentInfos = value; } }
    }
}
