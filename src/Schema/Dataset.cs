namespace WelviTix.Schema
{
    /// <summary> Rows of columns, as GetDatenliste fills them. </summary>
    public class Dataset
    {
        public Column[][] Rows { get; set; }
    }

    public class Column
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
