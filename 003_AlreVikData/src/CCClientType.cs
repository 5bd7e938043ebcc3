/*
 * Client kinds; Normal is 0 and so is the default value.
 */
namespace AlreVik.Data
{
    public enum CCClientType
    { 
        //未知
        Normal,

        //尼客
        Neekle
    }
}
