namespace ZalteTor
{
    /// <summary>
    /// The product's hidden strings. This build holds no text and decodes nothing: every id gives
    /// the empty string.
    /// </summary>
    internal static class StringTable
    {
        public static string GetString(int id)
        {
            return string.Empty;
        }
    }
}
