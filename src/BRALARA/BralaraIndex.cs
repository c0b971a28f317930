/*
 * Identifies a catalog model by its sheet name and product code. Equality and hashing use both
 * parts, so the same code appearing in two sheets stays distinct.
 */
namespace ObjectBrowser.BRALARA
{
    class BralaraIndex : IIndex
    {
        string _ID = "";
        public string ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }


        string _sheetName = "";
        public string SheetName
        {
            get
            {
                return _sheetName;
            }
            set
            {
                _sheetName = value;
            }
        }


        public override int GetHashCode()
        {
            // Combines the two string hashes with XOR.
            return _ID.GetHashCode() ^ _sheetName.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return this._ID == ((BralaraIndex)obj)._ID && this._sheetName == ((BralaraIndex)obj)._sheetName;
        }
        public override string ToString()
        {
            // Joins the parts with no separator, so "A"+"1B" and "A1"+"B" print the same text even
            // though Equals tells them apart.
            return _sheetName + _ID;
        }
    }
}
