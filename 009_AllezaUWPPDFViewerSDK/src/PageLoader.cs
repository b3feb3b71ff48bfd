using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.UI.Popups;

namespace Alleza.UWP.PDFViewerSDK
{
	internal class PageLoader 
	{
		public IDocument Document { get; set; }

		private List<int> _pendingPages;

		public event EventHandler<PageLoadedEventArgs> PageLoaded;

		public PageLoader()
		{
			_pendingPages = new List<int>();			
		}

		public void loadPage(int pageNumber)
		{
			if (!(_pendingPages.Contains(pageNumber)))
			{
				_pendingPages.Add(pageNumber);	
			}
			
			// Only the call that makes the queue non-empty starts the loop; later calls just
			// append to the running loop's queue.
			if (_pendingPages.Count == 1)
			{
				// Not awaited; the loop keeps running until the queue empties, including pages
				// queued meanwhile.
				loadPagesAsync();
			}
		}

		public void cancelPage(int pageNumber)
		{
			_pendingPages.Remove(pageNumber);
		}

		public void cancelAll()
		{
			_pendingPages.Clear();
		}

		public async Task unloadPageAsync(IPage page)
		{
			await Document.UnloadPageAsync(page);
		}

		private async Task loadPagesAsync()
		{
			while (_pendingPages.Count > 0)
			{
				var pageNumber = _pendingPages[0];
				
				// load page
				var page = await Document.LoadPageAsync(pageNumber);
				// The page may have been cancelled while loading; it is then unloaded instead of
				// reported.
				if (_pendingPages.Contains(page.PageNumber))
				{
					_pendingPages.Remove(page.PageNumber);
					
					// raise page loaded event
					if (PageLoaded != null)
					{
						var e = new PageLoadedEventArgs(page);
						PageLoaded(this, e);
						// No subscriber claimed the page, so the loader frees it to avoid keeping
						// it in memory.
						if (!e.Handled)
							await unloadPageAsync(page);

					}
				}
				else
				{
					await unloadPageAsync(page);
				}
			}
		}
	}

	class PageLoadedEventArgs : EventArgs
	{
		public PageLoadedEventArgs(IPage page)
		{
			Page = page;
		}

		public IPage Page { get; set; }

		public bool Handled { get; set; }
	}
}
