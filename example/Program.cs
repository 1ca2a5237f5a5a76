// Does the host application's part: loads SydaTia through IVoiceAI and runs one listening session
// for each line of standard input, pushing that line to the engine stand-in as what was heard.
using System;
using System.Text;
using System.Threading.Tasks;
using VoiceAI;
using VoiceAI.VoiceResponse;

namespace Example
{
    public static class Program
    {
        public static async Task Main()
        {
            // Output is UTF-8 so that recognized text outside ASCII prints as written.
            Console.OutputEncoding = Encoding.UTF8;
            // Diagnostic lines go to standard error, which leaves standard output for what was
            // heard and answered.
            SydaTia.Diagnostics.Debug.LogReceived += line => Console.Error.WriteLine(line);

            IVoiceAI voiceAI = SydaTia.SydaTia.Instance;
            // These waits are replaced for every input line; the handlers read the variables, not
            // these objects, so they complete the current line's waits.
            var listening = NewWait<bool>();
            var response = NewWait<IResponseData>();
            voiceAI.SpeechRecognizing += text =>
            {
                Console.WriteLine(text);
                // TrySetResult ignores later calls, so a repeated event within one session does no
                // harm.
                listening.TrySetResult(true);
            };
            voiceAI.ResponseReceived += data =>
            {
                Console.WriteLine($"{data.ResponseType} {data.ErrorCode} [{data.RequestText}] {data.ResponseText} {data.TTSUrl}");
                if (data is IPCControlResponseData control)
                {
                    Console.WriteLine($"  {control.Type} {control.Value}");
                }
                response.TrySetResult(data);
            };

            await voiceAI.InitializeAsync();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // New waits are made before starting, so an event raised by this start cannot land
                // on the previous line's completed wait.
                listening = NewWait<bool>();
                response = NewWait<IResponseData>();
                voiceAI.StartSpeechRecognize();
                await listening.Task;
                // An empty line pushes nothing, and the session is left to answer without speech.
                if (line.Length > 0)
                {
                    // The newline ends one result line for the engine.
                    await voiceAI.SendSpeechAudio(Encoding.UTF8.GetBytes(line + "\n"));
                }
                await response.Task;
            }
            // Runs once standard input is exhausted.
            await voiceAI.AbortRequestAsync();
        }

        private static TaskCompletionSource<T> NewWait<T>()
        {
            // Continuations run asynchronously, so the loop does not resume inside the event
            // handler that completed the wait.
            return new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
