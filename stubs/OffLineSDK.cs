// Stand-in for the native offline speech-recognition engine SDK, which can't be had here. It
// hears text, not sound: the bytes pushed to it are the UTF-8 text of what the real engine would
// report, one result line "phrase\tSKILL" or "phrase\tSKILL\tvalue" ended by '\n'. Its methods
// return 0 for success and a negative code for failure; events run on the calling thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace XiaoWeiOffLineSDK
{
    public enum OffLine_RockhopperDataType
    {
        ROCKHOPPER_DATA_TYPE_PCM
    }

    public enum OFFLINE_EngineEventCode
    {
        FS_EVENT_ON_READY_FOR_SPEECH,
        FS_EVENT_ON_SPEECH_BEGIN,
        FS_EVENT_ON_SPEECH_END,
        FS_EVENT_ON_RMS_CHANGED,
        FS_EVENT_ON_ERROR,
        FS_EVENT_ENGINE_BEGIN,
        FS_EVENT_ENGINE_END
    }

    public delegate int UtteranceCallback(object obj, byte[] samples, int nSamples, string utteranceId, string utteranceText, float score, int isFinal);

    public delegate void EngineEventCallback(int eventCode, int value);

    public class OffLineSDK
    {
        private const int Failed = -1;

        public static event UtteranceCallback EventUtteranceCallback;
        public static event EngineEventCallback FSSetEventCallback;

        private readonly object sync = new object();
        private readonly List<byte> heard = new List<byte>();
        private bool initialized;
        private bool resultCallbackSet;
        private bool eventCallbackSet;
        private bool started;
        private int status;
        private int utteranceCount;

        public int OffLine_RockhopperFSInitialize(string filelistPath, string configPath, string resultPath)
        {
            if (!File.Exists(filelistPath))
            {
                return Failed;
            }
            initialized = true;
            return 0;
        }

        public int OffLine_RockhopperFSSetResultCallback()
        {
            resultCallbackSet = true;
            return 0;
        }

        public int OffLine_RockhopperFSSetEventCallback()
        {
            eventCallbackSet = true;
            return 0;
        }

        /// <summary>
        /// Starts, or restarts, listening with nothing heard and no error.
        /// </summary>
        public int OffLine_RockhopperFSStartEngine()
        {
            if (!initialized)
            {
                return Failed;
            }
            lock (sync)
            {
                heard.Clear();
                status = 0;
                started = true;
            }
            RaiseEvent(OFFLINE_EngineEventCode.FS_EVENT_ENGINE_BEGIN);
            RaiseEvent(OFFLINE_EngineEventCode.FS_EVENT_ON_READY_FOR_SPEECH);
            return 0;
        }

        /// <summary>
        /// Gathers the bytes and reports each line that a '\n' completes as one final utterance.
        /// </summary>
        public int OffLine_RockhopperFSPushData(byte[] data, int length, OffLine_RockhopperDataType type)
        {
            bool empty = data == null || length <= 0;
            var lines = new List<byte[]>();
            lock (sync)
            {
                if (!started)
                {
                    return Failed;
                }
                if (empty)
                {
                    status = Failed;
                }
                else
                {
                    for (int i = 0; i < length; i++)
                    {
                        heard.Add(data[i]);
                        if (data[i] == (byte)'\n')
                        {
                            lines.Add(heard.ToArray());
                            heard.Clear();
                        }
                    }
                }
            }
            if (empty)
            {
                RaiseEvent(OFFLINE_EngineEventCode.FS_EVENT_ON_ERROR, Failed);
                return Failed;
            }

            foreach (var line in lines)
            {
                RaiseEvent(OFFLINE_EngineEventCode.FS_EVENT_ON_SPEECH_BEGIN);
                if (resultCallbackSet)
                {
                    string id = (++utteranceCount).ToString();
                    EventUtteranceCallback?.Invoke(this, line, line.Length, id, Encoding.UTF8.GetString(line, 0, line.Length - 1), 1f, 1);
                }
                RaiseEvent(OFFLINE_EngineEventCode.FS_EVENT_ON_SPEECH_END);
            }
            return 0;
        }

        /// <summary>
        /// 0 while healthy; after a failed push, that error status until the next start.
        /// </summary>
        public int OffLine_RockhopperFSGetStatistics()
        {
            return status;
        }

        public int OffLine_RockhopperFSStopEngine()
        {
            lock (sync)
            {
                started = false;
            }
            RaiseEvent(OFFLINE_EngineEventCode.FS_EVENT_ENGINE_END);
            return 0;
        }

        private void RaiseEvent(OFFLINE_EngineEventCode code, int value = 0)
        {
            if (eventCallbackSet)
            {
                FSSetEventCallback?.Invoke((int)code, value);
            }
        }
    }
}
