/*
 * Loads a macro catalog that ArchlineXP exports as XML into a tree of collections under a root
 * collection, plus flat lists of all models and created collections. It then answers browser
 * queries by putting matching collections or models into the inherited worklist. Loading runs
 * once, in the constructor: the Index element's Path sets the static BasePath, and each Item
 * element becomes a model attached to the collection of its directory. Find and ExtractCollection
 * read only those lists and the tree, so calling them adds to the worklist without reloading.
 */
namespace ObjectBrowser.OLI 
{
  #region Using Directives

  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Drawing;
  using System.Xml;
  using System.Windows.Forms;

  #endregion

  class OliCatalog : DataProvider<Item<OliCatalog>>
  {
    #region Constructor

    /// <summary>
    /// Loading happens in the constructor, so each new catalog calls into JaldaraXP and overwrites
    /// the static BasePath.
    /// </summary>
    public OliCatalog() : base("", "No version loaded", "OLI")
    {
      // Creates root collection
      _RootCollection = new OliCollection(this, "", "");

      // _RootCollection must exist before LoadCatalog, which looks up and creates collections
      // under it.
      LoadCatalog();
    }
    #endregion

    #region Fields

    private OliCollection _RootCollection;  // koren kolekcii
    private static string _strBasePath;     // cesta do root adresara

    private List<OliModel> _arrItems = new List<OliModel>();                  // list with models
    private List<OliCollection> _arrCollections = new List<OliCollection>();  // list with collections

    #endregion

    #region Properties

    public static string BasePath
    {
      set { _strBasePath = value; }
      get { return _strBasePath; }
    }

    #endregion

    #region Methods

    protected override Image CreateLogo()
    {
      // nacitaj obrazok s logom katalogu

      Image ret = null;

      // A copy, so that the image outlives the stream.
      using (Stream strm = this.GetType().Assembly.GetManifestResourceStream("ObjectBrowser.Resources.olilogo.jpg"))
      using (Image fromStream = Image.FromStream(strm))
      {
        ret = new Bitmap(fromStream);
      }
            
      return ret;
    }

    public override string GetLogoPath()
    {      
      return "";  // tu nemam obrazok v katalogu
    }

    private void LoadCatalog()
    {
      //hodnota GUID nastavena v jaldara.command      
      int TIM_GUID = 1095713354;
      string strXml = ArchlineXP.AdxExportMacroList(TIM_GUID);

      if (strXml.Length == 0)
        return; // macro archive is empty

      XmlDocument doc = new XmlDocument();
      // With a null resolver, no external resources are fetched while the XML is parsed.
      doc.XmlResolver = null;
      doc.LoadXml(strXml);

      XmlNodeList nodeList = doc.GetElementsByTagName("Index");

      BasePath = "";
      try 
      {
        // If the first Index element has no Path attribute, the lookup yields null and throws, so
        // loading stops with BasePath empty and no items.
        if (nodeList.Count > 0)  
          BasePath = nodeList[0].Attributes["Path"].Value;
      }
      catch
      {
        return;
      }

      XmlNodeList list = doc.GetElementsByTagName("Item");

      foreach (XmlNode node in list)
      {
        string strPath = "", strConvPath = "", strVisName = "";
        int nTimeID = 0;

        foreach (XmlAttribute attr in node.Attributes)
        {
          if (attr.Name == "MName")
            strVisName = attr.Value;
          if (attr.Name == "Path")
          {
            // Drops the first character of the attribute. strConvPath keeps this form for the
            // model, while strPath is trimmed further to find the collection.
            strPath = attr.Value.Substring(1, attr.Value.Length - 1);
            strConvPath = strPath;
          }
          if (attr.Name == "TID")
            nTimeID = int.Parse(attr.Value);
        }

        // The existence check uses the full item path, and GetDirectoryName then strips the last
        // part, so "Chairs\Office\Chair1" puts the model into collection "Chairs\Office".
        if (strPath.Length > 0)
        {
          // Just for case ...
          strPath = System.IO.PathExt.CutPathRoot(strPath);

          // Add only collections
          if (!_RootCollection.IsCollectionExists(strPath))
          {
            // Delete macroname 
            strPath = System.IO.Path.GetDirectoryName(strPath);

            try
            {
              // Add to catalog
              OliCollection oliCol = AddCollection(strPath);
              OliModel oli = AddItem(strConvPath, strVisName, nTimeID);

              // Associate model with collection
              oliCol.AddItem(oli);             
            }
            catch
            {
              // An item whose collection or model cannot be created is skipped, and loading
              // continues with the next Item.
              continue;
            }
          }
        }
      }
    }

