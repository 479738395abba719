using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Windows.Threading;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using System.IO;
using System.Threading;

using System.Windows.Input;

using System.Collections;
using System.Collections.Generic;

using System.Linq;
using System.Windows.Media.Animation;
using System.Diagnostics;



using Microsoft.Phone.Tasks;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using Note_Dictator.ServiceReference1;

using Microsoft.Phone.Marketplace;



namespace Note_Dictator
{
    public partial class MainPage : PhoneApplicationPage
    {
        private const string HawaiiAppId = "YOUR_HAWAII_APP_ID";

        private delegate void SetGrammarsDelegate();
        private List<string> availableGrammars;

        private delegate void SetRecognizedTextDelegate(List<string> recognizedTexts);

        #region record and play parameters
        private Microphone MicroPhone
        {
            get;
            set;
        }

        private byte[] AudioBuffer
        {
            get;
            set;
        }

        private MemoryStream AudioStream
        {
            get;
            set;
        }

        private SoundEffect SoundEffect
        {
            get;
            set;
        }

        private SoundEffectInstance SoundInstance
        {
            get;
            set;
        }

        private bool IsSoundPlaying
        {
            get;
            set;
        }
        #endregion

        IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();

        public string saidContent;




        ShellTile TileToFind = ShellTile.ActiveTiles.First();


        float volume = 1.0f; // From range [0.0, 1.0]
        float pitch = 0.8f; // From range [-1.0, 1.0]
        float pan = 0; // From range[-1.0, 1.0]

        public MainPage()
        {
  
                InitializeComponent();
                enjoyRate();
                // Keeps the slider in step with the initial pitch of 0.8. This also raises
                // ValueChanged, which writes the same value back.
                pitchslide.Value = 0.8;


                // If a Hawaii App Id is specified, set parameters and retrieve speech grammars
                if (VerifyHawaiiAppId())
                {
                    AudioStream = new System.IO.MemoryStream();

                    MicroPhone = Microphone.Default;

                    IsSoundPlaying = false;

                    // Timer to simulate the XNA Framework game loop (Microphone is 
                    // from the XNA Framework). We also use this timer to monitor the 
                    // state of audio playback so we can update the UI appropriately.
                    DispatcherTimer dt = new DispatcherTimer();

                    // 33 ms gives about 30 ticks per second, roughly a game frame rate, for
                    // pumping XNA and watching playback.
                    dt.Interval = TimeSpan.FromMilliseconds(33);

                    dt.Tick += DispatcherTimer_Tick;

                    dt.Start();

                    // The handler must be attached before recording starts, or captured data is
                    // lost.
                    MicroPhone.BufferReady += Microphone_BufferReady;

                    // The callback can arrive off the UI thread, so the result is marshalled to
                    // the Dispatcher before controls are touched.
                    Hawaii.Services.Client.Speech.SpeechService.GetGrammarsAsync(HawaiiAppId, (result) =>
                    {
                        this.Dispatcher.BeginInvoke(() => OnSpeechGrammarsReceived(result));
                    });


                    RetrievingGrammarsLabel.Visibility = System.Windows.Visibility.Visible;
                    RecognizingProgress.Visibility = System.Windows.Visibility.Visible;
                }
         



           
        }




        //make the bird speak
        private void movebeak()
        {
            Random rnd = new Random();
            // The upper bound of Next is exclusive, so this yields 1 to 3 and picks one of the
            // three storyboards. The chosen one loops forever until the speak handler stops it.
            int randomtal = rnd.Next(1, 4); // creates a number between 1 and 3
            if (randomtal == 1)
            {
                talk1.RepeatBehavior = RepeatBehavior.Forever;
                talk1.Begin();
            }
            else if (randomtal == 2)
            {
                talk2.RepeatBehavior = RepeatBehavior.Forever;
                talk2.Begin();
            }
            else if (randomtal == 3)
            {
                talk3.RepeatBehavior = RepeatBehavior.Forever;
                talk3.Begin();
            }
        }

        private void enjoyRate()
        {
            // Once the marker file exists, the prompt is never shown again.
            if (!myIsolatedStorage.FileExists("rated.txt"))
            {
                Random rnd = new Random();
                // With an exclusive upper bound the range is 1 to 19, so the prompt appears on
                // about 1 in 19 page constructions.
                int randomtal = rnd.Next(1, 20); // creates a number between 1 and 19
                if (randomtal == 5)
                {
                    if (MessageBox.Show("你想要为这个软件评分吗?                  ", "评级?  ", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
                        marketplaceReviewTask.Show();


                    }
                    // The marker file is written whether the user chose OK or Cancel, so the
                    // prompt is offered at most once per install.
                    using (StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream("rated.txt", System.IO.FileMode.Create, System.IO.FileAccess.Write, myIsolatedStorage)))

                    {
                        writer.WriteLine("rated");
                        writer.Close();
                    }
                }


            }
        }




