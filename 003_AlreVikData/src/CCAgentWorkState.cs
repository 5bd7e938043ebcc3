using System;

namespace AlreVik.Data
{
    /// <summary>
    /// Counters and durations for the agent. The time fields are whole seconds in an int, e.g. 3600
    /// is one hour. When unset, CurrState reads as LOGIN (value 0).
    /// </summary>
    public class CCAgentWorkState
    {
        /// <summary>
        /// 座席在线状态
        /// </summary>
        public String CurrPresence { get; set; }


        /// <summary>
        /// 座席的工作状态
        /// </summary>
        public CCStatus CurrState { get; set; }


        /// <summary>
        /// 已转接与交换的话路数
        /// </summary>
        public int Calls { get; set; }


        /// <summary>
        /// 当前活动话路数
        /// </summary>
        public int CurrCalls { get; set; }


        /// <summary>
        /// 已发文本消息数
        /// </summary>
        public int Msgs { get; set; }


        /// <summary>
        /// 未处理来话数
        /// </summary>
        public int MissedCalls { get; set; }


        /// <summary>
        /// 通话状态时间总和（单位：秒）
        /// </summary>
        public int Worktime { get; set; }


        /// <summary>
        /// 辅助工作状态时间总和（单位：秒）
        /// </summary>
        public int Awaytime { get; set; }


        /// <summary>
        /// 离线时间（单位：秒）
        /// </summary>
        public int Offlinetime { get; set; }


        /// <summary>
        /// 置忙次数
        /// </summary>
        public int AwayCount { get; set; }


        /// <summary>
        /// 会话后作业超时次数
        /// </summary>
        public int TimeoutCount { get; set; }


        /// <summary>
        /// 掉线恢复次数
        /// </summary>
        public int ReconnectCount { get; set; }
    }
}
