using System.Collections.Generic;
using AlreVik.Data;

namespace AlreVik.BusinessLogic.Interface
{
    /// <summary>
    /// Callback set for package results. Implementers override the members they need through
    /// BaseBusinessLogic and receive only the option types they registered with AddObserver.
    /// </summary>
    internal interface IPackageResultObserver
    {
        /// <summary>
        /// 登陆成功。
        /// </summary>
        /// <param name="dataSuccess"></param>
        void NotifyOnLoginSuccess(CCLoginSuccess dataSuccess);

        /// <summary>
        /// 登陆失败。
        /// </summary>
        /// <param name="dataFailed"></param>
        void NotifyOnLoginFailed(CCLoginFailed dataFailed);

        /// <summary>
        /// 登陆被取消。
        /// </summary>
        void NotifyOnLoginCancel();

        /// <summary>
        /// 退出响应结果。
        /// </summary>
        /// <param name="result"></param>
        void NotifyLogoutResult(bool result);

        /// <summary>
        /// 异地登陆通知。
        /// </summary>
        void NotifyOffsiteLogin();

        /// <summary>
        /// ACD服务器当日服务结束（为签入时设置的最后一个Offer到当前时间的状态或9点）。
        /// </summary>
        void NotifyAcdServerOver();

        /// <summary>
        /// 路由分身接入签入响应结果
        /// </summary>
        /// <param name="result"></param>
        void NotifySigninSplitResult(bool result);

        /// <summary>
        /// 退出路由分身接入响应结果
        /// </summary>
        /// <param name="result"></param>
        void NotifySignoutSplitResult(bool result);

        /// <summary>
        /// 收到服务器端发来的分配。
        /// </summary>
        /// <param name="offer"></param>
        void NotifyOnRecvOffer(CCOffer offer);

        /// <summary>
        /// 收到服务器端发来的分配取消的通知。
        /// </summary>
        /// <param name="offerRevoke"></param>
        void NotifyOnRecvOfferRevoke(CCOfferRevoke offerRevoke);

        /// <summary>
        /// 收到接受分配的结果。
        /// </summary>
        /// <param name="result"></param>
        /// <param name="callId"></param>
        void NotifyOnAcceptOffer(bool result, string callId);

        /// <summary>
        /// 收到拒绝分配的结果。
        /// </summary>
        /// <param name="result"></param>
        /// <param name="callId"></param>
        void NotifyOnRejectOffer(bool result, string callId);

        /// <summary>
        /// 收到服务器发来的离开拨叫通知
        /// </summary>
        /// <param name="departOffer"></param>
        void NotifyOnRecvDepartOffer(CCDepartOffer departOffer);

        /// <summary>
        /// 收到聊天消息。
        /// </summary>
        /// <param name="message"></param>
        void NotifyOnRecvChatMessage(CCMessage message);

        /// <summary>
        /// 收到房间消息。
        /// </summary>
        /// <param name="roomMessage"></param>
        void NotifyOnRecvRoomMessage(CCRoomMessage roomMessage);

        /// <summary>
        /// 收到发拨对话转移响应处理结果。
        /// </summary>
        void NotifyOnRecvSwitchCallResult(CCSwitchCall switchCallData);

        /// <summary>
        /// 收到发拨对话交接响应处理结果。
        /// </summary>
        void NotifyOnRecvChangeHandsCallResult(CCChangeHandsCall changeHandsData);

        /// <summary>
        /// 收到发拨邀请客服加入响应处理结果。
        /// </summary>
        void NotifyOnRecvInviteAgentJoinCallResult(CCInviteAgentJoinCall inviteAgentJoinData);

        /// <summary>
        /// 收到获取坐席信息响应处理结果。
        /// </summary>
        void NotifyOnRecvObtainAgentInfoResult(List<CCAgent> listAgent);

        /// <summary>
        /// 收到获取自己的状态信息结果。
        /// </summary>
        /// <param name="status"></param>
        void NotifyOnRecvMyStatus(CCStatus status);

        /// <summary>
        /// 收到消息回执（后台数据库操作失败，仅使用NickName和RoomName标识字段）。
        /// </summary>
        /// <param name="message"></param>
        void NotifyOnRecvReceiptMessage(CCReceiptMessage message);

        /// <summary>
        /// 收到加开ACD事件。
        /// </summary>
        void NotifyOnRecvAddACD();

        /// <summary>
        /// 收到踢出房间通知。
        /// </summary>
        /// <param name="roomJid">房间JID</param>
        /// <param name="reason">原因</param>
        void NotifyOnRemovedFromRoom(CCJid roomJid, string reason);

        /// <summary>
        /// 收到发送消息的结果。
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="result"></param>
        void NotifyOnSendMessageResult(CCMessage msg, bool result);
    }
}
