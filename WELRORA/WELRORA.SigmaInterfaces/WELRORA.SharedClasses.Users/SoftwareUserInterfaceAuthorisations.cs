using System.Collections.Generic;
using System.Linq;
using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses.Users
{
    /// <summary>
    /// The authorisations of the running software: every element of the user controls that has
    /// rights, as they apply to the logged-in user.
    /// </summary>
    public class SoftwareUserInterfaceAuthorisations
    {
        public List<UIAuthorisation> Authorisations { get; set; } = new List<UIAuthorisation>();

        /// <summary>
        /// The operator level that goes with the authorisations now applied.
        /// </summary>
        public User.OperatorLevels Level { get; set; } = User.OperatorLevels.Operator;

        public void ClearAuthorisations()
        {
            Authorisations.Clear();
        }

        public void AddUserControlAuthorisations(IEnumerable<UIAuthorisation> authorisations)
        {
            Authorisations.AddRange(authorisations.Where(a => a != null));
        }

        /// <summary>
        /// Takes every right away (hidden and disabled), e.g. while nobody is logged in.
        /// </summary>
        public void HideSoftwareAuthorisations()
        {
            foreach (UIAuthorisation a in Authorisations)
            {
                a.UAVisibility = System.Windows.Visibility.Collapsed;
                a.UAEnabled = false;
            }
        }

        /// <summary>
        /// Gives every right (visible and enabled) at the default operator level.
        /// </summary>
        public void ResetSoftwareAuthorisations()
        {
            foreach (UIAuthorisation a in Authorisations)
            {
                a.UAVisibility = System.Windows.Visibility.Visible;
                a.UAEnabled = true;
            }
            Level = User.OperatorLevels.Operator;
        }

        /// <summary>
        /// A copy of every element's authorisation, e.g. as the start of a new group's rights.
        /// </summary>
        public List<UIAuthorisation> CopyUserInterfaceAuthorisationsFromSoftware()
        {
            return Authorisations.Select(Copy).ToList();
        }

        /// <summary>
        /// The group's rights for exactly the elements of the software: elements the group has
        /// no right for get the software's, rights of elements that no longer exist are dropped.
        /// </summary>
        public List<UIAuthorisation> SyncGroupAuthorisationsWithSoftwareAuthorisations(UserInterfaceAuthorisations groupAuthorisations)
        {
            var group = groupAuthorisations?.Authorisations ?? new List<UIAuthorisation>();
            return Authorisations.Select(software => group.FirstOrDefault(software.IsSameElement) ?? Copy(software)).ToList();
        }

        /// <summary>
        /// Takes over the group's rights for the elements of the software.
        /// </summary>
        public void SyncSoftwareAuthorisationsWithGroupAuthorisations(UserInterfaceAuthorisations groupAuthorisations)
        {
            if (groupAuthorisations?.Authorisations == null)
            {
                return;
            }
            foreach (UIAuthorisation software in Authorisations)
            {
                UIAuthorisation group = groupAuthorisations.Authorisations.FirstOrDefault(software.IsSameElement);
                if (group != null)
                {
                    software.UAVisibility = group.UAVisibility;
                    software.UAEnabled = group.UAEnabled;
                }
            }
        }

        /// <summary>
        /// The authorisations of the elements of the named user control or window.
        /// </summary>
        public List<UIAuthorisation> GetUserControlAuthorisations(string userControlName)
        {
            return Authorisations.Where(a => a.UCName == userControlName).ToList();
        }

        private static UIAuthorisation Copy(UIAuthorisation a)
        {
            return new UIAuthorisation(a.UCName, a.UAName, a.UCText, a.UAType, a.UAText, a.Element)
            {
                UAVisibility = a.UAVisibility,
                UAEnabled = a.UAEnabled
            };
        }
    }
}