    private OliModel AddItem(string strPath, string strVisibleName, int nTimeID)
    {
      // vytvori novy item

      OliModel model = new OliModel(this, strPath, nTimeID);
      model.VisibleName = strVisibleName;

      // The major property shows the visible name; the minor one carries a fixed label.
      model.Properties.Add(new MajorPropertyData(model.VisibleName));
      model.Properties.Add(new MinorPropertyData("JaldaRa.XP"));

      _arrItems.Add(model);

      return model;
    }

    private OliCollection AddCollection(string strCollection)
    {
      // vytvori novu kolekciu

      string newPath = "";
      // Only missing collections are created and recorded in _arrCollections. The return value
      // always comes from FindCollection, whether the collection is new or not.
      if (!_RootCollection.IsCollectionExists(strCollection))
      {
        // Create only necessary collections
        OliCollection collection = _RootCollection.CreateCollection(this, strCollection, ref newPath);
        _arrCollections.Add(collection);
      }

      return _RootCollection.FindCollection(strCollection);
    }

    private string RemoveMacroname(string[] arrNames)
    {
      // odstrani poslednu cast cesty
      // tak aby sme ostali pri priecinku
      
      string strPath = "";

      // Joins all but the last name with backslashes: {"a","b","c"} gives "a\b", and one or zero
      // names give "".
      for (int i = 0; i < arrNames.Count() - 1; i++)
      {
        if (i > 0) 
          strPath += '\\';

        strPath += arrNames[i];
      }

      return strPath;
    }

    #region Overrides

    public void ExtractCollection(string strName)
    {
      // Extract manufacturer

      if (strName.Length == 0)
      {
        // An empty name extracts every recorded collection by its RelPath, so the worklist gets
        // the children of all of them.
        for (int i = 0; i < _arrCollections.Count; i++)
          ExtractCollection(_arrCollections[i].RelPath);

        return;
      }

      if (!_RootCollection.IsCollectionExists(strName))
        return;

      // Find given collection
      OliCollection col = _RootCollection.FindCollection(strName);

      // Add collections
      for (int i = 0; i < col.CountOfCollections; i++)
      {
        OliCollection collection = col.GetCollection(i);
        // Subcollections are added before models, so they come first in the worklist.
        AddToWorklist(collection);
      }

      // Add items
      for (int i = 0; i < col.CountOfItems; i++)
      {
        OliModel model = col.GetItem(i);
        
        AddToWorklist(model);
      }
    }

    public override void Find(string pattern, bool searchCollections)
    {
      if (pattern.Length == 0)
      {
        // An empty pattern adds one Manufacturer entry for this catalog instead of searching.
        AddToWorklist(new Manufacturer<OliCatalog>(this));
        return;
      }

      if (pattern == "*")
      {
        foreach (OliCollection collection in _arrCollections)
        {
          int count = 0;
          // For "*", only collections whose Count is nonzero are listed.
          if (!IsEmptyCollection(collection, ref count))
          {
            AddToWorklist(collection);
          }
        }
      }
      else
      {
        foreach (OliModel model in _arrItems)
        {
          // Any other pattern matches models whose visible name contains it, case-sensitively.
          if (model.VisibleName.Contains(pattern))
            AddToWorklist(model);
        } 
      }
    }

    public override void ExtractManufacturer()
    {
      // Extract manufacturer collection from each model in arrItems

      Find("*", false);
    }

    public override bool IsEmptyCollection(object identifier, ref int count)
    {
      // Returns False if collection count > 0 else True

      OliCollection col = (OliCollection)identifier;

      count = col.Count;
      return count == 0;
    }
    #endregion

    #endregion
  }
}
