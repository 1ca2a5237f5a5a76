/*
 * Response record with settable fields and a fixed Default response type; its text and URL fields
 * start empty, and it is kept in history unless set otherwise.
 */
using VoiceAI;

namespace SydaTia.ResponseData
{
    internal class DefaultResponseData : IResponseData
    {
        public ResponseType ResponseType { get; } = ResponseType.Default;

        public ErrorCode ErrorCode { get; set; }
        public object DataContext { get; set; }
        public string SkillId { get; set; }
        public string RequestText { get; set; } = "";
        public string ResponseText { get; set; } = "";
        public bool RestoreInHistory { get; set; } = true;
        public string TTSUrl { get; set; } = "";
    }
}
