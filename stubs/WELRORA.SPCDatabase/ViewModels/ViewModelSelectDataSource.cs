// Stands in for the data layer's view model that lists the SQL Server instances to connect to.
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Sql;
using System.Threading.Tasks;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCDatabase.ViewModels
{
    /// <summary>
    /// The SQL Server instances to choose from: the local LocalDb instance and the servers that
    /// answer on the network. <see cref="Selected"/> is the data source chosen (it may also be typed).
    /// </summary>
    public class ViewModelSelectDataSource : SimpleINotifyPropertyChangedImplementation
    {
        public const string LocalDbDataSource = @"(localdb)\MSSQLLocalDB";

        private string _selected;
        private bool _searching;

        public ObservableCollection<string> DataSources { get; } = new ObservableCollection<string> { LocalDbDataSource };

        public string Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }

        /// <summary>
        /// True while the network is searched.
        /// </summary>
        public bool Searching
        {
            get { return _searching; }
            private set
            {
                _searching = value;
                OnPropertyChanged(nameof(Searching));
            }
        }

        /// <summary>
        /// Adds the servers that answer on the network ("server" or "server\instance"), each once.
        /// </summary>
        public async Task SearchNetworkAsync()
        {
            Searching = true;
            try
            {
                DataTable table = await Task.Run(() => SqlDataSourceEnumerator.Instance.GetDataSources());
                foreach (DataRow row in table.Rows)
                {
                    string server = row["ServerName"] as string;
                    string instance = row["InstanceName"] as string;
                    string source = string.IsNullOrEmpty(instance) ? server : server + "\\" + instance;
                    if (!string.IsNullOrEmpty(source) && !DataSources.Contains(source))
                        DataSources.Add(source);
                }
            }
            finally
            {
                Searching = false;
            }
        }
    }
}
