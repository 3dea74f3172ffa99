/*
 * Loads the tester's leadframe names for a selection list and keeps the entry being edited. If
 * reading the names throws, the exception is handled and LeadframeTypes stays null.
 */
using AutomationModel.Entries;
using System;
using System.Collections.Generic;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    public class ViewModelLeadframeSelectLeadframeType : SimpleINotifyPropertyChangedImplementation
    {
        public List<string> LeadframeTypes { get; set; }
        public LeadframeSelectLeadframeType LeadframeSelectLeadframeType { get; set; }

        public ViewModelLeadframeSelectLeadframeType(LeadframeSelectLeadframeType leadframeSelectLeadframeType)
        {
            LeadframeSelectLeadframeType = leadframeSelectLeadframeType;
            ITester tester = LeadframeSelectLeadframeType.GetTester();
            try
            {
                // Only this lookup is inside the try; GetTester above is not guarded.
                LeadframeTypes = tester.GetNamesOfLeadframes();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }

        }

    }




}
