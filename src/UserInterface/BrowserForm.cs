using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObjectBrowser;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Reflection;
using ObjectBrowser.Environment;
namespace ObjectBrowser.UserInterface
{
    /// <summary>
    /// Main form that serves as container for all parts of browser's UI. Also
    /// coordinates their interaction.
    /// </summary>
    public class BrowserForm
        : Form, ISearchBarSearcher
    {
        // number of model items to show per page
        private const int _recentitemsPerPage = 6;
        private const int _manufactureritemsPerPage = 8;
        private const int _viewsPerForm = 2;
        private const string _regWindowPosX = "LastWindowPos_X";
        private const string _regWindowPosY = "LastWindowPos_Y";

        // number of threads running the downloads
        public static int numThreads;
        public static bool stopThreadRequested;
        public static bool closeRequest;

        // cache-related
        private Query _query;
        // layout-related
        private readonly LayoutManager _layoutmgr;
        // recent model list related
        private RecentModelHandler _recentModelHandler;
        // model preview related
        private ModelPreviewPanel _modelPreviewPanel;
        // home button
        private BitmapButton _homeBtn;
        // command pattern-related
        private CommandManager _commandManager;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) ) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelTop = new System.Windows.Forms.Panel();
            this.infoLinkLbl = new System.Windows.Forms.LinkLabel();
            this.lblVersion = new System.Windows.Forms.Label();
            this._btnBrowseHistory = new ObjectBrowser.UserInterface.BrowseHistoryButton();
            this._searchBar = new ObjectBrowser.UserInterface.SearchBar();
            this.panelBrowse = new System.Windows.Forms.Panel();
            this.panelTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.BackColor = System.Drawing.SystemColors.Window;
            this.panelTop.Controls.Add(this.infoLinkLbl);
            this.panelTop.Controls.Add(this.lblVersion);
            this.panelTop.Controls.Add(this._btnBrowseHistory);
            this.panelTop.Controls.Add(this._searchBar);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(834, 60);
            this.panelTop.TabIndex = 0;
            // 
            // infoLinkLbl
            // 
            this.infoLinkLbl.Location = new System.Drawing.Point(728, 19);
            this.infoLinkLbl.Margin = new System.Windows.Forms.Padding(0);
            this.infoLinkLbl.Name = "infoLinkLbl";
            this.infoLinkLbl.Size = new System.Drawing.Size(97, 13);
            this.infoLinkLbl.TabIndex = 8;
            this.infoLinkLbl.TabStop = true;
            this.infoLinkLbl.Text = "Info";
            this.infoLinkLbl.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.infoLinkLbl.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.infoLinkLbl_LinkClicked);
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblVersion.Location = new System.Drawing.Point(789, 7);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(0, 9);
            this.lblVersion.TabIndex = 7;
            this.lblVersion.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // _btnBrowseHistory
            // 
            this._btnBrowseHistory.Location = new System.Drawing.Point(2, 11);
            this._btnBrowseHistory.Name = "_btnBrowseHistory";
            this._btnBrowseHistory.Size = new System.Drawing.Size(106, 26);
            this._btnBrowseHistory.TabIndex = 6;
            // 
            // _searchBar
            // 
            this._searchBar.Location = new System.Drawing.Point(169, 18);
            this._searchBar.Name = "_searchBar";
            this._searchBar.Size = new System.Drawing.Size(497, 25);
            this._searchBar.TabIndex = 5;
            // 
            // panelBrowse
            // 
            this.panelBrowse.BackColor = System.Drawing.SystemColors.Window;
            this.panelBrowse.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBrowse.Location = new System.Drawing.Point(0, 60);
            this.panelBrowse.Margin = new System.Windows.Forms.Padding(0);
            this.panelBrowse.Name = "panelBrowse";
            this.panelBrowse.Size = new System.Drawing.Size(834, 641);
            this.panelBrowse.TabIndex = 2;
            // 
            // BrowserForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(834, 701);
            this.Controls.Add(this.panelBrowse);
            this.Controls.Add(this.panelTop);
            this.Name = "BrowserForm";
            this.Text = "Furniture from Manufacturers";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BrowserForm_FormClosing);
            this.Load += new System.EventHandler(this.BrowserForm_Load);
            this.Resize += new System.EventHandler(this.BrowserForm_Resize);
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.ComponentModel.IContainer components;
        private Panel panelTop;
        private Panel panelBrowse;
        private SearchBar _searchBar;
        private BrowseHistoryButton _btnBrowseHistory;
        private Label lblVersion;
        private LinkLabel infoLinkLbl;
        #region initialization

        // group header to display with displaying recent models
        private readonly string _recentModelsStr = ArchlineXP.TranslateStringFromEngToNat( "Recent models:", 1 );
        // header to display with brands
        private readonly string _foundBrandsStr = ArchlineXP.TranslateStringFromEngToNat( "Number of Brands:", 1 );
        // help link text
        private readonly string _infoLinkStr = ArchlineXP.GetDlgString(6629);

        /// <summary>
        /// Constructs a form and sets its initial state.
        /// </summary>
        public BrowserForm()
        {
            // InitializeComponent must run first: it sets the designer size, which then becomes
            // the minimum size, and it creates the history button that the home button is placed
            // against.
            InitializeComponent();
            // minimum size constraint
            this.MinimumSize = Size;
            // load and manage home button
            using( Stream stream = this.GetType().Assembly.GetManifestResourceStream( "ObjectBrowser.Resources.home.ico" ) )
                _homeBtn = new BitmapButton( stream );
            _homeBtn.Click += new EventHandler( homeBtn_Click );
            _homeBtn.Size = new System.Drawing.Size( 20, 20 );
            // The home button sits 30 px right of the history button and is bottom-aligned with
            // it. With the designer values (right 108, bottom 37, height 20) it lands at (138,
            // 17). Height is set first because Y depends on it.
            _homeBtn.Location = new System.Drawing.Point( this._btnBrowseHistory.Right + 30, _btnBrowseHistory.Bottom - _homeBtn.Height );
            panelTop.Controls.Add( _homeBtn );
            _query = new Query();
            // initialize recent model handler with cache
            _recentModelHandler = new RecentModelHandler( _query );
            // _layoutmgr is readonly, so it can only be assigned here.
            _layoutmgr = new LayoutManager( this.panelBrowse );
            // reference to the form as search processor
            _searchBar.Searcher = this;
            // bind history button to a command manager
            _btnBrowseHistory.CommandManager = _commandManager = new CommandManager();
            // The command manager is shared with the history button and needs the form back to run
            // commands against it.
            _commandManager.BrowserForm = this;
            // setting titles of the form in the first place
            this.Text = ArchlineXP.TranslateStringFromEngToNat( this.Text, 1 );
            {
                lblVersion.Text = FileVersionInfo.GetVersionInfo( Assembly.GetExecutingAssembly().Location ).FileVersion;
                infoLinkLbl.Text = ArchlineXP.GetDlgString(5086);
                // The designer link covers only the original text. It is replaced by one that
                // spans the whole translated text and carries the help target as LinkData, which
                // the click handler opens. The text is set first because its length sizes the
                // link.
                infoLinkLbl.Links.Remove( infoLinkLbl.Links[0] );
                infoLinkLbl.Links.Add( 0, infoLinkLbl.Text.Length, _infoLinkStr );
            }
        }

        // message to alert in case no databases were found by the browser
        private readonly string _noDatabasesAlertStr = ArchlineXP.TranslateStringFromEngToNat( "There aren't any model databases installed!", 1 );

        /// <summary>
        /// When the form is loaded, initialize the views.
        /// </summary>
        private void BrowserForm_Load(Object sender, EventArgs e)
        {
            // Check if AccutransModule is running and if there are new providers installed,
            // reload them from files. This should be done before processor tasks start.
            if( AccutransDll.PreviewCreator.IsAccutransModuleRunning() && _query.CheckingForNewDatabases() )
                _query.ReloadDatabases();
            else
                SessionEnvironment.StartSession();

            // display default items
            ( (ISearchBarSearcher)this ).SearchAmongItems( "", SearchType.Models );
            // check if there are any providers at all, if none display an alert message
            if( !_query.HasProviders() ) {
                MessageBox.Show( _noDatabasesAlertStr );
                Close();
            }

            // The position is restored after the default views are built, from the same registry
            // values that SaveFormState writes.
            GetFormState();
        }

        #endregion
        #region searching

        /// <summary>
        /// Displays the results from the query along with navigation views.
        /// </summary>
        public void ShowWithPagerNavigation()
        {
            _modelPreviewPanel = null; // hide model preview panel if there is any
            _layoutmgr.DisposeManagedBrowsers();
            // Search results use a single pager view of 12 items per page with an empty header.
            ctrlObjectBrowser resultsBrowser = new ctrlObjectBrowser( 12, this, "" );
            resultsBrowser.NavigationMode = ObjectBrowserNavigationMode.Pager;
            List<IItem> list = _query.Items;
            // fill progressive category view with items of database
            if( list.Count > 0 ) {
                // FinishAdding is called only when something was added. An empty result still gets
                // its navigation labels and header refreshed below.
                foreach( IItem item in list )
                    resultsBrowser.Add( item );
                resultsBrowser.FinishAdding();
            }
            // recalculate navigation labels for all browser views
            // and update header
            resultsBrowser.RefreshNavigationLabels();
            resultsBrowser.RefreshHeader();

            // The view is registered before the recalculation so that it is included in it.
            _layoutmgr.ManageBrowser( resultsBrowser );

            // recalc layout for all browser views on the form
            _layoutmgr.RecalcLayoutForViews();
        }

        // procedural type of the search routine, used with the command below
        private delegate void SearchRoutine( string pattern, SearchType type );
        void ISearchBarSearcher.SearchAmongItems( string pattern, SearchType type ) {
                // Searches are wrapped as commands on the manager shared with the history button
                // rather than called directly.
                _commandManager.ExecuteMainCommand( new MainCommand_Function( new SearchRoutine( Search ), new object[] { pattern, type } ) );
        }

        // direct implementation. used with command.
        private void Search( string pattern, SearchType type )
        {
            // An empty pattern ignores the search type and shows the brand and recent-model views
            // instead of a result page.
            if( pattern.Length == 0 ) {
                FillViewsWithInitialItems();
            } else {
                // Providers are reset before every query. Any search type other than the two below
                // runs no query, yet the pager view is still rebuilt from whatever Items then
                // holds.
                _query.ResetProviders();
                switch( type ) {
                    case SearchType.Collections:
                        _query.ExecuteQuery( pattern, true );
                        break;
                    case SearchType.Models:
                        _query.ExecuteQuery( pattern, false );
                        break;
                }
                this.ShowWithPagerNavigation();
            }
        }

        #endregion
        #region ctrol utilities

        public Panel Panelbrowse { get { return panelBrowse; } }
        public LayoutManager LayoutManager { get { return _layoutmgr; } }

        #endregion
        #region querying and displaying

        // delegate for clearing current form's state
        private delegate void voidF_void();

        /// <summary>
        /// Displays initial items including recent model list and brand list.
        /// </summary>
        private void FillViewsWithInitialItems()
        {
            _layoutmgr.DisposeManagedBrowsers();
            _query.ResetProviders();
            _query.ExecuteQuery( "", false ); // get all providers of models

            List<IItem> manufacturers = _query.Items;
            // The header carries the provider count, e.g. five providers give the translated
            // "Number of Brands:" followed by " 5". Brands show eight per page; recent models show
            // six.
            ctrlObjectBrowser brandsBrowser = new ctrlObjectBrowser( _manufactureritemsPerPage, this, _foundBrandsStr + " " + manufacturers.Count );
            brandsBrowser.NavigationMode = ObjectBrowserNavigationMode.SimpleArrows;
            foreach( IItem manufacturer in manufacturers )
                brandsBrowser.Add( manufacturer );
            brandsBrowser.FinishAdding();

            ctrlObjectBrowser recentModelsBrowser = new ctrlObjectBrowser( _recentitemsPerPage, this, _recentModelsStr );
            recentModelsBrowser.NavigationMode = ObjectBrowserNavigationMode.SimpleArrows;
            // Image list sizes are set before the recent models are loaded into the view.
            recentModelsBrowser.SetImageListSizes( new System.Drawing.Size( 210, 100 ), new System.Drawing.Size( 100, 100 ) );
            _recentModelHandler.LoadRecentModels( recentModelsBrowser );
            recentModelsBrowser.FinishAdding();
            
            _layoutmgr.ManageBrowser( brandsBrowser );
            _layoutmgr.ManageBrowser( recentModelsBrowser );

            // recalc layout for all browser views on the form
            _layoutmgr.RecalcLayoutForViews();
        }
        #endregion
        #region recent models operations

        public Query Query { get { return _query; } }

        /// <summary>
        /// Saves instance of the model to registry.
        /// </summary>
        public void SaveRecentModel( IBrowsable model )
        {
            _recentModelHandler.SaveRecentModel( model );
        }

        #endregion
        #region event handlers

        private void BrowserForm_Resize(Object sender, EventArgs e)
        {    // handle resize event of the form
            // The null check keeps resizing harmless until the layout manager exists.
            if( _layoutmgr != null )
                _layoutmgr.HandleResizeEvent();
        }

        private void homeBtn_Click( Object sender, EventArgs e )
        {
            ( (ISearchBarSearcher)this ).SearchAmongItems( "", SearchType.Models );
        }

        #endregion

        /// <summary>
        /// Views a single model by substituting current content with reusable preview instance.
        /// </summary>
        /// <param name="model">Model to be shown.</param>
        public void ViewModel( IModel model )
        {
            // Layout is suspended so that disposing the browsers and adding the preview cause a
            // single layout pass.
            panelBrowse.SuspendLayout();
            _layoutmgr.DisposeManagedBrowsers();
            _modelPreviewPanel = new ModelPreviewPanel( this, model );
            panelBrowse.Controls.Add( _modelPreviewPanel );
            panelBrowse.ResumeLayout();
        }

        private void infoLinkLbl_LinkClicked( Object sender, LinkLabelLinkClickedEventArgs e )
        {
            string link = e.Link.LinkData.ToString();
            try {
                // Only a missing target is ignored; on Unix a failed start goes on to xdg-open below,
                // and any other exception from Process.Start is not caught here.
                Process.Start( link );
            } catch( System.IO.FileNotFoundException ) {
            } catch( System.ComponentModel.Win32Exception ) when( System.Environment.OSVersion.Platform == PlatformID.Unix ) {
                // Mono does not hand a link on to xdg-open itself; the quotes keep '#' and '&'.
                Process.Start( new ProcessStartInfo( "xdg-open", "\"" + link + "\"" ) { UseShellExecute = false } );
            }
        }

        private void BrowserForm_FormClosing( Object sender, FormClosingEventArgs e )
        {
            // This runs for every close, including the one raised from Load when no providers
            // exist, so the position is saved then too.
            SessionEnvironment.StopSession();
            ALDCSupport.CALLFROMDESIGNCENTER = true;
            SaveFormState();
        }

        #region form state loading and saving

        private void SaveFormState()
        {
            RegistryKey mSoftKey = null, mGalvarixKey = null, mBrowserKey = null;
            try {
                // Nothing is written unless SOFTWARE and the key beneath it already exist under
                // the current user; only the ObjectBrowser subkey is created on demand. Any
                // registry error is swallowed.
                mSoftKey = Registry.CurrentUser.OpenSubKey( "SOFTWARE" );
                if( mSoftKey == null )
                    return;

                mGalvarixKey = mSoftKey.OpenSubKey( "GalvaRix", true );
                if( mGalvarixKey == null )
                    return;

                mBrowserKey = mGalvarixKey.CreateSubKey( "ObjectBrowser" );
                if( mBrowserKey == null )
                    return;

                // Negative coordinates are stored as their absolute value, so a window at (-120,
                // 40) is saved as (120, 40).
                bool bMinusX = false, bMinusY = false;
                if( Location.X < 0 ) bMinusX = true;
                if( Location.Y < 0 ) bMinusY = true;

                mBrowserKey.SetValue( _regWindowPosX, (bMinusX ? (Location.X * -1) : Location.X) );
                mBrowserKey.SetValue( _regWindowPosY, (bMinusY ? (Location.Y * -1) : Location.Y) );
            }
            catch( Exception ) {
            }
            finally {
                // On every path, also an early return or an error, e.g. a missing vendor key.
                if( mBrowserKey != null ) mBrowserKey.Close();
                if( mGalvarixKey != null ) mGalvarixKey.Close();
                if( mSoftKey != null ) mSoftKey.Close();
            }
        }

        private void GetFormState()
        {
            RegistryKey mSoftKey = null, mGalvarixKey = null, mBrowserKey = null;
            try {
                // This uses the same key path as SaveFormState. If either parent key is missing,
                // the current position is kept.
                mSoftKey = Registry.CurrentUser.OpenSubKey( "SOFTWARE" );
                if( mSoftKey == null )
                    return;

                mGalvarixKey = mSoftKey.OpenSubKey( "GalvaRix", true );
                if( mGalvarixKey == null )
                    return;

                mBrowserKey = mGalvarixKey.CreateSubKey( "ObjectBrowser" );
                if( mBrowserKey == null )
                    return;

                // A missing value falls back to the current position. A value that is not an int
                // fails the cast, and the catch below leaves the position unchanged.
                int x = (int)mBrowserKey.GetValue( _regWindowPosX, Location.X );
                int y = (int)mBrowserKey.GetValue( _regWindowPosY, Location.Y );

                // Stored values are taken as non-negative, mirroring how SaveFormState writes
                // them.
                if( x < 0 ) x = x * -1;
                if( y < 0 ) y = y * -1;

                Location = new System.Drawing.Point( x, y );
            }
            catch( Exception ) {
            }
            finally {
                // On every path, also an early return or an error, e.g. a missing vendor key.
                if( mBrowserKey != null ) mBrowserKey.Close();
                if( mGalvarixKey != null ) mGalvarixKey.Close();
                if( mSoftKey != null ) mSoftKey.Close();
            }
        }

        #endregion

        public CommandManager CommandManager { get { return _commandManager; } }
    }
}
