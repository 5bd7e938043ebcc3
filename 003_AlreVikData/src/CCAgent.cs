/*
 * Describes one agent: identity, job number, names, type, status, skill groups, login role, login
 * state and tenant. GetStatusDescribe turns a CCStatus value into a fixed Chinese label for
 * display.
 */
using System;
using System.Collections.Generic;

namespace AlreVik.Data
{
    public class CCAgent
    {
        /// <summary>
        /// 坐席的Jid
        /// </summary>
        public CCJid Jid { get; set; }


        /// <summary>
        /// 座席工号
        /// </summary>
        public string Jobno { get; set; }


        /// <summary>
        /// 坐席的姓名
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// 坐席姓名的拼音
        /// </summary>
        public string NamePinYin { get; set; }


        /// <summary>
        /// 坐席的昵称
        /// </summary>
        public string Nickname { get; set; }


        /// <summary>
        /// 座席类型
        /// </summary>
        public string AgentTypeId { get; set; }


        /// <summary>
        /// 坐席的状态
        /// </summary>
        public CCStatus Status { get; set; } 
        
        
        /// <summary>
        /// 座席归属的技能组
        /// </summary>
        private List<CCSplit> _listSplits = new List<CCSplit>();
        /// <summary>
        /// Returns the list created with the object; with no setter, callers add to or clear this
        /// list in place.
        /// </summary>
        public List<CCSplit> SplitList
        {
            get { return _listSplits; }
        }

        /// <summary>
        /// 登录电话号或IP号
        /// </summary>
        public string AgentRole { get; set; }


        /// <summary>
        /// 座席登录的状态
        /// </summary>
        public string State { get; set; }


        /// <summary>
        /// 租户id
        /// </summary>
        public string TenantId { get; set; }

        /// <summary>
        /// 座席的状态
        /// </summary>
        public static String GetStatusDescribe(CCStatus status)
        {
            // Each matched case returns at once. For example, GetStatusDescribe(CCStatus.RG)
            // yields 振铃中 and GetStatusDescribe(CCStatus.IDLE) yields 就绪.
            switch (status)
            { 
                case CCStatus.CHAT:
                    return "可接听";
                case CCStatus.FREE:
                    return "空闲";
                case CCStatus.WORKING:
                    return "通话中";
                case CCStatus.BUZY:
                    return "忙";
                case CCStatus.RG:
                    return "振铃中";
                case CCStatus.AUX:
                    return "辅助工作中";
                case CCStatus.ACW:
                    return "会话后作业";
                case CCStatus.RGMIS:
                    return "振铃未接";
                case CCStatus.AWMIS:
                    return "信息未答";
                case CCStatus.CONEXCP:
                    return "连接异常";
                case CCStatus.LOGIN:
                    return "已登录";
                case CCStatus.LOGOUT:
                    return "已登出";
                case CCStatus.UNKNOWN:
                    return "未知";
                case CCStatus.IDLE:
                    return "就绪";
                // OFFCHAT, EXCP, and any integer cast to CCStatus outside the declared values land
                // here.
                default:
                    break;
            }
            // Unmatched statuses yield an empty string rather than null, so the result can be
            // shown without a null check.
            return string.Empty;
        }
    }
}
