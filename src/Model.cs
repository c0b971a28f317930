/*
 * Adds preview and data-sheet handling to an item: the preview JPEG lives in Zip under PreviewPath
 * plus .jpg and is loaded on first draw, the data sheet is built once on demand by the derived
 * CreateDataSheet, and preview requests go to the provider's forwarder. Until a preview is loaded
 * _previewImage is the provider's logo, and a reference comparison with the logo tells the two
 * states apart. A generated preview is loaded and its ListView cell repainted on the UI thread;
 * removing the item from the list disposes the loaded image and falls back to the logo.
 */
using System;
using System.Drawing;
using System.IO;
using ObjectBrowser.AccutransDll;
using ObjectBrowser.UserInterface;
using Extensions;

namespace ObjectBrowser
{
    internal abstract class Model<TProvider> : Item<TProvider>, IItem, IModel, IBrowsable, IHasPreview where TProvider : IDataProvider
    {
        #region Constants
        protected abstract string PreviewPath { get; }
        private const string _BITMAP_FileExtension = ".jpg";
        private const string _3DS_FileExtension = ".3ds";
        #endregion

        #region Writeonce properties
        public string BitmapPath { get { return PreviewPath + _BITMAP_FileExtension; } }
        public string Model3dsPath { get { return PreviewPath + _3DS_FileExtension; } }
        #endregion

        #region data members
        // contains the preview
        private Image _previewImage;

        // contains the data to display
        private ItemDataSheet _dataSheet;
        #endregion

        #region methods
        #region public

        public Model(TProvider provider)
            : base(provider)
        {
            _previewImage = DataProvider.Logo;
        }

        public abstract string GetModelNameForArchline();
        public abstract void LoadToARCHLine(string extraData);
        #endregion

        #region overriding methods
        /// <summary>
        /// Model lists IItem again, so this implementation replaces Item's for IItem calls; it also
        /// disposes a loaded preview while the item isn't shown.
        /// </summary>
        void IItem.RemoveFromListView()
        {
            _viewData = null;
            lock (_syncPreview)
            {
                if (PreviewImageIsLoaded)
                {
                    _previewImage.Dispose();
                    _previewImage = this.DataProvider.Logo;
                }
            }
        }
        #endregion

        #region interface implementation
        #region methods
        private delegate void InvalidateListView();
        /// <summary>
        /// Repaints only this item's bounds; any exception, e.g. when the item was removed
        /// meanwhile and _viewData is null, is ignored.
        /// </summary>
        private void UpdateListView()
        {
            try
            {
                Rectangle rect = _viewData.Bounds;
                _viewData.ListView.Invalidate(rect);
            }
            catch
            {

            }
        }

        void IHasPreview.SignPreviewGenerated()
        {
            lock (_syncPreview)
            {
                if (this.IsDisplayed)
                {
                    _previewImage = PreviewImage;

                    try
                    {
                        // BeginInvoke runs the repaint on the ListView's thread without waiting;
                        // items not displayed skip this and load their preview on their next draw.
                        var invoker = new InvalidateListView(UpdateListView);
                        _viewData.ListView.BeginInvoke(invoker);
                    }
                    catch (InvalidOperationException)
                    {
                        // nichts
                    }
                    catch (Exception)
                    {
                        // auch nichts
                    }
                }
            }
        }



        protected override Image PreviewImage
        {
            get
            {
                if (PreviewImageIsLoaded)
                {
                    return _previewImage;
                }
                else
                {
                    if (Zip.IsFileExists(BitmapPath))
                    {
                        // der Bilderpfad ist nicht leer, das Bild wird geladen
                        Stream extractFrom = Zip.GetFileAsStream(BitmapPath);
                        // The stream is left open because GDI+ needs it for the image's whole
                        // lifetime.
                        _previewImage = Image.FromStream(extractFrom);
                    }
                }
                return _previewImage;
            }
        }

        private bool PreviewImageIsLoaded
        {
            get { return _previewImage != this.DataProvider.Logo; }
        }
        bool IHasPreview.PreviewExists
        {
            get
            {
                return Zip.IsFileExists(BitmapPath);
            }
        }

        

        public override void Draw(Graphics g, Rectangle r)
        {
            lock (_syncPreview)
            {
                base.Draw(g, r);
            }
        }

        public sealed override void Clicked(BrowserForm f)
        {
            f.ViewModel(this);
        }
        #endregion
        #region attributes
        public ItemDataSheet DataSheet
        {
            get
            {
                // Built once; a null result is not cached, so CreateDataSheet runs again on the
                // next access, and PrepareModelData reports that null as false.
                if (_dataSheet == null)
                {
                    _dataSheet = CreateDataSheet();
                }

                return _dataSheet;
            }
        }

        ModelData IHasPreview.ModelData
        {
            get
            {
                return DataSheet.AccutransModelData;
            }
        }

        bool IHasPreview.PrepareModelData()
        {
            return DataSheet != null;
        }

        protected abstract ItemDataSheet CreateDataSheet();

        void IHasPreview.RequestPreview()
        {
            DataProvider.PreviewRequestForwarder.ForwardRequest(this);
        }

        void IHasPreview.RequestPreviewImmediately()
        {
            DataProvider.PreviewRequestForwarder.ForwardRequestsImmediately(this);
        }
        #endregion

        #endregion

        #endregion
    }
}
