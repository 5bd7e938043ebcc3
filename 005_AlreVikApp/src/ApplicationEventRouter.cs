/*
 * A static relay that lets parts of the UI signal each other without holding references to one
 * another. A caller raises an event through one of three trigger methods, and each subscribed
 * handler then runs synchronously on the caller's thread. Each trigger does nothing when no
 * handler is attached. Because the events are static, subscribers stay referenced until they
 * unsubscribe.
 */
using System;
using System.Collections.Generic;
using AlreVik.Data;

namespace AlreVik.App
{
    public class ApplicationEventRouter
    {
        internal delegate  void SelectedCommonInfoHandler(string commonInfo, string url);

        internal static event SelectedCommonInfoHandler OnSelectedCommonInfo;

        internal static void TriggerSelectedCommonInfoEvent(string commonInfo, string url)
        {
            if (OnSelectedCommonInfo!=null)
            {
                OnSelectedCommonInfo(commonInfo, url);  
            }
        }

        public delegate void SendMessageHandler(object sender, List<CCJid> jids);
        internal static event SendMessageHandler OnSendMessage;

        internal static void SendMessage(object sender, List<CCJid> jids)
        {
            if (OnSendMessage!=null)
            {
                OnSendMessage(sender, jids);
            }
        }

        internal static event EventHandler OnSystemShortcutKeyChanged;

        internal static void SystemShortcutKeyChanged()
        {
            if (OnSystemShortcutKeyChanged !=null)
            {
                OnSystemShortcutKeyChanged(null, EventArgs.Empty);
            }
        }
    }
}
