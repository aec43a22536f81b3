/*
 * Holds the outcome of a request: the CMD and Device bytes from a reply, plus whatever Data a
 * subclass attaches.
 */
namespace Connection.Class
{
    public class Command
    {
        #region Original byte
        public byte CMD { get; set; }
        public byte Device { get; set; }
        #endregion

        public object Data { get; set; }
    }
}
