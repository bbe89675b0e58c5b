/*
 * In-memory test doubles for the services that the view models under test depend on, nested in the
 * partial test class so that tests can build them, pass them in and then inspect what was sent to
 * them. Read methods return fixed data, either literal values or objects from the Samples helpers,
 * wrapped in already-completed tasks, so awaiting code carries on without real waiting. Write
 * methods record their argument in public properties, which tests assert on afterwards. The
 * settings and token mocks keep dictionaries, so a value saved earlier in a test is read back
 * later by the same instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastructures.Services;

namespace AddIn_Test_Project.Tests.ViewModel
{
    public partial class BasicMockedViewModelWorkflowTests
    {
        /// <summary>
        /// Settings double whose stored values live only as long as this instance, so each test
        /// that creates a new one starts from the built-in defaults.
        /// </summary>
        private sealed class MockSettingsService : ISettingsService
        {
            /// <summary>
            /// Shared by SaveSettings and GetSettings; string keys use the default ordinal,
            /// case-sensitive comparer, so "countrycode" does not match "CountryCode".
            /// </summary>
            private readonly Dictionary<string, object> _settings = new Dictionary<string, object>();

            /// <summary>
            /// Overwrites any earlier value for the key and always reports success; a null key
            /// makes the dictionary throw ArgumentNullException.
            /// </summary>
            public bool SaveSettings(object value, string key)
            {
                _settings[key] = value;
                return true;
            }

            public object GetSettings(string key)
            {
                // A saved value always wins; otherwise "CountryCode" yields "it",
                // "InstallationDate" yields DateTime.MinValue, and every other key, including the
                // two named flags, yields a boxed false. For example,
                // GetSettings("ShowAdditionalSteps") before any save returns false, and after
                // SaveSettings(true, "ShowAdditionalSteps") it returns true.
                return _settings.TryGetValue(key, out var value)
                    ? value
                    : key == "CountryCode" ? (object)"it"
                    : key == "ShowAdditionalSteps" ? false
                    : key == "SaveAttachmentsSeparately" ? false
                    : key == "InstallationDate" ? (object)default(DateTime)
                    : false;
            }
        }

        /// <summary>
        /// Dictionary-backed token store keyed by string, holding values of any type.
        /// </summary>
        private sealed class MockTokenDataStore : ITokenDataStore
        {
            private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

            public void StoreToken<T>(T token, string key)
            {
                _items[key] = token;
            }

            public T GetToken<T>(string key)
            {
                // Returns default(T) both when the key is missing and when the stored value is not
                // a T. For example, a string stored under "k" read as GetToken<int>("k") gives 0.
                // A stored null also gives default(T), because a null never matches the type test.
                return _items.TryGetValue(key, out var value) && value is T typed
                    ? typed
                    : default(T);
            }

            /// <summary>
            /// Removing a key that is absent does nothing and throws nothing.
            /// </summary>
            public void Delete(string key)
            {
                _items.Remove(key);
            }

            public bool ContainKey(string key)
            {
                return _items.ContainsKey(key);
            }
        }

        /// <summary>
        /// Immutable pair of drag source and drop target, handed to drop-handling code in place of
        /// a real drag event.
        /// </summary>
        private sealed class MockDroppingElement : IDroppingElement
        {
            public MockDroppingElement(object sourceItem, object targetItem)
            {
                SourceItem = sourceItem;
                TargetItem = targetItem;
            }

            public object SourceItem { get; private set; }
            public object TargetItem { get; private set; }
        }

        /// <summary>
        /// Application double that exposes only an environment and a culture; shell tracking does
        /// nothing.
        /// </summary>
        private sealed class MockAddinApplication : IAddinApplication
        {
            public MockAddinApplication(IEnviromentViewModel environment)
            {
                Enviroment = environment;
                // Starts with the invariant culture; the setter lets a test switch culture
                // afterwards.
                CultureInfo = CultureInfo.InvariantCulture;
            }

            public CultureInfo CultureInfo { get; set; }
            public IEnviromentViewModel Enviroment { get; private set; }

            /// <summary>
            /// Both overloads return null, so code that asks the application for a shell view model
            /// receives no instance.
            /// </summary>
            public IShellViewModel GetAndTrackShellViewModel(CultureInfo cultureInfo, ISettingsService settingService, bool newInspetor = false, MailItemInfo mailItem = null)
            {
                return null;
            }

            public IShellViewModel GetAndTrackShellViewModel(CultureInfo cultureInfo, ISettingsService settingService, IWindowService windowService, bool newInspetor = false, MailItemInfo mailItem = null, bool isAddinEnabled = true)
            {
                return null;
            }

            public void UntrackShellViewModel(IShellViewModel viewModeltoUntrack)
            {
            }

            /// <summary>
            /// Returns default(T) for every key, so no state is ever found.
            /// </summary>
            public T GestState<T>(string Key)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Records whether the view model asked its window to close; Closed stays false until Close
        /// is called.
        /// </summary>
        private sealed class MockWindowService : IWindowService
        {
            public bool Closed { get; private set; }

            public void Close()
            {
                Closed = true;
            }
        }

        private sealed class MockLoginService : TelroVo.Kleos.Outlook.Infrastructures.Services.ILoginService
        {
            /// <summary>
            /// Built once per instance from Samples.Context(); a test can replace it before login,
            /// and both LoginUser and LoginWeb return this same object whatever credentials or
            /// flags are passed.
            /// </summary>
            public WkContext Context { get; set; } = Samples.Context();

            public Task<WkContext> LoginUser(string username, string password, string lawfirm, CancellationToken cancellationToken)
            {
                return Task.FromResult(Context);
            }

            /// <summary>
            /// Completes with a boxed true.
            /// </summary>
            public Task<object> LogOff(CancellationToken cancellationToken)
            {
                return Task.FromResult<object>(true);
            }

            public Task<IEnumerable<LanguageInfo>> GetLanguages(CancellationToken cancellationToken)
            {
                return Task.FromResult<IEnumerable<LanguageInfo>>(new[] { Samples.LanguageInfo() });
            }

            public Task<bool> IsAutorizedToCreateDocuments(CancellationToken cancellationToken)
            {
                return Task.FromResult(true);
            }

            public Task<WkContext> LoginWeb(bool isAutoLogin, CancellationToken cancellationToken)
            {
                return Task.FromResult(Context);
            }
        }

        /// <summary>
        /// Folder double whose default lookup and per-case lookup return the same sample folders,
        /// whatever case ID is given.
        /// </summary>
        private sealed class MockFolderService : IFolderService
        {
            public Task<IEnumerable<FolderInfo>> GetDefaultFolders(CancellationToken cancellationToken)
            {
                return Task.FromResult(Samples.Folders());
            }

            public Task<IEnumerable<FolderInfo>> GetFoldersByCaseID(int caseID, CancellationToken cancellationToken)
            {
                return Task.FromResult(Samples.Folders());
            }

            public Task<int> SaveFolder(int caseID, FolderInfo folder, CancellationToken cancellationToken)
            {
                // An existing folder keeps its ID, and a folder with ID zero or below is treated
                // as new and gets 77. For example, ID 12 returns 12 and ID 0 returns 77.
                return Task.FromResult(folder.ID > 0 ? folder.ID : 77);
            }
        }

        private sealed class MockOptionService : IOptionService
        {
            public Task<string> GetOptionValueByKey(string optionKey, CancellationToken cancellationToken)
            {
                // Exact, case-sensitive key matches: case folders are reported as enabled, the
                // time format as "Decimal", and any other key as "1".
                if (optionKey == "KeyCaseFoldersEnabled")
                    return Task.FromResult("true");
                else if (optionKey == "KeyTimeFormat")
                    return Task.FromResult("Decimal");
                else
                    return Task.FromResult("1");
            }

            public Task<IDictionary<string, string>> GetOptionsValueByKeys(IList<string> optionKeys, CancellationToken cancellationToken)
            {
                // Every requested key is seeded first. ToDictionary throws ArgumentException if
                // optionKeys holds the same key twice, so callers must pass distinct keys.
                var values = optionKeys.ToDictionary(k => k, k => string.Empty);
                foreach (var key in optionKeys)
                {
                    // Each branch overwrites the seeded empty string, so no key comes back empty:
                    // slice lengths 15 and 60, a window of 5, closing-date activity disabled, and
                    // any other key "1".
                    if (key == "KeyDurationShortSlice")
                        values[key] = "15";
                    else if (key == "KeyDurationLongSlice")
                        values[key] = "60";
                    else if (key == "KeyDurationIntervalWindow")
                        values[key] = "5";
                    else if (key == "KeyEnableClosingDateActivity")
                        values[key] = "false";
                    else if (key == "KeyDefaultClosingDateActivity")
                        values[key] = DateTime.Today.AddDays(-1).ToString("ddMMyyyy", CultureInfo.InvariantCulture);
                    else
                        values[key] = "1";
                }
                // The dictionary is returned through the IDictionary interface, so callers see the
                // same instance built above.
                return Task.FromResult<IDictionary<string, string>>(values);
            }
        }

        private sealed class MockCasesService : ICasesService
        {
            /// <summary>
            /// Settable so a test can change what the case searches return. GetCases, the filtered
            /// overload and GetCaseDetection all return this same sequence, ignoring the filter and
            /// detection parameters.
            /// </summary>
            public IEnumerable<CaseInfo> Cases { get; set; } = new[] { Samples.CaseInfo(1), Samples.CaseInfo(2) };
            public IEnumerable<CaseInfo> OfficeAddinCases { get; set; } = new[] { Samples.CaseInfo(3) };

            public Task<IEnumerable<CaseInfo>> GetCases(CancellationToken cancellationToken)
            {
                return Task.FromResult(Cases);
            }

            public Task<IEnumerable<CaseInfo>> GetCases(string filter, CancellationToken cancellationToken)
            {
                return GetCases(cancellationToken);
            }

            public Task<IEnumerable<CaseInfo>> GetCaseDetection(CaseDetectionParameterInfo caseDetectionParInfo, CancellationToken cancellationToken)
            {
                return GetCases(cancellationToken);
            }

            public Task<IEnumerable<FolderInfo>> GetFolderForCase(int caseID, int folderTipology, CancellationToken cancellationToken)
            {
                return Task.FromResult(Samples.Folders());
            }

            /// <summary>
            /// Builds the sample case for whatever ID is requested, so any ID resolves to a case.
            /// </summary>
            public Task<CaseInfo> GetCase(int caseId, CancellationToken cancellationToken)
            {
                return Task.FromResult(Samples.CaseInfo(caseId));
            }

            public Task<IEnumerable<CaseInfo>> GetCasesOfficeAddin(string filter, CancellationToken cancellationToken)
            {
                // The office add-in search uses its own list (case 3 by default) and ignores the
                // filter.
                return Task.FromResult(OfficeAddinCases);
            }
        }

        /// <summary>
        /// Recipients double over the sample recipient list.
        /// </summary>
        private sealed class MockRecipientsService : TelroVo.Kleos.Outlook.Infrastructures.Services.IRecipientsService
        {
            public Task<IEnumerable<RecipientInfo>> GetRecipients(int caseID, CancellationToken cancellationToken)
            {
                return Task.FromResult(Samples.Recipients());
            }

            public Task<IEnumerable<RecipientInfo>> GetRecipients(string filterRecipients, CancellationToken cancellationToken)
            {
                // Keeps a recipient whose Name or Email contains the filter, ignoring case. A null
                // or empty filter becomes "", and IndexOf("") returns 0, so every recipient
                // matches. The result is a deferred query, so each enumeration calls
                // Samples.Recipients() and filters again.
                return Task.FromResult(Samples.Recipients().Where(x => x.Name.IndexOf(filterRecipients ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0
                                                                    || x.Email.IndexOf(filterRecipients ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0));
            }
        }

        /// <summary>
        /// Mail double that records every stored mail and document for later assertions.
        /// </summary>
        private sealed class MockMailService : IMailService
        {
            /// <summary>
            /// Holds the most recent item only; the lists keep every call in order, and the Count
            /// properties read from those lists.
            /// </summary>
            public MailItemInfo StoredMail { get; private set; }
            public AttachmentsInfo StoredDocument { get; private set; }
            public List<MailItemInfo> StoredMails { get; } = new List<MailItemInfo>();
            public List<AttachmentsInfo> StoredDocuments { get; } = new List<AttachmentsInfo>();
            public int StoredMailCount => StoredMails.Count;
            public int StoredDocumentCount => StoredDocuments.Count;

            public Task<int> StoreMailMessage(MailItemInfo mailItem, CancellationToken cancellationToken)
            {
                StoredMail = mailItem;
                StoredMails.Add(mailItem);
                // A positive DocumentId is echoed back; otherwise the ID is 1000 plus the list
                // size after the add. For example, the first mail with DocumentId 0 gets 1001 and
                // the second gets 1002.
                return Task.FromResult(mailItem.DocumentId > 0 ? mailItem.DocumentId : 1000 + StoredMails.Count);
            }

            public Task<bool> StoreDocument(AttachmentsInfo dto, CancellationToken cancellationToken)
            {
                StoredDocument = dto;
                StoredDocuments.Add(dto);
                return Task.FromResult(true);
            }

            /// <summary>
            /// Always reports the mail as not yet saved, so duplicate checks never stop a save.
            /// </summary>
            public Task<bool> CheckMailAlreadySaved(string emailUniqueID, CancellationToken cancellationToken)
            {
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Template double that drives a two-step compile wizard: the first overload asks
        /// questions, and the second answers them and finishes.
        /// </summary>
        private sealed class MockMailPatternService : TelroVo.Kleos.Outlook.Infrastructures.Services.IMailPatternService
        {
            /// <summary>
            /// Count how many times each CompileDocument overload ran, so tests can check that the
            /// wizard went through both steps.
            /// </summary>
            public int InitialCompileCount { get; private set; }
            public int AnswerCompileCount { get; private set; }

            /// <summary>
            /// The search key is ignored, and the same three templates come back every time.
            /// </summary>
            public Task<IEnumerable<TemplateInfo>> GetTemplates(string searchKey, CancellationToken cancellationToken)
            {
                return Task.FromResult<IEnumerable<TemplateInfo>>(new[]
                {
                    Samples.TemplateInfo(1, "Invoice template"),
                    Samples.TemplateInfo(2, "Letter template"),
                    Samples.TemplateInfo(3, "Memo template")
                });
            }

            /// <summary>
            /// Template 1 appears here and in the search results, so recent and searched lists
            /// overlap on that ID.
            /// </summary>
            public Task<IEnumerable<TemplateInfo>> GetRecentTemplates(CancellationToken cancellationToken)
            {
                return Task.FromResult<IEnumerable<TemplateInfo>>(new[]
                {
                    Samples.TemplateInfo(1, "Invoice template"),
                    Samples.TemplateInfo(4, "Recent note")
                });
            }

            /// <summary>
            /// First step: the result is not succeeded and not terminated, and carries two
            /// requests, a text question prefilled with "initial" and an empty combobox, which the
            /// view model is expected to show before calling the other overload.
            /// </summary>
            public Task<MailItemWizardInfo> CompileDocument(int templateId, int caseId, bool isCommon, CancellationToken cancellationToken)
            {
                InitialCompileCount++;
                return Task.FromResult(new MailItemWizardInfo
                {
                    CaseId = caseId,
                    TemplateId = templateId,
                    IsCommonTempalte = isCommon,
                    Succeded = false,
                    Terminated = false,
                    TemplateInfoRequests = new[]
                    {
                        Samples.TemplateRequest(InputType.Text, "Question", "initial"),
                        Samples.TemplateRequest(InputType.Combobox, "Combo", string.Empty)
                    }
                });
            }

            /// <summary>
            /// Second step: the incoming object itself is marked succeeded and terminated, given a
            /// compiled mail with one TO recipient and empty CC and BCC lists, and returned. Any
            /// reference the caller kept therefore sees the changes, and the answers in the
            /// requests are not read.
            /// </summary>
            public Task<MailItemWizardInfo> CompileDocument(MailItemWizardInfo mailItem, CancellationToken cancellationToken)
            {
                AnswerCompileCount++;
                mailItem.Succeded = true;
                mailItem.Terminated = true;
                mailItem.MailItemInfo = new MailItemInfo
                {
                    Subject = "Compiled subject",
                    Body = "Compiled body",
                    TO = new List<RecipientInfo>() { Samples.RecipientInfo("compiled@example.invalid", 77) },
                    CC = new List<RecipientInfo>(),
                    BCC = new List<RecipientInfo>()
                };
                return Task.FromResult(mailItem);
            }
        }

        private sealed class MockFollowUpService : IFollowUpService
        {
            /// <summary>
            /// Last follow-up passed to SetFollowData; it is null until a save happens.
            /// </summary>
            public FollowUpData SavedFollowUp { get; private set; }

            public Task<IEnumerable<FollowUpAction>> GetActions(CancellationToken cancellationToken)
            {
                return Task.FromResult<IEnumerable<FollowUpAction>>(new[]
                {
                    new FollowUpAction { ID = 1, Name = "Call" }
                });
            }

            public Task<bool> SetFollowData(FollowUpData data, CancellationToken cancellationToken)
            {
                SavedFollowUp = data;
                return Task.FromResult(true);
            }

            public Task<IEnumerable<FollowUpData>> GetDocumentFollowUps(int docID, CancellationToken cancellationToken)
            {
                // Always empty, so a document never has existing follow-ups.
                return Task.FromResult<IEnumerable<FollowUpData>>(new FollowUpData[0]);
            }
        }

        private sealed class MockTimesheetService : ITimesheetService
        {
            /// <summary>
            /// Last activity passed to SaveTimesheetActivity; IsCapExceeded always returns false,
            /// so no save is blocked by a cap.
            /// </summary>
            public TimesheetInfo SavedActivity { get; private set; }

            public Task<IList<TsActivityTypeInfo>> GetTSActivityTypes(CancellationToken cancellationToken)
            {
                // One sample activity type; ContainsTSActivityTypeTimeBasedOrFlat reports true, so
                // timesheet features stay available.
                return Task.FromResult<IList<TsActivityTypeInfo>>(new List<TsActivityTypeInfo> { Samples.ActivityType() });
            }

            public Task<bool> ContainsTSActivityTypeTimeBasedOrFlat(CancellationToken cancellationToken)
            {
                return Task.FromResult(true);
            }

            public Task<bool> SaveTimesheetActivity(TimesheetInfo activity, CancellationToken cancellationToken)
            {
                SavedActivity = activity;
                return Task.FromResult(true);
            }

            public Task<bool> IsCapExceeded(TimesheetInfo activity, CancellationToken cancellationToken)
            {
                return Task.FromResult(false);
            }
        }

        private sealed class MockActivityService : IActivityService
        {
            /// <summary>
            /// Hold the last appointment and task passed to the create methods; both are null until
            /// created.
            /// </summary>
            public AppointmentData CreatedAppointment { get; private set; }
            public TaskData CreatedTask { get; private set; }

            public Task<AppointmentTypeInfos> GetAppointmentTypes(CancellationToken cancellationToken)
            {
                // The default type IDs for import (1) and new email (2) each match one of the two
                // active types, so default selection finds an entry; the task types below follow
                // the same pattern with 3 and 2.
                return Task.FromResult(new AppointmentTypeInfos
                {
                    DefaultTypeId_ImportEmail = 1,
                    DefaultTypeId_NewEmail = 2,
                    Types = new List<AppointmentType>
                    {
                        new AppointmentType { ID = 1, Name = "Import appointment", Active = true, Location = "Room A" },
                        new AppointmentType { ID = 2, Name = "New appointment", Active = true, Location = "Room B" }
                    }
                });
            }

            public Task<bool> CreateAppointment(AppointmentData appointment, CancellationToken cancellationToken)
            {
                CreatedAppointment = appointment;
                return Task.FromResult(true);
            }

            public Task<IEnumerable<OfficeMemberInfo>> GetOfficeMembers(CancellationToken cancellationToken)
            {
                return Task.FromResult<IEnumerable<OfficeMemberInfo>>(Samples.OfficeMembers());
            }

            public Task<TaskTypeInfos> GetTaskTypes(CancellationToken cancellationToken)
            {
                return Task.FromResult(new TaskTypeInfos
                {
                    DefaultTaskType_NewEmail = 2,
                    DefaultTaskType_ImportEmail = 3,
                    Types = new List<TaskType>
                    {
                        new TaskType { ID = 2, Name = "Review" },
                        new TaskType { ID = 3, Name = "Import" }
                    }
                });
            }

            public Task<IEnumerable<TaskState>> GetTaskStates(CancellationToken cancellationToken)
            {
                return Task.FromResult<IEnumerable<TaskState>>(new[] { new TaskState { ID = 1, Name = "Open" } });
            }

            public Task<bool> CreateTask(TaskData task, CancellationToken cancellationToken)
            {
                CreatedTask = task;
                return Task.FromResult(true);
            }

            public Task<ActivityOwnersInfos> GetActivityOwners(CancellationToken cancellationToken)
            {
                return Task.FromResult(Samples.ActivityOwners());
            }

            public Task<ActivityOwnersInfos> GetActivityOwnersforBookActivityandFollowUp(CancellationToken cancellationToken)
            {
                return Task.FromResult(Samples.ActivityOwners());
            }
        }

        private sealed class MockAttachmentsService : IAttachmentsService
        {
            /// <summary>
            /// When set, GetAttachment throws InvalidOperationException at call time instead of
            /// returning a faulted task, since the method is not async; ConvertToPDF delegates to
            /// it and throws the same way.
            /// </summary>
            public bool ThrowOnGet { get; set; }

            public Task<IEnumerable<AttachmentsInfo>> GetAttachments(int caseID, CancellationToken cancellationToken, string filter = "")
            {
                // Case ID and filter are ignored, and one sample Word attachment with ID 3 is
                // always returned.
                return Task.FromResult<IEnumerable<AttachmentsInfo>>(new[]
                {
                    Samples.AttachmentInfo(3, "document.docx", "docx", "doc", 10)
                });
            }

            public Task<Stream> GetAttachment(int docID, CancellationToken cancellationToken)
            {
                if (ThrowOnGet)
                {
                    throw new InvalidOperationException("download failed");
                }
                // A new three-byte stream positioned at zero is created on each call, so a caller
                // that disposes or reads it to the end does not affect later calls.
                return Task.FromResult<Stream>(new MemoryStream(new byte[] { 1, 2, 3 }));
            }

            public Task<Stream> ConvertToPDF(int? wordDocId, CancellationToken cancellationToken)
            {
                // A null ID becomes 0, and the same bytes as a plain download come back, so no
                // conversion takes place.
                return GetAttachment(wordDocId.GetValueOrDefault(), cancellationToken);
            }
        }

        private static partial class Samples
        {
            /// <summary>
            /// The login state holds its own context from Samples.Context(), a separate object from
            /// MockLoginService.Context even if their contents are equal.
            /// </summary>
            public static LoginPersisterState LoginState()
            {
                return new LoginPersisterState
                {
                    AutoLogin = false,
                    HasAuthorizionForDocuments = true,
                    SiteCode = "wk.it",
                    UserId = 7,
                    User = Context()
                };
            }
        }
    }
}
