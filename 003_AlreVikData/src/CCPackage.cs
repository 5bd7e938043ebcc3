/*
 * Wraps untyped data with its operation kind, which the constructor requires.
 */
namespace AlreVik.Data
{
    public class CCPackage
    {
        public CCPackage(CCOptionType type)
        {
            OptionType = type;
        }

        public object Data { get; set; }

        public CCOptionType OptionType { get; set; }
    }
}
