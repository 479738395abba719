/*
 * Code-behind for the about page, which only loads its XAML.
 */
using Microsoft.Phone.Controls;

namespace Note_Dictator
{
    public partial class about : PhoneApplicationPage
    {
        // Constructor
        public about()
        {
            InitializeComponent();
        }
    }
}
