/*
 * Conversation states, with ALL first at 0 and END last.
 */
namespace AlreVik.Data
{
    public enum CCTalkStatus
    {
        ALL,

        WAITING,

        TALKING,

        FREE,

        END
    }
}
