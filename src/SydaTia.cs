/*
 * Runs offline voice command recognition through OffLineSDK and turns each recognized utterance
 * into a response for the IVoiceAI caller. InitializeAsync registers the engine's result and event
 * callbacks, StartSpeechRecognize starts the engine with a 5 second session timer and a 1 second
 * status poll, and SendSpeechAudio pushes PCM audio while a session runs. ResponseCreator maps a
 * result through its skill tables to a PCControlResponseData, or to the offline hint when nothing
 * matches. The flags isRunning, isRecognized and isRecogTimeout are shared by timer threads,
 * worker tasks and engine callbacks to decide how a session ends. Every path that sends a response
 * raises SpeechRecognizeEnded first.
 */
using System;
using System.Threading.Tasks;
using Windows.Storage;
using XiaoWeiOffLineSDK;
using System.Collections.Generic;
using VoiceAI;
using VoiceAI.VoiceResponse;
using System.IO;
using System.Reflection;
using System.Timers;
using SydaTia.Diagnostics;
using SydaTia.ResponseData;

namespace SydaTia
{
    public class SydaTia : IVoiceAI
    {
        /// <summary>
        /// Shared instance built when the type loads; the constructor is public as well, and each
        /// instance gets its own engine object and timers.
        /// </summary>
        public static SydaTia Instance = new SydaTia();

        private OffLineSDK offLineSDK;
        /// <summary>
        /// Polls engine status once a second through DetectState; StopSpeechRecognize does not
        /// touch it, so the paths that end a session stop it themselves.
        /// </summary>
        private Timer detectTimer = new Timer(1000);
        /// <summary>
        /// One-shot 5 second session limit; when it fires, the session counts as timed out and is
        /// stopped.
        /// </summary>
        private Timer recogTimer = new Timer(5000);
        /// <summary>
        /// Whether the current session produced a response from an utterance; cleared on start and
        /// read when the engine reports its end.
        /// </summary>
        private bool isRecognized = false;
        /// <summary>
        /// True from a successful engine start until the first stop; gates audio pushes, result
        /// handling and the second status check after start.
        /// </summary>
        private bool isRunning = false;
        /// <summary>
        /// Set only by the session timer and cleared on start; once set, a late result is dropped,
        /// and with isRecognized it decides whether engine end sends the offline hint.
        /// </summary>
        private bool isRecogTimeout = false;

        /// <summary>
        /// Raised with a fixed prompt each time a status poll succeeds, so about once a second
        /// during a session.
        /// </summary>
        public event Action<string> SpeechRecognizing;
        public event Action SpeechRecognizeEnded;
        public event Action<IResponseData> ResponseReceived;


        /// <summary>
        /// Filled by SetDefaultTextAndUrl and empty until it is called.
        /// </summary>
        private string defaultRequest = "";
        private string defaultResponse = "";
        private string defaultUrl = "";

        /// <summary>
        /// Empty request text given to every offline hint response.
        /// </summary>
        private static string OfflineModeRequestText = "";

        public SydaTia()
        {
            offLineSDK = new OffLineSDK();
            // Both timers start disabled; System.Timers.Timer raises Elapsed on thread-pool
            // threads, so these handlers can run at the same time as engine callbacks and caller
            // calls.
            detectTimer.Enabled = false;
            detectTimer.AutoReset = true;
            detectTimer.Elapsed += (sender, e) =>
            {
                DetectState();
            };

            recogTimer.Enabled = false;
            recogTimer.AutoReset = false;
            //recogTimer也作为offline ‘说话超时’的检测
            recogTimer.Elapsed += (sender, e) =>
            {
                Debug.WriteLine("Recog timer triggered");
                // Set before the stop so that a result arriving afterwards is ignored and the
                // engine-end event knows the session timed out.
                isRecogTimeout = true;
                StopSpeechRecognize();
            };
        }

        public void SetDefaultTextAndUrl(string request, string response, string url)
        {
            defaultRequest = request;
            defaultResponse = response;
            defaultUrl = url;
        }