        private static LicenseInformation _licenseInfo = new LicenseInformation();


        #region initialization

        /// <summary>
        /// Verify that the developer has specified their Hawaii application id
        /// (This is required to use the Hawaii service library)
        /// </summary>
        private bool VerifyHawaiiAppId()
        {
            // An empty or null id skips all recording setup, leaving every button disabled as
            // declared in XAML.
            if (!String.IsNullOrEmpty(HawaiiAppId))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region decorator for recording and playing audio stream

        // Executes when the DispatcherTimer fires.
        // Updates the XNA FrameworkDispatcher, so the player can 
        // monitor the audio polling 
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Update the XNA FrameworkDispatcher so we can update
                // Microphone and SoundEffect objects
                FrameworkDispatcher.Update();
            }
            catch { }

            if (IsSoundPlaying)
            {
                // Check if the SoundEffectInstance has stopped.
                if (SoundInstance.State != SoundState.Playing)
                {
                    IsSoundPlaying = false;
                    SetButtonStates(true, false, true, true);
                }
            }
        }

        // This event handler is called by the Microphone instance when its internal buffer 
        // capacity reaches the limit specified by Microphone.BufferDuration. The event occurs 
        // on a secondary thread created by Microphone.
        private void Microphone_BufferReady(object sender, EventArgs e)
        {
            // Retrieve audio data
            MicroPhone.GetData(AudioBuffer);

            // Store the audio data in a stream
            AudioStream.Write(AudioBuffer, 0, AudioBuffer.Length);
        }

        // This click event listener initializes the Microphone's buffer duration and 
        // begins the process of capturing audio.
        private void RecordButton_Click(object sender, EventArgs e)
        {
            // This controls how often the BufferReady event will be fired by the Microphone
            // the shortest interval is 10ms, and the longest is 1000ms
            MicroPhone.BufferDuration = TimeSpan.FromMilliseconds(500);

            // Allocate memory to hold the audio data
            AudioBuffer = new byte[MicroPhone.GetSampleSizeInBytes(MicroPhone.BufferDuration)];

            // Reset the stream back to empty
            AudioStream.SetLength(0);

            // Start recording
            MicroPhone.Start();

            // Only Stop stays enabled while recording. Button order is record, stop, play,
            // recognize, matching the application bar indexes 0 to 3.
            SetButtonStates(false, true, false, false);
        }

        // This click event listener completes audio capture and queues data with
        // the SoundEffectInstance for playback
        private void StopButton_Click(object sender, EventArgs e)
        {
            // The same button stops either recording or playback, whichever is active.
            if (MicroPhone.State == MicrophoneState.Started)
            {
                // In RECORD mode, user clicked the 
                // Stop button to end recording
                MicroPhone.Stop();
            }
            else if (SoundInstance.State == SoundState.Playing)
            {
                // In PLAY mode, user clicked the 
                // Stop button to end playing back
                SoundInstance.Stop();
            }

            SetButtonStates(true, false, true, true);
        }

        // This click event listener takes the audio buffer captured from the microphone
        // and plays it back through the SoundEffectInstance API
        private void PlayButton_Click(object sender, EventArgs e)
        {
            if (AudioStream.Length > 0)
            {

                // Disable the Play button until we determine if the sound is playing,
                // and enable the Stop button
                SetButtonStates(false, true, false, false);

                // To play back with a SoundEffectInstance, we need a separate thread
                Thread soundThread = new Thread(new ThreadStart(PlaySound));

                soundThread.Start();

            }
        }

        /// <summary>
        /// Queues a sound buffer for playback.
        /// </summary>
        private void PlaySound()
        {
            // The previous instance and effect are disposed before replacement, so repeated plays
            // do not keep old audio alive.
            if (SoundInstance != null)
            {
                SoundInstance.Dispose();
                SoundInstance = null;
            }

            if (SoundEffect != null)
            {
                SoundEffect.Dispose();
                SoundEffect = null;
            }

            // Play the audio
            SoundEffect = new SoundEffect(AudioStream.ToArray(), MicroPhone.SampleRate, AudioChannels.Mono);

            // SoundEffect sounds play great all by themselves, but if we want to manipulate them with 
            // Pitch, Pan, or Volume, we need to use a SoundEffectInstance object.
            SoundInstance = SoundEffect.CreateInstance();

            SoundInstance.Play();

            // Set a flag to monitor the sound state
            // within the XNA Frameworkd dispatcher.
            IsSoundPlaying = (SoundInstance.State == SoundState.Playing);
        }

