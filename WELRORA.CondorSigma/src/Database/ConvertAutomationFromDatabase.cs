/*
 * Builds an automation model from an automation program stored as database rows and assigns it to
 * the automation row. ConvertAutomation creates the model on one
 * AutomationImplementationToAutomationModel instance, walks the program's top-level entries and
 * hands each one to the converter according to its kind. Pattern and fiducial entries descend
 * through ConvertPatternBranch and ConvertFiducialBranch, which share that converter and call one
 * another to any depth. Each branch enters a nested level on the converter before adding its
 * entries and calls SelectPrevious afterwards, so the nesting in the model follows the order of
 * these calls. At the end the converter's error list decides between throwing an
 * AutomationConversionException and assigning the result and saving through the repository.
 */
using AutomationConverter;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;


namespace WELRORA.CondorSigma.Database
{
    /// <summary>
    /// This converts the automation stored in the database (table MACR_Automations, parameter MACR_Automation as byte[])
    /// to an is-implementation to be able to compare it to the software tester is-implementation
    /// </summary>
    public static class ConvertAutomationFromDatabase
    {
        /// <summary>
        /// Converts only automations whose MACR_Automation is still null; already converted ones
        /// return untouched.
        /// </summary>
        public static void ConvertAutomation(MACR_Automations automation, IDataRepository repository, IAutomationModelServices automationModelServices)
        {
            // The null check is the only guard, so a row that already holds a program causes no
            // repository reads and no save.
            if (automation.MACR_Automation != null)
            {
                return;
            }
            // One converter per call; every branch method below receives this same instance, so
            // its current selection level is state shared across the whole recursion.
            AutomationImplementationToAutomationModel converter = new AutomationImplementationToAutomationModel();
            // Run parameters, speeds and safe height are set before any entries are added.
            converter.CreateAutomation(automation.MACR_RunAutomationParameters, automation.MACR_LowSpeed, automation.MACR_MaxSpeed, automation.MACR_SaveZHeight, automationModelServices);
            // CreateAutomation runs before the try, so an exception from it propagates directly
            // and neither the catch nor the finally block runs, leaving the row unsaved.
            try
            {
                // Each entry either references a pattern, a fiducial reference, a matrix, a
                // fiducial use, or is a plain command; references to rows that cannot be found are
                // skipped silently.
                List<MACR_AutomationEntries> entries = repository.AutomationProgramEntries(automation.MACR_AutomationNr);
                // A null list adds no entries, yet the finally block still runs and, unless the
                // converter reports errors, saves an automation holding only the settings passed
                // to CreateAutomation.
                if (entries != null)
                {
                    foreach (MACR_AutomationEntries entry in entries)
                    {
                        int commandType = entry.MACR_CommandType;
                        // The order of these checks matters: a command type matching more than one
                        // test is handled by the first.
                        if (converter.IsPattern(commandType))
                        {
                            // A pattern entry without a target pattern number adds nothing at all,
                            // not even a plain command entry.
                            if (entry.MACR_ToPatternNr.HasValue)
                            {
                                MACR_Patterns pattern = repository.TryGetAutomationPattern(automation.MACR_AutomationNr, entry.MACR_ToPatternNr.Value);
                                if (pattern != null)
                                {
                                    // Name and description come from the pattern row looked up by
                                    // MACR_ToPatternNr, not from the entry itself.
                                    converter.AddAutomationEntry(commandType, entry.MACR_CommandParameters,
                                        entry.MACR_DefinitionNr, pattern.MACR_PatternName, pattern.MACR_PatternDescription);
                                    // The pattern's own entries are converted right after its
                                    // entry, nesting them beneath it.
                                    ConvertPatternBranch(automation.MACR_AutomationNr, entry.MACR_ToPatternNr.Value, repository, converter);
                                }
                            }
                        }
                        else if (converter.IsFiducialReference(commandType))
                        {
                            if (entry.MACR_ToFiducialNr.HasValue)
                            {
                                MACR_Fiducial fiducial = repository.TryGetAutomationFiducial(automation.MACR_AutomationNr, entry.MACR_ToFiducialNr.Value);
                                if (fiducial != null)
                                {
                                    // A fiducial reference only adds the fiducial's parameters and
                                    // name through AddFiducial; unlike the use-fiducial case
                                    // below, no automation entry is added and the fiducial's own
                                    // entries are not walked.
                                    converter.AddFiducial(fiducial.MACR_FiducialParameters, fiducial.MACR_FiducialName);
                                }
                            }                            
                        }
                        else if (converter.IsUseMatrix(commandType, entry.MACR_CommandParameters, out int? matrixnr))
                        {
                            // matrixnr is produced by IsUseMatrix from the command parameters, not
                            // from a column of the entry; a use-matrix command whose number cannot
                            // be obtained adds nothing.
                            if (matrixnr.HasValue)
                            {
                                // The matrix is looked up in the pattern table, but unlike an
                                // IsPattern entry no branch is converted, so the matrix's own
                                // entries are not nested under this entry.
                                MACR_Patterns pattern = repository.TryGetAutomationPattern(automation.MACR_AutomationNr, matrixnr.Value);
                                if (pattern != null)
                                {
                                    converter.AddAutomationEntry(commandType, entry.MACR_CommandParameters,
                                       entry.MACR_DefinitionNr, pattern.MACR_PatternName, pattern.MACR_PatternDescription);
                                }
                            }
                        }
                        else if (converter.IsUseFiducial(commandType))
                        {
                            if (entry.MACR_ToFiducialNr.HasValue)
                            {
                                MACR_Fiducial fiducial = repository.TryGetAutomationFiducial(automation.MACR_AutomationNr, entry.MACR_ToFiducialNr.Value);
                                if (fiducial != null)
                                {
                                    // The fiducial name takes the place of the pattern name and
                                    // null is passed for the description.
                                    converter.AddAutomationEntry(commandType, entry.MACR_CommandParameters,
                                        entry.MACR_DefinitionNr, fiducial.MACR_FiducialName, null);
                                    // The fiducial's own entries are then converted beneath this
                                    // entry, in the same way a pattern's entries are.
                                    ConvertFiducialBranch(automation.MACR_AutomationNr, entry.MACR_ToFiducialNr.Value, repository, converter);
                                    
                                }
                            }
                        }
                        else
                        {
                            // Any command type matching none of the four tests is added as it
                            // stands, with no name and no description.
                            converter.AddAutomationEntry(commandType, entry.MACR_CommandParameters, entry.MACR_DefinitionNr, null, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception during the entry walk is reported and counted as a conversion
                // error, so the finally block throws instead of storing a partial automation.
                Utils.HandleException(ex, false);
                converter.FinishedAutomationConversion().Add(ex.Message);
            }
            finally
            {
                // Only a conversion without errors is assigned to the row and saved; otherwise the
                // row keeps no program and can be converted again.
                List<string> errors = converter.FinishedAutomationConversion();
                // A null list counts the same as an empty one: the conversion is treated as
                // successful and saved.
                if (errors != null && errors.Count > 0)
                {
                    // For example, three errors on an automation named Base give the message "3
                    // errors while converting 'Base'".
                    string intent = String.Format("{0} errors while converting '{1}'", errors.Count, automation.MACR_AutomationName);
                    // The individual errors reach the trace together with the count line, while
                    // the exception carries the list itself for the caller.
                    Trace.WriteLine(intent + " " + Utils.array2a(errors));
                    // Thrown from finally, this replaces any exception still propagating.
                    throw new AutomationConversionException(intent, errors);
                }
                // Assigning MACR_Automation here is what makes the null check at the top return
                // early on any later call for this row.
                automation.MACR_Automation = converter.GetAutomation();
                // This is the only save in the method, and it is reached only when the converter
                // reports no errors.
                repository.SavePendingChanges();
            }
        }

        /// <summary>
        /// Converts one pattern's entries inside its selection; recurses for nested patterns and
        /// fiducials, with no guard against a pattern that reaches itself.
        /// </summary>
        private static void ConvertPatternBranch(int automationNr, int patternNr, IDataRepository repository, AutomationImplementationToAutomationModel converter)
        {
            // The pattern row is read for its type and name; when it is missing the branch returns
            // before selecting anything, so the caller's level stays current.
            MACR_Patterns pattern = repository.TryGetAutomationPattern(automationNr, patternNr);
            if (pattern == null)
            {
                return;
            }
            // With a null entries list no selection is made and SelectPrevious is not called, so
            // the pattern entry added by the caller gets no nested content.
            List<MACR_PatternEntries> entries = repository.AutomationPatternEntries(automationNr, patternNr);
            if (entries != null)
            {
                bool proceed = true;
                // Positional patterns are selected by name and may refuse; other pattern types are
                // selected as a matrix and always proceed.
                if (pattern.MACR_PatternType == (int)AutomationPatternTypes.ClassifiedPosition
                    || pattern.MACR_PatternType == (int)AutomationPatternTypes.ReferencedPosition)
                {
                    // Only the result of SelectPattern can stop the branch; SelectMatrix's result
                    // is not consulted.
                    proceed = converter.SelectPattern(pattern.MACR_PatternName);
                }
                else
                {
                    converter.SelectMatrix(pattern.MACR_PatternName);
                }
                if (!proceed)
                {
                    // A refused selection skips the entries and also the SelectPrevious call,
                    // since nothing was selected.
                    return;
                }
                // The dispatch order matches the top-level walk, and each entry is added at the
                // level of the pattern just selected.
                foreach (MACR_PatternEntries entry in entries)
                {
                    int commandType = entry.MACR_CommandType;
                    if (converter.IsPattern(commandType))
                    {
                        if (entry.MACR_ToPatternNr.HasValue)
                        {
                            MACR_Patterns subpattern = repository.TryGetAutomationPattern(automationNr, entry.MACR_ToPatternNr.Value);
                            if (subpattern != null)
                            {
                                converter.AddAutomationEntry(commandType, entry.MACR_CommandParameters,
                                    entry.MACR_DefinitionNr, subpattern.MACR_PatternName, subpattern.MACR_PatternDescription);
                                // Each nested pattern that has entries and whose selection
                                // proceeds adds one level and removes it again before returning,
                                // so the current level is back at this pattern afterwards.
                                ConvertPatternBranch(automationNr, entry.MACR_ToPatternNr.Value, repository, converter);
                            }
                        }
                    }
                    else if (converter.IsFiducialReference(commandType))
                    {
                        if (entry.MACR_ToFiducialNr.HasValue)
                        {
                            MACR_Fiducial fiducial = repository.TryGetAutomationFiducial(automationNr, entry.MACR_ToFiducialNr.Value);
                            if (fiducial != null)
                            {
                                // As at the top level, a fiducial reference adds the fiducial
                                // definition only and opens no nested level.
                                converter.AddFiducial(fiducial.MACR_FiducialParameters, fiducial.MACR_FiducialName);
                            }
                        }
                    }
                    else if (converter.IsUseMatrix(commandType, entry.MACR_CommandParameters, out int? matrixnr))
                    {
                        if (matrixnr.HasValue)
                        {
                            // The matrix number comes from the command parameters via IsUseMatrix,
                            // and only its name and description are used; its entries are not
                            // walked.
                            MACR_Patterns matrix = repository.TryGetAutomationPattern(automationNr, matrixnr.Value);
                            if (matrix != null)
                            {
                                converter.AddAutomationEntry(commandType, entry.MACR_CommandParameters,
                                    entry.MACR_DefinitionNr, matrix.MACR_PatternName, matrix.MACR_PatternDescription);
                            }
                        }
                    }
                    else if (converter.IsUseFiducial(commandType))
                    {
                        if (entry.MACR_ToFiducialNr.HasValue)
                        {
                            MACR_Fiducial fiducial = repository.TryGetAutomationFiducial(automationNr, entry.MACR_ToFiducialNr.Value);
                            if (fiducial != null)
                            {
                                converter.AddAutomationEntry(commandType, entry.MACR_CommandParameters,
                                    entry.MACR_DefinitionNr, fiducial.MACR_FiducialName, null);
                                // Pattern branches and fiducial branches can alternate to any
                                // depth through these calls, all on the same converter.
                                ConvertFiducialBranch(automationNr, entry.MACR_ToFiducialNr.Value, repository, converter);
                            }
                        }
                    }
                    else
                    {
                        // Plain commands are added at the level of this pattern.
                        converter.AddAutomationEntry(commandType, entry.MACR_CommandParameters, entry.MACR_DefinitionNr, null, null);
                    }
                }
                // Returns to the enclosing level so later entries of the caller are added there.
                converter.SelectPrevious();
            }
        }

        /// <summary>
        /// Same walk as for patterns, but the fiducial is entered with UseFiducial; no entries list
        /// means nothing is entered or left.
        /// </summary>
        private static void ConvertFiducialBranch(int automationNr, int fiducialNr, IDataRepository repository, AutomationImplementationToAutomationModel converter)
        {
            // When the fiducial row is missing the branch does nothing and the caller's level
            // stays selected.
            MACR_Fiducial fiducial = repository.TryGetAutomationFiducial(automationNr, fiducialNr);
            if (fiducial == null)
            {
                return;
            }
            // A null entries list skips both UseFiducial and SelectPrevious, so no level is
            // entered and none is left.
            List<MACR_FiducialEntries> entries = repository.AutomationFiducialEntries(automationNr, fiducialNr);
            if (entries != null)
            {
                // Unlike a pattern, a fiducial is entered without a name and without a result to
                // check, so reaching this call means the SelectPrevious below runs as well, unless
                // an exception interrupts the loop.
                converter.UseFiducial();
                foreach (MACR_FiducialEntries entry in entries)
                {
                    int commandType = entry.MACR_CommandType;
                    // Each entry is handled by the same rules and in the same order as in
                    // ConvertPatternBranch, but at the fiducial's level.
                    if (converter.IsPattern(commandType))
                    {
                        if (entry.MACR_ToPatternNr.HasValue)
                        {
                            MACR_Patterns pattern = repository.TryGetAutomationPattern(automationNr, entry.MACR_ToPatternNr.Value);
                            if (pattern != null)
                            {
                                converter.AddAutomationEntry(commandType, entry.MACR_CommandParameters,
                                    entry.MACR_DefinitionNr, pattern.MACR_PatternName, pattern.MACR_PatternDescription);
                                // A pattern under a fiducial goes back into ConvertPatternBranch,
                                // which selects the pattern's level on top of the fiducial level
                                // and removes it again.
                                ConvertPatternBranch(automationNr, entry.MACR_ToPatternNr.Value, repository, converter);
                            }
                        }
                    }
                    else if (converter.IsFiducialReference(commandType))
                    {
                        if (entry.MACR_ToFiducialNr.HasValue)
                        {
                            MACR_Fiducial subfiducial = repository.TryGetAutomationFiducial(automationNr, entry.MACR_ToFiducialNr.Value);
                            if (subfiducial != null)
                            {
                                converter.AddFiducial(subfiducial.MACR_FiducialParameters, subfiducial.MACR_FiducialName);
                            }
                        }
                    }
                    else if (converter.IsUseMatrix(commandType, entry.MACR_CommandParameters, out int? matrixnr))
                    {
                        if (matrixnr.HasValue)
                        {
                            MACR_Patterns matrix = repository.TryGetAutomationPattern(automationNr, matrixnr.Value);
                            if (matrix != null)
                            {
                                converter.AddAutomationEntry(commandType, entry.MACR_CommandParameters,
                                    entry.MACR_DefinitionNr, matrix.MACR_PatternName, matrix.MACR_PatternDescription);
                            }
                        }
                    }
                    else if (converter.IsUseFiducial(commandType))
                    {
                        if (entry.MACR_ToFiducialNr.HasValue)
                        {
                            MACR_Fiducial subfiducial = repository.TryGetAutomationFiducial(automationNr, entry.MACR_ToFiducialNr.Value);
                            if (subfiducial != null)
                            {
                                converter.AddAutomationEntry(commandType, entry.MACR_CommandParameters,
                                   entry.MACR_DefinitionNr, subfiducial.MACR_FiducialName, null);
                                // A nested use-fiducial entry enters another fiducial level on top
                                // of this one, which its own SelectPrevious removes again.
                                ConvertFiducialBranch(automationNr, entry.MACR_ToFiducialNr.Value, repository, converter);
                            }
                        }
                    }
                    else
                    {
                        // Plain commands are added at the fiducial level with no name and no
                        // description.
                        converter.AddAutomationEntry(commandType, entry.MACR_CommandParameters, entry.MACR_DefinitionNr, null, null); 
                    }
                }
                // Leaves the fiducial level entered by UseFiducial above.
                converter.SelectPrevious();
            }
        }
    }
}
