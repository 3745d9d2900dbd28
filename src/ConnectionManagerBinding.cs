/*
 * Adapts the static ConnectionManager to WPF data binding. Each property reads or writes the
 * manager's static state and raises PropertyChanged for itself and for any properties that depend
 * on it. Messages from the manager's Log event are added to an optional TextBox on that box's
 * thread, each with a timestamp. After a setting changes, the box is cleared and
 * ConnectionManager.LogThis is called.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace ExcelToSql
{
    public class ConnectionManagerBinding : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until assigned. While it is null, log messages are dropped and LogThis does
        /// nothing.
        /// </summary>
        public TextBox TextBoxLog;

        public ConnectionManagerBinding()
        {
            // Subscribes to a static event, so every instance created adds another handler that
            // stays attached.
            ConnectionManager.Log += Log;
        }

        private void Log(string text)
        {
            if (TextBoxLog == null)
            {
                return;
            }

            // Invoke runs the append on the TextBox's thread and blocks the caller until it
            // finishes, so the manager can log from other threads.
            TextBoxLog.Dispatcher.Invoke(() =>
                    {
                        this.TextBoxLog.Text += System.DateTime.Now.ToString("HH:mm:ss") + " " + text + "\r\n";
                        TextBoxLog.Focus();
                        // Moving the caret to the end keeps the newest line in view.
                        TextBoxLog.CaretIndex = TextBoxLog.Text.Length;
                    });
        }

        public void OnLog(string text)
        {
            ConnectionManager.OnLog(text);
        }

        private void LogThis()
        {
            if (TextBoxLog != null)
            {
                TextBoxLog.Clear();
                ConnectionManager.LogThis();
            }
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #region binding

        public string ConnectionKey
        {
            get
            {
                return ConnectionManager.ConnectionKey;
            }

            set
            {
                // An unchanged key raises no events and leaves the log alone.
                if (ConnectionManager.ConnectionKey != value)
                {
                    ConnectionManager.ConnectionKey = value;
                    // The default string, key list and index all depend on the key, so they are
                    // announced as well.
                    OnPropertyChanged("ConnectionKey");
                    OnPropertyChanged("ConnectionStringDefault");
                    OnPropertyChanged("ConnectionStringList");
                    OnPropertyChanged("ConnectionStringListIndex");
                    LogThis();
                }
            }
        }

        public string ConnectionStringDefault
        {
            get
            {
                return ConnectionManager.ConnectionStringList["Default"];
            }

            set
            {
                var connectionStringList = ConnectionManager.ConnectionStringList;
                connectionStringList["Default"] = value;
                // The edited list is assigned back through the ConnectionManager setter, so that
                // setter's logic runs after the edit.
                ConnectionManager.ConnectionStringList = connectionStringList;
                OnPropertyChanged("ConnectionStringDefault");
                OnPropertyChanged("ConnectionStringList");
                OnPropertyChanged("ConnectionStringListIndex");
                LogThis();
            }
        }

        public string[] ConnectionStringList
        {
            get
            {
                return ConnectionManager.ConnectionStringList.Keys.ToArray();
            }
        }

        public int ConnectionStringListIndex
        {
            get
            {
                // Returns -1 when the current key is not in the list, which a selector reads as no
                // selection.
                return System.Array.IndexOf(ConnectionStringList, ConnectionManager.ConnectionKey);
            }

            set
            {
                // There is no range check, so -1 or an index past the end throws. With keys
                // ["Default","Test"], an index of 1 sets the key to "Test" through ConnectionKey,
                // which fires its notifications.
                ConnectionKey = ConnectionStringList[value];
            }
        }

        public string Folder
        {
            get
            {
                return ConnectionManager.ExcelLocalFolder;
            }

            set
            {
                ConnectionManager.ExcelLocalFolder = value;
                // Unlike ConnectionKey, this raises the event and clears the log even when the
                // value is unchanged.
                OnPropertyChanged("Folder");
                LogThis();
            }
        }

        public string Prefix
        {
            get
            {
                return ConnectionManager.Prefix;
            }

            set
            {
                ConnectionManager.PrefixSet(value);
                OnPropertyChanged("Prefix");
                LogThis();
            }
        }

        #endregion

        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the event to a local means a handler that unsubscribes between the check and
            // the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