        // This helper function manages which buttons are enabled and 
        // which are disabled based on current Microphone state.
        private void SetButtonStates(bool recordEnabled, bool stopEnabled, bool playEnabled, bool sendEnabled)
        {

            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = recordEnabled;

            (ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = stopEnabled;

            (ApplicationBar.Buttons[2] as ApplicationBarIconButton).IsEnabled = playEnabled;

            (ApplicationBar.Buttons[3] as ApplicationBarIconButton).IsEnabled = sendEnabled;

        }
        #endregion
      


        private void OnSpeechGrammarsReceived(Hawaii.Services.Client.Speech.SpeechServiceResult result)
        {
            System.Diagnostics.Debug.Assert(result != null, "result is null");

            RecognizingProgress.Visibility = System.Windows.Visibility.Collapsed;
            RetrievingGrammarsLabel.Visibility = System.Windows.Visibility.Collapsed;

            if (result.Status == Hawaii.Services.Client.Status.Success)
            {
                // Only Record is enabled at first; Play and Recognize need audio.
                SetButtonStates(true, false, false, false);
                SpeechDomainsList.Visibility = System.Windows.Visibility.Visible;

                availableGrammars = result.SpeechResult.Items;

                // On success with no grammar list, the domain list stays visible but unfilled.
                if (availableGrammars == null)
                {
                    return;
                }

                SpeechDomainsList.Items.Clear();
                if (availableGrammars != null)
                {
                    availableGrammars.ForEach(item => this.SpeechDomainsList.Items.Add(item));
                }

            }
            else
            {
                MessageBox.Show("你确定要连接到因特网吗?                  ", "错误   ", MessageBoxButton.OK);
                NoGrammarsLabel.Visibility = System.Windows.Visibility.Visible;
            }
        }

        // This click event listener initiate the async recognition calls
        // using Hawaii recognition API for the captured audio data  
        private void RecognizeButton_Click(object sender, EventArgs e)
        {
            // Recognition is only attempted after a successful grammar fetch has filled the list.
            if (availableGrammars == null || availableGrammars.Count == 0)
            {
                //if there is no grammar :
                return;
            }

            RecognizingProgress.Visibility = System.Windows.Visibility.Visible;
            if (AudioStream != null && AudioStream.Length != 0)
            {
                // The domain is fixed and does not depend on what is selected in
                // SpeechDomainsList.
                var selectedSpeechDomain = "Dictation";

                var audioBytes = AudioStream.ToArray();

                Hawaii.Services.Client.Speech.SpeechService.RecognizeSpeechAsync(HawaiiAppId, selectedSpeechDomain,
                     audioBytes, (result) =>
                    {
                        this.Dispatcher.BeginInvoke(() => OnSpeechRecognitionCompleted(result));
                    });

            }
            else
            {
                RecognizingProgress.Visibility = System.Windows.Visibility.Collapsed;
                MessageBox.Show("检测到无效的语音.请重新录制你的语音说话.                             ", "错误   ", MessageBoxButton.OK);
                //Message to tell users record the right voice
            }
        }

        #region handle recognition results

        private void OnSpeechRecognitionCompleted(Hawaii.Services.Client.Speech.SpeechServiceResult speechResult)
        {
            System.Diagnostics.Debug.Assert(speechResult != null, "speechResult is null");

            RecognizingProgress.Visibility = System.Windows.Visibility.Collapsed;

            if (speechResult.Status == Hawaii.Services.Client.Status.Success)
            {
                SetRecognizedTextListBox(speechResult.SpeechResult.Items);
            }
            else
            {
                if (speechResult.Exception == null)
                {
                    MessageBox.Show("无法识别的语音.                     ", "错误   ", MessageBoxButton.OK);
                }
                else
                {
                    MessageBox.Show(speechResult.Exception.Message, "错误   ", MessageBoxButton.OK);
                }
            }
          
        }

        private void SetRecognizedTextListBox(List<string> recognitionResultStrings)
        {
            if (recognitionResultStrings != null)
            {
                if (recognitionResultStrings.Count == 0)
                {
                    //Message if there is no words
                    RecognizedStringListBox.Items.Add("未检测到语音输入.             ");
                }
                else
                {
                    recognitionResultStrings.ForEach(item => this.RecognizedStringListBox.Items.Add(item));
                   

                    // Results accumulate in the list across recognitions, so the last item, Count
                    // - 1, is the newest one.
                    int i = this.RecognizedStringListBox.Items.Count()-1;
                    textBox1.Text = (string)this.RecognizedStringListBox.Items[i];
                    
                    // The newest text is kept so that tapping the bird reads it out again.
                    saidContent = textBox1.Text;
                    readOut();


                }
            }
            else
            {
                RecognizedStringListBox.Items.Add("很抱歉,无法识别出您说话的语音.                 ");
            }
        }

        private void SetSpeechGrammarsListBox()
        {
            if (availableGrammars == null)
            {
                return;
            }

            SpeechDomainsList.Items.Clear();
            if (availableGrammars != null)
            {
                availableGrammars.ForEach(item => this.SpeechDomainsList.Items.Add(item));
            }
        }
        #endregion

        private void RecognizedStringListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems == null)
            {
                return;
            }

