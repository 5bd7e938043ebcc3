namespace Client.Controls.Properties
{
    internal class Resources
    {
        internal static System.Collections.Generic.Dictionary<string, int> BaiduCoor;
        internal static System.Collections.Generic.Dictionary<string, int> GoogleCoor;
    }
}
