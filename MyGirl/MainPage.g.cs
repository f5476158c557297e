// Stands in for the code that the phone SDK's build generates from MainPage.xaml.
namespace MyGirl {
    
    public partial class MainPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.StackPanel StackPanelDay;
        
        internal System.Windows.Controls.StackPanel StackPanelRisk;
        
        internal System.Windows.Controls.TextBlock textBlockDay;
        
        internal System.Windows.Controls.TextBlock textBlockRisk;
        
        internal System.Windows.Controls.Button buttonReset;
        
        internal System.Windows.Controls.StackPanel StackPanelSelect;
        
        internal Microsoft.Phone.Controls.DatePicker datePicker1;
        
        internal System.Windows.Controls.Button buttonHelp;
        
        internal System.Windows.Controls.Button buttonTile;
        
        private bool _contentLoaded;
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/MyGirl;component/MainPage.xaml", System.UriKind.Relative));
            this.StackPanelDay = ((System.Windows.Controls.StackPanel)(this.FindName("StackPanelDay")));
            this.StackPanelRisk = ((System.Windows.Controls.StackPanel)(this.FindName("StackPanelRisk")));
            this.textBlockDay = ((System.Windows.Controls.TextBlock)(this.FindName("textBlockDay")));
            this.textBlockRisk = ((System.Windows.Controls.TextBlock)(this.FindName("textBlockRisk")));
            this.buttonReset = ((System.Windows.Controls.Button)(this.FindName("buttonReset")));
            this.StackPanelSelect = ((System.Windows.Controls.StackPanel)(this.FindName("StackPanelSelect")));
            this.datePicker1 = ((Microsoft.Phone.Controls.DatePicker)(this.FindName("datePicker1")));
            this.buttonHelp = ((System.Windows.Controls.Button)(this.FindName("buttonHelp")));
            this.buttonTile = ((System.Windows.Controls.Button)(this.FindName("buttonTile")));
        }
    }
}