        /// <summary>
        /// Creates the result folder under the app's local data folder and hands the engine a
        /// parameter file and config folder beside the executing assembly, plus that result folder.
        /// Each SDK call returns 0 on success; a nonzero code is only logged and the next step
        /// still runs, so the task completes normally even when setup failed.
        /// </summary>
        public async Task InitializeAsync()
        {
            await Task.Run(async () =>
            {
                string resultFolderName = @"OffLineGenerateFile";
                // OpenIfExists lets a repeated initialization reuse the folder instead of failing.
                await ApplicationData.Current.LocalFolder.CreateFolderAsync(resultFolderName, CreationCollisionOption.OpenIfExists);
                string fileResultPath = ApplicationData.Current.LocalFolder.Path + @"\" + resultFolderName;

                var root_Path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                var configPath = root_Path + "/OffLineConfigFile/";
                var filelistPath = root_Path + @"/OffLineConfigFile/rh_params.txt";

                int iRet = offLineSDK.OffLine_RockhopperFSInitialize(filelistPath, configPath, fileResultPath);

                if (iRet != 0)
                {
                    Debug.WriteLine($"OffLine_RockhopperFSInitialize 初始化发生了错误:{iRet}");
                }

                // The handler joins the static event before the engine is told to deliver results,
                // so the first result has a listener; a second call of this method attaches it a
                // second time.
                OffLineSDK.EventUtteranceCallback += OffLine_EventUtteranceCallback;
                iRet = offLineSDK.OffLine_RockhopperFSSetResultCallback();

                if (iRet != 0)
                {
                    Debug.WriteLine($"offline call back is set error");
                }

                OffLineSDK.FSSetEventCallback += OffLineSDK_FSSetEventCallback;
                iRet = offLineSDK.OffLine_RockhopperFSSetEventCallback();
                if (iRet != 0)
                {
                    Debug.WriteLine($"OffLine RockhopperFSSetEventCallback is initial error");
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Clears the match flag and starts the engine; only when that returns 0 does it mark the
        /// session running, clear the timeout flag and start both timers. On a failed start it logs
        /// and returns without raising any event, so isRunning keeps its previous value.
        /// </summary>
        public void StartSpeechRecognize()
        {
            isRecognized = false;
            int ret = offLineSDK.OffLine_RockhopperFSStartEngine();
            if (ret != 0)
            {
                Debug.WriteLine($"offLineSDK.OffLine_RockhopperFSStartEngine error:{ret}");
                return;
            }
            isRunning = true;
            // Cleared here rather than on stop, so a timeout stays visible to the engine-end event
            // that follows the stop.
            isRecogTimeout = false;
            Debug.WriteLine("offLineSDK:StartSpeechRecognize");

            // The 5 second limit counts from the engine start, not from the first audio pushed.
            recogTimer.Start();

            // The first status check comes about 300 ms after start instead of a full second
            // later; Wait holds a thread-pool thread for that delay.
            Task.Run(() =>
            {
                //开启一个线程,主线程执行其他操作不被阻塞

                //检索timer延时300ms，所以先检索一次
                Task.Delay(300).Wait();
                // A result, an abort or an engine error may have ended the session meanwhile; a
                // session that no longer runs is not polled.
                if (isRunning)
                {
                    DetectState();
                }

                // Checked again because the first status check stops the session when the engine
                // reports an error.
                if (isRunning)
                {
                    detectTimer.Start();
                }
            });
        }

        /// <summary>
        /// The isRunning guard makes repeat calls no-ops, so the timer, an abort, a result and an
        /// engine error can all call it. The engine stop runs on a worker thread, so the caller does
        /// not wait for it, and it is skipped when a new session has started by then.
        /// </summary>
        public void StopSpeechRecognize()
        {
            if (!isRunning)
            {
                return;
            }
            isRunning = false;
            // Stopping the session timer here keeps a stop caused by a result or abort from later
            // being counted as a timeout.
            recogTimer.Stop();

            Task.Run(() =>
            {
                Debug.WriteLine($"StopSpeechRecognize start");

                // A session started since the stop was asked for has restarted the engine, and
                // stopping it would end that session.
                if (!isRunning)
                {
                    offLineSDK.OffLine_RockhopperFSStopEngine();
                }
                Debug.WriteLine($"StopSpeechRecognize end");
            });
        }

        /// <summary>
        /// Pushes one PCM buffer on a thread-pool thread. Outside a session it returns 0 without
        /// pushing, the same value as a successful push; a negative SDK code is passed through and
        /// any other code becomes 0, so 5 gives 0 and -3 gives -3.
        /// </summary>
        public async Task<int> SendSpeechAudio(byte[] data)
        {
            if (!isRunning)
            {
                Debug.WriteLine("Not running, ignore send speech");
                return 0;
            }

            return await Task.Run(() =>
            {
                int iRet = offLineSDK.OffLine_RockhopperFSPushData(data, data.Length, OffLine_RockhopperDataType.ROCKHOPPER_DATA_TYPE_PCM);
                Debug.WriteLine($"offline DefaultRockhopperFSPushData ret is {iRet}");

                if (iRet < 0)
                {
                    return iRet;
                }

                return 0;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Stops the status poll and then the session; it raises no event and sends no response,
        /// and because the timeout flag stays clear the engine-end event sends no hint either.
        /// </summary>
        public async Task AbortRequestAsync()
        {
            await Task.Run(() =>
            {
                detectTimer.Stop();
                StopSpeechRecognize();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs on the engine's callback for each utterance result and returns 0 in every path.
        /// </summary>
        private int OffLine_EventUtteranceCallback(object obj, byte[] samples, int nSamples, string UtteranceId, string UtteranceText, float score, int isFinal)
        {
            // A result after an abort, a stop or the 5 second timeout gets no response at all.
            if (!isRunning || isRecogTimeout)
            {
                Debug.WriteLine($"Offline has stoped or timeout, ignore this result");
                return 0;
            }
            Debug.WriteLine("Offline recognized ,result:" + UtteranceText);

            // Null when the text is empty, its skill is not in the tables, or a skill without a
            // default value comes with no number.
            IResponseData data = ResponseCreator.GetResponseData(UtteranceText);

            //关闭回调
            SpeechRecognizeEnded?.Invoke();

            if (data != null)
            {
                ResponseReceived?.Invoke(data);
            }
            else
            {
                // Text the tables cannot map still ends the session, with the offline hint as its
                // response.
                ResponseReceived?.Invoke(ResponseCreator.GetDefaultResponse(OfflineModeRequestText, ResponseText.OffLineModeTooltip, Audios.OffLineModeTooltip));
            }

            // Marks the session as matched before it stops, so the engine-end handler will not
            // also send the unmatched hint.
            isRecognized = true;

            StopSpeechRecognize();

            //调试 关闭一直检索
            detectTimer.Stop();
            return 0;
        }

        /// <summary>
        /// Sends the same offline hint as an unmatched result, for a session that timed out without
        /// any result.
        /// </summary>
        private void HandleUnrecognizedCommand()
        {
            Debug.WriteLine("HandleUnrecognizedCommand");
            SpeechRecognizeEnded?.Invoke();
            ResponseReceived?.Invoke(ResponseCreator.GetDefaultResponse(OfflineModeRequestText, ResponseText.OffLineModeTooltip, Audios.OffLineModeTooltip));
        }

        #region 离线事件回调
        /// <summary>
        /// Engine events arrive here; all but engine end are only logged.
        /// </summary>
        private void OffLineSDK_FSSetEventCallback(int eventCode, int value)
        {
            switch (eventCode)
            {
                case (int)OFFLINE_EngineEventCode.FS_EVENT_ON_READY_FOR_SPEECH:
                    Debug.WriteLine("ROCKHOPPER EVENT ON READY FOR SPEECH ");
                    break;
                case (int)OFFLINE_EngineEventCode.FS_EVENT_ON_SPEECH_BEGIN:
                    Debug.WriteLine("ROCKHOPPER EVENT ON SPEECH BEGIN ");
                    break;
                case (int)OFFLINE_EngineEventCode.FS_EVENT_ON_SPEECH_END:
                    Debug.WriteLine("ROCKHOPPER EVENT ON SPEECH END");
                    break;
                case (int)OFFLINE_EngineEventCode.FS_EVENT_ON_RMS_CHANGED:
                    Debug.WriteLine("ROCKHOPPER EVENT ON RMS CHANGED");
                    break;
                case (int)OFFLINE_EngineEventCode.FS_EVENT_ON_ERROR:
                    Debug.WriteLine("ROCKHOPPER EVENT ON ERROR");
                    break;
                case (int)OFFLINE_EngineEventCode.FS_EVENT_ENGINE_BEGIN:
                    Debug.WriteLine("ROCKHOPPER EVENT ENGINE BEGIN");
                    break;
                case (int)OFFLINE_EngineEventCode.FS_EVENT_ENGINE_END:
                    // Example: 5 seconds without a result sets the timeout, the stop ends the
                    // engine and this branch sends the hint; a matched result sets isRecognized
                    // first, and an abort leaves the timeout clear, so neither sends a second
                    // response.
                    if (!isRecognized && isRecogTimeout)
                    {
                        //没有匹配时候engine end不触发回调唤起，需要人为的关闭timer和说话标志
                        Debug.WriteLine("ROCKHOPPER EVENT NOT RECOGNIZE ");
                        detectTimer.Stop();
                        HandleUnrecognizedCommand();
                    }
                    Debug.WriteLine("ROCKHOPPER EVENT ENGINE STOPPED ");
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region 识别引擎状态
        /// <summary>
        /// Called by the poll timer and once right after start. A statistics result of 0 raises
        /// SpeechRecognizing; any other code ends the session, stops polling and sends an error
        /// response after SpeechRecognizeEnded.
        /// </summary>
        private void DetectState()
        {
            int ret = offLineSDK.OffLine_RockhopperFSGetStatistics();
            if (ret == 0)
            {
                this.SpeechRecognizing?.Invoke("你好，我在听");
            }
            else
            {
                StopSpeechRecognize();
                detectTimer.Stop();
                SpeechRecognizeEnded?.Invoke();
                ResponseReceived?.Invoke(ResponseCreator.GetErrorResponse());
                Debug.WriteLine($"offline err happens,{ret}");//启动失败
            }
        }
        #endregion
    }
    /// <summary>
    /// Turns an engine result line into a PCControlResponseData through tables keyed by skill id,
    /// and builds the error and offline hint responses.
    /// </summary>
    public static class ResponseCreator
    {
        /// <summary>
        /// This table, responseControlTypeMap, responseAudioMap and factorMap share the same 11
        /// keys, so once GetResponseData has checked responseControlTypeMap the other lookups
        /// cannot throw.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> responseTextMap = new Dictionary<string, string>
        {
            { Skills.BrightnessMinMum, ResponseText.SetBrightnessOk},
            { Skills.BrightnessMaxMum, ResponseText.SetBrightnessOk},
            { Skills.BrightnessDown, ResponseText.SetBrightnessOk},
            { Skills.BrightnessUp, ResponseText.SetBrightnessOk},
            { Skills.BrightnessTo, ResponseText.SetBrightnessOk},

            { Skills.VolumeMinMum, ResponseText.SetVolumeOk},
            { Skills.VolumeMaxMum, ResponseText.SetVolumeOk},
            { Skills.SetVolumeDown, ResponseText.SetVolumeOk},
            { Skills.SetVolumeUp, ResponseText.SetVolumeOk},
            { Skills.VolumeTo, ResponseText.SetVolumeOk},

            { Skills.Lock, ResponseText.Ok}
        };
        private static readonly IReadOnlyDictionary<string, PCControlType> responseControlTypeMap = new Dictionary<string, PCControlType>
        {
            { Skills.BrightnessMinMum, PCControlType.SetBrightnessTo},
            { Skills.BrightnessMaxMum, PCControlType.SetBrightnessTo},
            { Skills.BrightnessDown, PCControlType.SetBrightnessDown},
            { Skills.BrightnessUp, PCControlType.SetBrightnessDown},
            { Skills.BrightnessTo, PCControlType.SetBrightnessTo},

            { Skills.VolumeMinMum, PCControlType.OpenOrCloseVolume},
            { Skills.VolumeMaxMum, PCControlType.OpenOrCloseVolume},
            { Skills.SetVolumeDown, PCControlType.SetVolumeDown},
            { Skills.SetVolumeUp, PCControlType.SetVolumeDown},
            { Skills.VolumeTo, PCControlType.OpenOrCloseVolume},

            { Skills.Lock, PCControlType.Lock}
        };
        private static readonly IReadOnlyDictionary<string, string> responseAudioMap = new Dictionary<string, string>()
        {
            { Skills.BrightnessMinMum, Audios.SetBrightnessOk},
            { Skills.BrightnessMaxMum, Audios.SetBrightnessOk},
            { Skills.BrightnessDown, Audios.SetBrightnessOk},
            { Skills.BrightnessUp, Audios.SetBrightnessOk},
            { Skills.BrightnessTo, Audios.SetBrightnessOk},

            { Skills.VolumeMinMum, Audios.SetVolumeOk},
            { Skills.VolumeMaxMum, Audios.SetVolumeOk},
            { Skills.SetVolumeDown, Audios.SetVolumeOk},
            { Skills.SetVolumeUp, Audios.SetVolumeOk},
            { Skills.VolumeTo, Audios.SetVolumeOk},

            { Skills.Lock, Audios.Ok}
        };
        /// <summary>
        /// Used only when the result line carries no number; the two set-to skills are missing, so
        /// a line for them without a number yields null.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, double> defaultValueMap = new Dictionary<string, double>
        {
            { Skills.BrightnessMinMum, 0},
            { Skills.BrightnessMaxMum, 1},
            { Skills.BrightnessDown, 2},
            { Skills.BrightnessUp, 2},

            { Skills.VolumeMinMum, 0},
            { Skills.VolumeMaxMum, 1},
            { Skills.SetVolumeDown, 2},
            { Skills.SetVolumeUp, 2},

            { Skills.Lock, 0}
        };
        /// <summary>
        /// Sign applied to every value: -1 for the two down skills and 1 for the rest.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, double> factorMap = new Dictionary<string, double>
        {
            { Skills.BrightnessMinMum, 1},
            { Skills.BrightnessMaxMum, 1},
            { Skills.BrightnessDown, -1},
            { Skills.BrightnessUp, 1},
            { Skills.BrightnessTo, 1},

            { Skills.VolumeMinMum, 1},
            { Skills.VolumeMaxMum, 1},
            { Skills.SetVolumeDown, -1},
            { Skills.SetVolumeUp, 1},
            { Skills.VolumeTo, 1},

            { Skills.Lock, 1}
        };
        /// <summary>
        /// Expects tab-separated fields once newlines are removed: request text and skill id, plus
        /// an optional value. Any other field count leaves the skill empty, which is no table key,
        /// so the result is null.
        /// </summary>
        public static IResponseData GetResponseData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }
            string requestText = "";
            string responseText = "";
            string skill = "";
            string value = "";

            var tokens = data.Replace("\n", "").Split("\t");

            switch (tokens.Length)
            {
                case 2:
                    //无声词条
                    requestText = tokens[0].Replace(" ", "");
                    skill = tokens[1];
                    break;
                case 3:
                    //有声词条
                    requestText = tokens[0].Replace(" ", "");
                    skill = tokens[1];
                    value = tokens[2];
                    break;
                default:
                    break;
            }

            if (!responseControlTypeMap.ContainsKey(skill))
            {
                return null;
            }

            responseText = responseTextMap[skill];
            var type = responseControlTypeMap[skill];
            var url = responseAudioMap[skill];

            var pcResult = new PCControlResponseData()
            {
                ErrorCode = ErrorCode.Success,
                RequestText = requestText,
                ResponseText = responseText,
                Type = type,
                TTSUrl = url
            };
            // Parsed with the current culture. Example: value 30 for SCREEN.SET_BRIGHTNESS gives
            // 30 / 100 * 1 = 0.3, and 20 for SCREEN.BRIGHTNESS_DOWN gives -0.2.
            if (double.TryParse(value, out var percent))
            {
                pcResult.Value = percent / 100 * factorMap[skill];
            }
            else
            {
                if (!defaultValueMap.ContainsKey(skill))
                {
                    return null;
                }

                // Example: SCREEN.BRIGHTNESS_DOWN with no value gives 2 * -1 = -2, while
                // SCREEN.BRIGHTNESS_MAXIMUM gives 1 * 1 = 1.
                pcResult.Value = defaultValueMap[skill] * factorMap[skill];
            }

            return pcResult;
        }

        /// <summary>
        /// Failure response with empty text and audio, kept out of history.
        /// </summary>
        public static IResponseData GetErrorResponse()
        {
            return new DefaultResponseData()
            {
                ErrorCode = ErrorCode.Error,
                RequestText = "",
                ResponseText = "",
                RestoreInHistory = false,
                TTSUrl = ""
            };
        }
        /// <summary>
        /// Success response carrying the given text and audio URL, kept in history.
        /// </summary>
        public static IResponseData GetDefaultResponse(string defaultRequest, string defaultResponse, string defaultUrl)
        {
            return new DefaultResponseData()
            {
                ErrorCode = ErrorCode.Success,
                RequestText = defaultRequest,
                ResponseText = defaultResponse,
                TTSUrl = defaultUrl,
                RestoreInHistory = true
            };
        }
    }
}
