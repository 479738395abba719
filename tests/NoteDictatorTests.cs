/*
 * Each test runs the built app as its own dotnet process, writes shell commands to its input, and
 * asserts on what it prints: screens, message boxes, speaker lines and the exit code. All runs
 * share one temporary folder, and by default one HOME inside it. The app's isolated store under
 * that HOME therefore persists from run to run, and the static constructor primes it once. Speech
 * files are made with festival's text2wave and handed to the app through PHONE_MICROPHONE. Tests
 * that need a tool to be missing pass a PATH where it can't be found.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace Note_Dictator.Tests
{
    // Each test launches the app on the phone stand-in and drives it with the shell's commands.
    public class NoteDictatorTests
    {
        static readonly string Folder = Directory.CreateTempSubdirectory("notedictator").FullName;
        static readonly string Home = Path.Combine(Folder, "home");
        /// <summary>
        /// Field initializers run in textual order, so Folder already exists when Speech writes the
        /// sentence's WAV into it.
        /// </summary>
        static readonly string Call = Speech("call me tomorrow");

        // A first start makes the app's isolated store; rated.txt in it keeps the rating prompt away.
        static NoteDictatorTests()
        {
            // With empty input the shell's loop ends at once, so the app launches and closes,
            // leaving its store behind.
            Run("", home: Home);
            File.WriteAllText(Path.Combine(Store(Home), "rated.txt"), "rated");
        }

        static string Store(string home)
        {
            // Single throws if the store was never made or appears more than once under the home.
            return Directory.GetDirectories(home, "AppFiles", SearchOption.AllDirectories).Single();
        }

        static string Speech(string sentence)
        {
            string file = Path.Combine(Folder, sentence.Replace(' ', '-') + ".wav");
            // -F 16000 resamples to 16 kHz, the rate the recognizer stub writes the app's samples
            // at.
            Process text2wave = Process.Start(new ProcessStartInfo("text2wave", ["-F", "16000", "-eval", "(voice_cmu_us_slt_arctic_hts)", "-o", file]) { RedirectStandardInput = true });
            text2wave.StandardInput.Write(sentence);
            text2wave.StandardInput.Close();
            text2wave.WaitForExit();
            return file;
        }

        static (string Output, int ExitCode) Run(string commands, string microphone = null, string path = null, string home = null)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", [typeof(App).Assembly.Location]) { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.Environment["HOME"] = home ?? Home;
            start.Environment["PHONE_SPEAKER"] = Folder;
            // Removing it first keeps a run without a microphone from inheriting one from the
            // test's own environment.
            start.Environment.Remove("PHONE_MICROPHONE");
            if (microphone != null)
            {
                start.Environment["PHONE_MICROPHONE"] = microphone;
            }
            if (path != null)
            {
                start.Environment["PATH"] = path;
            }
            Process app = Process.Start(start);
            app.StandardInput.Write(commands);
            app.StandardInput.Close();
            // Output is read to its end before waiting, so a full pipe can't block the app while
            // the test waits for it to exit.
            string output = app.StandardOutput.ReadToEnd();
            app.WaitForExit();
            return (output, app.ExitCode);
        }

        // The screens that the shell printed, one for each command.
        static string[] Screens(string output)
        {
            // Print starts each screen with "== " and the page name. Text printed before the first
            // screen, such as a message box, falls in the skipped first piece.
            return output.Split("== ").Skip(1).ToArray();
        }

        static double[] Spoken(string output)
        {
            // A line such as "speaker: /tmp/a.wav 2.75 s" gives 2.75.
            return Regex.Matches(output, @"speaker: (\S+) ([\d.]+) s").Select(m => double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// The sequence waits 2 s for the grammars, records for 3 s, then waits 8 s for recognition
        /// to finish.
        /// </summary>
        const string Recognize = "wait 2\ntap recordButton\nwait 3\ntap stopButton\ntap recognizeButton\nwait 8\n";

        [Fact]
        public void StartShowsTheMainPageAndBackClosesTheApp()
        {
            (string output, int exitCode) = Run("show\nback\nshow\n");

            // The second "back" comes on the first page, so the loop ends before printing. Only
            // the "show" gives a screen.
            string screen = Assert.Single(Screens(output));
            Assert.StartsWith("MainPage", screen);
            Assert.Contains("PageTitle: note dictator", screen);
            // A button in parentheses is disabled, so only the menu items can be used until the
            // grammars arrive.
            Assert.Contains("buttons: (录音) (停止) (播放) (识别)\nmenu: 清除 关于", screen);
            Assert.EndsWith("the app closed\n", output);
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void GrammarsComeAtStartOrTheFailureShows()
        {
            // screens[0] is printed before the grammar request returns, and screens[1] after 2 s.
            string[] screens = Screens(Run("show\nwait 2\nshow\n").Output);
            Assert.Contains("RetrievingGrammarsLabel: 正在获取语法...\n", screens[0]);
            Assert.Contains("RecognizingProgress\n", screens[0]);
            Assert.Contains("SpeechDomainsList: Dictation\n", screens[1]);
            Assert.DoesNotContain("RetrievingGrammarsLabel", screens[1]);
            Assert.Contains("buttons: 录音 (停止) (播放) (识别)", screens[1]);

            // Without the recognizer the grammars fail, and Record stays disabled: a tap on it is ignored.
            string output = Run("wait 2\ntap recordButton\n", path: "/nonexistent").Output;
            Assert.Contains("message box 错误: 你确定要连接到因特网吗?", output);
            Assert.Contains("NoGrammarsLabel: 无法获取语法.\n", output);
            Assert.Contains("buttons: (录音) (停止) (播放) (识别)", Screens(output).Last());
        }

        [Fact]
        public void RecordStopAndPlayTheRecording()
        {
            // Each command prints one screen: [0] after wait 2, [1] after record, [2] after wait
            // 3, [3] after stop, [4] after play, [5] after wait 4.
            string output = Run("wait 2\ntap recordButton\nwait 3\ntap stopButton\ntap playButton\nwait 4\n", microphone: Call).Output;

            string[] screens = Screens(output);
            Assert.Contains("buttons: (录音) 停止 (播放) (识别)", screens[1]);
            Assert.Contains("buttons: 录音 (停止) 播放 识别", screens[3]);
            Assert.Contains("buttons: (录音) 停止 (播放) (识别)", screens[4]);
            Assert.Contains("buttons: 录音 (停止) 播放 识别", screens[5]);
            // The 3 s between Record and Stop bounds the length of what is played.
            Assert.InRange(Assert.Single(Spoken(output)), 2.4, 3.1);

            // What the speaker played starts with what the microphone heard.
            byte[] heard = File.ReadAllBytes(Call)[44..];
            byte[] played = File.ReadAllBytes(Regex.Match(output, @"speaker: (\S+)").Groups[1].Value)[44..];
            Assert.Equal(heard, played[..heard.Length]);
        }

        [Fact]
        public void RecognizeTheSpeechOrSilence()
        {
            string screen = Screens(Run(Recognize, microphone: Call).Output).Last();
            Assert.Contains("RecognizedStringListBox: call me tomorrow\n", screen);
            Assert.Contains("textBox1: call me tomorrow\n", screen);

            // Without a microphone nothing is heard, the recognizer gives no item, and the list
            // shows the app's no-speech line while the text box stays empty.
            screen = Screens(Run(Recognize).Output).Last();
            Assert.Contains("RecognizedStringListBox: 未检测到语音输入.\n", screen);
            Assert.Contains("textBox1\n", screen);
        }

        [Fact]
        public void TheBirdReadsTheRecognizedTextOut()
        {
            string sentence = "please call me tomorrow morning at the office about the new project";
            // Sixty waits of 0.2 s cover 12 s and print a screen each, so a storyboard that runs
            // only while the bird speaks is caught on some screen.
            string commands = "wait 2\ntap recordButton\nwait 5\ntap stopButton\ntap recognizeButton\n" + string.Concat(Enumerable.Repeat("wait 0.2\n", 60));
            string output = Run(commands, microphone: Speech(sentence)).Output;

            string[] screens = Screens(output);
            Assert.Contains("textBox1: " + sentence + "\n", screens.Last());
            Assert.Single(Spoken(output));
            Assert.Contains(screens, s => Regex.IsMatch(s, @"\ntalk[123] running\n"));
            Assert.DoesNotContain("running", screens.Last());

            // A failed Speak, here without festival, shows its error, and the app runs on.
            output = Run("wait 1\ntap image\nwait 3\n", path: "/nonexistent").Output;
            Assert.Contains("message box 错误: An error occurred trying to start process 'text2wave'", output);
            Assert.EndsWith("the app closed\n", output);

            // So does a failed download of the spoken audio, here a file that is gone, and the beak stops.
            string gone = Directory.CreateDirectory(Path.Combine(Folder, "gone")).FullName;
            // The shell runs this with "-o file ...", so $2 is the output path. The script
            // swallows the text and deletes the file, leaving the app a URI to nothing.
            File.WriteAllText(Path.Combine(gone, "text2wave"), "#!/bin/sh\ncat >/dev/null\nrm \"$2\"\n");
            File.SetUnixFileMode(Path.Combine(gone, "text2wave"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
            // The fake folder comes first, so its text2wave wins while the rest of PATH still
            // resolves.
            output = Run("wait 1\ntap image\nwait 3\n", path: gone + ":" + Environment.GetEnvironmentVariable("PATH")).Output;
            Assert.Contains("message box 错误: Could not find file", output);
            Assert.DoesNotContain("running", Screens(output).Last());
            Assert.EndsWith("the app closed\n", output);
        }

        [Fact]
        public void ThePitchSliderSetsTheNextReadOut()
        {
            // The first read-out follows recognition. Then the pitch slider goes to 0 before the
            // second read-out and to -1 before the third.
            string commands = Recognize + "slide pitchslide 0\ntap image\nwait 4\nslide pitchslide -1\ntap image\nwait 5\n";
            double[] spoken = Spoken(Run(commands, microphone: Call).Output);

            Assert.Equal(3, spoken.Length);
            // With spoken[1] at 3.5 s, spoken[0] must lie between 1.94 and 2.06 s and spoken[2]
            // between 6.65 and 7.35 s.
            Assert.InRange(spoken[0], spoken[1] / 1.8, spoken[1] / 1.7);
            Assert.InRange(spoken[2], spoken[1] * 1.9, spoken[1] * 2.1);
        }

        [Fact]
        public void AChosenLineOpensTheRecognizedSpeechPage()
        {
            string[] screens = Screens(Run(Recognize + "select RecognizedStringListBox 0\nback\n").Output);

            Assert.StartsWith("RecognizedSpeechPage", screens[^2]);
            Assert.Contains("RecognizedText: 未检测到语音输入.\n", screens[^2]);
            Assert.StartsWith("MainPage", screens[^1]);
            Assert.Contains("RecognizedStringListBox: 未检测到语音输入.\n", screens[^1]);
        }

        [Fact]
        public void TheMenuClearsTheTextAndOpensTheAboutPage()
        {
            // A word that names no element is matched against the texts of the app bar buttons and
            // menu items.
            string[] screens = Screens(Run("type textBox1 hello\ntap 清除\ntap about\nback\n").Output);

            Assert.Contains("textBox1: hello\n", screens[0]);
            Assert.Contains("textBox1\n", screens[1]);
            Assert.StartsWith("about", screens[2]);
            Assert.Contains("PageTitle: 关于\n", screens[2]);
            Assert.StartsWith("MainPage", screens[3]);
        }

        [Fact]
        public void TheRatingPromptOpensTheReviewAndWritesRatedTxt()
        {
            string home = Path.Combine(Folder, "first");
            string output = "";
            // The prompt may not appear on every start, so a fresh home is started again, up to
            // 300 times, until a message box prints. Its "ok" line answers that box.
            for (int start = 0; start < 300 && !output.Contains("message box"); start++)
            {
                output = Run("ok\n", home: home).Output;
            }

            // StartsWith holds because the box consumes the only input line, so no screen is
            // printed before it.
            Assert.StartsWith("message box 评级?: 你想要为这个软件评分吗?\nthe store's review page opened\n", output);
            Assert.True(File.Exists(Path.Combine(Store(home), "rated.txt")));
        }

        [Fact]
        public void AnEscapedExceptionEndsTheApp()
        {
            // A microphone that can't be opened throws in the app's Record handler.
            (string output, int exitCode) = Run("wait 2\ntap recordButton\n", microphone: Path.Combine(Folder, "missing.wav"));

            // The app's handler leaves the exception unhandled, so the phone stub exits with 1
            // before Main's closing path runs.
            Assert.Contains("unhandled exception, the app ends: Could not find file", output);
            Assert.DoesNotContain("the app closed", output);
            Assert.Equal(1, exitCode);
        }
    }
}
