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

		private bool _isLoading;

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
			
			// Only a call made while no loop runs starts one; later calls just append to the
			// running loop's queue.
			if (!_isLoading)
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
			_isLoading = true;
			while (_pendingPages.Count > 0)
			{
				var pageNumber = _pendingPages[0];
				
				// load page
				IPage page;
				try
				{
					page = await Document.LoadPageAsync(pageNumber);
				}
				catch (Exception)
				{
					// A page that fails to load leaves the queue, so the pages after it still load.
					_pendingPages.Remove(pageNumber);
					continue;
				}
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
					else
					{
						await unloadPageAsync(page);
					}
				}
				else
				{
					await unloadPageAsync(page);
				}
			}
			_isLoading = false;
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
