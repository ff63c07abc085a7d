/*
 * Holds one row of column-description fields, each value kept as a string exactly as set, with no
 * parsing or checks.
 */
namespace OraDumpReader.Engine
{
    public class ColListItem
    {
        /// <summary>
        /// Numeric-looking fields such as COL_NUM, LENGTH or CHARSETID must be parsed by whoever
        /// reads them.
        /// </summary>
        public string OBJ_NUM { get; set; }
        public string COL_NUM { get; set; }
        public string INTCOL_NUM { get; set; }
        public string SEGCOL_NUM { get; set; }
        public string COL_SORTKEY { get; set; }
        public string BASE_INTCOL_NUM { get; set; }
        public string BASE_COL_TYPE { get; set; }
        public string PROPERTY { get; set; }
        public string NAME { get; set; }

        public string TYPE_NUM { get; set; }
        public string LENGTH { get; set; }
        public string NOT_NULL { get; set; }
        public string CHARSETID { get; set; }
        public string CHARSETFORM { get; set; }
        public string CHARLENGTH { get; set; }
        public string DATATYPE { get; set; }
    }
}
