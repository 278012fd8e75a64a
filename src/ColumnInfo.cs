/*
 * Holds the details of one column: its type in three forms, its display and static names, a
 * column-creation string, a decimal count and three flags. The three static marker strings belong
 * to the class and are shared by every instance.
 */
namespace SharePointBySql
{
    class ColumnInfo
    {
        //paramのencode用
        public static string strParamName = "|@NAME@|";
        public static string strParamNullCondition = "|@NULL_CONDITION@|";
        public static string strParamNumberOfDecimal = "|@NUMBER_OF_DECIMAL@|";

        public string type { get; set; }
        public string sqlType { get; set; }
        public string dotNetType { get; set; }
        public string name { get; set; }
        public string staticName { get; set; }
        public string strCreateColumn { get; set; }
        public int numberOfDecimal { get; set; }
        public bool required { get; set; }
        public bool readOnly { get; set; }
        public bool isDefault { get; set; }

        public ColumnInfo()
        {
            type = "";
            sqlType = "";
            dotNetType = "";
            name = "";
            staticName = "";
            strCreateColumn = "";
            // The constructor sets every string to empty so none starts null. The decimal count
            // starts at -1, which is distinct from a real count of zero.
            numberOfDecimal = -1;
            required = false;
            readOnly = false;
            isDefault = false;
        }
    }
}
