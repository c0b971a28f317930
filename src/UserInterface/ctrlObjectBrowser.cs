/*
 * Shows a list of browsable items one page at a time in an owner-drawn large-icon list view, with
 * a header giving the current page and the result count. Items are added with Add and appear once
 * FinishAdding resets the inner WorkFrame to page 0. WorkFrame holds the shared item list, the
 * page size and the index of the first shown item, and it rebuilds the list view on each page turn
 * or shift. Page links and previous/next buttons in the bottom navigator, and the side pager
 * buttons, move through the items; clicks on links and on items go to the parent form's command
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ObjectBrowser.Environment;
using Extensions;

namespace ObjectBrowser.UserInterface
{
	public partial class ctrlObjectBrowser : UserControl, IDisposable
	{
		#region Constants

		private const int _PagerWidth = 26;
		private const int _PagerHeight = 42;
		private const string _delimiterString = "...";
		private const int _spaceBetweenImageAndText = 6;

		#endregion

		#region Inner classes

		/// <summary>
		/// Window of _size items starting at _first over the shared item list; _first moves by
		/// whole pages on a page turn, or cyclically past the end back to the start on a shift.
		/// </summary>
		private class WorkFrame
		{
			private int _size;
			private int _first;
			private List<IItem> _data;
			private ListView _view;

			public WorkFrame() { }

			public int Size
			{
				get { return _size; }
				set { _size = value; }
			}

			public List<IItem> DataSource
			{
				set { _data = value; }
			}

			public ListView ListView
			{
				set { _view = value; }
			}

			public int CurrentPage
			{
				// Integer division, so a shift that leaves _first mid-page rounds down; for
				// example, size 8 with _first 13 gives page 1.
				get { return _first / _size; }
			}

			public int PageCount
			{
				get 
				{
					// Rounds up so a partial last page counts: 17 items at 8 per page give 3
					// pages, and zero items give 0.
					return (int)Math.Ceiling((double)_data.Count / _size);
				}
			}

			/// <summary>
			/// Maps a slot on the visible page to an item, wrapping past the end of the list to
			/// match the wrapped items a shift adds; slots outside 0.._size-1 give null. For
			/// example, with 10 items, size 4 and _first 8, slot 2 maps to item 0.
			/// </summary>
			public IItem this[int i]
			{
				get
				{
					if (0 <= i && i < _size)
					{
						if (_first + i < _data.Count)
						{
							return _data[_first + i];
						}
						else
						{
							return _data[_first + i - _data.Count];
						}
					}
					else
					{
						return null;
					}
				}
			}

			public void Reset()
			{
				TurnToPage(0);
			}

			public void ShiftContentRight(int count)
			{
				// When all items fit on one page there is nothing to scroll, so the frame stays
				// put.
				if (_data.Count <= Size)
				{
					return;
				}

				_first += count;
				// Wraps around: with 10 items, _first 8 shifted by 4 becomes 12, then 2. One
				// subtraction is enough here because callers shift by the page size, which is
				// below the item count at this point.
				if (_first >= _data.Count)
				{
					_first -= _data.Count;
				}
				SynchronizeViewWithData(true);
			}

			public void ShiftContentLeft(int count)
			{
				if (_data.Count <= Size)
				{
					return;
				}

				_first -= count;
				// Wraps the other way: with 10 items, _first 2 shifted left by 4 becomes -2, then
				// 8.
				if (_first < 0)
				{
					_first += _data.Count;
				}
				SynchronizeViewWithData(true);
			}

			public void TurnToPage(int page)
			{
				// Pages are zero-based here; NavigateToPage converts from the one-based numbers
				// shown to the user.
				_first = page * _size;
				SynchronizeViewWithData(false);
			}

			private void SynchronizeViewWithData(bool cycleBetweenObjects)
			{
				// Counts the items from _first to the end of the list, capped at one page; when
				// that count is zero (an empty list, or _first at the end), the view is left
				// unchanged.
				int count = Math.Min(_size, _data.Count - _first);
				if (count == 0)
				{
					return;
				}

				// Pending urgent preview requests are dropped before the rebuild, and then each
				// newly shown item with a preview asks for its image immediately.
				SessionEnvironment.ClearUrgentPreviewRequestQueues();

				ClearView();

				//Szinkronizálás "körmentesen":
				for(int i=0; i<count; ++i)
				{
					IItem item = _data[_first + i];

					item.AddToListView(_view);
					if (item is IHasPreview)
					{
						(item as IHasPreview).RequestPreviewImmediately();
					}
				}

				// Only a shift fills the rest of a short page with items from the start of the
				// list, which the indexer's wrap relies on; a page turn leaves the last page
				// short. For example, 10 items, size 4 and _first 8 show items 8, 9, 0 and 1.
				if (cycleBetweenObjects && count < _size)
				{
					for (int i = 0; i < _size - count; ++i)
					{
						_data[i].AddToListView(_view);
						if (_data[i] is IHasPreview)
						{
							(_data[i] as IHasPreview).RequestPreviewImmediately();
						}
					}
				}
			}

			public void ClearView()
			{
				// Each shown item is told that it is leaving the view before the view's items and
				// images are cleared.
				ListView.ListViewItemCollection lvItemCol = _view.Items;
				for (int i = 0; i < lvItemCol.Count; ++i )
				{
					IItem item = lvItemCol[i].ItemInTag();
					item.RemoveFromListView();
				}
				_view.Items.Clear();
				_view.LargeImageList.Images.Clear();

			}
		}

		#endregion
		
		private ImageList _ImgList;
		private List<IItem> _listBrowseables;
		private Size _previewSize;
		
		private Label _headerLabel;
		
		private List<INaviAble> _navigationLabels;
		private BrowserForm _parentForm;

		private static readonly Font _CURRENT_NAVILABEL_FONT = new Font(FontFamily.GenericSansSerif, 8);
		private static readonly Font _NAVILABEL_FONT = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Underline);

		private readonly string _actPageStr = ArchlineXP.TranslateStringFromEngToNat("Current page:", 1);
		private readonly string _resultsStr = ArchlineXP.TranslateStringFromEngToNat("results", 1);

		private BitmapButton _leftPager;
		private BitmapButton _rightPager;

		private WorkFrame _workFrame;
		private ObjectBrowserNavigationMode _navigationMode;


		/// <summary>
		/// Calls through an IDisposable reference reach this method instead of the inherited
		/// Dispose(); it removes the navigator controls and detaches the shown items before the
		/// base disposal.
		/// </summary>
		void IDisposable.Dispose()
		{
			DisposeNavigators();
			
			//HackNote: nem ok!!! De legalabb a kontextus megvaltozasat befolyasolja, a lista elmozgatasat kileptetesnel..
			_workFrame.ClearView();

			base.Dispose(true);
		}
	
		/// <summary>
		/// The list passed to the frame as DataSource is the same one Add appends to, so items
		/// added after construction are visible to the frame.
		/// </summary>
		public ctrlObjectBrowser(int itemsPerPage, BrowserForm parent, string headerText)
		{
			InitializeComponent();
			

			Dock = DockStyle.Fill;
			panelObjects.Dock = DockStyle.Fill;
			browseNavigator.Dock = DockStyle.Bottom;

			_ImgList            = new ImageList();
			_listBrowseables    = new List<IItem>();

			_ImgList.ImageSize  = new Size(210, 100);
			_previewSize	    = new Size(100, 100);

			InitListView();

			_workFrame = new WorkFrame();
			_workFrame.Size = itemsPerPage;
			_workFrame.ListView = _listViewObjects;
			_workFrame.DataSource = _listBrowseables;

			// Runs after InitListView because the pagers are positioned from the list view's
			// margin; both side pagers start shown.
			InitPagers(true, true);

			_navigationLabels = new List<INaviAble>();

			_parentForm = parent;

			// --- ide megy a headerben levo szoveg

            _headerLabel = new Label();
            _headerLabel.Text = headerText;
            _headerLabel.Location = new System.Drawing.Point(10, 10);
			_headerLabel.AutoSize = true;
            browserHeader.Controls.Add(_headerLabel);
        }

		/// <summary>
		/// SimpleArrows keeps the side pagers, uses 128x32 images and removes the bottom navigator,
		/// shrinking the control by the navigator's height; Pager uses 210x100 images with 100x100
		/// previews and hides the side pagers.
		/// </summary>
		public ObjectBrowserNavigationMode NavigationMode
		{
			set
			{
				_navigationMode = value;
				switch (value)
				{
					case ObjectBrowserNavigationMode.SimpleArrows:
						Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
						SetImageListSizes(new Size(128, 32), new Size(128, 32));
						InitPagers(true, true);
						Controls.Remove(browseNavigator);
						Size = new Size(Width, Height - browseNavigator.Height);
						break;
					case ObjectBrowserNavigationMode.Pager:
						SetImageListSizes(new Size(210, 100), new Size(100, 100));
						InitPagers(false, false);
						break;
				}
			}
			get { return _navigationMode; }
		}

		public void FinishAdding()
		{
			_workFrame.Reset();
		}

		public void Add(IItem item)
		{
			_listBrowseables.Add(item);
		}

		private void DisposeNavigators()
		{
			// The controls are copied to an array first, because disposing a control removes it
			// from the collection that would otherwise be enumerated.
			System.Array disposables = System.Array.CreateInstance(typeof(IDisposable), browseNavigator.Controls.Count);
			browseNavigator.Controls.CopyTo(disposables, 0);
			foreach (IDisposable disposable in disposables)
			{
				disposable.Dispose();
			}
			browseNavigator.Controls.Clear();
		}

		public void RefreshNavigationLabels()
		{
			DisposeNavigators();
			_navigationLabels.Clear();
			// Links cover at most ten pages on either side of the current one, as one-based
			// numbers: on zero-based page 15 of 30 they run from 5 to 25, and near the start the
			// lower end is clamped to 1.
			if (_workFrame.PageCount > 1)
			{
				int lowerLimit = Math.Max(_workFrame.CurrentPage - 10, 1);
				int upperLimit = Math.Min(_workFrame.CurrentPage + 10, _workFrame.PageCount);
				int labelCount = upperLimit - lowerLimit + 1;
				for (int i = 0; i < labelCount; i++)
				{
					NaviLabel navilabel = new NaviLabel(lowerLimit + i, this);
					navilabel.AutoSize = true; //Muszály az adott sorban olyannak lennie ahogy van!!
											   //Mert az AutoSize a régebbi mérete alapján indul
					navilabel.Location = new Point(CalculateLeftPosition(labelCount) + i * 20, browseNavigator.Height / 2);
					navilabel.Click += new EventHandler(naviLabel_Click);

					// CurrentPage is zero-based and link numbers are one-based, hence the + 1 when
					// marking the current link.
					if (lowerLimit + i == _workFrame.CurrentPage + 1)
					{
						navilabel.ForeColor = Color.Red;
						navilabel.Font = _CURRENT_NAVILABEL_FONT;
					}
					else
					{
						navilabel.Font = _NAVILABEL_FONT;
					}

					_navigationLabels.Add(navilabel);
					browseNavigator.Controls.Add(navilabel);
				}

				if (_workFrame.CurrentPage > 0)
				{
					BitmapButton previous;
					using (Stream stream = GetType().Assembly.GetManifestResourceStream("ObjectBrowser.Resources.previous.gif"))
					{
						previous = new BitmapButton(stream);
					}
					// The Tag tells naviLabel_Click which way to move.
					previous.Tag = "-";
					previous.Location = new Point(previous.Width, browseNavigator.Height / 2 - previous.Height / 2);
					previous.Click += new EventHandler(naviLabel_Click);

					_navigationLabels.Add(previous);
					browseNavigator.Controls.Add(previous);
				}

				// No next button is shown on the last page.
				if (_workFrame.CurrentPage != _workFrame.PageCount - 1)
				{
					BitmapButton next;
					using (Stream stream = GetType().Assembly.GetManifestResourceStream("ObjectBrowser.Resources.next.gif"))
					{
						next = new BitmapButton(stream);
					}
					next.Tag = "+";
					next.Location = new Point(browseNavigator.Width - next.Width, browseNavigator.Height / 2 - next.Height / 2);
					next.Click += new EventHandler(naviLabel_Click);


					_navigationLabels.Add(next);
					browseNavigator.Controls.Add(next);
				}
			}
		}

		private void naviLabel_Click(object sender, EventArgs e)
		{
			int newPage;
			// Yields a one-based page number for SubCommand_TurnPage. On zero-based page 2, which
			// is shown as page 3, "+" gives 4 and "-" gives 2: the next and previous shown pages.
			if (sender is Label)
			{
				// Labels carry their page number in their Name.
				newPage = Convert.ToInt32((sender as Label).Name);
			}
			else
			{
				if ((sender as Button).Tag.ToString() == "+")
				{
					newPage = _workFrame.CurrentPage + 1 + 1;
				}
				else
				{
					newPage = _workFrame.CurrentPage;
				}
			}
			
			_parentForm.CommandManager.ExecuteSubCommand(new SubCommand_TurnPage(newPage, this));
		}

		public void InitPagers(bool initleftPager, bool initrightPager)
		{
			// Pager buttons are created once and reused; later calls only detach and reattach
			// them, so calling again with different flags toggles their visibility.
			if (_leftPager == null)
			{
				using (Stream stream = GetType().Assembly.GetManifestResourceStream("ObjectBrowser.Resources.leftpager.jpg"))
				{
					_leftPager = new BitmapButton(stream);
				}
				_leftPager.Dock = DockStyle.Left;
				_leftPager.Name = "LeftPager";
				_leftPager.Size = new Size(_PagerWidth, _PagerHeight);
				_leftPager.Location = new Point(0, _listViewObjects.Margin.Top);
				_leftPager.Click += new EventHandler(btnPager_Click);
			}
			panelObjects.Controls.Remove(_leftPager);
			if (initleftPager)
			{
				panelObjects.Controls.Add(_leftPager);
			}

			if (_rightPager == null)
			{
				using (Stream stream = GetType().Assembly.GetManifestResourceStream("ObjectBrowser.Resources.rightpager.jpg"))
				{
					_rightPager = new BitmapButton(stream);
				}
				_rightPager.Dock = DockStyle.Right;
				_rightPager.Name = "RightPager";
				_rightPager.Size = new Size(_PagerWidth, _PagerHeight);
				_rightPager.Location = new Point(panelObjects.Width - _PagerWidth, _listViewObjects.Margin.Top);
				_rightPager.Click += new EventHandler(btnPager_Click);
			}
			panelObjects.Controls.Remove(_rightPager);
			if (initrightPager)
			{
				panelObjects.Controls.Add(_rightPager);
			}
		}

		private void btnPager_Click(object sender, EventArgs e)
		{
			// Shifts by a whole page; unlike page turns, these shifts wrap past either end of the
			// list.
			BitmapButton button = (BitmapButton)sender;
			if (button.Name == "LeftPager")
			{
				_workFrame.ShiftContentLeft(_workFrame.Size);
			}
			else if (button.Name == "RightPager")
			{
				_workFrame.ShiftContentRight(_workFrame.Size);
			}
		}

		public void RecalcLayout(int upperleftcornerY, int verticalSpace)
		{
			// The header height is always subtracted; the bottom navigator's height is subtracted
			// only in Pager mode, because SimpleArrows removes the navigator.
			int panelObjectsHeight = verticalSpace - browserHeader.Height;
			if (_navigationMode == ObjectBrowserNavigationMode.Pager)
			{
				panelObjectsHeight -= browseNavigator.Height;
			}
			panelObjects.Size = new Size(panelObjects.Width, panelObjectsHeight);
			browseNavigator.Location = new Point(0, browserHeader.Height + panelObjects.Height);
			_listViewObjects.Size = new Size(panelObjects.Width - 52, panelObjects.Height);//52= 15 + 2x6 + 25, where 15 is imgsize
			_leftPager.Location = new Point(0, _listViewObjects.Margin.Top);
			_rightPager.Location = new Point(panelObjects.Width - _PagerWidth, _listViewObjects.Margin.Top);
		}

		public void SetImageListSizes(Size imgListSize, Size previewsize)
		{
			// Size.Empty leaves the current value unchanged, so either size can be set alone.
			if (imgListSize != Size.Empty)
			{
				_ImgList.ImageSize = imgListSize;
			}
			if (previewsize != Size.Empty)
			{
				_previewSize = previewsize;
			}
		}

		public void GetImageListSizes(out Size imgListSize, out Size previewsize)
		{
			imgListSize = this._ImgList.ImageSize;
			previewsize = this._previewSize;

		}

		public void InitListView()
		{
			_listViewObjects.BorderStyle = BorderStyle.None;
			_listViewObjects.View = View.LargeIcon;
			_listViewObjects.LargeImageList = _ImgList;
			_listViewObjects.Size = new Size(panelObjects.Width - 52, panelObjects.Height);//52= 15 + 2x6 + 25, where 15 is imgsize
			_listViewObjects.OwnerDraw = true;
			_listViewObjects.DrawItem += new DrawListViewItemEventHandler(_listViewObjects_DrawItem);
			_listViewObjects.Click += new EventHandler(_listViewObjects_MouseClick);
			_listViewObjects.MouseMove += new MouseEventHandler(_listViewObjects_MouseMove);
			_listViewObjects.Dock = DockStyle.Fill;
			_listViewObjects.ShowItemToolTips = true;
			// This margin offsets every item drawn in _listViewObjects_DrawItem, and the pagers
			// take their vertical position from its top.
			_listViewObjects.Margin = new Padding(20, 20, 0, 0);
			_listViewObjects.Location = new Point(_PagerWidth, 0);

			panelObjects.Controls.Add(_listViewObjects);
		}

		private int CalculateLeftPosition(int labelcount)
		{
			const int WIDTH_OF_ONE = 20;

			int navigatorWidth = browseNavigator.Width;
			int rowWidth = labelcount * WIDTH_OF_ONE;
			// Centres the row: an 830-pixel-wide navigator with 21 labels (420 pixels) gives 415 -
			// 210 = 205.
			return navigatorWidth / 2 - rowWidth / 2;
		}

		public void RefreshHeader()
		{
			// Shows the page as one-based, for example "Current page: 2 / 3 (17 results)" with the
			// translated strings.
			_headerLabel.Text = _actPageStr + " " + (_workFrame.CurrentPage + 1).ToString() + " / " + _workFrame.PageCount.ToString() +
								" (" + _listBrowseables.Count.ToString() + " " + _resultsStr + ")";
		}

		public Size GetBrowserHeaderSize()
		{
			return browserHeader.Size;
		}

		public Padding GetListViewMargin()
		{
			return _listViewObjects.Margin;
		}

		public BrowserForm BrowserForm
		{
			get { return _parentForm; }
		}

		public void NavigateToPage(int page)
		{
			// Callers pass one-based page numbers.
			_workFrame.TurnToPage(page - 1);
			this.RefreshHeader();
			this.RefreshNavigationLabels();
		}

		//Azokról az elemekről van szó, melyek egyáltalán nem tartalmaznak preview kérelmet.
		private void _listViewObjects_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
			// Draws the item's image in a preview-sized box at the item bounds shifted by the list
			// view margin, then stacks each property's text to its right, each property starting
			// below the height the previous one used.
			Rectangle origin = e.Item.Bounds;
			origin.Offset(new Point(_listViewObjects.Margin.Left, _listViewObjects.Margin.Top));

			Rectangle imageLocation = new Rectangle(origin.Location, this._previewSize);
			RectangleF textLocation = new RectangleF(origin.X + this._previewSize.Width + _spaceBetweenImageAndText, origin.Y,
													 origin.Width - this._previewSize.Width - _spaceBetweenImageAndText, origin.Height);

			// e.ItemIndex is a position in the view, which the frame maps back to the item shown
			// there.
			IItem element = _workFrame[e.ItemIndex];
			element.Draw(e.Graphics, imageLocation);

			List<PropertyData> properties = element.Properties;
			for (int i = 0; i < properties.Count; i++)
			{
				float usedHeight = properties[i].Draw(e.Graphics, textLocation);
				//Most már ezt a sort nem tudom nélkülözni!!:
				textLocation.Y += usedHeight;
				textLocation.Height -= usedHeight;
			}
		}

		//----------------------------------EVENTS---------------------------------

		private void _listViewObjects_MouseMove(object sender, MouseEventArgs e)
		{
			ListViewItem item = _listViewObjects.GetItemAt(e.X, e.Y);
			if (item != null)
			{
				_listViewObjects.Cursor = Cursors.Hand;
			}
			else
			{
				_listViewObjects.Cursor = Cursors.Arrow;
			}
		}

		private void _listViewObjects_MouseClick(object sender, EventArgs e)
		{
			// Acts only when exactly one item is selected; the item is read from the list view
			// item's Tag and handed to the parent form's command manager.
			if (_listViewObjects.SelectedItems != null && _listViewObjects.SelectedItems.Count == 1)
			{
				ListViewItem lvItemSelected = this._listViewObjects.SelectedItems[0]; //NE TÖRÖLD KI!!!
				IBrowsable item = lvItemSelected.ItemInTag();
				_parentForm.CommandManager.ExecuteMainCommand(new MainCommand_Click(item));
			}
		}
	}
}
