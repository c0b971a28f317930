// Stand-in for System.Data.OleDb.OleDbException (part of the System.Data.OleDb stand-in for Mono):
// what the stand-in throws where Jet reports an error (a file it cannot read, SQL that fails).
using System.Data.Common;

namespace System.Data.OleDb
{
    public sealed class OleDbException : DbException
    {
        internal OleDbException(string message, Exception inner = null)
            : base(message, inner)
        {
        }
    }
}
