namespace AssemblyCSharp
{
    public static class Utils_Lorlafen
    {
        /// <summary>
        /// The name of the filter toggle chosen last (FilterClick).
        /// </summary>
        public static string SELECTED_FILTER;
    }
}
