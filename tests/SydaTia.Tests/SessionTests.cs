/*
 * Drives whole listening sessions through SydaTia and checks the events a host sees: the prompt on
 * SpeechRecognizing, then SpeechRecognizeEnded and ResponseReceived. Each test starts a session,
 * pushes result lines as UTF-8 bytes, and awaits one-shot waits that the constructor's handlers
 * fill, each bounded by Limit. Only the first event of each kind completes its wait, while
 * responses counts every answer, so a second answer can be told from none. The cases are a known
 * phrase, a session started right at the answer, an unknown skill, silence, abort, start before
 * initialize, empty audio and a session that ends before its first poll.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SydaTia.Diagnostics;
using VoiceAI;
using VoiceAI.VoiceResponse;
using Xunit;

namespace SydaTia.Tests
{
    /// <summary>
    /// Sessions through SydaTia as a host joins it. The engine's events are static, so these tests
    /// share one class and run one at a time.
    /// </summary>
    public class SessionTests
    {
        /// <summary>
        /// SpeechRecognizing is expected to report this text when a session starts listening.
        /// </summary>
        private const string Prompt = "你好，我在听";
        /// <summary>
        /// Bounds every wait, so a missing event fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Limit = TimeSpan.FromSeconds(10);

        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own SydaTia and
        /// its own waits.
        /// </summary>
        private readonly IVoiceAI voiceAI = new SydaTia();
        private readonly TaskCompletionSource<string> listening = NewWait<string>();
        private readonly TaskCompletionSource<bool> ended = NewWait<bool>();
        private readonly TaskCompletionSource<IResponseData> response = NewWait<IResponseData>();
        /// <summary>
        /// Changed with Interlocked because responses can arrive on another thread.
        /// </summary>
        private int responses;

        public SessionTests()
        {
            voiceAI.SpeechRecognizing += text => listening.TrySetResult(text);
            voiceAI.SpeechRecognizeEnded += () => ended.TrySetResult(true);
            voiceAI.ResponseReceived += data =>
            {
                Interlocked.Increment(ref responses);
                response.TrySetResult(data);
            };
        }

        [Fact]
        public async Task KnownPhraseGivesControlResponseAndLogs()
        {
            var log = new ConcurrentQueue<string>();
            Action<string> onLog = log.Enqueue;
            Debug.LogReceived += onLog;
            try
            {
                await StartSession();
                // The volume-up line with value 30 is expected to give the SetVolumeDown type with
                // a positive 0.3.
                await Say("调 高 音量\tSOUND.VOLUME_UP\t30\n");

                await ended.Task.WaitAsync(Limit);
                var data = Assert.IsAssignableFrom<IPCControlResponseData>(await response.Task.WaitAsync(Limit));
                Assert.Equal(PCControlType.SetVolumeDown, data.Type);
                Assert.Equal(0.3, data.Value, 10);
                Assert.Equal(ResponseText.SetVolumeOk, data.ResponseText);
                Assert.Equal(Audios.SetVolumeOk, data.TTSUrl);
            }
            finally
            {
                Debug.LogReceived -= onLog;
            }
            // This is checked after unsubscribing; the lines were gathered while the session ran.
            Assert.Contains("[SydaTia] : offLineSDK:StartSpeechRecognize", log);
        }

        [Fact]
        public async Task SessionStartedAtTheAnswerHearsItsPhrase()
        {
            // The answered session's engine stop waits until the next session has started, as when
            // a host starts it at once.
            var nextStarted = new ManualResetEventSlim();
            var stopped = NewWait<bool>();
            Action<string> onLog = line =>
            {
                // Holds the thread that logs the start of the answered session's stop until the
                // next session has been started.
                if (line.EndsWith("StopSpeechRecognize start"))
                {
                    nextStarted.Wait(Limit);
                }
                else if (line.EndsWith("StopSpeechRecognize end"))
                {
                    // Once the old session's stop has finished, the lock line may be pushed.
                    stopped.TrySetResult(true);
                }
            };
            await StartSession();
            Debug.LogReceived += onLog;
            try
            {
                await Say("调 高 音量\tSOUND.VOLUME_UP\t30\n");
                voiceAI.StartSpeechRecognize();
                nextStarted.Set();
                await stopped.Task.WaitAsync(Limit);
                // This line must reach the new session and make the second answer.
                await Say("锁屏\tLOCK.LOCK\n");
            }
            finally
            {
                Debug.LogReceived -= onLog;
            }
            // Expects one answer from each session.
            Assert.Equal(2, responses);
        }

        [Fact]
        public async Task UnknownSkillGivesOfflineHint()
        {
            await StartSession();
            await Say("打开 风扇\tFAN.TURN_ON\n");

            AssertOfflineHint(await response.Task.WaitAsync(Limit));
        }

        [Fact]
        public async Task SilenceGivesOfflineHintAfterTheLimit()
        {
            await StartSession();

            // No line is pushed, so the answer comes when the session gives up on silence, within
            // Limit.
            var data = await response.Task.WaitAsync(Limit);
            // The session has already ended by the time the answer arrives.
            Assert.True(ended.Task.IsCompleted);
            AssertOfflineHint(data);
        }

        [Fact]
        public async Task AbortEndsTheSessionWithoutResponse()
        {
            await StartSession();
            await voiceAI.AbortRequestAsync();

            // A push after abort still returns 0.
            Assert.Equal(0, await voiceAI.SendSpeechAudio(Encoding.UTF8.GetBytes("锁屏\tLOCK.LOCK\n")));
            await Task.Delay(TimeSpan.FromSeconds(6));
            // No answer has come six seconds after the abort.
            Assert.False(response.Task.IsCompleted);
        }

        [Fact]
        public async Task StartBeforeInitializeStartsNoSession()
        {
            // Called without InitializeAsync first.
            voiceAI.StartSpeechRecognize();

            Assert.Equal(0, await voiceAI.SendSpeechAudio(Encoding.UTF8.GetBytes("锁屏\tLOCK.LOCK\n")));
            await Task.Delay(TimeSpan.FromSeconds(1));
            // After one second, neither the prompt nor an answer has appeared.
            Assert.False(listening.Task.IsCompleted);
            Assert.False(response.Task.IsCompleted);
        }

        [Fact]
        public async Task EmptyAudioEndsTheSessionWithError()
        {
            await StartSession();

            // An empty push fails with a negative code and ends the session with an error answer
            // that is not marked RestoreInHistory.
            Assert.True(await voiceAI.SendSpeechAudio(new byte[0]) < 0);
            var data = await response.Task.WaitAsync(Limit);
            Assert.True(ended.Task.IsCompleted);
            Assert.Equal(ErrorCode.Error, data.ErrorCode);
            Assert.False(data.RestoreInHistory);
        }

        [Theory]
        [InlineData("调 高 音量\tSOUND.VOLUME_UP\t30\n")]
        [InlineData("")]
        public async Task SessionEndedBeforeTheFirstPollAnswersOnce(string line)
        {
            // The session's worker blocks a pool thread until its first poll; with as few pool
            // threads as cores, the push below could wait until after that poll.
            ThreadPool.SetMinThreads(8, 8);
            await voiceAI.InitializeAsync();
            voiceAI.StartSpeechRecognize();
            // Pushed at once, without waiting for the prompt, so the session can end before its
            // first poll; the empty case sends zero bytes.
            await voiceAI.SendSpeechAudio(Encoding.UTF8.GetBytes(line));
            await response.Task.WaitAsync(Limit);

            // This later line must not produce a second answer.
            await Say("锁屏\tLOCK.LOCK\n");
            await Task.Delay(TimeSpan.FromSeconds(1.5));
            Assert.Equal(1, responses);
            // No prompt is ever reported for a session that ended this early.
            Assert.False(listening.Task.IsCompleted);
        }

        /// <summary>
        /// Waits for the prompt, so the session is listening before anything is pushed.
        /// </summary>
        private async Task StartSession()
        {
            await voiceAI.InitializeAsync();
            voiceAI.StartSpeechRecognize();
            Assert.Equal(Prompt, await listening.Task.WaitAsync(Limit));
        }

        private async Task Say(string line)
        {
            Assert.Equal(0, await voiceAI.SendSpeechAudio(Encoding.UTF8.GetBytes(line)));
        }

        /// <summary>
        /// The answer given when nothing usable was heard: a default, successful response marked
        /// RestoreInHistory, with the offline-mode text and audio.
        /// </summary>
        private static void AssertOfflineHint(IResponseData data)
        {
            Assert.Equal(ResponseType.Default, data.ResponseType);
            Assert.Equal(ErrorCode.Success, data.ErrorCode);
            Assert.True(data.RestoreInHistory);
            Assert.Equal(ResponseText.OffLineModeTooltip, data.ResponseText);
            Assert.Equal(Audios.OffLineModeTooltip, data.TTSUrl);
        }

        private static TaskCompletionSource<T> NewWait<T>()
        {
            // Continuations run asynchronously, so the awaiting test never resumes inside
            // SydaTia's event handler.
            return new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
