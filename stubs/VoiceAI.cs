// Stand-in for the host application's contract (namespaces VoiceAI and VoiceAI.VoiceResponse).
// The host hands this contract in and it can't be had here; these are only the members that
// SydaTia offers its host and that the example and the tests read.
using System;
using System.Threading.Tasks;

namespace VoiceAI
{
    /// <summary>
    /// What a voice back end offers its host.
    /// </summary>
    public interface IVoiceAI
    {
        event Action<string> SpeechRecognizing;
        event Action SpeechRecognizeEnded;
        event Action<IResponseData> ResponseReceived;

        Task InitializeAsync();
        void StartSpeechRecognize();
        void StopSpeechRecognize();
        Task<int> SendSpeechAudio(byte[] data);
        Task AbortRequestAsync();
        void SetDefaultTextAndUrl(string request, string response, string url);
    }

    public interface IResponseData
    {
        ResponseType ResponseType { get; }
        ErrorCode ErrorCode { get; }
        string RequestText { get; }
        string ResponseText { get; }
        bool RestoreInHistory { get; }
        string TTSUrl { get; }
    }

    public enum ResponseType
    {
        Default,
        PCControl
    }

    public enum ErrorCode
    {
        Success,
        Error
    }
}

namespace VoiceAI.VoiceResponse
{
    public interface IPCControlResponseData : IResponseData
    {
        PCControlType Type { get; }
        double Value { get; }
    }

    public enum PCControlType
    {
        SetBrightnessTo,
        SetBrightnessDown,
        OpenOrCloseVolume,
        SetVolumeDown,
        Lock
    }
}
