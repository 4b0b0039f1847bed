/*
 * Holds a column name, width and display position; DgvFilterLine.ColumnsSetting uses the name and
 * position but not the width.
 */
namespace WelviTix.Artikelbaumeditor
{
    class DgvColumnValues
    {
        public int iDisplayIndex;
        public string sColumnName = "";
        public int iColumnWidth = 50;

        public DgvColumnValues(string psColumnName, int piColumnWidth, int piDisplayIndex)
        {
            sColumnName = psColumnName;
            iColumnWidth = piColumnWidth;
            iDisplayIndex = piDisplayIndex;
        }
    }
}
