/*
 * Fixed reply strings, each paired with the same-named audio path in Audios.
 */
namespace SydaTia
{
    public static class ResponseText
    {
        public const string Ok = "好的";
        public const string SetBrightnessOk = "好的，设置亮度成功";
        public const string SetVolumeOk = "好的，设置音量成功";
        public const string OffLineModeTooltip= "离线模式运行中，连网我会更聪明哦...";
    }
}
