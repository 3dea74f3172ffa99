using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Lists all testers known to the database with a tick for each tester on which the selected
    /// automations are not offered. The ticked testers are left in <see cref="ExcludedTesters"/>
    /// when the dialog is confirmed.
    /// </summary>
    public partial class WindowTestersSelection : Window
    {
        /// <summary>
        /// One row: a tester and whether it is excluded.
        /// </summary>
        private class TesterRow
        {
            public TSET_TesterSettings Tester { get; set; }
            public bool IsExcluded { get; set; }
            public string Text { get; set; }
        }

        private readonly List<TesterRow> _rows = new List<TesterRow>();

        /// <summary>
        /// The excluded testers; on OK the ticked ones.
        /// </summary>
        public List<TSET_TesterSettings> ExcludedTesters { get; private set; }

        /// <param name="tester">The tester this program runs on; it is marked in the list.</param>
        /// <param name="excludedTesters">The testers excluded now.</param>
        public WindowTestersSelection(ITester tester, List<TSET_TesterSettings> excludedTesters)
        {
            InitializeComponent();
            // The main window owns the dialog once it is shown.
            Window mainWindow = Application.Current?.MainWindow;
            if (mainWindow != null && mainWindow != this && mainWindow.IsLoaded)
                Owner = mainWindow;
            else
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ExcludedTesters = excludedTesters ?? new List<TSET_TesterSettings>();

            try
            {
                var excludedNrs = new HashSet<int>(ExcludedTesters.Select(t => t.TSET_TesterSettingNr));
                foreach (var testerSetting in DataRepository.GetInstance().GetAllTesterSettings())
                {
                    bool isThisTester = tester != null && string.Equals(testerSetting.TSET_SerialNr, tester.SerialNumber, StringComparison.OrdinalIgnoreCase);
                    _rows.Add(new TesterRow
                    {
                        Tester = testerSetting,
                        IsExcluded = excludedNrs.Contains(testerSetting.TSET_TesterSettingNr),
                        Text = string.Format("{0} ({1}){2}", testerSetting.TSET_TesterName, testerSetting.TSET_SerialNr, isThisTester ? " - this tester" : string.Empty)
                    });
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
            listTesters.ItemsSource = _rows;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            ExcludedTesters = _rows.Where(r => r.IsExcluded).Select(r => r.Tester).ToList();
            DialogResult = true;
        }
    }
}
