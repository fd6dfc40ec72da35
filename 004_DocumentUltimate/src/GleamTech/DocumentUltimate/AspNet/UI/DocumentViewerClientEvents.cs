using System;

namespace GleamTech.DocumentUltimate.AspNet.UI
{
    /// <summary>
    /// Represents the client-side events.
    /// </summary>
    public class DocumentViewerClientEvents
    {
        /// <summary>
        /// Each property holds JavaScript handler source as text. DocumentViewer writes the whole
        /// object into the client properties after TrimStringProperties.
        /// </summary>
        private string _loaded;
        /// <summary>
        /// JavaScript handler should be in form of "function (sender, e)".
        /// "sender" is the Document Viewer, "e" is an empty object.
        /// </summary>
        public string Loaded
        {
            get
            {
                return _loaded;
            }
            set
            {
                _loaded = value;
            }
        }

        private string _failed;
        /// <summary>
        /// JavaScript handler should be in form of "function (sender, e)".
        /// "sender" is the Document Viewer, "e" is an exception object.
        /// </summary>
        public string Failed
        {
            get
            {
                return _failed;
            }
            set
            {
                _failed = value;
            }
        }

        /// <summary>
        /// The "document" and "documentOptions" values mirror the server-side properties of the
        /// same names.
        /// </summary>
        private string _documentLoaded;
        /// <summary>
        /// JavaScript handler should be in form of "function (sender, e)".
        /// "sender" is the Document Viewer,
        /// "e" is an object with following properties:
        /// "document": DocumentViewer.Document
        /// "documentOptions": DocumentViewer.DocumentOptions
        /// "pageCount": Number of pages in the document.
        /// </summary>
        public string DocumentLoaded
        {
            get
            {
                return _documentLoaded;
            }
            set
            {
                _documentLoaded = value;
            }
        }

        private string _pageChanged;
        /// <summary>
        /// JavaScript handler should be in form of "function (sender, e)".
        /// "sender" is the Document Viewer,
        /// "e" is an object with following properties:
        /// "document": DocumentViewer.Document,
        /// "pages": Array of page indexes that are currently in view port, fully or partially.
        /// </summary>
        public string PageChanged
        {
            get
            {
                return _pageChanged;
            }
            set
            {
                _pageChanged = value;
            }
        }
        
        private string _pageRendered;
        /// <summary>
        /// JavaScript handler should be in form of "function (sender, e)".
        /// "sender" is the Document Viewer,
        /// "e" is an object with following properties:
        /// "document": DocumentViewer.Document,
        /// "page": Index that is completed to render.
        /// </summary>
        public string PageRendered
        {
            get
            {
                return _pageRendered;
            }
            set
            {
                _pageRendered = value;
            }
        }

        private string _rotationChanged;
        /// <summary>
        /// JavaScript handler should be in form of "function (sender, e)".
        /// "sender" is the Document Viewer,
        /// "e" is an object with following properties:
        /// "document": DocumentViewer.Document ,
        /// "rotation": Rotation angle in degree * 100 (90 / 180 / 270 / 360).
        /// </summary>
        public string RotationChanged
        {
            get
            {
                return _rotationChanged;
            }
            set
            {
                _rotationChanged = value;
            }
        }

        private string _downloading;
        /// <summary>
        /// JavaScript handler should be in form of "function (sender, e)".
        /// "sender" is the Document Viewer,
        /// "e" is an empty object.
        /// </summary>
        public string Downloading
        {
            get
            {
                return _downloading;
            }
            set
            {
                _downloading = value;
            }
        }

        private string _printing;
        /// <summary>
        /// JavaScript handler should be in form of "function (sender, e)".
        /// "sender" is the Document Viewer,
        /// "e" is an empty object.
        /// </summary>
        public string Printing
        {
            get
            {
                return _printing;
            }
            set
            {
                _printing = value;
            }
        }

        /// <summary>
        /// This is the only handler here whose return value matters, since it decides whether
        /// printing goes on.
        /// </summary>
        private string _printProgress;
        /// <summary>
        /// JavaScript handler should be in form of "function (sender, e)".
        /// "sender" is the Document Viewer,
        /// "e" is an object with following properties:
        /// "document": DocumentViewer.Document,
        /// "page": Index of the page that was completed.
        /// The handler returns true to continue printing, or false to stop it gracefully.
        /// </summary>
        public string PrintProgress
        {
            get
            {
                return _printProgress;
            }
            set
            {
                _printProgress = value;
            }
        }

        private string _printed;
        /// <summary>
        /// JavaScript handler should be in form of "function (sender, e)".
        /// "sender" is the Document Viewer,
        /// "e" is an empty object.
        /// </summary>
        public string Printed
        {
            get
            {
                return _printed;
            }
            set
            {
                _printed = value;
            }
        }

        private string _textSelected;
        /// <summary>
        /// JavaScript handler should be in form of "function (sender, e)".
        /// "sender" is the Document Viewer,
        /// "e" is an object with following properties:
        /// "document": DocumentViewer.Document.
        /// </summary>
        public string TextSelected
        {
            get
            {
                return _textSelected;
            }
            set
            {
                _textSelected = value;
            }
        }

        private string _textCopied;
        /// <summary>
        /// JavaScript handler should be in form of "function (sender, e)".
        /// "sender" is the Document Viewer,
        /// "e" is an object with following properties:
        /// "document": DocumentViewer.Document,
        /// "value": Text that was copied, as a string.
        /// </summary>
        public string TextCopied
        {
            get
            {
                return _textCopied;
            }
            set
            {
                _textCopied = value;
            }
        }
    }
}
