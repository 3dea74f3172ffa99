using System;
using System.Windows;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Edits the description of a result-code group. OK stores the trimmed description; Cancel
    /// leaves the group as it was, so a new group whose description stays empty can be deleted
    /// again by the caller.
    /// </summary>
    public partial class WindowResultcodeGroup : Window
    {
        private readonly RCGR_ResultcodeGroups _resultcodeGroup;
        private readonly IDataRepository _repository;

        public WindowResultcodeGroup(Window owner, RCGR_ResultcodeGroups rcgr)
        {
            InitializeComponent();
            Owner = owner;
            Title = CondorSigma.Resources.Resultcode_groups;
            _repository = DataRepository.GetInstance();
            _resultcodeGroup = rcgr;

            textGroupNr.Text = String.Format("Group nr: {0}", rcgr.RCGR_ResultcodeGroupNr);
            textDescription.Text = rcgr.RCGR_ResultcodeGroupDescription ?? "";
            Loaded += (s, e) => textDescription.Focus();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                _resultcodeGroup.RCGR_ResultcodeGroupDescription = textDescription.Text.Trim();
                _repository.SavePendingChanges();
                DialogResult = true;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
    }
}
