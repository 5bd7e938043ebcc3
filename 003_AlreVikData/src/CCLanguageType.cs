/*
 * Language choices named after locale codes, with underscores instead of hyphens.
 */
namespace AlreVik.Data
{
    public enum CCLanguageType
    { 
        zh_CN,
        zh_TW,
        en_US
    }
}
