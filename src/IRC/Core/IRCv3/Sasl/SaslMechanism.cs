namespace ZensaLix.IRC.Core.IRCv3.Sasl
{
    /// <summary>
    /// One SASL exchange on the client side: each AUTHENTICATE payload from the server goes to
    /// Challenge, whose answer is sent back.
    /// </summary>
    internal abstract class SaslMechanism
    {
        /// <summary>
        /// Set once the server has proved that it knows the password too.
        /// </summary>
        internal bool IsAuthenticated { get; set; }

        /// <summary>
        /// Takes the server's Base64 payload, empty for the first step, and gives the Base64
        /// answer.
        /// </summary>
        internal abstract string Challenge(string challenge);
    }
}
