/*
 * Converts between CCMessageInfoType and its stored integer. Chat is the only member, so both
 * directions always return Chat or 0, whatever the input.
 */
namespace AlreVik.Data
{
    public class MessageInfoTypeConvert
    {
        public static CCMessageInfoType ConvertInt2MessageInfoType(int type)
        {
            // Any integer, for example 5, yields Chat, because the default and the single match
            // agree.
            CCMessageInfoType infoType = CCMessageInfoType.Chat;

            if (type == (int)CCMessageInfoType.Chat)
            {
                infoType = CCMessageInfoType.Chat;
            }

            return infoType;
        }

        public static int ConvertMessageInfoType2Int(CCMessageInfoType type)
        {
            int iType = (int)CCMessageInfoType.Chat;

            if (type == CCMessageInfoType.Chat)
            {
                iType = (int)CCMessageInfoType.Chat;
            }

            return iType;
        }
    }
}
