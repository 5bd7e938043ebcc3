/*
 * Gives business-logic classes a do-nothing implementation of IPackageResultObserver, so each
 * class reacts only to the package results it needs. Every interface method is implemented
 * explicitly and forwards its arguments unchanged to a protected virtual hook of the same name.
 * Every hook has an empty body. A subclass overrides the hooks it cares about, and a result that
 * reaches a hook it did not override is dropped without error. Because the interface methods are
 * explicit, callers reach them only through an IPackageResultObserver reference, while subclasses
 * see only the protected hooks.
 */
using System.Collections.Generic;
using AlreVik.BusinessLogic.Interface;
using AlreVik.Data;

namespace AlreVik.BusinessLogic
{
    /// <summary>
    /// Abstract, so it is used only through a subclass. The subclass still has to register itself
    /// with the source of the results, as PresenceBusinessLogic does in its constructor.
    /// </summary>
    public abstract class BaseBusinessLogic : IPackageResultObserver
    {
        /// <summary>
        /// Each default hook is empty, so calling one on a class that does not override it has no
        /// effect. Overrides need not call the base version.
        /// </summary>
        protected virtual void NotifyOnLoginSuccess(CCLoginSuccess dataSuccess) { }

        protected virtual void NotifyOnLoginFailed(CCLoginFailed dataFailed) { }

        protected virtual void NotifyOnLoginCancel() { }

        protected virtual void NotifyLogoutResult(bool result) { }

        protected virtual void NotifyOffsiteLogin() { }

        protected virtual void NotifySigninSplitResult(bool result) { }

        protected virtual void NotifySignoutSplitResult(bool result) { }

        protected virtual void NotifyOnRecvOffer(CCOffer offer) { }

        protected virtual void NotifyOnRecvOfferRevoke(CCOfferRevoke offerRevoke) { }

        protected virtual void NotifyOnAcceptOffer(bool result, string callId) { }

        protected virtual void NotifyOnRejectOffer(bool result, string callId) { }

        protected virtual void NotifyOnRecvDepartOffer(CCDepartOffer departOffer) { }

        protected virtual void NotifyOnRecvChatMessage(CCMessage message) { }

        protected virtual void NotifyOnRecvRoomMessage(CCRoomMessage roomMessage) { }

        protected virtual void NotifyOnRecvSwitchCallResult(CCSwitchCall switchCallData) { }

        protected virtual void NotifyOnRecvChangeHandsCallResult(CCChangeHandsCall changeHandsData) { }

        protected virtual void NotifyOnRecvInviteAgentJoinCallResult(CCInviteAgentJoinCall inviteAgentJoinData) { }

        protected virtual void NotifyOnRecvObtainAgentInfoResult(List<CCAgent> listAgent) { }

        protected virtual void NotifyOnRecvMyStatus(CCStatus status) { }

        protected virtual void NotifyOnRecvReceiptMessage(CCReceiptMessage message) { }

        protected virtual void NotifyOnRecvAddACD() { }

        protected virtual void NotifyOnRemovedFromRoom(CCJid roomJid, string reason) { }

        protected virtual void NotifyOnSendMessageResult(CCMessage msg, bool result) { }

        protected virtual void NotifyAcdServerOver() { }

        /// <summary>
        /// Each explicit member forwards to the matching hook, and virtual dispatch runs the
        /// subclass override if there is one. So an observer held as the interface still reaches,
        /// for example, PresenceBusinessLogic.NotifyOnRecvMyStatus.
        /// </summary>
        void IPackageResultObserver.NotifyOnLoginSuccess(CCLoginSuccess dataSuccess)
        {
            this.NotifyOnLoginSuccess(dataSuccess);
        }

        void IPackageResultObserver.NotifyOnLoginFailed(CCLoginFailed dataFailed)
        {
            this.NotifyOnLoginFailed(dataFailed);
        }

