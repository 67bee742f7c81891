namespace SharedComponents.Common.Helpers
{
    public static class SharedHelper
    {
        /// <summary>
        /// Full name of a database object: [schema].[name]
        /// </summary>
        public static string GetFullName(string schema, string name)
        {
            // dbo and Orders give [dbo].[Orders]; both parts are inserted as given.
            return $"[{schema}].[{name}]";
        }
    }
}
