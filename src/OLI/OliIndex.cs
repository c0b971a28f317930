/*
 * Key for one OLI model, made of a path plus a time ID, with equality and hashing over both fields
 * so it can be compared by value.
 */
namespace ObjectBrowser.OLI
{
    class OliIndex : IIndex
    {
        private string _strPath="";
        private int _nTimeID;

        public string Path
        {
            get
            {
                return _strPath;
            }
            set
            {
                _strPath = value;
            }
        }
        public int TimeID
        {
            get
            {
                return _nTimeID;
            }
            set
            {
                _nTimeID = value;
            }
        }

        public override int GetHashCode()
        {
            // XOR of the path hash and the time ID; equal indexes give equal hashes, since Equals
            // compares the same two fields.
            return Path.GetHashCode() ^ TimeID;
        }

        public override bool Equals(object obj)
        {
            OliIndex diObj = (OliIndex)obj;
            if (_strPath == diObj._strPath && _nTimeID == diObj._nTimeID)
            {
                return true;
            }
            return false;
        }
        public override string ToString()
        {
            // Plain concatenation with no separator: Path lib\door with TimeID 7 gives lib\door7.
            return Path + TimeID;
        }
    }
}
