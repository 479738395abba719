// Stand-in for the Translator service and the app's service reference to it (ServiceReference1), with only the
// members that the app's files use: Debian's festival speaks the text into a WAV file, and the answer is that
// file's URI, as the service answers with a URL to the audio.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Note_Dictator.ServiceReference1
{
    public class SpeakCompletedEventArgs : AsyncCompletedEventArgs
    {
        readonly string result;

        public SpeakCompletedEventArgs(string result, Exception error) : base(error, false, null)
        {
            this.result = result;
        }

        // Throws the failure, as in generated proxies.
        public string Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return result;
            }
        }
    }

    public class LanguageServiceClient
    {
        public event EventHandler<SpeakCompletedEventArgs> SpeakCompleted;

        // Only English is spoken; SpeakCompleted comes on the caller's SynchronizationContext.
        public void SpeakAsync(string appId, string text, string language, string format, string options)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            Task.Run(() =>
            {
                string file = Path.GetTempFileName();
                Exception error = null;
                try
                {
                    ProcessStartInfo start = new ProcessStartInfo("text2wave", new[] { "-o", file, "-eval", "(voice_cmu_us_slt_arctic_hts)" }) { RedirectStandardInput = true };
                    using Process process = Process.Start(start);
                    process.StandardInput.Write(text);
                    process.StandardInput.Close();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new IOException("text2wave ended with " + process.ExitCode);
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
                context.Post(state => SpeakCompleted?.Invoke(this, new SpeakCompletedEventArgs(new Uri(file).AbsoluteUri, error)), null);
            });
        }
    }
}
