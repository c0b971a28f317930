/*
 * Base for every browser entry: it keeps the data provider, the property lines and the ListView
 * item showing it, and draws its preview image scaled to the cell width. Derived classes supply
 * the image and the click action, and share _syncPreview as the lock for the view item and image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ObjectBrowser.AccutransDll;
using Extensions;
using ObjectBrowser.UserInterface;

namespace ObjectBrowser
{
    internal abstract class Item<TProvider> : IItem, IBrowsable where TProvider : IDataProvider
    {
        #region Write-Once-Properties
        private List<PropertyData> _properties = new List<PropertyData>();
        public List<PropertyData> Properties { get { return _properties; } }
        #endregion

        #region data members
        protected ListViewItem _viewData;

        // data provider for that item
        private TProvider _provider;
        protected abstract Image PreviewImage { get; }
        public abstract void Clicked(BrowserForm f);

        #endregion

        #region methods

        #region public

        public Item(TProvider provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// The image is scaled to r's width and centred vertically, e.g. r 100x120 and image
        /// 200x300 give scaling 0.5, a 100x150 bitmap and topOffset -15, so taller images reach
        /// past r at top and bottom. PreviewImage must be a Bitmap because of the cast.
        /// </summary>
        public virtual void Draw(Graphics g, Rectangle r)
        {
            Image image = PreviewImage;

            double scaling = (double)r.Width / image.Width;
            int topOffset = (r.Height - Convert.ToInt32(image.Height * scaling)) / 2;

            using (Bitmap img = ((Bitmap)(image)).ResizeImage((int)(image.Width * scaling), (int)(image.Height * scaling)))
            {
                g.DrawImage(img,
                    new Rectangle(r.Left, r.Top + topOffset, img.Width, img.Height));
            }
        }

        protected readonly object _syncPreview = new object();

        protected bool IsDisplayed { get { return _viewData != null; } }
        void IItem.RemoveFromListView()
        {
            _viewData = null;
        }

        void IItem.AddToListView(ListView view)
        {
            lock (_syncPreview)
            {
                _viewData = new ListViewItem();
                _viewData.Tag = this;
                // Each property becomes one tooltip line.
                for (int i = 0; i < Properties.Count; i++)
                {
                    _viewData.ToolTipText += Properties[i].Text + "\n";
                }
                view.Items.Add(_viewData);
            }
        }
        #endregion

        #region Base implementation for inheritance

        public virtual int GetElementCount()
        {
            return 0;
        }

        public TProvider DataProvider { get { return _provider; } }
        #endregion
        #endregion
    }
}
