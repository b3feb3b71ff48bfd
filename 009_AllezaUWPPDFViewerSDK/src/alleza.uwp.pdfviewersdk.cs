/*
 * Routes pointer, selection, find and pinch-zoom input through shared static commands, and opens
 * image files as paged documents. Each command holds at most one handler pair until it is reset.
 * DocumentFactory picks a document type from the file extension and returns it unopened, so
 * OpenAsync must succeed before pages are loaded. ImageDocument builds an ImagePage from the
 * stored file for each load and tracks it until it is unloaded. CloseAsync raises Closed, blocks
 * until a listener signals WaitForClose, and then unloads every page still tracked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;

namespace Alleza.UWP.PDFViewerSDK {

    /// <summary>
    /// These commands are static, so every caller shares them, and each accepts only one
    /// registration at a time.
    /// </summary>
    public class Commands
    {
        public static Command<PointerCommandParameter> PointerPressedCommand = new Command<PointerCommandParameter>();
        public static Command<PointerCommandParameter> PointerMovedCommand = new Command<PointerCommandParameter>();
        public static Command<PointerCommandParameter> PointerReleasedCommand = new Command<PointerCommandParameter>();
        public static Command<object> SelectAllCommand = new Command<object>();
        public static Command<object> CopySelectionCommand = new Command<object>();
        public static Command<string> FindNextCommand = new Command<string>();
        public static Command<string> FindPreviousCommand = new Command<string>();
        public static Command<float> PinchZoomStartedCommand = new Command<float>();
        public static Command<float> PinchZoomDeltaCommand = new Command<float>();
        public static Command<float> PinchZoomCompletedCommand = new Command<float>();
        /// <summary>
        /// Clears all ten commands so handlers can register again, because register throws while a
        /// handler is still set; each reset also raises CanExecuteChanged.
        /// </summary>
        public static void ResetAllCommands()
        {
            PointerPressedCommand.reset();
            PointerMovedCommand.reset();
            PointerReleasedCommand.reset();
            SelectAllCommand.reset();
            CopySelectionCommand.reset();
            FindNextCommand.reset();
            FindPreviousCommand.reset();
            PinchZoomStartedCommand.reset();
            PinchZoomDeltaCommand.reset();
            PinchZoomCompletedCommand.reset();
        }
    }

	public class PointerCommandParameter
	{
		public Point Position { get; set; }
		public int PageNumber { get; set; }
		public PointerCommandParameter(Point position, int pageNumber) {
			Position = position;
			PageNumber = pageNumber;
		}
	}

	#region Command Pattern

	/// <summary>
	/// Wraps one execute action and one predicate, and reports itself as unavailable until register
	/// has supplied both.
	/// </summary>
	public class Command<T> : System.Windows.Input.ICommand
	{
		private Action<T> _execute;
		private Predicate<T> _canExecute;

		/// <summary>
		/// Both delegates must be non-null, and a second registration without reset throws. Raising
		/// CanExecuteChanged makes bound controls query CanExecute again.
		/// </summary>
		public void register(Action<T> execute, Predicate<T> canExecute)
		{
			if (execute == null || canExecute == null)
				throw new ArgumentNullException("Action and Predicate cannot be null.");
			if (_execute != null || _canExecute != null)
				throw new InvalidOperationException("Command already has an action.");

			_execute = execute;
			_canExecute = canExecute;
			raiseCanExecuteChanged();
		}

		public void reset()
		{
			_execute = null;
			_canExecute = null;
			raiseCanExecuteChanged();
		}

		public void raiseCanExecuteChanged()
		{
			if (CanExecuteChanged != null)
				CanExecuteChanged(this, new EventArgs());
		}

		/// <summary>
		/// A null parameter is not rejected by the type check, so it is cast to T and passed to the
		/// predicate.
		/// </summary>
		public bool CanExecute(object parameter)
		{
			if (_execute == null || _canExecute == null)
				return false;

			if (parameter != null && !(parameter is T))
				return false;

			return _canExecute((T)parameter);
		}

		public event EventHandler CanExecuteChanged;

		/// <summary>
		/// Does not consult CanExecute, and a parameter of another type is ignored without error.
		/// </summary>
		public void Execute(object parameter)
		{
			if (parameter == null || parameter is T)
				_execute((T)parameter);
		}
	}

	#endregion

	#region Document Factory
	public class DocumentFactory
	{
		public DocumentFactory() { }
		/// <summary>
		/// The extension is lower-cased, so "SCAN.TIF" gives ".tif" and an ImageDocument. Any other
		/// extension, or none, returns null.
		/// </summary>
		public IDocument CreateDocument(string fileName)
		{
			string ext = Path.GetExtension(fileName).ToLower();

			if (ext == ".pdf")
				return new Alleza.UWP.PDFViewerSDK.PDFDocument();
			else if (ext == ".bmp" || ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".tif" || ext == ".tiff")
				return new Alleza.UWP.PDFViewerSDK.ImageDocument();

			return null;
		}
	}
	#endregion

	#region Interfaces

	public abstract class IDocument
	{
		public event EventHandler<ClosedEventArgs> Closed;

		/// <summary>
		/// Closed listeners get the args and must Set WaitForClose themselves, because the else
		/// branch only covers the case of no listener.
		/// </summary>
		protected virtual void raiseClosed(ClosedEventArgs e)
		{
			// temp copy of the event to protext against 
			// instances in which the last event receiver
			// unsubscribes after the null check but 
			// before the event is raised.

			var handler = Closed;
			if (handler != null)
			{
				handler(this, e);
			}
			else
			{
				// No listener holds the document, so the close goes on at once.
				e.WaitForClose.Set();
			}
		}

		public abstract int PageCount
		{ get; }
		public abstract string Version
		{ get; }
		public abstract string Producer
		{ get; }
		public abstract string Created
		{ get; }
		public abstract string Modified
		{ get; }
		public abstract string FileName
		{ get; }
		public abstract string FilePath
		{ get; }
		public abstract string FileSize
		{ get; }
		public abstract string PageSize
		{ get; }

		public abstract Size DefaultPageSize { get; protected set; }
		public abstract bool RequiresPassword { get; protected set; }

		public abstract bool IsPDF
		{ get; }
		public abstract bool IsTIFF
		{ get; }
		public abstract Task<bool> OpenAsync(StorageFile file);
		public abstract IPage LoadPage(int pageNumber);
		public abstract Task<IPage> LoadPageAsync(int pageNumber);
		public abstract void UnloadPage(IPage page);
		public abstract Task UnloadPageAsync(IPage page);

		/// <summary>
		/// The base versions report no password support, do no saving and return empty text, so
		/// only document types that override these do more.
		/// </summary>
		public virtual Task<bool> ApplyPasswordAsync(string password)
		{
			return Task.FromResult(false);
		}

		public virtual Task SaveTextAsync(StorageFile file)
		{
			return Task.FromResult(default(object));
		}

		public virtual Task<string> GetTextAsync()
		{
			return Task.FromResult("");
		}

		public abstract Task CloseAsync();

	}

	/// <summary>
	/// The event starts unsignaled, so a wait on it blocks until something calls Set.
	/// </summary>
	public class ClosedEventArgs : EventArgs
	{
		public AutoResetEvent WaitForClose { get; private set; }
		public ClosedEventArgs()
		{
			WaitForClose = new AutoResetEvent(false);
		}
	}

	#endregion

	#region ImageDocument
	/// <summary>
	/// The file details stay at their defaults until OpenAsync fills them.
	/// </summary>
	internal class ImageDocument : IDocument
	{
		private StorageFile _file;
		private string _fileName;
		private string _filePath;
		private int _pageCount;
		private DateTimeOffset _dateCreated;
		private DateTimeOffset _dateModified;
		private ulong _fileSize;
		private string _format;
		private bool _isTiff;

		/// <summary>
		/// Holds pages that were handed out and not yet unloaded, so CloseAsync can unload whatever
		/// callers left behind.
		/// </summary>
		private List<IPage> _outstandingPages = new List<IPage>();

		public ImageDocument()
		{
			_pageCount = 0;
		}

		public override string Created
		{
			get
			{
				return this.parseDate(_dateCreated.ToString());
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

		public override string FileSize
		{
			get
			{
				// The code divides by 1024 while the value is above 1024. For 1,536,000 bytes it
				// gets 1500, then 1.4648 at order 2, which prints "1.46 MB (1,536,000 bytes)".
				// Exactly 1024 bytes stays "1024 B".
				string[] sizes = { "B", "KB", "MB", "GB", "TB" };
				int order = 0;
				double len = _fileSize;
				while (len > 1024)
				{
					len = len / 1024;
					order++;
				}

				return string.Format("{0:0.##} {1}", len, sizes[order]) + " (" + string.Format("{0:n0}", _fileSize) + " bytes)";
			}
		}

		public override string Modified
		{
			get
			{
				return this.parseDate(_dateModified.ToString());
			}
		}

		public override int PageCount
		{
			get { return _pageCount; }
		}

		public override string PageSize
		{
			// Uses the pixel size that OpenAsync read from the decoder.
			get { return DefaultPageSize.Width + " x " + DefaultPageSize.Height + " pixels"; }
		}

		public override string Producer
		{
			get { return ""; }
		}

		public override string Version
		{
			get
			{
				// Returns the decoder's first MIME type, for example "image/png" for a PNG file.
				return _format;
			}
		}

		public override bool RequiresPassword
		{
			get;
			protected set;
		}

		public override Size DefaultPageSize
		{
			get;
			protected set;
		}

		public override bool IsPDF
		{
			get
			{
				return false;
			}
		}

		public override bool IsTIFF
		{
			get
			{
				return _isTiff;
			}
		}

		/// <summary>
		/// Reads only metadata here. The decoder supplies the format, the frame count and the pixel
		/// size, and _file is kept so pages can open the file later.
		/// </summary>
		async public override Task<bool> OpenAsync(StorageFile file)
		{
			IRandomAccessStream fileStream = await file.OpenAsync(FileAccessMode.Read);
			if (fileStream == null)
				return false;

			_fileName = file.Name;
			_filePath = file.Path;
			_dateCreated = file.DateCreated;

			// Create a decoder for the image.
			BitmapDecoder decoder = await BitmapDecoder.CreateAsync(fileStream);

			Windows.Graphics.Imaging.BitmapDecoder sender = decoder;

			_format = sender.DecoderInformation.MimeTypes[0];

			BasicProperties basicProperties = await file.GetBasicPropertiesAsync();

			_dateModified = basicProperties.DateModified;
			_fileSize = basicProperties.Size;

			// Each frame counts as a page, so a multi-page TIFF gives several pages and most other
			// formats give one.
			_pageCount = (int)sender.FrameCount;
			RequiresPassword = false;
			DefaultPageSize = new Windows.Foundation.Size(sender.PixelWidth, sender.PixelHeight);
			_file = file;
			// IsTIFF comes from the codec id and not from the extension, so it reflects the
			// decoder that BitmapDecoder.CreateAsync selected for the file.
			_isTiff = (sender.DecoderInformation.CodecId == Windows.Graphics.Imaging.BitmapDecoder.TiffDecoderId);
			// Pages open the file again through _file, so the stream is done with here.
			fileStream.Dispose();
			return true;
		}

		public override IPage LoadPage(int pageNumber)
		{
			// A new ImagePage is created on every call. Loading the same number twice gives two
			// tracked entries, and each needs its own unload.
			IPage page = new ImagePage(_file);
			page.Load(pageNumber);

			_outstandingPages.Add(page);

			return page;
		}

		async public override Task<IPage> LoadPageAsync(int pageNumber)
		{
			IPage page = new ImagePage(_file);
			await page.LoadAsync(pageNumber);

			_outstandingPages.Add(page);

			return page;
		}

		public override void UnloadPage(IPage page)
		{
			page.Unload(this);

			// List.Remove drops only the first matching reference.
			_outstandingPages.Remove(page);
		}

		async public override Task UnloadPageAsync(IPage page)
		{
			await page.UnloadAsync(this);

			_outstandingPages.Remove(page);
		}

		/// <summary>
		/// Strips a leading "D:" and tries an exact parse of fourteen digits in
		/// year-month-day-hour-minute-second order. DateTimeOffset.ToString gives a
		/// culture-formatted text, so the parse usually fails here and the text comes back
		/// unchanged.
		/// </summary>
		private string parseDate(string input)
		{
			string returnDate = "";

			if (string.IsNullOrEmpty(input))
			{
				return returnDate;
			}

			if (input.StartsWith("D:"))
			{
				input = input.Remove(0, 2);
			}

			DateTime outputDate;

			if (DateTime.TryParseExact(input, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out outputDate))
			{
				returnDate = outputDate.ToString();
			}
			else
			{
				returnDate = input;
			}

			return returnDate;
		}

		/// <summary>
		/// A Closed listener must call Set on WaitForClose, or this wait never returns and
		/// CloseAsync never completes; with no listener, raiseClosed sets it. Because it is an
		/// AutoResetEvent, one Set releases the wait, even when several listeners are attached.
		/// </summary>
		private void raiseClosedAndWait()
		{
			ClosedEventArgs closedArgs = new ClosedEventArgs();
			raiseClosed(closedArgs);
			// wait until all the EventArgs readers are complete
			// before continuing with the cleanup.
			closedArgs.WaitForClose.WaitOne();
		}

		async public override Task CloseAsync()
		{
			// The blocking wait runs on a thread-pool task, so the caller's thread stays free
			// while Closed listeners finish.
			await System.Threading.Tasks.Task.Factory.StartNew(raiseClosedAndWait);

			// now that all the references have been returned, 
			// the objects can be disposed safely. 

			// access the current outstanding pages and unload each one
			foreach (IPage outstandingPage in _outstandingPages)
			{
				await outstandingPage.UnloadAsync(this);
			}

			//then close out the documents remaining pages to keep the lists in sync
			_outstandingPages.Clear();
		}
	}

	#endregion
}
