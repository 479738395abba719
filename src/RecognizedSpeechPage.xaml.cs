using Microsoft.Phone.Controls;

namespace Note_Dictator
{
    public partial class RecognizedSpeechPage : PhoneApplicationPage
    {
        // Constructor
        public RecognizedSpeechPage()
        {
            InitializeComponent();

            // MainPage sets the chosen line before it navigates here.
            RecognizedText.Text = App.RecognizedTextObject;
        }
    }
}
