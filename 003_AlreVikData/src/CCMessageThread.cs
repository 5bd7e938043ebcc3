/*
 * Pairs a thread id, which starts as an empty string rather than null, with a message count.
 */
namespace AlreVik.Data
{
    public class CCMessageThread
    {
        private string _threadId = string.Empty;

        public string ThreadId
        {
            get { return _threadId; }
            set { _threadId = value; }
        }

        public int ThreadMessageNum  { get; set; }
    }
}
