/*
 * Holds one pending RequestId in a thread-safe slot: Make overwrites it atomically, and Take reads
 * it and resets it to None in one step.
 */
using System.Threading;

namespace IxviRio.UpdateBIM.Revit
{
    public class Request
    {
        private int m_request = (int)RequestId.None;

        public RequestId Take()
        {
            return (RequestId)Interlocked.Exchange(ref m_request, (int)RequestId.None);
        }

        public void Make(RequestId request)
        {
            Interlocked.Exchange(ref m_request, (int)request);
        }
    }
}
