// Stand-in for the Hawaii speech service and its client library (Hawaii.Services.Client), with only the members
// that the app's files use: Debian's pocketsphinx recognizes the speech on this machine. The app id is not
// checked, as there is no account service here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Audio;

namespace Hawaii.Services.Client
{
    public enum Status { Success, Failed }
}

namespace Hawaii.Services.Client.Speech
{
    public class SpeechResult
    {
        public List<string> Items { get; set; }
    }

    public class SpeechServiceResult
    {
        public Status Status { get; set; }
        public SpeechResult SpeechResult { get; set; }
        public Exception Exception { get; set; }
    }

    public static class SpeechService
    {
        // The one grammar served, when the recognizer runs.
        public static void GetGrammarsAsync(string hawaiiAppId, Action<SpeechServiceResult> onComplete)
        {
            Task.Run(() => onComplete(Recognize("/dev/null", text => new List<string> { "Dictation" })));
        }

        // The speech is 16 kHz mono 16-bit samples; the result holds the text heard, or no item for silence.
        public static void RecognizeSpeechAsync(string hawaiiAppId, string grammar, byte[] speech, Action<SpeechServiceResult> onComplete)
        {
            Task.Run(() =>
            {
                string file = Path.GetTempFileName();
                Wave.Write(file, speech, 16000, 1);
                SpeechServiceResult result = Recognize(file, text => text == "" ? new List<string>() : new List<string> { text });
                File.Delete(file);
                onComplete(result);
            });
        }

        // Runs pocketsphinx_continuous on the WAV file; its lines, joined by a space, are the text heard.
        static SpeechServiceResult Recognize(string file, Func<string, List<string>> items)
        {
            try
            {
                ProcessStartInfo start = new ProcessStartInfo("pocketsphinx_continuous", new[] { "-infile", file, "-logfn", "/dev/null" }) { RedirectStandardOutput = true };
                using Process process = Process.Start(start);
                string text = string.Join(" ", process.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new IOException("pocketsphinx_continuous ended with " + process.ExitCode);
                }
                return new SpeechServiceResult { Status = Status.Success, SpeechResult = new SpeechResult { Items = items(text) } };
            }
            catch (Exception e)
            {
                return new SpeechServiceResult { Status = Status.Failed, Exception = e };
            }
        }
    }
}
