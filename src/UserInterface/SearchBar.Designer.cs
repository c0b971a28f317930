namespace ObjectBrowser.UserInterface
{
  #region Using Directives

  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using System.Collections.Generic;

  #endregion

  public class SearchBar : UserControl
  {
    #region Searching

    public ISearchBarSearcher Searcher
    {
      set { _searcher = value; }
    }

    #region Private Methods

    private void StartSearching()
    {
      string pattern = _textbox.Text.Trim();

      if (pattern.Length < 3 && pattern != "")
      {
        MessageBox.Show(_shortPatternAlertStr);
        return;
      }

      _history.Insert(pattern);

      if (_searchTypeMap.ContainsKey(_cmbSearchTarget.SelectedIndex))
        _searcher.SearchAmongItems(pattern, _searchTypeMap[_cmbSearchTarget.SelectedIndex]);
      else
        _searcher.SearchAmongItems(pattern, SearchType.Models);
    }

    #endregion

    #region Private Events

    private void _textbox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Handled = e.KeyCode == Keys.Return)
      {
        StartSearching();
      }
    }

    private void SearchIcon_Paint(object sender, PaintEventArgs e)
    {
      Rectangle clientRect = _splitLeft.Panel2.ClientRectangle;
      using (Brush brush = new SolidBrush(Color.Aqua))
      using (Pen pen = new Pen(brush, 2))
      {
        e.Graphics.DrawEllipse(pen, 5, clientRect.Top, clientRect.Width / 3, clientRect.Width / 3);
        e.Graphics.DrawLine(pen, new PointF(7, clientRect.Width / 3), new PointF(0, clientRect.Width / 3 * 2));
      }
    }

    private void _btnStartSearch_Click(object sender, EventArgs e)
    {
      StartSearching();
    }

    #endregion

    #region Private Fields

    private SearchHistory _history;
    private ISearchBarSearcher _searcher;
    private readonly Dictionary<int, SearchType> _searchTypeMap = new Dictionary<int, SearchType>() { 
      { 0, SearchType.Models },
      { 1, SearchType.Collections }
    };

    private readonly string _shortPatternAlertStr = ArchlineXP.TranslateStringFromEngToNat("Pattern must be at least 3 characters long!", 1);

    #endregion

    #endregion

    #region Public Methods

    public SearchBar()
    {
      InitializeComponent();

      // inicializuj obsah comboboxu

      string sModels = ArchlineXP.TranslateStringFromEngToNat("Models", 1);
      string sCollections = ArchlineXP.TranslateStringFromEngToNat("Collections", 1);

      _cmbSearchTarget.Items.AddRange(new object[] { sModels, sCollections });
      _cmbSearchTarget.SelectedIndex = 0;

      // preloz popisku na tlacidle
      _btnStartSearch.Text = ArchlineXP.TranslateStringFromEngToNat(_btnStartSearch.Text, 1);
    }

    #endregion

    private void SearchBar_Load(object sender, EventArgs e)
    {
      _history = SearchHistorySerializer.Deserialize(Globals.HISTORYFILE);
      _history.TextBox = _textbox;
    }

    protected override void Dispose(bool disposing)
    {
      if (_history != null)
        SearchHistorySerializer.Serialize(Globals.HISTORYFILE, _history);
            
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    private System.ComponentModel.IContainer components = null;
    private SplitContainer _splitLeft;
    private TextBox _textbox;
    private SplitContainer _splitRight;
    private ComboBox _cmbSearchTarget;
    private Button _btnStartSearch;

    private void InitializeComponent()
    {
      this._splitLeft = new SplitContainer();
      this._textbox = new TextBox();
      this._splitRight = new SplitContainer();
      this._cmbSearchTarget = new ComboBox();
      this._btnStartSearch = new Button();
      ((System.ComponentModel.ISupportInitialize)(this._splitLeft)).BeginInit();
      this._splitLeft.Panel1.SuspendLayout();
      this._splitLeft.Panel2.SuspendLayout();
      this._splitLeft.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this._splitRight)).BeginInit();
      this._splitRight.Panel1.SuspendLayout();
      this._splitRight.Panel2.SuspendLayout();
      this._splitRight.SuspendLayout();
      this.SuspendLayout();
      // 
      // _splitLeft
      // 
      this._splitLeft.Dock = DockStyle.Fill;
      this._splitLeft.Location = new Point(0, 0);
      this._splitLeft.Name = "_splitLeft";
      this._splitLeft.Panel1.Controls.Add(this._textbox);
      this._splitLeft.Panel2.Controls.Add(this._splitRight);
      this._splitLeft.Size = new Size(497, 26);
      this._splitLeft.SplitterDistance = 216;
      this._splitLeft.TabIndex = 0;
      // 
      // _textbox
      // 
      this._textbox.AutoCompleteMode = AutoCompleteMode.Suggest;
      this._textbox.AutoCompleteSource = AutoCompleteSource.CustomSource;
      this._textbox.Dock = DockStyle.Fill;
      this._textbox.Location = new Point(0, 0);
      this._textbox.Margin = new Padding(0);
      this._textbox.Name = "_textbox";
      this._textbox.Size = new Size(216, 20);
      this._textbox.TabIndex = 0;
      this._textbox.KeyDown += new KeyEventHandler(this._textbox_KeyDown);
      // 
      // _splitRight
      // 
      this._splitRight.Dock = DockStyle.Fill;
      this._splitRight.Location = new Point(0, 0);
      this._splitRight.Name = "_splitRight";
      this._splitRight.Panel1.Controls.Add(this._cmbSearchTarget);
      this._splitRight.Panel2.Controls.Add(this._btnStartSearch);
      this._splitRight.Size = new Size(277, 26);
      this._splitRight.SplitterDistance = 150;
      this._splitRight.TabIndex = 0;
      // 
      // _cmbSearchTarget
      // 
      this._cmbSearchTarget.DropDownStyle = ComboBoxStyle.DropDownList;
      this._cmbSearchTarget.FormattingEnabled = true;
      this._cmbSearchTarget.Location = new Point(1, 0);
      this._cmbSearchTarget.Name = "_cmbSearchTarget";
      this._cmbSearchTarget.Size = new Size(148, 21);
      this._cmbSearchTarget.TabIndex = 0;
      // 
      // _btnStartSearch
      // 
      this._btnStartSearch.Location = new Point(-1, -1);
      this._btnStartSearch.Name = "_btnStartSearch";
      this._btnStartSearch.Size = new Size(124, 23);
      this._btnStartSearch.TabIndex = 0;
      this._btnStartSearch.Text = "Search";
      this._btnStartSearch.UseVisualStyleBackColor = true;
      this._btnStartSearch.Click += new EventHandler(this._btnStartSearch_Click);
      // 
      // SearchBar
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this._splitLeft);
      this.Name = "SearchBar";
      this.Size = new Size(497, 26);
      this.Load += new EventHandler(this.SearchBar_Load);
      this._splitLeft.Panel1.ResumeLayout(false);
      this._splitLeft.Panel1.PerformLayout();
      this._splitLeft.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this._splitLeft)).EndInit();
      this._splitLeft.ResumeLayout(false);
      this._splitRight.Panel1.ResumeLayout(false);
      this._splitRight.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this._splitRight)).EndInit();
      this._splitRight.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion
  }

  internal static class SearchHistorySerializer
  {
    public static void Serialize(string path, SearchHistory history)
    {
      try
      {
        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(SearchHistory));
        using (System.IO.TextWriter writer = new System.IO.StreamWriter(path))
        {
          serializer.Serialize(writer, history);
        }
      }
      catch 
      {
      }
    }

    public static SearchHistory Deserialize(string path)
    {
      SearchHistory history = null;

      try
      {
        if (System.IO.File.Exists(path))
        {
          System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(SearchHistory));
          using (System.IO.TextReader reader = new System.IO.StreamReader(path))
          {
            history = (SearchHistory)serializer.Deserialize(reader);
          }
        }
      }
      catch
      {
      }

      if (history == null)
        return new SearchHistory();

      return history;
    }
  }
}
