/*
 * Groups a statement, its type, its table name and a stream position.
 */
namespace OraDumpReader.Engine
{
    public struct TmpMetadata
    {
        public string Statement;
        public string TableName;
        public long pos;
        public string StatementType;
    }
}
