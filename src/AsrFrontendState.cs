namespace SydaTia
{
    /// <summary>
    /// Only Read is numbered explicitly; the members after it take 1 to 4 in order.
    /// </summary>
    public enum AsrFrontendState
    {
        /// <summary>
        /// Has problems, dont send data to backend.
        /// </summary>
        Read = 0,

        /// <summary>
        /// Frontend is ready to send first speech.
        /// </summary>
        ListeningSilence,

        /// <summary>
        /// Frontend has detect speech before, so cloud detect silence.
        /// </summary>
        ListeningSpeech,

        /// <summary>
        /// Has send to backend.
        /// </summary>
        Processing,

        /// <summary>
        /// A utterance has processing.
        /// </summary>
        Stopped
    }
}
