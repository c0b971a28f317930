/*
 * Identifies a Drametro object by its provider name and numeric id. Equality and hashing are based
 * on both values.
 */
namespace ObjectBrowser.DRAMETRO
{
    class DrametroIndex : IIndex
    {
        string _strProvider = "";
        int _objectID = 0;

        public string Provider
        {
            get
            {
                return _strProvider;
            }
            set
            {
                _strProvider = value;
            }
        }
        public int ObjectID
        {
            get
            {
                return _objectID;
            }
            set
            {
                _objectID = value;
            }
        }

        public override int GetHashCode()
        {
            // XORs the provider's string hash with the id itself.
            return _strProvider.GetHashCode() ^ _objectID;
        }
        public override bool Equals(object obj)
        {
            return this._strProvider == ((DrametroIndex)obj)._strProvider && this._objectID == ((DrametroIndex)obj)._objectID;
        }
        public override string ToString()
        {
            // Joins the parts with no separator, so "ab"+12 and "ab1"+2 both print "ab12" even
            // though Equals tells them apart.
            return _strProvider + _objectID.ToString ();
        }
    }
}
