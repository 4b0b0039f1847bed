namespace WelviTix
{
    public static class Enums
    {
        /// <summary> The channels, as the command line names them. </summary>
        public static class Channel
        {
            public const string ELNOREX = "elnorex";
            public const string AMAZON = "amazon";
        }

        public enum Konverter
        {
            Xml,
            Amazon
        }
    }
}
