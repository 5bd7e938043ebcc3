/*
 * Converts between CCContactType and the integers 0 and 1 used to store it, defaulting to Friend.
 */
namespace AlreVik.Data
{
    public class ContactTypeConvert
    {
        public static CCContactType ConvertInt2ContactType(int type)
        {
            // Any integer other than 0 or 1, for example 7, fails both checks and returns Friend.
            CCContactType contactType = CCContactType.Friend;

            if (type == (int)CCContactType.Friend)
            {
                contactType = CCContactType.Friend;
            }
            else if (type == (int)CCContactType.Huddle)
            {
                contactType = CCContactType.Huddle;
            }

            return contactType;
        }

        public static int ConvertContactType2Int(CCContactType type)
        {
            // An enum value cast from an undefined integer likewise maps to 0.
            int iType = (int)CCContactType.Friend;

            if (type == CCContactType.Friend)
            {
                iType = (int)CCContactType.Friend;
            }
            else if (type == CCContactType.Huddle)
            {
                iType = (int)CCContactType.Huddle;
            }

            return iType;
        }
    }
}
