/*
 * Base for catalog providers that fill a shared worklist of browsable items when subclasses run
 * Find or extract calls. Subclasses append through AddToWorklist, which also asks previewable
 * items to start their preview. UI code then reads the list by index or count, and calls
 * ResetWorklist before the next query. The logo is built once by the subclass's CreateLogo on
 * first access and cached after that.
 */
namespace ObjectBrowser
{  
  #region Using Directives

  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Drawing;

  #endregion

  internal abstract class DataProvider<TItem> : IDataProvider where TItem : IItem
  {
    #region Fields

    private string _path;
    private string _version;
    private string _threadname;
    private Image _logoImage;
    private List<IItem> _worklist = new List<IItem>();
    private readonly PreviewRequestForwarder _previewRequestForwarder;

    #endregion

    #region Constructor
    
    public DataProvider(string path, string version, string threadname)
    {
      _path = path;
      _version = version;
      _threadname = threadname;

      // ThreadName reads _threadname, so that field must be assigned before this line. With thread
      // "OLI" and path "C:\Lib", the forwarder is named "(OLI) C:\Lib".
      _previewRequestForwarder = new PreviewRequestForwarder("(" + ThreadName + ") " + path);
    }

    #endregion
    
    #region Properties

    public List<IItem> Items
    {
      // Returns the live list, not a copy, so callers that add to it or clear it change what
      // GetBrowsable and GetWorkListCount see.
      get { return _worklist; }
    }

    public string ThreadName
    {
      get { return _threadname; }
    }

    #endregion

    #region Methods

    public IBrowsable GetBrowsable(int index)
    {
      return _worklist[index];
    }
    
    public void ResetWorklist()
    {
      _worklist.Clear();
    }

    protected void AddToWorklist(TItem item)
    {
      _worklist.Add(item);

      // Only items that implement IHasPreview get RequestPreview; any other item is just appended.
      if (item is IHasPreview)
      {
        (item as IHasPreview).RequestPreview();
      }
    }

    #endregion

    #region Abstract

    public abstract void Find(string pattern, bool searchCollections);

    public abstract bool IsEmptyCollection(object identifier, ref int count);

    public abstract void ExtractManufacturer();

    #endregion

    #region IDataProvider Members

    public int GetWorkListCount()
    {
      return _worklist.Count;
    }

    public string GetPath()
    {
      return _path;
    }

    public string GetVersion()
    {
      return _version;
    }

    public string GetShortName()
    {
      // short name <=> last subfolder of working path
      char sep = CommonUtils.Path.DirectorySeparatorCharacters[0];
      // Splitting uses only the first separator character. For example, "C:\Lib\Chairs" with '\'
      // as that character gives "Chairs", while a trailing separator leaves an empty last part and
      // so returns "".
      string[] parts = GetPath().Split(new char[] { sep });

      if (parts.Length > 0)
        return parts[parts.Length - 1];
      else
        return "";
    }

    #endregion
    
    #region IDataProvider Members

    Image IDataProvider.Logo
    {
      get
      {
        // this implementation creates the image on first call
        if (_logoImage == null)
          _logoImage = CreateLogo();

        return _logoImage;
      }
    }

    protected abstract Image CreateLogo();

    public abstract string GetLogoPath();

    PreviewRequestForwarder IDataProvider.PreviewRequestForwarder
    {
      get { return _previewRequestForwarder; }
    }

    #endregion
  }
}
