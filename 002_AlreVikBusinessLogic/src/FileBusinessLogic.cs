/*
 * Singleton facade over the file and database services. System configuration is read from and
 * saved through FileService, and auxiliary module selections are loaded and restored per staff
 * member, keyed by CCAccount.Instance.StaffJid.
 */
using System.Collections.Generic;
using AlreVik.Data;
using AlreVik.Service;

namespace AlreVik.BusinessLogic
{
    public class FileBusinessLogic
    {
        static object syncRoot = new object();
        private static FileBusinessLogic instance;
        public static FileBusinessLogic Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new FileBusinessLogic();
                        }
                    }
                }
                return instance;
            }
        }

        public CCSysConfig SysConfig
        {
            get
            {
                // Read fresh from FileService on each access; nothing is cached here.
                return FileService.Myfileservice.CCSysConfig;
            }
        }

        public void SaveSysConfig()
        {
            FileService.SaveSysConfig();
        }

      
        public List<CCAuxiliaryModule> GetMySelectedAuxiliaryModule()
        {
            // Uses the current account's StaffJid, so selections follow whichever agent is logged
            // in at call time.
            return AlreVik.Service.DatabaseDao.AuxiliaryModuleDao.Instance.GetSelectedModules(CCAccount.Instance.StaffJid);
        }

       

        public bool RestoreSelectedModules(List<CCAuxiliaryModule> listSelectedModules)
        {
            return AlreVik.Service.DatabaseDao.AuxiliaryModuleDao.Instance.RestoreSelectedModules(CCAccount.Instance.StaffJid, listSelectedModules);
        }
    }
}
