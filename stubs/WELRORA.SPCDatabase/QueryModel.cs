// Stands in for the maker's SPC query library (WELRORA.QueryModel): the query screen over the measurements in the database.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.SPCModel;

namespace WELRORA.QueryModel.Service
{
    /// <summary>
    /// The query screen and its authorisations.
    /// </summary>
    public interface ISpcQueryModelService
    {
        void SetQueryScreenAuthorisations(List<UIAuthorisation> authorisations, bool isWelroraUser);

        UIElement GetQueriesOverview(SPCServicesForQuery spcServices);

        List<UIAuthorisation> GetQueryScreenAuthorisations();
    }

    /// <summary>
    /// Queries the measurements of the database the connection string points at (here the
    /// repository's tables).
    /// </summary>
    public class SpcQueryModelService : ISpcQueryModelService
    {
        private const string QueryScreenName = "SPCQueryScreen";

        private List<UIAuthorisation> _authorisations = new List<UIAuthorisation>();
        private FrameworkElement _overview;

        /// <summary>
        /// The program passes its one machine parameters object in each role and the connection
        /// string; the screen reads the repository, so it keeps none of them.
        /// </summary>
        public SpcQueryModelService(IMachineParameters machineParameters, IMachineParameters folderParameters, IMachineParameters userParameters, string connectionString)
        {
        }

        /// <summary>
        /// Keeps the query screen's authorisations and applies them to it.
        /// </summary>
        public void SetQueryScreenAuthorisations(List<UIAuthorisation> authorisations, bool isWelroraUser)
        {
            _authorisations = (authorisations ?? new List<UIAuthorisation>()).Where(a => a?.UCName == QueryScreenName).ToList();
            UIAuthorisation.SetUIElementsWithAuthorisations(_overview, _authorisations);
        }

        /// <summary>
        /// Every measurement result with its sample, measurement and limits; Refresh queries again.
        /// </summary>
        public UIElement GetQueriesOverview(SPCServicesForQuery spcServices)
        {
            DataRepository repository = DataRepository.GetInstance();
            var results = new DataGrid { IsReadOnly = true, AutoGenerateColumns = true };
            var buttonRefresh = new Button { Name = "buttonRefreshQuery", Content = "Refresh", HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 75, Margin = new Thickness(0, 0, 0, 4) };
            buttonRefresh.Click += (s, e) => Query(repository, results);
            Query(repository, results);
            _overview = SPCModel.SPCModel.ScreenWithAuthorisedButton(buttonRefresh, Dock.Top, results, _authorisations);
            return _overview;
        }

        private static void Query(DataRepository repository, DataGrid results)
        {
            results.ItemsSource = repository.MRES_MeasurementResults
                .OrderBy(r => r.MRES_SampleNr).ThenBy(r => r.MRES_MeasurementNr).ThenBy(r => r.MRES_TestResultType).ToList();
        }

        /// <summary>
        /// The elements of the query screen that take authorisations.
        /// </summary>
        public List<UIAuthorisation> GetQueryScreenAuthorisations()
        {
            return new List<UIAuthorisation> { new UIAuthorisation(QueryScreenName, "buttonRefreshQuery", "Query", nameof(Button), "Refresh") };
        }
    }
}
