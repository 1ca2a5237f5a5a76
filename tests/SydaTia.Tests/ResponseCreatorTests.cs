/*
 * Checks how ResponseCreator.GetResponseData turns one result line (phrase, tab, skill and an
 * optional value) into PC control response data, and which lines give null instead.
 */
using VoiceAI;
using VoiceAI.VoiceResponse;
using Xunit;

namespace SydaTia.Tests
{
    public class ResponseCreatorTests
    {
        [Fact]
        public void ValueIsReadAsPercentTimesFactor()
        {
            var data = (IPCControlResponseData)ResponseCreator.GetResponseData("调 低 音量\tSOUND.VOLUME_DOWN\t30");

            Assert.Equal(PCControlType.SetVolumeDown, data.Type);
            // The value 30 is read as 0.3, and the lowering skill makes it negative.
            Assert.Equal(-0.3, data.Value, 10);
            // The spaces between recognized words are dropped.
            Assert.Equal("调低音量", data.RequestText);
            Assert.Equal(ResponseText.SetVolumeOk, data.ResponseText);
            Assert.Equal(Audios.SetVolumeOk, data.TTSUrl);
            Assert.Equal(ResponseType.PCControl, data.ResponseType);
            Assert.Equal(ErrorCode.Success, data.ErrorCode);
        }

        [Fact]
        public void NoValueTakesDefaultTimesFactor()
        {
            // A trailing newline, as the engine delivers it, still parses.
            var brightness = (IPCControlResponseData)ResponseCreator.GetResponseData("调 低 亮度\tSCREEN.BRIGHTNESS_DOWN\n");
            var lockScreen = (IPCControlResponseData)ResponseCreator.GetResponseData("锁屏\tLOCK.LOCK");

            Assert.Equal(PCControlType.SetBrightnessDown, brightness.Type);
            // With no value, the brightness step is expected as -2 and the lock as 0.
            Assert.Equal(-2, brightness.Value);
            Assert.Equal("调低亮度", brightness.RequestText);
            Assert.Equal(PCControlType.Lock, lockScreen.Type);
            Assert.Equal(0, lockScreen.Value);
            Assert.Equal(ResponseText.Ok, lockScreen.ResponseText);
            Assert.Equal(Audios.Ok, lockScreen.TTSUrl);
        }

        /// <summary>
        /// Null or empty input, an unknown skill, a skill that needs a value but has none, a line
        /// without a tab, and a line with a fourth field each give null.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("打开 风扇\tFAN.TURN_ON")]
        [InlineData("设置 亮度\tSCREEN.SET_BRIGHTNESS")]
        [InlineData("LOCK.LOCK")]
        [InlineData("锁屏\tLOCK.LOCK\t30\t1")]
        public void LinesWithoutAnAnswerGiveNull(string line)
        {
            Assert.Null(ResponseCreator.GetResponseData(line));
        }
    }
}
