// Stands in for the code that the phone SDK's build generates from App.xaml.
namespace MyGirl {
    
    public partial class App : System.Windows.Application {
        
        private bool _contentLoaded;
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/MyGirl;component/App.xaml", System.UriKind.Relative));
        }
    }
}
