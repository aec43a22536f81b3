/*
 * Carries only the Status text of a library pair or unpair result back to callers.
 */
namespace Connection.Class.GATT
{
    public class PairingResult
    {
        public PairingResult()
        {
        }

        public PairingResult(string Status)
        {
            this.Status = Status;
        }

        public string Status { get; set; }
    }
}
