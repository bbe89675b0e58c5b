/*
 * Holds, for binding, the state of one case document offered to a new mail and of its download.
 * Each property raises its change through SetProperty and none depends on another, so the code
 * that drives the download must keep them consistent.
 */
using System.Threading;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// A case document offered to a new mail, with the state of its download into the mail.
    /// </summary>
    public class AttachmentViewModel : ViewModelBase
    {
        private AttachmentsInfo _attachments;
        /// <summary>
        /// No range is enforced here; the value is stored as given.
        /// </summary>
        private double _progress;
        private bool _isDownloading;
        private string _errorMessage;
        private bool _infoAttachment;
        private bool _okDownload;
        /// <summary>
        /// Only stored and announced; this class neither creates, cancels nor disposes the source.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        private string _downloadErrorMsg;
        private bool _showError;
        private bool _alreadyAttached;
        private string _keyAsPDF;
        private bool _isDocumentDoc;
        /// <summary>
        /// Starts at BeginDownload, the enum's first member, until a value is set.
        /// </summary>
        private StatusDownloadFile _statusDownloadFile;

        /// <summary>
        /// The stages of one document's download into the mail; this class only stores the current
        /// stage and enforces no order among them.
        /// </summary>
        public enum StatusDownloadFile
        {
            BeginDownload,
            Downloading,
            Converting,
            Attached,
            AlreadyUploadedToAwsFinish,
            Failed
        }

        public AttachmentsInfo Attachments
        {
            get { return _attachments; }
            set { SetProperty(ref _attachments, value); }
        }

        public double Progress
        {
            get { return _progress; }
            set { SetProperty(ref _progress, value); }
        }

        public bool IsDownloading
        {
            get { return _isDownloading; }
            set { SetProperty(ref _isDownloading, value); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        public bool InfoAttachment
        {
            get { return _infoAttachment; }
            set { SetProperty(ref _infoAttachment, value); }
        }

        public bool OkDownload
        {
            get { return _okDownload; }
            set { SetProperty(ref _okDownload, value); }
        }

        public CancellationTokenSource TokenSource
        {
            get { return _tokenSource; }
            set { SetProperty(ref _tokenSource, value); }
        }

        public string DownloadErrorMsg
        {
            get { return _downloadErrorMsg; }
            set { SetProperty(ref _downloadErrorMsg, value); }
        }

        public bool ShowError
        {
            get { return _showError; }
            set { SetProperty(ref _showError, value); }
        }

        public bool AlreadyAttached
        {
            get { return _alreadyAttached; }
            set { SetProperty(ref _alreadyAttached, value); }
        }

        public string KeyAsPDF
        {
            get { return _keyAsPDF; }
            set { SetProperty(ref _keyAsPDF, value); }
        }

        public bool IsDocumentDoc
        {
            get { return _isDocumentDoc; }
            set { SetProperty(ref _isDocumentDoc, value); }
        }

        /// <summary>
        /// Bindings must use this exact lower-case name.
        /// </summary>
        public StatusDownloadFile statusDownloadFile
        {
            get { return _statusDownloadFile; }
            set { SetProperty(ref _statusDownloadFile, value); }
        }
    }
}
