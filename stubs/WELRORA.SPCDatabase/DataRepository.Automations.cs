// Stands in for the data layer's repository on SQL Server: automations, forms, testers and users as the main window uses them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using AutomationModel.Entries;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SPCDatabase
{
    public partial class DataRepository
    {
        #region automations
        /// <summary>
        /// The stored barcode parser of the automations (Base64 of SetBarcodeStringParser's bytes, as
        /// the program keeps it in its settings); null or empty: the whole barcode is relevant.
        /// </summary>
        public string AutomationBarcodeParser { get; set; }

        /// <summary>
        /// All automations, by number.
        /// </summary>
        public List<MACR_Automations> GetAllAutomations()
        {
            return MACR_Automations.OrderBy(a => a.MACR_AutomationNr).ToList();
        }

        /// <summary>
        /// The automations offered on the tester with the serial number: all but those excluded for
        /// its tester setting; all of them for a tester the database does not know.
        /// </summary>
        public List<MACR_Automations> GetAllAutomations(string testerSerialNr)
        {
            int? testerSettingNr = TryGetTesterSettingNrFromSerialNr(testerSerialNr);
            return GetAllAutomations().Where(a => !testerSettingNr.HasValue || !IsAutomationTesterExcluded(a.MACR_AutomationNr, testerSettingNr.Value)).ToList();
        }

        /// <summary>
        /// The automations for the tester whose barcode is the given one (compared without regard to
        /// case).
        /// </summary>
        public List<MACR_Automations> GetAllAutomationsWithBarcode(string barcode, string testerSerialNr)
        {
            return GetAllAutomations(testerSerialNr).Where(a => string.Equals(a.MACR_BarCode, barcode, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public List<MACR_Automations> GetAllAutomationsWithAutomationName(string automationName)
        {
            return GetAllAutomations().Where(a => a.MACR_AutomationName == automationName).ToList();
        }

        /// <summary>
        /// The lowest numbered automation with the name; null when there is none.
        /// </summary>
        public MACR_Automations GetAutomationFromName(string automationName)
        {
            return GetAllAutomationsWithAutomationName(automationName).FirstOrDefault();
        }

        /// <summary>
        /// The lowest numbered automation for the tester whose barcode is the relevant piece of the
        /// scanned barcode; null when there is none.
        /// </summary>
        public MACR_Automations GetAutomationFromBarcode(string barcode, string testerSerialNr)
        {
            string piece = GetRelevantPieceOfBarcode(barcode);
            return string.IsNullOrEmpty(piece) ? null : GetAllAutomationsWithBarcode(piece, testerSerialNr).FirstOrDefault();
        }

        /// <summary>
        /// The piece of the barcode the stored parser picks; the barcode itself without a parser.
        /// </summary>
        public string GetRelevantPieceOfBarcode(string barcode)
        {
            if (barcode == null || string.IsNullOrEmpty(AutomationBarcodeParser))
            {
                return barcode;
            }
            return GetBarcodeStringParser(Convert.FromBase64String(AutomationBarcodeParser)).Parse(barcode);
        }

        /// <summary>
        /// A new automation, numbered at once, with a name made from its number and no program yet.
        /// </summary>
        public MACR_Automations InsertAutomation()
        {
            int number = NextNumber(MACR_Automations.Select(a => a.MACR_AutomationNr));
            var automation = new MACR_Automations
            {
                MACR_AutomationNr = number,
                MACR_AutomationName = string.Format(CultureInfo.InvariantCulture, "Automation {0}", number)
            };
            MACR_Automations.Add(automation);
            Store();
            return automation;
        }

        /// <summary>
        /// Deletes the automation with its sample definitions, program lines, patterns, fiducials and
        /// tester exclusions; the methods made for its sample definitions are marked deleted (they stay
        /// for the samples measured with them).
        /// </summary>
        public void DeleteAutomation(MACR_Automations automation)
        {
            int nr = automation.MACR_AutomationNr;
            foreach (MACR_SampleDefinitions definition in MACR_SampleDefinitions.Where(d => d.MACR_AutomationNr == nr).ToList())
            {
                DeleteSampleDefinition(definition);
            }
            MACR_AutomationEntries.RemoveAll(e => e.MACR_AutomationNr == nr);
            MACR_PatternEntries.RemoveAll(e => e.MACR_AutomationNr == nr);
            MACR_FiducialEntries.RemoveAll(e => e.MACR_AutomationNr == nr);
            MACR_Patterns.RemoveAll(p => p.MACR_AutomationNr == nr);
            MACR_Fiducial.RemoveAll(f => f.MACR_AutomationNr == nr);
            MACR_ExcludedTesters.RemoveAll(x => x.MACR_AutomationNr == nr);
            MACR_Automations.Remove(automation);
            Store();
        }

        /// <summary>
        /// Deletes every automation with the name.
        /// </summary>
        public void DeleteRecipeByName(string automationName)
        {
            foreach (MACR_Automations automation in GetAllAutomationsWithAutomationName(automationName))
            {
                DeleteAutomation(automation);
            }
        }

        public void DeleteAllAutomations()
        {
            foreach (MACR_Automations automation in GetAllAutomations())
            {
                DeleteAutomation(automation);
            }
        }

        public bool CheckIfAutomationNameExistsMoreThenOnce(MACR_Automations automation)
        {
            return MACR_Automations.Count(a => a.MACR_AutomationName == automation.MACR_AutomationName) > 1;
        }

        /// <summary>
        /// True when the automation still has legacy program lines.
        /// </summary>
        public bool CheckIfAutomationEntriesExistForAutomation(int automationNr)
        {
            return MACR_AutomationEntries.Any(e => e.MACR_AutomationNr == automationNr);
        }

        /// <summary>
        /// Stores both speeds in the automation as Velocity XML.
        /// </summary>
        public void SaveAutomationSpeeds(MACR_Automations automation, Velocity maxspeed, Velocity lowspeed)
        {
            automation.MACR_MaxSpeed = ToXml(maxspeed, typeof(Velocity));
            automation.MACR_LowSpeed = ToXml(lowspeed, typeof(Velocity));
            Store();
        }

        /// <summary>
        /// The testers excluded for any of the selected automations.
        /// </summary>
        public List<TSET_TesterSettings> ExcludedTestersforAutomations(IList selectedAutomations)
        {
            var numbers = new HashSet<int>(selectedAutomations.OfType<MACR_Automations>().Select(a => a.MACR_AutomationNr));
            var testerNrs = new HashSet<int>(MACR_ExcludedTesters.Where(x => numbers.Contains(x.MACR_AutomationNr)).Select(x => x.MACR_TesterSettingNr));
            return TSET_TesterSettings.Where(t => testerNrs.Contains(t.TSET_TesterSettingNr)).OrderBy(t => t.TSET_TesterSettingNr).ToList();
        }

        /// <summary>
        /// Makes the given testers the excluded ones of each selected automation.
        /// </summary>
        public void SaveExcludedTestersForAutomations(List<TSET_TesterSettings> excludedTesters, IList selectedAutomations)
        {
            foreach (MACR_Automations automation in selectedAutomations.OfType<MACR_Automations>())
            {
                MACR_ExcludedTesters.RemoveAll(x => x.MACR_AutomationNr == automation.MACR_AutomationNr);
                MACR_ExcludedTesters.AddRange((excludedTesters ?? new List<TSET_TesterSettings>()).Select(t => new MACR_ExcludedTesters
                {
                    MACR_AutomationNr = automation.MACR_AutomationNr,
                    MACR_TesterSettingNr = t.TSET_TesterSettingNr
                }));
            }
            Store();
        }

        /// <summary>
        /// The method objects of the automation's sample definitions that have a method, in
        /// definition order.
        /// </summary>
        public List<IMethod> GetAllMethodsOfAutomation(MACR_Automations automation)
        {
            if (automation == null)
            {
                return null;
            }
            return GetSampleDefinitionsForAutomation(automation.MACR_AutomationNr)
                .Where(d => d.MACR_MethodNr.HasValue)
                .Select(d => GetMethodSetting(TryGetMethodByNumber(d.MACR_MethodNr.Value, true)))
                .Where(m => m != null).ToList();
        }

        /// <summary>
        /// A new sample definition of the automation, with the next number of that automation and
        /// the "no form".
        /// </summary>
        public MACR_SampleDefinitions InsertSampleDefinition(int automationNr)
        {
            var definition = new MACR_SampleDefinitions
            {
                MACR_AutomationNr = automationNr,
                MACR_DefinitionNr = NextNumber(MACR_SampleDefinitions.Where(d => d.MACR_AutomationNr == automationNr).Select(d => d.MACR_DefinitionNr)),
                MACR_DefinitionDescription = string.Empty,
                MACR_FormNr = GetNoneForm()?.FORM_FormNr
            };
            MACR_SampleDefinitions.Add(definition);
            Store();
            return definition;
        }

        /// <summary>
        /// Deletes the definition; a method made for automations that no other definition uses is
        /// marked deleted.
        /// </summary>
        public void DeleteSampleDefinition(MACR_SampleDefinitions sampleDefinition)
        {
            MACR_SampleDefinitions.Remove(sampleDefinition);
            METH_Methods method = sampleDefinition.MACR_MethodNr.HasValue ? TryGetMethodByNumber(sampleDefinition.MACR_MethodNr.Value) : null;
            if (method != null && method.METH_AutomationMethods && !MACR_SampleDefinitions.Any(d => d.MACR_MethodNr == method.METH_MethodNr))
            {
                method.METH_Deleted = true;
            }
            Store();
        }

        /// <summary>
        /// Writes the automation to an XML file: the notes, the automation's settings, its program
        /// (as XML, or as text in a CDATA section with exportEmbeddedXmlInCData), its sample
        /// definitions with their methods and its legacy program lines. The program is first prepared
        /// by the automation model (its run storage cleared) with the SPC model's tester. Returns the
        /// XML written.
        /// </summary>
        public string ExportAutomation(string fileName, MACR_Automations automation, string notes, bool exportEmbeddedXmlInCData = false)
        {
            if (automation == null)
            {
                throw new ExportAutomationException("There is no automation to export to '" + fileName + "'");
            }
            int nr = automation.MACR_AutomationNr;
            MACR_Automations settings = CopyRow(automation);
            settings.MACR_Automation = null;
            var root = new XElement("AutomationExport",
                new XElement("Notes", notes ?? string.Empty),
                RowToXml(settings),
                ProgramToXml(automation, exportEmbeddedXmlInCData));
            foreach (MACR_SampleDefinitions definition in GetSampleDefinitionsForAutomation(nr))
            {
                METH_Methods method = definition.MACR_MethodNr.HasValue ? TryGetMethodByNumber(definition.MACR_MethodNr.Value, true) : null;
                root.Add(new XElement("SampleDefinition", RowToXml(definition), method == null ? null : RowToXml(method)));
            }
            root.Add(AutomationProgramEntries(nr).Select(RowToXml));
            root.Add(MACR_Patterns.Where(p => p.MACR_AutomationNr == nr).Select(RowToXml));
            root.Add(MACR_PatternEntries.Where(e => e.MACR_AutomationNr == nr).Select(RowToXml));
            root.Add(MACR_Fiducial.Where(f => f.MACR_AutomationNr == nr).Select(RowToXml));
            root.Add(MACR_FiducialEntries.Where(e => e.MACR_AutomationNr == nr).Select(RowToXml));
            string xml = new XDocument(root).ToString();
            try
            {
                File.WriteAllText(fileName, xml, Encoding.UTF8);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new ExportAutomationException("The automation '" + automation.MACR_AutomationName + "' could not be written to '" + fileName + "'", ex);
            }
            return xml;
        }

        /// <summary>
        /// Reads an automation file written by ExportAutomation as a new automation (numbered at once)
        /// named automationName (the file's name when null); its methods become new automation
        /// methods. Its program is prepared by the automation model with the SPC model's tester (its
        /// leadframe-load entries converted when asked). With replaceExisting the automations of that
        /// name are deleted first.
        /// </summary>
        public MACR_Automations ImportAutomation(string fileName, bool convertLeadframeLoadEntryToSetUseLeadframeEntries, string automationName, bool replaceExisting = false)
        {
            XElement root = XDocument.Load(fileName).Root;
            if (root == null || root.Name != "AutomationExport")
            {
                throw new InvalidDataException("'" + fileName + "' is no automation file");
            }
            MACR_Automations automation = RowFromXml<MACR_Automations>(root.Element(nameof(MACR_Automations)));
            automation.MACR_AutomationName = automationName ?? automation.MACR_AutomationName;
            automation.MACR_Automation = ProgramFromXml(root.Element("Program"), convertLeadframeLoadEntryToSetUseLeadframeEntries);
            if (replaceExisting)
            {
                DeleteRecipeByName(automation.MACR_AutomationName);
            }
            int nr = NextNumber(MACR_Automations.Select(a => a.MACR_AutomationNr));
            automation.MACR_AutomationNr = nr;
            MACR_Automations.Add(automation);
            foreach (XElement element in root.Elements("SampleDefinition"))
            {
                MACR_SampleDefinitions definition = RowFromXml<MACR_SampleDefinitions>(element.Element(nameof(MACR_SampleDefinitions)));
                definition.MACR_AutomationNr = nr;
                XElement methodElement = element.Element(nameof(METH_Methods));
                if (methodElement != null)
                {
                    METH_Methods method = RowFromXml<METH_Methods>(methodElement);
                    method.METH_MethodNr = NextNumber(METH_Methods.Select(m => m.METH_MethodNr));
                    method.METH_AutomationMethods = true;
                    method.METH_Deleted = false;
                    METH_Methods.Add(method);
                    definition.MACR_MethodNr = method.METH_MethodNr;
                }
                else
                {
                    definition.MACR_MethodNr = null;
                }
                if (definition.MACR_FormNr.HasValue && !FORM_Forms.Any(f => f.FORM_FormNr == definition.MACR_FormNr.Value))
                {
                    definition.MACR_FormNr = GetNoneForm()?.FORM_FormNr;
                }
                MACR_SampleDefinitions.Add(definition);
            }
            AddImportedRows(root, MACR_AutomationEntries, e => e.MACR_AutomationNr = nr);
            AddImportedRows(root, MACR_Patterns, p => p.MACR_AutomationNr = nr);
            AddImportedRows(root, MACR_PatternEntries, e => e.MACR_AutomationNr = nr);
            AddImportedRows(root, MACR_Fiducial, f => f.MACR_AutomationNr = nr);
            AddImportedRows(root, MACR_FiducialEntries, e => e.MACR_AutomationNr = nr);
            Store();
            return automation;
        }

        private XElement ProgramToXml(MACR_Automations automation, bool inCData)
        {
            byte[] program = automation.MACR_Automation;
            if (program == null)
            {
                return null;
            }
            program = Automation.PrepareByteArrayForImportExport(program, SPCModel.SPCModel.Tester, false);
            string text;
            using (var reader = new StreamReader(new MemoryStream(program), Encoding.UTF8, true))
            {
                text = reader.ReadToEnd();
            }
            if (inCData)
            {
                return new XElement("Program", new XCData(text));
            }
            try
            {
                return new XElement("Program", XElement.Parse(text));
            }
            catch (XmlException)
            {
                return new XElement("Program", new XAttribute("encoding", "base64"), Convert.ToBase64String(program));
            }
        }

        private byte[] ProgramFromXml(XElement element, bool convertLeadframeLoadEntryToSetUseLeadframeEntries)
        {
            if (element == null)
            {
                return null;
            }
            byte[] program;
            if ((string)element.Attribute("encoding") == "base64")
            {
                program = Convert.FromBase64String(element.Value);
            }
            else
            {
                XElement embedded = element.Elements().FirstOrDefault();
                program = Encoding.UTF8.GetBytes(embedded != null ? embedded.ToString() : element.Value);
            }
            return Automation.PrepareByteArrayForImportExport(program, SPCModel.SPCModel.Tester, convertLeadframeLoadEntryToSetUseLeadframeEntries);
        }

        private static void AddImportedRows<T>(XElement root, List<T> table, Action<T> setAutomationNr) where T : class
        {
            foreach (XElement element in root.Elements(typeof(T).Name))
            {
                T row = RowFromXml<T>(element);
                setAutomationNr(row);
                table.Add(row);
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// A new method row with the settings object and the name of the given method, numbered
        /// when changes are saved (SavePendingChanges).
        /// </summary>
        public METH_Methods CopyMethod(METH_Methods method, IMethod methodSetting)
        {
            if (method == null)
            {
                return null;
            }
            var copy = new METH_Methods
            {
                METH_MethodName = method.METH_MethodName,
                METH_MethodTypeClass = method.METH_MethodTypeClass,
                METH_MethodSetting = method.METH_MethodSetting,
                METH_SensorMaxForceRange = method.METH_SensorMaxForceRange,
                METH_ResultcodeIndex = method.METH_ResultcodeIndex,
                METH_AutomationMethods = method.METH_AutomationMethods
            };
            if (methodSetting != null)
            {
                StoreMethodSetting(copy, methodSetting);
            }
            METH_Methods.Add(copy);
            Store();
            return copy;
        }

        /// <summary>
        /// The method objects of all methods that are not deleted, automation methods included.
        /// </summary>
        public List<IMethod> GetAllMethodSettings()
        {
            return GetAllMethods(true).Select(GetMethodSetting).Where(m => m != null).ToList();
        }
        #endregion

        #region forms and testers
        /// <summary>
        /// The forms, by number, without the "no form" row; with a tester serial number only those
        /// not excluded for that tester.
        /// </summary>
        public List<FORM_Forms> GetAllForms(string testerSerialNr)
        {
            int? testerSettingNr = string.IsNullOrEmpty(testerSerialNr) ? null : TryGetTesterSettingNrFromSerialNr(testerSerialNr);
            return FORM_Forms.Where(f => f.FORM_FormNr != 0
                    && !(testerSettingNr.HasValue && FORM_ExcludedTesters.Any(x => x.FORM_FormNr == f.FORM_FormNr && x.FORM_TesterSettingNr == testerSettingNr.Value)))
                .OrderBy(f => f.FORM_FormNr).ToList();
        }

        /// <summary>
        /// The "no form" row (number 0); null before the database is populated.
        /// </summary>
        public FORM_Forms GetNoneForm()
        {
            return FORM_Forms.FirstOrDefault(f => f.FORM_FormNr == 0);
        }

        public List<TSET_TesterSettings> GetAllTesterSettings()
        {
            return TSET_TesterSettings.OrderBy(t => t.TSET_TesterSettingNr).ToList();
        }

        /// <summary>
        /// Stores the tester's name under its serial number; a tester not yet known gets the next
        /// number.
        /// </summary>
        public void TesterSave(ITester tester)
        {
            TSET_TesterSettings setting = TryGetTesterSettingFromSerialNr(tester.SerialNumber);
            if (setting == null)
            {
                setting = new TSET_TesterSettings
                {
                    TSET_TesterSettingNr = NextNumber(TSET_TesterSettings.Select(t => t.TSET_TesterSettingNr)),
                    TSET_SerialNr = tester.SerialNumber
                };
                TSET_TesterSettings.Add(setting);
            }
            setting.TSET_TesterName = tester.Name;
            Store();
        }
        #endregion

        #region users
        public UGRP_UserGroups TryGetUserGroupFromGroupNr(byte userGroupNr)
        {
            return UGRP_UserGroups.FirstOrDefault(g => g.UGRP_UserGroupNr == userGroupNr);
        }

        /// <summary>
        /// The settings of every user, by name.
        /// </summary>
        public List<User> GetAllUserSettings()
        {
            return USER_Users.OrderBy(u => u.USER_UserName, StringComparer.OrdinalIgnoreCase).Select(GetUserSetting).ToList();
        }

        /// <summary>
        /// Stores the user's unit settings in the row of the user with that name, if there is one.
        /// </summary>
        public void SyncUserUnits(User user)
        {
            USER_Users row = TryGetUserFromUserName(user.Name);
            if (row != null)
            {
                row.USER_UnitSettings = ToXml(user.UserUnitSettings, typeof(UnitSettings));
            }
            Store();
        }

        /// <summary>
        /// Stores the software's authorisations and operator level as the group's.
        /// </summary>
        public UGRP_UserGroups SetUserGroupAuthorisations(UGRP_UserGroups group, SoftwareUserInterfaceAuthorisations softwareAuthorisations)
        {
            return SetUserGroupAuthorisations(group, new UserInterfaceAuthorisations
            {
                OperatorLevel = softwareAuthorisations.Level,
                Authorisations = softwareAuthorisations.CopyUserInterfaceAuthorisationsFromSoftware()
            });
        }
        #endregion

        #region rows as XML
        private static readonly XmlSerializerNamespaces _s_noNamespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });

        /// <summary>
        /// The row as an element named after its table.
        /// </summary>
        private static XElement RowToXml<T>(T row)
        {
            using (var writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, row, _s_noNamespaces);
                return XElement.Parse(writer.ToString());
            }
        }

        private static T RowFromXml<T>(XElement element)
        {
            using (var reader = new StringReader(element.ToString()))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        private static T CopyRow<T>(T row)
        {
            return RowFromXml<T>(RowToXml(row));
        }
        #endregion
    }
}
