using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObjectBrowser.AccutransDll;
namespace ObjectBrowser
{
    // entity which contains a list of model's properties in order of apperance and
    // its descriptor (technical data header).
    // Mimic sheet stuff.
    public class ItemDataSheet
    {

        List<KeyValuePair<string, string>> _attributeValues;
        string _description = "";
        private ModelData _accutransData;

        // initializing
        public ItemDataSheet() {
            _attributeValues = new List<KeyValuePair<string,string>>();
        }

        public void AddProperty( string propertyName, string value ) {
            // Properties keep insertion order, and duplicate names are kept as separate entries.
            _attributeValues.Add( new KeyValuePair<string, string>( propertyName, value ) );
        }

        /// <summary>
        /// Returns list of property values in declared order, or null if there are fewer than four.
        /// </summary>
        public string[] GetArrayOfValues()
        {
            // Sheets with fewer than four properties yield null, so callers must check before
            // indexing.
            if( _attributeValues.Count < 4 )
                return null;

            return ( from attr in _attributeValues select attr.Value ).ToArray();
        }

        /// <summary>
        /// Technical data header (desriptor).
        /// </summary>
        public string Description {get{return _description;}
                                   set{_description = value;}
        }

        /// <summary>
        /// Fills given controls with its values.
        /// </summary>
        /// <param name="lv">List whose items will be filled by the pairs.</param>
        /// <param name="lbl">Label on which the desriptor header will be shown.</param>
        public void FillListView( ListView lv, Label lbl )
        {
            // Rows are appended to whatever lv already holds; the list is not cleared first.
            for( int i = 0; i < _attributeValues.Count; i++ ) {
                string[] subitems = { _attributeValues[i].Key, _attributeValues[i].Value };
                ListViewItem li = new ListViewItem( subitems );
                lv.Items.Add( li );
            }
            lbl.Text = _description;
        }

        /// <summary>
        /// Accutrans related data, so clients wouldn't need to go to Accutrans module to fetch it again.
        /// </summary>
        internal ModelData AccutransModelData {
            get {
                // The first read without an assigned value caches the shared ModelData.Default
                // instance, and this sheet then keeps returning that same object.
                if( _accutransData == null )
                    _accutransData = ModelData.Default;
                return _accutransData;
            }
            set {
                _accutransData = value;
            }
        }
    }
}
