/*
 * Names the operations and events that CCPackage and CCPackageResult carry, such as login, offers,
 * room and chat messages, call transfers and heartbeats. Values follow declaration order, starting
 * from Login at 0.
 */
namespace AlreVik.Data
{
    public enum CCOptionType
    {
        Login,
        LoginCancel,
        Logout,
        OffsiteLogin,
        SigninSplit,
        SignoutSplit,
        RecvOffer,
        AcceptOffer,
        RejectOffer,
        EnterRoom,
        RecvChatMessage,
        RecvRoomMessage,
        SendChatMessage,
        SendRoomMessage,
        SwitchCall,
        ChangeHandsCall,
        InviteAgentJoinCall,
        ObtainAgentInfo,
        DepartOffer,
        OfferRevoke,
        ChangeMyStatus,
        AddACD,
        RejectOfferTimeOut,
        LoadNotice,
        ReportEvent,
        RecvReceiptMessage,
        RemovedFromRoom,
        SendHeartBeat,
        SendMessageResult,
        AcdServerOver,
    }
}
