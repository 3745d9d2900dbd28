/*
 * Wires the shared connection binding resource to this window's log box and sets its starting key,
 * prefix and folder on load. Run starts the script on a background task, Drop runs the drop step
 * on the UI thread between Begin and End log lines, and the folder button swaps the working
 * folder.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data.OleDb;

namespace ExcelToSql
{
  /// <summary>
  /// MainWindow.xaml の相互作用ロジック
  /// </summary>
  public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

    public ConnectionManagerBinding ConnectionManager
    {
      // Looked up on every access, so each caller sees the same resource instance.
      get { return (ConnectionManagerBinding)FindResource("MyConnectionManagerBinding"); }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      ConnectionManager.ConnectionKey = "Default";
      ConnectionManager.TextBoxLog = textBoxLog;
      ConnectionManager.Prefix = "";
      ConnectionManager.Folder = new Uri(new Uri(typeof(MainWindow).Assembly.CodeBase), ".").LocalPath;
    }

    private void buttonRun_Click(object sender, RoutedEventArgs e)
    {
      // Runs on the thread pool so the window stays responsive; errors are shown from that
      // background thread.
      new Task(() =>
      {
        try
        {
          Script.Run();
        }
        catch(Exception ex)
        {
          MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }).Start();
    }

    private void buttonDrop_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        ConnectionManager.OnLog("Begin");
        ConnectionManager.OnLog("SqlDrop");
        // Runs synchronously, so the window blocks until the drop finishes.
        Script.SqlDrop();
        ConnectionManager.OnLog("End");
      }
      catch(Exception ex)
      {
        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
      {
        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          // Only an OK result changes the folder; cancelling keeps the previous one.
          ConnectionManager.Folder = dialog.SelectedPath;
        }
      }
    }

  }
}
