/*
 * Message kinds; Chat, value 0, is the only member.
 */
namespace AlreVik.Data
{
    public enum CCMessageInfoType
    {
        Chat = 0
    }
}
