namespace ObjectBrowser.UserInterface
{
  #region Using Directives

  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using System.IO;

  #endregion

  public class BrowseHistoryButton : UserControl
  {
    #region Fields

    private CommandManager _commandManager;
    private BitmapButton _redoBtn;
    private BitmapButton _undoBtn;

    #endregion

    #region Constructor

    public BrowseHistoryButton()
    {
      InitializeComponent();

      Stream strm = this.GetType().Assembly.GetManifestResourceStream("ObjectBrowser.Resources.undo.ico");
      _undoBtn = new BitmapButton(strm);
      strm.Close();
      _splitter.Panel1.Controls.Add(_undoBtn);
      _undoBtn.Click += new EventHandler(_btnBack_Click);

      strm = this.GetType().Assembly.GetManifestResourceStream("ObjectBrowser.Resources.redo.ico");
      _redoBtn = new BitmapButton(strm);
      strm.Close();
      _splitter.Panel2.Controls.Add(_redoBtn);
      _redoBtn.Click += new EventHandler(_btnForward_Click);
    }

    #endregion

    #region Properties

    public CommandManager CommandManager
    {
      set
      {
        _commandManager = value;
        _commandManager.UndoButtonEnabler = new ButtonEnabler(EnableUndoButton);
        _commandManager.RedoButtonEnabler = new ButtonEnabler(EnableRedoButton);
      }
    }

    #endregion

    #region Methods

    private void _btnBack_Click(object sender, EventArgs e)
    {
      _commandManager.Undo();
    }

    private void _btnForward_Click(object sender, EventArgs e)
    {
      _commandManager.Redo();
    }

    private void EnableUndoButton(bool enable)
    {
      _undoBtn.Enabled = enable;
    }
    private void EnableRedoButton(bool enable)
    {
      _redoBtn.Enabled = enable;
    }

    private void CreateButtonStyle(Button btn)
    {
      btn.TabStop = false;
      btn.FlatStyle = FlatStyle.Flat;
      btn.FlatAppearance.BorderSize = 0;
      btn.FlatAppearance.BorderColor = Color.White;
      btn.FlatAppearance.CheckedBackColor = Color.White;
      btn.FlatAppearance.MouseDownBackColor = Color.White;
      btn.FlatAppearance.MouseOverBackColor = Color.White;

      btn.BackgroundImageLayout = ImageLayout.Stretch;
    }

    #endregion

    #region Component Designer generated code

    private System.ComponentModel.IContainer components = null;
    private SplitContainer _splitter;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this._splitter = new SplitContainer();
      ((System.ComponentModel.ISupportInitialize)(this._splitter)).BeginInit();
      this._splitter.SuspendLayout();
      this.SuspendLayout();
      // 
      // _splitter
      // 
      this._splitter.Dock = DockStyle.Fill;
      this._splitter.Location = new Point(0, 0);
      this._splitter.Name = "_splitter";
      this._splitter.Size = new Size(61, 21);
      this._splitter.SplitterDistance = 34;
      this._splitter.SplitterWidth = 2;
      this._splitter.TabIndex = 0;
      // 
      // BrowseHistoryButton
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this._splitter);
      this.Name = "BrowseHistoryButton";
      this.Size = new Size(61, 21);
      ((System.ComponentModel.ISupportInitialize)(this._splitter)).EndInit();
      this._splitter.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion
  }
}
