/*
 * Sends client events to the server by wrapping each one in a ReportEvent package and queuing it
 * on the shared PackageBusinessLogic instance.
 */
using System.Runtime.CompilerServices;
using AlreVik.Data;

namespace AlreVik.BusinessLogic
{
    public class EventBusinessLogic : BaseBusinessLogic
    {
        private static EventBusinessLogic instance;
        private PackageBusinessLogic _packageBusinessLogic;

        public static EventBusinessLogic Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new EventBusinessLogic();
                        }
                    }
                }

                return instance;
            }
        }

        private EventBusinessLogic()
        {
            _packageBusinessLogic = PackageBusinessLogic.Instance;
        }

        /// <summary>
        /// The event becomes the package data. The constructor registers no observer, so this class
        /// receives no package results.
        /// </summary>
        public void ReportEvent(CCEvent reportEvent)
        {
            CCPackage package = new CCPackage(CCOptionType.ReportEvent);
            package.Data = reportEvent;
            _packageBusinessLogic.PushOptionData(package);
        }

        private static object syncRoot = new object();
    }
}