            if (e.AddedItems.Count == 0)
            {
                return;
            }

            // The chosen text is handed over through a static property, because page navigation
            // carries only a URI.
            App.RecognizedTextObject = e.AddedItems.OfType<string>().FirstOrDefault();

            NavigationService.Navigate(new Uri("/RecognizedSpeechPage.xaml", UriKind.Relative));

            // Clearing the selection lets the same item be tapped again and still raise
            // SelectionChanged.
            RecognizedStringListBox.SelectedItem = null;
        }

        private void ClearAllMenuItem_Click(object sender, EventArgs e)
        {
            textBox1.Text = "";
        }

        private void about_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/about.xaml", UriKind.Relative));
        }


        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        

        void readOut()
        {
            // With nothing recognized yet, a prompt message is spoken instead.
            if (saidContent == null)
            {
                saidContent = "请先录制一些说话的语音!            ";
            }


            LanguageServiceClient client = new LanguageServiceClient();

            client.SpeakCompleted +=
                new EventHandler<SpeakCompletedEventArgs>(translator_SpeakCompleted);

            // The text is always spoken as English.
            client.SpeakAsync("YOUR_TRANSLATOR_APP_ID", saidContent, "en", "", "");

            RecognizingProgress.Visibility = System.Windows.Visibility.Visible;
        }

        void translator_SpeakCompleted(object sender, SpeakCompletedEventArgs e)
        {
                // A failed Speak has no audio to fetch: its Result would throw.
                if (e.Error != null)
                {
                    RecognizingProgress.Visibility = System.Windows.Visibility.Collapsed;
                    MessageBox.Show(e.Error.Message, "错误   ", MessageBoxButton.OK);
                    return;
                }
       
                WebClient webclient = new WebClient();
                webclient.OpenReadCompleted += (s, args) =>
                {
                    // A failed download has no audio to play, and the beak stops at once.
                    if (args.Error != null)
                    {
                        talk1.Stop();
                        talk2.Stop();
                        talk3.Stop();
                        MessageBox.Show(args.Error.Message, "错误   ", MessageBoxButton.OK);
                        return;
                    }


                    SoundEffect sound = SoundEffect.FromStream(args.Result);
                    // XNA audio needs the FrameworkDispatcher pumped before a SoundEffect plays.
                    // This pumps it once here instead of waiting for the next timer tick.
                    FrameworkDispatcher.Update();
                    // Volume, pitch and pan are read at play time, so a slider change applies to
                    // the next read-out, not one already playing.
                    sound.Play(volume, pitch, pan);

                    TimeSpan voicenDuration = sound.Duration;
                    // Playback length minus 1.3 seconds is when the beak animations stop, so they
                    // end a little before the audio does. For example, a 5.0 s clip stops them at
                    // 3.7 s. A clip shorter than 1.3 s gives a negative span, so the first check
                    // below breaks at once.
                    voicenDuration = voicenDuration.Subtract(new TimeSpan(0, 0, 0, 1, 300));

                    Stopwatch sw1 = new Stopwatch(); // set stop watch

                    sw1.Start();
                   
                    // This loop polls the stopwatch until the trimmed duration has passed, then
                    // stops all three storyboards, whichever one movebeak started.
                    do
                    {
                        if (sw1.Elapsed > voicenDuration)
                        {
                            talk1.Stop();
                            talk2.Stop();
                            talk3.Stop();
                            break;
                        }
                    } while (true);
                };
                // The Speak result is treated as a URL to the synthesized audio, which is
                // downloaded and decoded in the handler above.
                webclient.OpenReadAsync(new Uri(e.Result));
                RecognizingProgress.Visibility = System.Windows.Visibility.Collapsed;
                // The beak starts moving as soon as the audio download is requested, before any
                // sound is heard.
                movebeak();
        }



        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider's range of -1 to 1 matches the pitch range accepted by SoundEffect.Play.
            pitch = (float)pitchslide.Value;
        }

        private void birdtapped(object sender, GestureEventArgs e)
        {
            readOut();
        }

       
    }

    
}
