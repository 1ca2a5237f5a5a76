/*
 * Response record for a PC control command: Type picks the control action and Value holds the
 * signed number ResponseCreator computes; ResponseType is always PCControl and history restore
 * defaults to true.
 */
using VoiceAI;
using VoiceAI.VoiceResponse;

namespace SydaTia.ResponseData
{
    internal class PCControlResponseData : IPCControlResponseData
    {
        public PCControlType Type { get; set; }
        public double Value { get; set; }

        public ResponseType ResponseType => ResponseType.PCControl;
        public ErrorCode ErrorCode { get; set; }
        public string RequestText { get; set; }
        public string ResponseText { get; set; }
        public string TTSUrl { get; set; }
        public object DataContext { get; set; }
        public string SkillId { get; set; }
        public bool RestoreInHistory { get; set; } = true;
    }
}
