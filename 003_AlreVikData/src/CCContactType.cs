/*
 * Contact kinds whose explicit values 0 and 1 are the integers ContactTypeConvert maps.
 */
namespace AlreVik.Data
{
    public enum CCContactType
    {
        Friend = 0,
        Huddle = 1
    }
}
