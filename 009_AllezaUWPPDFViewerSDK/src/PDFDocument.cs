/*
 * Wraps a native PDF document wrapper behind IDocument. OpenAsync reads the file into a buffer and
 * hands it to the wrapper, and, unless a password is needed, caches the page count and the size of
 * page 1; ApplyPasswordAsync does the same caching once a password is accepted. Pages made by
 * LoadPage or LoadPageAsync are tracked until unloaded, so CloseAsync can unload any that callers
 * left open before closing the native document. Text export walks the pages in order, loading,
 * reading and unloading one at a time, and metadata properties mostly pass wrapper values through,
 * with dates reformatted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Alleza.UWP.PDFViewerSDK
{
    internal class PDFDocument : IDocument
    {
        private PDFViewerWrapper.DocumentWrapper _document;
        private string _fileName;
        private string _filePath;
        private int _pageCount;
        /// <summary>
        /// Pages loaded through this document and not yet unloaded through it; Remove drops only
        /// the first match, so the same page added twice needs two unloads.
        /// </summary>
        private List<IPage> _outstandingPages = new List<IPage>();

        #region Initialization
        public PDFDocument()
        {
            _document = new PDFViewerWrapper.DocumentWrapper();
            _pageCount = 0;
        }
        #endregion

        #region Properties
        public override string Created
        {
            get
            {
                return parseDate(_document.CreationDate);
            }
        }

        public override string FileName
        {
            get
            {
                return _fileName;
            }
        }

        public override string FilePath
        {
            get
            {
                return _filePath;
            }
        }

        /// <summary>
        /// Divides by 1024 only while the size is above 1024, so 1536 bytes gives "1.5 KB (1,536
        /// bytes)" but exactly 1024 stays "1024 B"; the byte count uses current-culture grouping.
        /// </summary>
        public override string FileSize
        {
            get
            {
                string[] sizes = { "B", "KB", "MB", "GB", "TB" };
                int order = 0;
                double len = _document.FileSize;
                while (len > 1024)
                {
                    len /= 1024;
                    order++;
                }
                string fs = "";
                fs = string.Format("{0:0.##} {1}", len, sizes[order]) + " (" + String.Format("{0:n0}", _document.FileSize) + " bytes)";
                return fs;
            }
        }

        public override string Modified
        {
            get
            {
                return parseDate(_document.ModificationDate);
            }
        }

        /// <summary>
        /// Stays 0 until updateProperties runs, so before opening or while a password is pending
        /// every page loop here does nothing.
        /// </summary>
        public override int PageCount
        {
            get
            {
                return _pageCount;
            }
        }

        public override string PageSize
        {
            get
            {
                // Loads a middle page on every read and unloads it straight away; page numbers
                // are one-based, so with 10 pages this measures page 5 and with one page page 1.
                IPage page = LoadPage((PageCount + 1) / 2);
                string size = page.PageSize;
                UnloadPage(page);
                return size;
            }
        }

        public override string Producer
        {
            get
            {
                return _document.PDFProducer;
            }
        }

        public override string Version
        {
            get
            {
                return _document.PDFVersion;
            }
        }

        public override bool RequiresPassword
        {
            get;
            protected set;
        }

        /// <summary>
        /// Filled from the width and height of page 1 by updateProperties.
        /// </summary>
        public override Size DefaultPageSize { get; protected set; }

        public override bool IsPDF
        {
            get
            {
                return true;
            }
        }

        public override bool IsTIFF
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Fails if the read yields null or the wrapper rejects the data; name and path are stored
        /// only after a successful open.
        /// </summary>
        public override async Task<bool> OpenAsync(StorageFile file)
        {
            IBuffer data = await FileIO.ReadBufferAsync(file);
            if (data == null)
                return false;
            if (!_document.open(data))
                return false;
            _fileName = file.Name;
            _filePath = file.Path;
            RequiresPassword = _document.requiresPassword();
            if (!RequiresPassword)
                await updateProperties();
            return true;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// On a correct password the page count and default size are filled once; a wrong one
        /// returns false and changes nothing.
        /// </summary>
        public override async Task<bool> ApplyPasswordAsync(string password)
        {
            bool result = _document.applyPassword(password);
            if (result)
            {
                await updateProperties();
            }
            return result;
        }

        public override IPage LoadPage(int pageNumber)
        {
            IPage newPage = new PDFPage(this);
            newPage.Load(pageNumber);
            _outstandingPages.Add(newPage);
            return newPage;
        }

        /// <summary>
        /// Load runs on a thread-pool thread, and the page joins the tracking list only after that
        /// load finishes.
        /// </summary>
        public async override Task<IPage> LoadPageAsync(int pageNumber)
        {
            IPage newPage = new PDFPage(this);
            await Task.Run(() => { newPage.Load(pageNumber); });
            _outstandingPages.Add(newPage);
            return newPage;
        }

        public override async Task SaveTextAsync(StorageFile file)
        {
            // Replaces the file's contents with just a byte-order mark before pages save into it,
            // in page order.
            await FileIO.WriteTextAsync(file, "\uFEFF"); // BOM embedding
            
            for (var i=1; i<=PageCount; i++)
            {
                IPage page = await LoadPageAsync(i);
                await page.SaveAsync(file);
                await UnloadPageAsync(page);
                page = null;
            }
        }

        public override async Task<string> GetTextAsync()
        {
            string text = "";
            // Page texts are joined in order with nothing added between them here.
            for (var i = 1; i <= PageCount; i++)
            {
                IPage page = await LoadPageAsync(i);
                text += page.GetText();
                await UnloadPageAsync(page);
            }
            return text;
        }

        public override void UnloadPage(IPage page)
        {
            page.Unload(this);
            _outstandingPages.Remove(page);
        }

        public async override Task UnloadPageAsync(IPage page)
        {
            await page.UnloadAsync(this);
            _outstandingPages.Remove(page);
        }
        
        public async override Task CloseAsync()
        {
            // Raises Closed on a worker thread and blocks there until a listener signals
            // WaitForClose, so pages are unloaded and the native document closed only after
            // listeners confirm; with no listener it goes on at once, but if a listener never
            // signals, this await never completes.
            await Task.Factory.StartNew(() => { raiseClosedAndWait(); });
            // Calls each page's own UnloadAsync rather than UnloadPageAsync, so the list is not
            // changed while it is enumerated; it is cleared afterwards in one step.
            foreach (PDFPage pdfPage in _outstandingPages)
            {
                await pdfPage.UnloadAsync(this);
            }
            _outstandingPages.Clear();
            _document.closeDocument();
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Returns the single wrapper created in the constructor, which stays the same for this
        /// document's lifetime.
        /// </summary>
        public PDFViewerWrapper.DocumentWrapper wrapper()
        {
            return _document;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Strips a leading "D:" and parses exactly fourteen digits, year through seconds; a string
        /// with a timezone suffix such as "+01'00'" fails the exact parse and comes back minus the
        /// prefix, while null or empty gives an empty string.
        /// </summary>
        private string parseDate(string input)
        {
            string date = "";
            if (string.IsNullOrEmpty(input)) { return date; }
            if (input.StartsWith("D:"))
            {
                input = input.Remove(0, 2);
            }
            if (DateTime.TryParseExact(input, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime x))
            {
                date = x.ToString();
            }
            else
            {
                date = input;
            }
            return date;
        }

        /// <summary>
        /// The zero check makes repeat calls do nothing once a nonzero count is stored, so opening
        /// and then applying a password cannot measure page 1 twice.
        /// </summary>
        private async Task updateProperties()
        {
            if (_pageCount == 0)
            {
                _pageCount = _document.PageCount;

                IPage page = await LoadPageAsync(1);
                DefaultPageSize = new Size(page.Width, page.Height);
                await UnloadPageAsync(page);
            }
        }

        /// <summary>
        /// Runs on the worker thread started by CloseAsync; WaitOne blocks that thread, not the
        /// caller's, until a listener sets the handle.
        /// </summary>
        private void raiseClosedAndWait()
        {
            var e = new ClosedEventArgs();
            raiseClosed(e);
            e.WaitForClose.WaitOne();
        }
        #endregion
    }
}
