/*
 * Works out the program's folders through one shared instance that is created on first use. BinDir
 * returns the directory the executable was started from, and DataDir builds a Data folder path
 * under it on first request and keeps that path for later calls.
 */
using System.Windows.Forms;
using System.IO;

namespace AlreVik.Service
{
    /// <summary>
    /// 程序中用到的文件地址服务
    /// </summary>
    public class ProfileService
    {
        private static ProfileService instance;

        private string _dataDir;

        private ProfileService()
        {
        }


        /// <summary>
        /// 获得ProfileService对象
        /// </summary>
        public static ProfileService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ProfileService();
                }
                return instance;
            }
        }

        /// <summary>
        /// 获得应用程序运行执行时的目录，不是安装目录，有时Bin目录可能会和应用运行目录不同
        /// </summary>
        public string BinDir
        {
            get {
                return Application.StartupPath;
            }
        }

        /// <summary>
        /// 数据缓存目录
        /// </summary>
        public string DataDir 
        {
            get
            {
                if (string.IsNullOrEmpty(_dataDir))
                {
                    // Only combines strings and creates no folder: with a startup path of C:\App
                    // the cached value becomes C:\App\Data.
                    _dataDir = Path.Combine(BinDir,"Data");
                }
                return _dataDir;
            }
        }
    }
}
