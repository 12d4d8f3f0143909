/*
 * Describes one entry of a channel's ban, exception, invite or quiet list: the mask text, who set
 * it, and a numeric set time.
 */
namespace ZensaLix.IRC.Core.Channel
{
    public struct ChannelMask
    {
        private string mask;
        private long setAt;
        private string setBy;

        public string Mask { get { return mask; } set { mask = value; } }

        public long SetAt { get { return setAt; } set { setAt = value; } }

        public string SetBy { get { return setBy; } set { setBy = value; } }

        public ChannelMask(string mask, long setAt, string setBy)
        {
            this.mask = mask;
            this.setAt = setAt;
            this.setBy = setBy;
        }
    }
}