        void IPackageResultObserver.NotifyOnLoginCancel()
        {
            this.NotifyOnLoginCancel();
        }

        void IPackageResultObserver.NotifyLogoutResult(bool result)
        {
            this.NotifyLogoutResult(result);
        }

        void IPackageResultObserver.NotifyOffsiteLogin()
        {
            this.NotifyOffsiteLogin();
        }

        void IPackageResultObserver.NotifySigninSplitResult(bool result)
        {
            this.NotifySigninSplitResult(result);
        }

        void IPackageResultObserver.NotifySignoutSplitResult(bool result)
        {
            this.NotifySignoutSplitResult(result);
        }

        void IPackageResultObserver.NotifyOnRecvOffer(CCOffer offer)
        {
            this.NotifyOnRecvOffer(offer);
        }

        void IPackageResultObserver.NotifyOnAcceptOffer(bool result, string callId)
        {
            this.NotifyOnAcceptOffer(result, callId);
        }

        void IPackageResultObserver.NotifyOnRejectOffer(bool result, string callId)
        {
            this.NotifyOnRejectOffer(result, callId);
        }

        void IPackageResultObserver.NotifyOnRecvDepartOffer(CCDepartOffer departOffer)
        {
            this.NotifyOnRecvDepartOffer(departOffer);
        }

        void IPackageResultObserver.NotifyOnRecvChatMessage(CCMessage message)
        {
            NotifyOnRecvChatMessage(message);
        }

        void IPackageResultObserver.NotifyOnRecvRoomMessage(CCRoomMessage roomMessage)
        {
            NotifyOnRecvRoomMessage(roomMessage);
        }

        void IPackageResultObserver.NotifyOnRecvSwitchCallResult(CCSwitchCall switchCallData)
        {
            NotifyOnRecvSwitchCallResult(switchCallData);
        }

        void IPackageResultObserver.NotifyOnRecvChangeHandsCallResult(CCChangeHandsCall changeHandsData)
        {
            NotifyOnRecvChangeHandsCallResult(changeHandsData);
        }

        void IPackageResultObserver.NotifyOnRecvInviteAgentJoinCallResult(CCInviteAgentJoinCall inviteAgentJoinData)
        {
            NotifyOnRecvInviteAgentJoinCallResult(inviteAgentJoinData);
        }

        /// <summary>
        /// The agent list is handed on as the same reference, so an override that changes the list
        /// changes the caller's list.
        /// </summary>
        void IPackageResultObserver.NotifyOnRecvObtainAgentInfoResult(List<CCAgent> listAgent)
        {
            NotifyOnRecvObtainAgentInfoResult(listAgent);
        }

        /// <summary>
        /// These forwarders are not in the same order as the hooks above. Each call is matched by
        /// name and signature, so the order has no effect.
        /// </summary>
        void IPackageResultObserver.NotifyOnRecvOfferRevoke(CCOfferRevoke offerRevoke)
        {
            NotifyOnRecvOfferRevoke(offerRevoke);
        }

        void IPackageResultObserver.NotifyOnRecvMyStatus(CCStatus status)
        {
            NotifyOnRecvMyStatus(status);
        }

        void IPackageResultObserver.NotifyOnRecvReceiptMessage(CCReceiptMessage message)
        {
            NotifyOnRecvReceiptMessage(message);
        }

        void IPackageResultObserver.NotifyOnRecvAddACD()
        {
            NotifyOnRecvAddACD();
        }

        void IPackageResultObserver.NotifyOnRemovedFromRoom(CCJid roomJid, string reason)
        {
            NotifyOnRemovedFromRoom(roomJid, reason);
        }

        void IPackageResultObserver.NotifyOnSendMessageResult(CCMessage msg, bool result)
        {
            NotifyOnSendMessageResult(msg, result);
        }

        void IPackageResultObserver.NotifyAcdServerOver()
        {
            NotifyAcdServerOver();
        }
    }
}
