/*
 * Groups Columns consecutive pages, starting at StartPageNumber, into one block that a shared
 * PageLoader fills. load subscribes to the loader's PageLoaded event and queues each page. The
 * handler claims in-range pages by setting Handled, and once it holds Columns pages it raises
 * Loaded and unsubscribes. updateImageSizes creates or resizes one image entry per column.
 * drawAsync then renders each held page into its entry and raises PageRendered for it.
 * cleanupAsync stops drawing, cancels pending loads, unloads held pages and releases the images on
 * the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace Alleza.UWP.PDFViewerSDK
{
	internal partial class PageBlock : IPageBlock
	{
		public int Columns { get; set; }
		public int StartPageNumber { get; set; }
		public int BlockNumber { get; set; }

		/// <summary>
		/// True only while the block holds all Columns pages; load resets it.
		/// </summary>
		public bool IsLoaded { get; private set; } 
		
		private int _width; 
		public int Width
		{
			get
			{ 
				return _width; 
			}
			set
			{ 
				_width = value; 
				OnPropertyChanged("Width");
			}
		}

		private int _height;
		public int Height
		{
			get
			{
				return _height;
			}
			set
			{
				_height = value;
				OnPropertyChanged("Height");
			}
		}
		
		public int PageWidth { get; set; }
		public int PageHeight { get; set; }

		public bool CancelDraw { get; set; }

		private PageLoader _loader;
		private List<IPage> _pages = new List<IPage>();
		/// <summary>
		/// cancelAndUnloadPagesAsync skips cancelling this page number.
		/// </summary>
		private int _lastPageLoaded;

		public event EventHandler Loaded; 
		public event EventHandler<PageRenderedEventArgs> PageRendered;
		
		/// <summary>
		/// Guards _pages between getPage and the copy-and-clear in cancelAndUnloadPagesAsync.
		/// </summary>
		private readonly object _lockObj = new object();

		public PageBlock(PageLoader loader)
		{
			_loader = loader;
		}

		public void load()
		{
			IsLoaded = false;
			_loader.PageLoaded += _loader_PageLoaded;
			// For example, StartPageNumber 4 and Columns 3 queue pages 4, 5 and 6.
			for (int i = StartPageNumber; i < (StartPageNumber + Columns); i++)
			{
				_loader.loadPage(i);
			}
		}

		private void _loader_PageLoaded(object sender, PageLoadedEventArgs e)
		{
			if (IsLoaded)
				return;

			// Several blocks may listen to one loader, so the first block whose range contains the
			// page claims it.
			if (e.Handled)
				return;

			var page = e.Page;
			if (hasPageNumber(page.PageNumber))
			{
				_pages.Add(page);
				// A claimed page is kept; the loader unloads any page left unhandled.
				e.Handled = true;
				_lastPageLoaded = page.PageNumber;
				// add selection modified events
				page.SelectionModified += page_SelectionChanged;
			}
			else
			{
				return;
			}

			// check if the block is loaded
			IsLoaded = (_pages.Count == Columns);
			// If a page fails to load, the loader drops it and never reports it, so the block
			// stays unloaded.
			if (IsLoaded)
			{
				if (Loaded != null)
				{
					Loaded(this, new EventArgs());
				}
				// remove event handler
				_loader.PageLoaded -= _loader_PageLoaded;
			}
		}

		void page_SelectionChanged(object sender, SelectionModifiedEventArgs e)
		{
			IPage page = sender as IPage;
			if (page == null)
				return;

			if (!hasPageNumber(page.PageNumber))
				return;

			// Maps the page number to its column, e.g. page 6 in a block starting at 4 uses
			// Images[2]; updateImageSizes must have created the entries.
			var imgViewModel = Images[page.PageNumber - this.StartPageNumber];
			imgViewModel.Selections.Clear();
			
			if (e.Rects == null)
				return;

			foreach (var rect in e.Rects)
				imgViewModel.Selections.Add(rect);			
		}

		public async Task drawAsync()
		{
			if (IsLoaded)
			{
				// Read once so every page in this pass renders at the same size even if the
				// properties change.
				var width = PageWidth;
				var height = PageHeight;
				for (int i = 0; i < Columns; i++)
				{
					// draw image
					var imageStream = await drawPageAsync(i, width, height);
					if (CancelDraw)
						break;

					if (imageStream != null)
					{
						// SetSource replaces this 1×1 placeholder with the decoded stream.
						var wb = new WriteableBitmap(1, 1);
						if (wb != null)
						{
							wb.SetSource(imageStream);
							if (Images.Count > i)
							{
								Images[i].Image = wb;

								// raise event when rendered
								if (PageRendered != null)
								{
									PageRendered(this, new PageRenderedEventArgs(StartPageNumber + i));
								}
							}
						}
					}
				}
			}
		}

		public void updateImageSizes()
		{
			// The first call builds one entry per column; later calls only resize the existing
			// entries.
			if (Images.Count == 0)
			{
				for (int i = 0; i < Columns; i++)
				{
					Images.Add(new ImageViewModel(null, StartPageNumber + i));
					Images[i].Width = PageWidth;
					Images[i].Height = PageHeight;
				}
			}
			else
			{
				for (int i = 0; i < Images.Count; i++)
				{
					
					Images[i].Width = PageWidth;
					Images[i].Height = PageHeight;
				}
			}
		}
		
		public IPage getPage(int index)
		{
			lock (_lockObj)
			{
				// index is a position in _pages, which is in arrival order; out of range yields
				// null, which drawPageAsync treats as nothing to draw.
				if ((index < 0) || (index >= _pages.Count))
					return null;

				return _pages[index];
			}	
		}

		public async Task cleanupAsync()
		{
			// Pages are unloaded before the images are released, so that no page arrives for an
			// entry that is being cleared.
			await cancelAndUnloadPagesAsync();
			await cleanupImagesAsync();
		}

		public bool hasPageNumber(int pageNumber)
		{
			// Half-open range: [StartPageNumber, StartPageNumber + Columns).
			return (pageNumber >= StartPageNumber) 
				&& (pageNumber < StartPageNumber + Columns);
		}
		
		#region Private methods
		
		private async Task<IRandomAccessStream> drawPageAsync(int pageIndex, int width, int height)
		{
			IRandomAccessStream stream = null;
			IPage page = null;

			// get page object
			lock (_lockObj)
			{
				page = getPage(pageIndex);
			}

			if (page != null)
			{
				// draw page
				stream = await page.DrawAsync(width, height);
			}

			return stream;
		}

		private async Task cancelAndUnloadPagesAsync()
		{
			// set stop flag
			CancelDraw = true;

			// cancel pending pages
			if (!IsLoaded)
			{
				// cancel pending pages
				for (int i = StartPageNumber; i < StartPageNumber + Columns; i++)
				{
					if (i == _lastPageLoaded)
						continue;

					_loader.cancelPage(i);
				}
			}
			// Unsubscribes even when loading is unfinished, so later pages are not claimed by a
			// block being torn down.
			_loader.PageLoaded -= _loader_PageLoaded;

			List<IPage> pages = null;
			lock (_lockObj)
			{
				// Copies under the lock, because the unload awaits below cannot run inside a lock.
				pages = new List<IPage>(_pages);
				_pages.Clear();
			}
			
			foreach (var page in pages)
			{
				page.SelectionModified -= page_SelectionChanged;
				await _loader.unloadPageAsync(page);
			}
		}

		private async Task cleanupImagesAsync()
		{
			// The image entries hold XAML bitmaps, so their cleanup runs on the main view's
			// dispatcher.
			await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
				() =>
				{
					foreach (var img in Images)
					{
						img.cleanup();						
					}					
				});
		}

		#endregion
	}

	class PageRect
	{
		public int PageNumber { get; set; }
		public Rect Rect { get; set; }
	}

	public class PageRenderedEventArgs : EventArgs
	{
		public int PageNumber { get; set; }
		public PageRenderedEventArgs(int page)
		{
			PageNumber = page;
		}
	}
}
