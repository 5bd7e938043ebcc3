namespace Client.Controls.Utils
{
    public static class UtilsLib
    {
        /// <summary>
        /// Escapes the five XML special characters, so the text can go into an element or into an
        /// attribute quoted with " or '.
        /// </summary>
        public static string EscapingXmlSpecialChar(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")
                .Replace("\"", "&quot;").Replace("'", "&apos;");
        }
    }
}
