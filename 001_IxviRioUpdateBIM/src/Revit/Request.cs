/*
 * Holds one pending request id; atomic swaps let one thread post it and another take it exactly
 * once, after which it reads None.
 */
namespace IxviRio.UpdateBIM.Revit
{
    public class Request
    {
        private int m_request = (int)RequestId.None;

        public RequestId Take()
        {
            return (RequestId)System.Threading.Interlocked.Exchange(ref m_request, (int)RequestId.None);
        }

        public void Make(RequestId request)
        {
            // A new request replaces any earlier one not yet taken.
            System.Threading.Interlocked.Exchange(ref m_request, (int)request);
        }
    }
}
