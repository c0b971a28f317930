/*
 * Holds recent search patterns, newest first and capped at 50, in an autocomplete collection. The
 * collection is serialized as history/array/entry XML and can be attached to a text box for
 * suggestions.
 */
namespace ObjectBrowser.UserInterface
{
  using System.Xml.Serialization;
  using System.Windows.Forms;

  [XmlRootAttribute("history")]
  public class SearchHistory
  {
    private const int _max_size = 50;
    private AutoCompleteStringCollection _strings = new AutoCompleteStringCollection();

    public void Insert(string data)
    {
      _strings.Insert(0, data);
      // Duplicates are kept; with 50 entries, inserting one more drops the oldest.
      while (_strings.Count > _max_size)
        _strings.RemoveAt(_strings.Count - 1);
    }

    [XmlArray("array")]
    [XmlArrayItem("entry")]
    public string[] Items
    {
      get
      {
        string[] ret;
        if (_strings != null)
        {
          ret = new string[_strings.Count];
          _strings.CopyTo(ret, 0);
        }
        else
        {
          ret = new string[0];
        }

        return ret;
      }
      set
      {
        if (value != null)
        {
          string[] arr = new string[value.Length];
          value.CopyTo(arr, 0);
          _strings.Clear();
          _strings.AddRange(arr);
        }
      }
    }

    [XmlIgnore]
    public TextBox TextBox
    {
      set
      {
        // The text box gets this same collection, so later inserts reach its suggestions.
        if (value != null)
          value.AutoCompleteCustomSource = _strings;
      }
    }
  }
}
