/*
 * Keeps browser navigation as commands on undo and redo stacks around a current command, and
 * replays them against the browser form. Executing a new command pushes the current one onto the
 * back stack and clears the forward stack. Undo and Redo move the current command between the
 * stacks and re-execute the one that becomes current. Main commands record themselves as the
 * manager's current main command. Sub commands re-run their own main command first when a
 * different one is current, so a replayed step is applied in the context it was recorded in.
 */
namespace ObjectBrowser.UserInterface
{
  #region Using Directives

  using System;
  using System.Windows.Forms;
  using System.Collections.Generic;

  #endregion

  public class CommandManager
  {
    #region Fields

    private ButtonEnabler _undoButtonEnabler;
    private ButtonEnabler _redoButtonEnabler;
    private BrowserForm _browserForm;

    #endregion

    #region Private Properties

    private bool CanUndo
    {
      get { return _before.Count > 0; }
    }

    private bool CanRedo
    {
      get { return _after.Count > 0; }
    }

    #endregion

    #region Private Methods

    private void ValidateButtons()
    {
      // Both enablers must be set before any command runs, since they are called without a null
      // check.
      _undoButtonEnabler(CanUndo);
      _redoButtonEnabler(CanRedo);
    }

    #endregion

    #region Public Properties

    public ButtonEnabler UndoButtonEnabler
    {
      set { _undoButtonEnabler = value; }
    }

    public ButtonEnabler RedoButtonEnabler
    {
      set { _redoButtonEnabler = value; }
    }

    public BrowserForm BrowserForm
    {
      set { _browserForm = value; }
      get { return _browserForm; }
    }

    #endregion

    #region Fields

    private Command _current;
    private MainCommand _currentMainCommand;
    private Stack<Command> _before = new Stack<Command>();
    private Stack<Command> _after = new Stack<Command>();


    #endregion

    #region Public Properties

    public MainCommand CurrentMainCommand
    {
      get { return _currentMainCommand; }
      set { _currentMainCommand = value; }
    }

    #endregion

    #region Public Methods

    public void Undo()
    {
      if (CanUndo)
      {
        // With A, B and C executed and C current, Undo pushes C onto the forward stack, makes B
        // current and runs B again.
        _after.Push(_current);
        _current = _before.Pop();
        _current.Execute(this);
      }
      ValidateButtons();
    }

    public void Redo()
    {
      if (CanRedo)
      {
        if (_current != null)
          _before.Push(_current);
        _current = _after.Pop();
        _current.Execute(this);
      }
      ValidateButtons();
    }

    public void ExecuteSubCommand(SubCommand sc)
    {
      ExecuteCommand(sc);
    }

    public void ExecuteMainCommand(MainCommand mc)
    {
      ExecuteCommand(mc);
    }

    private void ExecuteCommand(Command cmd)
    {
      // cmd runs before it becomes _current, and the forward stack is cleared afterwards, so a new
      // command issued after an Undo discards the redo history.
      if (_current != null) _before.Push(_current);

      cmd.Execute(this);
      _current = cmd;
      _after.Clear();
      ValidateButtons();
    }

    #endregion
  }

  public abstract class Command
  {
    public abstract void Execute(CommandManager cm);
  }

  public abstract class MainCommand : Command
  {
    #region Protected Methods

    protected abstract void ExecuteMainCommand(CommandManager cm);

    #endregion

    #region Sealed Methods

    public sealed override void Execute(CommandManager cm)
    {
      // Recorded before the body runs, so sub commands executed later bind to this command.
      cm.CurrentMainCommand = this;
      ExecuteMainCommand(cm);
    }

    #endregion
  }

  public abstract class SubCommand : Command
  {
    #region Fields

    private MainCommand _mainCommand;

    #endregion

    #region Protected Methods

    protected abstract void ExecuteSubCommand(CommandManager cm);

    #endregion

    #region Public Methods

    public sealed override void Execute(CommandManager cm)
    {
      // The first execution binds the sub command to whatever main command is current. On replay,
      // if another main command is current, the bound one runs first. For example, after main A,
      // sub S and main B, an Undo from B re-runs A and then S.
      if (_mainCommand == null)
        _mainCommand = cm.CurrentMainCommand;
      else if (cm.CurrentMainCommand != _mainCommand)
        _mainCommand.Execute(cm);

      ExecuteSubCommand(cm);
    }

    #endregion
  }

  public class MainCommand_Function : MainCommand
  {
    #region Fields

    private Delegate _function;
    private object[] _arguments;

    #endregion

    #region Constructor

    public MainCommand_Function(Delegate func, params object[] args)
    {
      _function = func;
      _arguments = args;
    }

    #endregion

    #region Protected Methods

    protected override void ExecuteMainCommand(CommandManager cm)
    {
      // DynamicInvoke passes the stored arguments. A count or type mismatch with the delegate
      // throws, and exceptions from the delegate arrive wrapped in TargetInvocationException.
      _function.DynamicInvoke(_arguments);
    }

    #endregion
  }

  public class MainCommand_Click : MainCommand
  {
    #region Fields

    private IBrowsable _browsable;
    #endregion

    #region Constructor

    public MainCommand_Click(IBrowsable ib)
    {
      _browsable = ib;
    }

    #endregion

    #region Protected Methods

    protected override void ExecuteMainCommand(CommandManager cm)
    {
      cm.BrowserForm.Query.ResetProviders();
      _browsable.Clicked(cm.BrowserForm);
    }

    #endregion
  }

  public class SubCommand_Click : SubCommand
  {
    #region Fields

    private IBrowsable _browsable;

    #endregion

    #region Constructor

    public SubCommand_Click(IBrowsable ib)
    {
      _browsable = ib;
    }

    #endregion

    #region Protected Methods

    protected override void ExecuteSubCommand(CommandManager cm)
    {
      cm.BrowserForm.Query.ResetProviders();
      _browsable.Clicked(cm.BrowserForm);
    }

    #endregion
  }

  public class SubCommand_TurnPage : SubCommand
  {
    #region Fields

    private int _page;
    private BrowserProxy _browserProxy;

    #endregion

    #region Constructor

    public SubCommand_TurnPage(int page, BrowserProxy bp)
    {
      _page = page;
      _browserProxy = bp;
    }

    #endregion

    #region Protected Methods

    protected override void ExecuteSubCommand(CommandManager cm)
    {
      // The browser is looked up at execution time from the stored layout index, so a replay
      // targets whichever browser sits at that index then.
      _browserProxy.getBrowserOnLayout(cm.BrowserForm.LayoutManager).NavigateToPage(_page);
    }

    #endregion
  }

  public class BrowserProxy
  {
    #region Fields

    private int _indexOnLayout;

    #endregion

    #region Constructor

    private BrowserProxy(ctrlObjectBrowser browser)
    {
      // Stores only the browser's index in the form's layout, taken when the proxy is created.
      _indexOnLayout = browser.BrowserForm.LayoutManager.IndexOfBrowser(browser);
    }

    #endregion

    #region Methods

    public ctrlObjectBrowser getBrowserOnLayout(LayoutManager lm)
    {
      return lm.BrowserAt(_indexOnLayout);
    }

    #endregion

    #region Operator Overload

    /// <summary>
    /// Lets a ctrlObjectBrowser be passed wherever a BrowserProxy is expected, for example to
    /// SubCommand_TurnPage.
    /// </summary>
    public static implicit operator BrowserProxy(ctrlObjectBrowser ob)
    {
      return new BrowserProxy(ob);
    }

    #endregion
  }
}
