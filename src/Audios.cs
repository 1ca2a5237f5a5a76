/*
 * Package paths of reply audio clips; ResponseCreator puts them in responses as the TTS URL, next
 * to the same-named ResponseText strings.
 */
namespace SydaTia
{
    public static class Audios
    {
        public const string SetBrightnessOk = @"ms-appx:///Xiaowei\DefaultAudios\SetBrightnessOk.mp3";
        public const string SetVolumeOk = @"ms-appx:///Xiaowei\DefaultAudios\SetVolumeOk.mp3";
        public const string Ok = @"ms-appx:///Xiaowei\DefaultAudios\haode.mp3";
        public const string OffLineModeTooltip = @"ms-appx:///Xiaowei/Assets/Audios/Offline/OffLineModeTooltip.mp3";
    }
}
