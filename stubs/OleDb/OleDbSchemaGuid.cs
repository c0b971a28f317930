// Stand-in for System.Data.OleDb.OleDbSchemaGuid (part of the System.Data.OleDb stand-in for Mono):
// the two schema rowsets the callers ask OleDbConnection.GetOleDbSchemaTable for.
namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
    }
}
