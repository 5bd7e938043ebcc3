/*
 * Plays the program's four alert sounds. Creating the shared instance calls ReloadRingSoundPlayer,
 * which reads four ring file names from CCAccount.Instance.SysSetting, turns each into an absolute
 * path with GetSountFilePath and preloads a SoundPlayer for each file that exists. The Play
 * methods use only those preloaded players. So CCAccount settings must be readable before Instance
 * is first read, and a changed setting takes effect only after ReloadRingSoundPlayer runs again.
 */
using AlreVik.Data;
using System;
using System.IO;
using System.Windows.Forms;

namespace AlreVik.Service
{
    /// <summary>
    /// 系统音乐（铃声）
    /// </summary>
    public class SystemRingService
    {
        private static SystemRingService instance;

        /// <summary>
        /// Each player stays null until its file has been found once, and its Play method checks
        /// for null and logs a line instead.
        /// </summary>
        System.Media.SoundPlayer companyComeinSoundPlayer;
        System.Media.SoundPlayer companyMessageSoundPlayer;
        System.Media.SoundPlayer newMessageSoundPlayer;
        System.Media.SoundPlayer unAcceptSoundPlayer;

        private SystemRingService()
        {
            ReloadRingSoundPlayer();
        }


        /// <summary>
        /// 获得铃声对象
        /// </summary>
        public static SystemRingService Instance
        {
            get
            {
                // The constructor runs at this point, so all ring files are loaded on the first
                // access rather than at startup.
                if (instance == null)
                {
                    instance = new SystemRingService();
                }
                return instance;
            }
        }

        /// <summary>
        /// 获取铃声绝对路径
        /// </summary>
        /// <param name="shortFilePath"></param>
        /// <returns></returns>
        private string GetSountFilePath(string shortFilePath)
        {
            // An empty result means either an empty name or a missing file, and callers take it to
            // mean no sound.
            string path = string.Empty;
            if (!string.IsNullOrEmpty(shortFilePath))
            {
                // A name that already begins with the startup directory counts as absolute. Any
                // other name is placed under the Ring subfolder, so a.wav with startup C:\App
                // becomes C:\App\Ring\a.wav.
                if (!shortFilePath.StartsWith(Application.StartupPath))
                {
                    path = Path.Combine(Application.StartupPath, "Ring\\" + shortFilePath);
                }
                else
                {
                    path = shortFilePath;
                }
                // The existence check covers both branches, so an absolute path to a missing file
                // is also turned into an empty string.
                if (!File.Exists(path))
                {
                    FileService.WriteLog("============ 铃声文件不存在：" + path);
                    path = string.Empty;
                }
            }
            else
            {
                FileService.WriteLog("铃声文件路径为空！");
            }
            return path;
        }

        /// <summary>
        /// May be called again after settings change. A player is replaced only when its new path
        /// is found, so a sound whose file is now missing keeps its earlier player, or stays null
        /// if it never had one.
        /// </summary>
        public void ReloadRingSoundPlayer()
        {
            string companyComeinRingPath = GetSountFilePath(CCAccount.Instance.SysSetting.QyjrRing);//企业来电铃声路径
            if (!string.IsNullOrEmpty(companyComeinRingPath))
            {
                companyComeinSoundPlayer = new System.Media.SoundPlayer(companyComeinRingPath);
                // Load reads the whole file now and blocks until it is done, so a later Play does
                // not wait on the disk. No try block surrounds it, so an exception here leaves the
                // constructor or caller.
                companyComeinSoundPlayer.Load(); //指定要加载的声音文件
            }
            string companyMessageRingPath = GetSountFilePath(CCAccount.Instance.SysSetting.QyxxRing);//企业消息铃声路径
            if (!string.IsNullOrEmpty(companyMessageRingPath))
            {
                companyMessageSoundPlayer = new System.Media.SoundPlayer(companyMessageRingPath);
                companyMessageSoundPlayer.Load(); //指定要加载的声音文件
            }
            string newMessageRingPath = GetSountFilePath(CCAccount.Instance.SysSetting.XxRing);//新消息铃声路径
            if (!string.IsNullOrEmpty(newMessageRingPath))
            {
                newMessageSoundPlayer = new System.Media.SoundPlayer(newMessageRingPath);
                newMessageSoundPlayer.Load(); //指定要加载的声音文件
            }

            string unAcceptRingPath = GetSountFilePath(CCAccount.Instance.SysSetting.ZlcswjRing);//企业未接来电铃声路径
            if (!string.IsNullOrEmpty(unAcceptRingPath))
            {
                unAcceptSoundPlayer = new System.Media.SoundPlayer(unAcceptRingPath);
                unAcceptSoundPlayer.Load(); //指定要加载的声音文件
            }
        }

        /// <summary>
        /// 企业来电振铃提醒
        /// </summary>
        public void PlayCompanyComeinRing()
        {
            // Play returns at once without waiting for the sound to end, and any exception it
            // throws is logged rather than passed to the caller.
            if (companyComeinSoundPlayer != null)
            {
                try
                {
                    companyComeinSoundPlayer.Play();
                }
                catch (System.Exception ex)
                {
                    FileService.WriteLog("企业来电振铃提醒加载出错:   " + ex.ToString());
                }
            }
            else
            {
                FileService.WriteLog("==============企业来电振铃提醒加载出错=============");
            }
        }


        /// <summary>
        /// 企业新消息振铃提醒
        /// </summary>
        public void PlayCompanyMessageRing()
        {
            // Same check-then-play pattern as the incoming-call ring, with its own log text so
            // entries can be told apart.
            if (companyMessageSoundPlayer != null)
            {
                try
                {
                    companyMessageSoundPlayer.Play();
                }
                catch (System.Exception ex)
                {
                    FileService.WriteLog("企业消息振铃提醒加载出错:   " + ex.ToString());
                }
            }
            else
            {
                FileService.WriteLog("==============企业消息振铃提醒加载出错=============");
            }
        }


        /// <summary>
        /// 新消息振铃提醒
        /// </summary>
        public void PlayNewMessageRing()
        {
            // A null player here means the XxRing file was empty or missing at the last reload.
            if (newMessageSoundPlayer != null)
            {
                try
                {
                    newMessageSoundPlayer.Play();
                }
                catch (System.Exception ex)
                {
                    FileService.WriteLog("新消息振铃提醒加载出错:   " + ex.ToString());
                }
            }
            else
            {
                FileService.WriteLog("==============新消息振铃提醒加载出错=============");
            }
        }

        /// <summary>
        /// 未接来电振铃提醒
        /// </summary>
        public void PlayUnAcceptRing()
        {
            // This is the last of the four players, and it is set from the ZlcswjRing setting
            // during reload.
            if (unAcceptSoundPlayer != null)
            {
                try
                {
                    unAcceptSoundPlayer.Play();
                }
                catch (System.Exception ex)
                {
                    FileService.WriteLog("未接来电振铃提醒加载出错:   " + ex.ToString());
                }
            }
            else
            {
                FileService.WriteLog("==============未接来电振铃提醒加载出错=============");
            }
        }
    }
}
