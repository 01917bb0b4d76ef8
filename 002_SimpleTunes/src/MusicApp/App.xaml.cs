namespace MusicApp {
    public partial class App : System.Windows.Application {
    }
}
