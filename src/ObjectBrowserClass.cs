namespace ObjectBrowser
{
  using System;
  using System.Windows.Forms;


  ///
  /// <summary>
  /// Class wrapping Browser application as interface for an external mod.
  /// </summary>
  ///
  public class ObjectBrowserClass : IObjectBrowser
  {
    #region Fields

    /// <summary>
    /// Static, so startup happens once per process on the first Run, and every instance shares the
    /// same form.
    /// </summary>
    private static ObjectBrowserClassInternal _internal = null;
    private static string _workingDir;
    private static int _ALVersion;

    #endregion

    #region Static Properties

    /// <summary>
    /// Gets the working directory. Working directory is the directory, wher Jaldara.Command.x module is located.
    /// </summary>
    public static string WorkingDirectory
    {
      get { return _workingDir; }
    }

    /// <summary>
    /// Gets the Jaldara.XP version. 
    /// </summary>
    public static int Version
    {
      get { return _ALVersion; }
    }

    /// <summary>
    /// Gets the handle to Jaldara.Command.x module.
    /// </summary>
    public static IntPtr ARCHlineModule
    {
      get
      {
        // Zero until the first Run has created the internal instance.
        if (_internal == null)
          return IntPtr.Zero;
        else
          return _internal._callerModuleHandle;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Runs the Browser application. If internal startup and shutdown have not been made yet,
    /// they are called explicitly.
    /// </summary>
    ///
    public void Run()
    {
      ALDCSupport.CALLFROMDESIGNCENTER = false;
      
      // internal startup and shutdown
      if (_internal == null)
      {
        _internal = new ObjectBrowserClassInternal();
        _internal._Form = new UserInterface.BrowserForm();
      }

      try
      {
        // The same form is shown again on each Run, and ShowDialog blocks until it closes.
        _internal._Form.ShowDialog();
      }
      catch (Exception)
      { }
    }

    /// <summary>
    /// Sets the working directory. Working directory is the directory, where Jaldara.Command.x module is located.
    /// </summary>
    public void SetWorkingDir(string workingDir)
    {
      _workingDir = workingDir;
    }

    /// <summary>
    /// Sets the Jaldara.XP version.
    /// </summary>
    public void SetVersion(int nVersion)
    {
      _ALVersion = nVersion;
    }

    #endregion

    #region Private

    /// <summary>
    /// Class wrapping Application startup and shutdown.
    /// The internal constructor calls Application.StartApplication, the destructor Application.StopApplication.
    /// </summary>
    private class ObjectBrowserClassInternal
    {
      internal ObjectBrowser.UserInterface.BrowserForm _Form;
      internal IntPtr _callerModuleHandle;

      internal ObjectBrowserClassInternal() 
      {
        ObjectBrowser.Environment.ApplicationEnvironment.StartApplication();

        // retrieve the handle to the module witch called the dll
        _callerModuleHandle = CommonUtils.Interop.GetModuleHandle(null);
        
      }

      /// <summary>
      /// StopApplication runs only from the finalizer, so it does not run while the static field
      /// still references this instance.
      /// </summary>
      ~ObjectBrowserClassInternal() { ObjectBrowser.Environment.ApplicationEnvironment.StopApplication(); }
    }

    #endregion

  }

}
