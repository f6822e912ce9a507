/*
 * Holds an immutable signal-strength reading between a sender and a receiver. InvalidRssiValue
 * marks a reading as absent, and IsValid checks for it.
 */
namespace HomeMatic.Remoting
{
    public class RssiInfo
    {
        public const int InvalidRssiValue = 65536;

        private string sender;
        private string receiver;
        private int rssiValue;

        /// <summary>
        /// Empty sender and receiver with the sentinel value, so IsValid is false for a default
        /// instance.
        /// </summary>
        public RssiInfo() : this(string.Empty, string.Empty, InvalidRssiValue)
        {
        }

        public RssiInfo(string sender, string receiver, int rssiValue)
        {
            this.sender = sender;
            this.receiver = receiver;
            this.rssiValue = rssiValue;
        }

        /// <summary>
        /// Only the exact sentinel 65536 counts as invalid; any other integer is accepted.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return rssiValue != InvalidRssiValue;
            }
        }

        public string Sender
        {
            get { return sender; }
        }
        public string Receiver
        {
            get { return receiver; }
        }
        public int RssiValue
        {
            get { return rssiValue; }
        }
    }
}
