using System.Linq;

namespace Ontrol {
    public class App : System.Windows.Application {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e) {
            string str_startMode = "";
            if (e.Args.Length > 0) {
                str_startMode = e.Args.First();
            }

            MainWindow window = new MainWindow(str_startMode);

            if(str_startMode == "-s") {
                window.ShowInTaskbar = false;
                window.Visibility = System.Windows.Visibility.Hidden;
                window.Hide();
            }

            window.ShowDialog();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
        }

        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
            Ontrol.App app = new Ontrol.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
