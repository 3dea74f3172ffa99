/*
 * Runs an automation step that closes the samples of its sample definition through
 * AutomationServices.CloseSamples and then stores tool counters. Vision alignment is switched off
 * when the entry sits inside a MatrixEntry. Under a SetLeadframeEntry, with remote host parameters
 * present and a strip map mapping set, the close happens only when the mapping says the next
 * repeat needs an unload. Every other path closes without that check. If no sample definition is
 * found, nothing at all happens.
 */
using System;
using System.Xml.Serialization;
using AutomationModel.Helpers;
using AutomationModel.Services;
using WELRORA.CondorSigma;

namespace AutomationModel.Entries
{
    [Serializable]
    public class CloseSampleEntry : AutomationEntryWithSampleDefinition
    {
        [XmlIgnoreAttribute]
        public override string TypeName
        {
            get { return Resources.Close_sample; }
        }

        public CloseSampleEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.CloseSample;
        }

        public override void Execute(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // Vision alignment is on by default, and only a MatrixEntry parent turns it off for
            // the close calls below.
            bool useVisionForAlignment = true;
            if (Parent is MatrixEntry)
            {
                useVisionForAlignment = false;
            }

            RunSettings runSettings = GetActiveRunSettings();
            ITester tester = GetTester();

            SampleDefinition sampledefinition = GetSampleDefinition();
            // With no sample definition the step is a no-op: no close and no tool counter storage.
            if (sampledefinition != null)
            {
                // runSettings may be null here, and the null-conditional sends that case to the
                // close on the else branch.
                if (runSettings?.RemoteHostParameters != null)
                {
                    AutomationEntry parent = Parent;
                    if (parent is SetLeadframeEntry)
                    {
                        StripmapToAutomationMapping mapping = runSettings.StripmapToAutomation;
                        if (mapping == null)
                        {
                            AutomationServices.CloseSamples(sampledefinition, runSettings, tester, useVisionForAlignment);
                        }
                        else
                        {
                            // Under a leadframe with a mapping, the close is skipped when the next
                            // repeat number needs no unload.
                            if (mapping.DoesNextRepeatNrRequireUnload())
                            {
                                AutomationServices.CloseSamples(sampledefinition, runSettings, tester, useVisionForAlignment);
                            }
                        }
                    }
                    else
                    {
                        AutomationServices.CloseSamples(sampledefinition, runSettings, tester, useVisionForAlignment);
                    }
                }
                else
                {                    
                    AutomationServices.CloseSamples(sampledefinition, runSettings, tester, useVisionForAlignment);
                }

                // Tool counters are stored even when the close above was skipped, as long as a
                // definition exists.
                ToolCounterHelpers.StoreToolCountersIfUsed(tester, GetAutomation(), runSettings);
            }
        }

        public override string ToString()
        {
            // DefinitionNr indexes GetChoices() to show the definition name, and a null
            // DefinitionNr leaves the name empty in the text.
            return "Close sample entry, Definition name: " + (DefinitionNr != null ? GetChoices()[DefinitionNr.Value] : null);
        }
    }
}
