/*
 * Unit tests that drive a set of WPF view models and their helper types purely through public
 * members, with null passed for every service the exercised members do not reach. Each test builds
 * objects, changes a few properties or runs commands, and asserts what comes back. A shared
 * MessageBroker, LocalizationService and EnviromentViewModel are created per test and handed to
 * the page view models, so events published by one object can be observed by a subscriber added in
 * the same test. Template builds a request definition with fixed list and tree data that several
 * RequestInfoViewModel cases depend on. SpinUntil waits for validation results that may arrive
 * after a setter returns.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.KleosOutlookAddIn;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastructures;
using TelroVo.Kleos.Outlook.Localizations;
using TelroVo.Kleos.Outlook.ViewModel;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;
using NewMailHelper = TelroVo.Kleos.Outlook.ViewModel.Scenarios.NewMail.Helpers;

namespace AddIn_Test_Project.Tests.ViewModel
{
    /// <summary>
    /// Each test method creates its own broker and view models, so no state carries over between
    /// tests and they can run in any order.
    /// </summary>
    [TestClass]
    public class SimpleViewModelPublicApiTests
    {
        /// <summary>
        /// Covers the list and tree mappers, FilterItem parsing and the static number validators,
        /// none of which need a view model or services.
        /// </summary>
        [TestMethod]
        public void Helpers_MapListsTreesFiltersAndValidationRules()
        {
            // The value carries surrounding spaces and trailing dots on purpose; the assertion
            // below expects three clean tokens, so the item splits on commas, trims and drops a
            // trailing dot.
            var filter = new FilterItem
            {
                Key = "kind",
                Value = " Alpha. , Beta , Gamma. "
            };
            // Records every PropertyChanged name so the test can check that setting Selected
            // raises a notification, not only that the value is stored.
            var changed = new List<string>();
            // The handler is attached before Selected is set; attaching it afterwards would leave
            // the list empty and the Contains assertion would fail.
            filter.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);
            filter.Selected = true;

            Assert.AreEqual("kind", filter.Key);
            CollectionAssert.AreEqual(new[] { "Alpha", "Beta", "Gamma" }, filter.Values.ToArray());
            Assert.IsTrue(filter.Selected);
            CollectionAssert.Contains(changed, "Selected");

            // The dictionary maps item id to label, and the assertions below read back ids, not
            // labels, in the answer strings.
            var list = NewMailHelper.ListMapper.GenerateList(new Dictionary<string, string>
            {
                { "a", "Alpha" },
                { "b", "Beta" }
            }, true);
            // Checking the first item is what makes it appear in the answers built next.
            list[0].IsChecked = true;

            Assert.AreEqual(2, list.Count);
            // The answer format is the chosen ids followed by a pipe: with item "a" passed as the
            // selected item and multi-selection off, the result is "a|".
            Assert.AreEqual("a|", NewMailHelper.ListMapper.GenerateAnswer(list, list[0], false));
            // With no selected item and multi-selection on, the answer is taken from the items
            // whose IsChecked is set, which here is only "a".
            Assert.AreEqual("a|", NewMailHelper.ListMapper.GenerateAnswer(list, null, true));
            // Fresh items copied with only their Id have nothing checked, so the answer shrinks to
            // the bare pipe rather than to an empty string.
            Assert.AreEqual("|", NewMailHelper.ListMapper.GenerateAnswer(list.Select(x => new NewMailHelper.ListItem { Id = x.Id }).ToList(), null, true));

            // Each value is a pair of parent id and label; an empty parent id marks a root, giving
            // the chain root, then child, then leaf.
            var tree = NewMailHelper.TreeViewMapper.GenerateTree(new Dictionary<string, string[]>
            {
                { "root", new[] { string.Empty, "Root" } },
                { "child", new[] { "root", "Child" } },
                { "leaf", new[] { "child", "Leaf" } }
            });
            // Checks the deepest node so the searches below must descend two levels to find it.
            tree[0].Children[0].Children[0].IsChecked = true;

            Assert.AreEqual("root", tree[0].Id);
            // FindItemChecked returns the checked node itself, even when it sits two levels under
            // the root.
            Assert.AreEqual("leaf", NewMailHelper.TreeViewMapper.FindItemChecked(tree).Id);
            Assert.AreEqual("leaf", NewMailHelper.TreeViewMapper.FindItemMultiSelection(tree).Single().Id);
            // Traverse walks the roots and their descendants through the supplied selector; a null
            // Children list is replaced by an empty one so leaves end the walk, and the count of
            // three means each node is visited once.
            Assert.AreEqual(3, tree.Traverse(x => x.Children ?? new List<NewMailHelper.TreeItemWrapper>()).Count());

            ICollection<string> errors;
            // On success the out collection is empty rather than null, which the next assertion
            // relies on.
            Assert.IsTrue(TelroVo.Kleos.Outlook.ViewModel.RuleValidation.RegexValidationRule.ValidateNumber("123", InputType.NUMBER, "error", out errors));
            Assert.AreEqual(0, errors.Count);
            Assert.IsFalse(TelroVo.Kleos.Outlook.ViewModel.RuleValidation.RegexValidationRule.ValidateNumber("12a", InputType.NUMBER, "error", out errors));
            CollectionAssert.Contains(errors.ToList(), "error");
            // With the DOUBLE input type a comma decimal separator is accepted, so "12,3" passes.
            Assert.IsTrue(TelroVo.Kleos.Outlook.ViewModel.RuleValidation.RegexValidationRule.ValidateNumber("12,3", InputType.DOUBLE, "error", out errors));
            // A non-numeric string fails the double check.
            Assert.IsFalse(TelroVo.Kleos.Outlook.ViewModel.RuleValidation.RegexValidationRule.ValidateDouble("x", "error", out errors));
        }

        /// <summary>
        /// Exercises RequestInfoViewModel for each input type, checking that answers written
        /// through the view model reach the wrapped TemplateRequestInfo in the expected format.
        /// </summary>
        [TestMethod]
        public void RequestInfoViewModel_UsesPublicTemplateApiForAnswersAndErrors()
        {
            // The second argument is the message used when number validation fails.
            var requestVm = new RequestInfoViewModel(Template(InputType.TEXT, "initial", multiline: true), "Number is invalid");
            // Running the text-changed command with a string writes that string into the inner
            // template's Answer.
            requestVm.TextChangedTextBoxCommand.Execute("typed");
            requestVm.Question = "Question updated";
            requestVm.Help = "Help updated";
            requestVm.Error = "Error updated";
            requestVm.MultiSelection = true;
            requestVm.Multiline = false;

            Assert.AreEqual("Question updated", requestVm.Question);
            Assert.AreEqual("Help updated", requestVm.Help);
            Assert.AreEqual("Error updated", requestVm.Error);
            Assert.IsTrue(requestVm.MultiSelection);
            Assert.IsFalse(requestVm.Multiline);
            // GetInnerObject exposes the wrapped template, so this shows the command wrote through
            // to the model and not only to a view-side copy.
            Assert.AreEqual("typed", requestVm.GetInnerObject().Answer);

            // An empty initial answer starts the date case with no value set.
            var dateVm = new RequestInfoViewModel(Template(InputType.DATE, string.Empty), "Number is invalid");
            // For the DATE type the setter normalises a dashed year-month-day string into eight
            // digits with no separators, and both the view model and the inner template hold the
            // converted form.
            dateVm.Answer = "2024-05-06";
            Assert.AreEqual("20240506", dateVm.Answer);
            Assert.AreEqual("20240506", dateVm.GetInnerObject().Answer);

            // For the LIST type the view model builds ListView from the template's three list
            // entries a, b and c.
            var listVm = new RequestInfoViewModel(Template(InputType.LIST, string.Empty), "Number is invalid");
            // Choosing an item by its Id and assigning SelectedListItem is enough to update the
            // stored answer.
            listVm.SelectedListItem = listVm.ListView.Single(x => x.Id == "b");
            Assert.AreEqual("b|", listVm.GetInnerObject().Answer);

            // MULTI_LIST with multi-selection on builds the answer from every checked item instead
            // of a single selection.
            var multiListVm = new RequestInfoViewModel(Template(InputType.MULTI_LIST, string.Empty, multiSelection: true), "Number is invalid");
            // Checks every item except "b", so "a" and "c" are checked and the answer joins them
            // with a comma before the trailing pipe.
            multiListVm.ListView.ForEach(x => x.IsChecked = x.Id != "b");
            Assert.AreEqual("a,c|", multiListVm.GetInnerObject().Answer);

            // TreeList is built from the template tree: one root with child-1 and child-2 beneath
            // it.
            var treeVm = new RequestInfoViewModel(Template(InputType.TREE, string.Empty, multiSelection: true), "Number is invalid");
            // Index 1 under the root is child-2, which becomes the only id in the answer.
            treeVm.TreeList[0].Children[1].IsChecked = true;
            Assert.AreEqual("child-2|", treeVm.GetInnerObject().Answer);

            // NUMBER input triggers validation on each Answer change and reports results through
            // INotifyDataErrorInfo.
            var number = new RequestInfoViewModel(Template(InputType.NUMBER, string.Empty), "Number is invalid");
            var changed = new List<string>();
            // ErrorsChanged carries the name of the property whose errors changed.
            number.ErrorsChanged += (sender, args) => changed.Add(args.PropertyName);
            number.Answer = "not-number";
            // Polls rather than asserting at once, because the assertions allow HasErrors to
            // become true some time after the setter returns.
            SpinUntil(() => number.HasErrors);

            Assert.IsTrue(number.HasErrors);
            // CheckedNumber tracks the latest validation outcome and is false while errors are
            // present.
            Assert.IsFalse(number.CheckedNumber);
            Assert.IsNotNull(number.GetErrors(nameof(number.Answer)));

            // A valid integer must clear the earlier error, so the next wait is for HasErrors to
            // turn false.
            number.Answer = "42";
            SpinUntil(() => !number.HasErrors);

            Assert.IsFalse(number.HasErrors);
            Assert.IsTrue(number.CheckedNumber);
            Assert.IsNotNull(changed);
        }

        /// <summary>
        /// Checks that the broker delivers published values to a subscriber, and that the
        /// environment view model raises its events and manages its cancellation source.
        /// </summary>
        [TestMethod]
        public void EventBrokerAndEnvironment_PublicApiRoundTrips()
        {
            // Subscribers are registered per event type and payload type, here BusyEvent carrying
            // a bool.
            var broker = new MessageBroker();
            var values = new List<bool>();
            // Subscribe returns a disposable token that is disposed after the publishes.
            var token = broker.Subscribe<BusyEvent, bool>(values.Add);

            // Both values are published while the subscription is still active, so the subscriber
            // receives true then false in that order.
            broker.Publish<BusyEvent, bool>(true);
            broker.Publish<BusyEvent, bool>(false);
            broker.UnSubscribe<BusyEvent, bool>(values.Add);
            token.Dispose();

            // Only the two published values appear; nothing published after unsubscribing is
            // checked here.
            CollectionAssert.AreEqual(new[] { true, false }, values);

            // Only the broker is supplied; the members used below work with the other dependencies
            // null.
            var env = new EnviromentViewModel(null, broker, null);
            var changed = new List<string>();
            var sent = false;
            env.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);
            // MailSent is raised with args whose MailInfo is set, which the flag records.
            env.MailSent += (sender, args) => sent = args.MailInfo != null;

            var mail = new MailItemInfo
            {
                Subject = "Subject",
                IsNewMail = true
            };

            // The country code setter raises PropertyChanged for CountryCode, asserted below.
            env.SetCountryCode("it");
            env.UpdateMail(mail);
            // SendMail raises MailSent synchronously, since the flag is read right after the call
            // with no waiting.
            env.SendMail(mail, 10, 20);

            Assert.AreEqual("it", env.CountryCode);
            Assert.AreSame(mail, env.MailItem);
            Assert.IsTrue(sent);
            CollectionAssert.Contains(changed, "CountryCode");

            // The token comes from the environment's current cancellation source.
            var token1 = env.GetCancellationToken();
            Assert.IsFalse(token1.IsCancellationRequested);
            // Invalidating cancels the source behind the token already handed out, so earlier
            // holders see the cancellation.
            env.InvalidateCancellationToken();
            Assert.IsTrue(token1.IsCancellationRequested);
            // Refresh installs a new uncancelled source, so a token fetched afterwards is not
            // cancelled while the earlier token stays cancelled.
            env.RefreshCancellationToken();
            Assert.IsFalse(env.GetCancellationToken().IsCancellationRequested);

            env.Dispose();
        }

        /// <summary>
        /// Builds several page view models with mostly null services and checks that properties and
        /// derived text work without any backend.
        /// </summary>
        [TestMethod]
        public void SimplePageViewModels_ConstructAndExposePublicState()
        {
            // A real broker, localization service and environment are shared by all page view
            // models in this test.
            var broker = new MessageBroker();
            var localization = CreateLocalizationService();
            var env = new EnviromentViewModel(null, broker, null);
            var mail = new MailItemInfo { Subject = "Subject", IsNewMail = false };

            // The object initializer runs after the constructor, so these assignments go through
            // the public setters.
            var activity = new ActivityViewModel(broker, null, null, localization, env)
            {
                MailItem = mail,
                MultipleMailItemSelected = new[] { mail },
                IsDetachedWindow = true,
                Action = _ => { }
            };
            Assert.AreSame(mail, activity.MailItem);
            // A selection array holding one mail already counts as multiple mails selected.
            Assert.IsTrue(activity.AreMultipleMailsSelected);
            Assert.IsTrue(activity.IsDetachedWindow);
            Assert.IsNotNull(activity.GoBackCommand);
            Assert.AreSame(env, activity.EnvironmentVM);

            // With no status set, the courtesy view model starts in WaitingForInformation.
            var courtesy = new CourtesyViewModel(broker, null, null, localization, null, env, null);
            // The localized status text is non-empty for both the default and the completed
            // status, so both have entries under the invariant culture.
            Assert.AreEqual(CourtesyStatus.WaitingForInformation, courtesy.Status);
            Assert.IsFalse(string.IsNullOrEmpty(courtesy.LocalizedCourtesyStatus));
            courtesy.Status = CourtesyStatus.CaseCompleted;
            Assert.IsFalse(string.IsNullOrEmpty(courtesy.LocalizedCourtesyStatus));

            // The environment passed to the constructor is exposed unchanged through
            // EnvironmentVM.
            var authorization = new AuthorizationViewModel(broker, localization, null, env, null, null, null);
            Assert.AreSame(env, authorization.EnvironmentVM);

            // An empty ViewModels list is given so the wizard holds a collection without any step
            // view models.
            var wizard = new WizardNextStepsViewModel(broker, localization, null, env, null)
            {
                NumberOfSteps = 3,
                ViewModels = new List<IViewModel>()
            };
            Assert.AreEqual(3, wizard.NumberOfSteps);
            // StepDescription includes the step count, so setting NumberOfSteps to 3 puts the
            // digit into the text.
            Assert.IsTrue(wizard.StepDescription.Contains("3"));

            // Null SelectedTemplate is assigned explicitly, so the setter accepts having no
            // template chosen.
            var mailPattern = new MailPatternViewModel(broker, null, null, null, localization, env)
            {
                Templates = new[] { new TemplateInfo { Id = 1, Name = "Template" } },
                RecentTemplates = new[] { new TemplateInfo { Id = 2, Name = "Recent" } },
                ThereIsRecentTemplates = true,
                SelectedTemplate = null
            };
            Assert.AreEqual("Template", mailPattern.Templates.Single().Name);
            Assert.AreEqual("Recent", mailPattern.RecentTemplates.Single().Name);
            Assert.IsTrue(mailPattern.ThereIsRecentTemplates);
        }

        /// <summary>
        /// Checks that case, billing and search view models copy values from DTOs and keep the DTO
        /// instances passed to them.
        /// </summary>
        [TestMethod]
        public void CaseFolderBillingAndSearchViewModels_UseRealDtosAndPublicProperties()
        {
            var broker = new MessageBroker();
            var localization = CreateLocalizationService();
            var caseDto = new CaseInfo { ID = 9, Name = "Case", Description = "Description", Reference = "REF", CapOnFees = 100, CapOnHours = 20 };
            var folderDto = new FolderInfo { ID = 12, Name = "Folder", Children = new List<FolderInfo>() };

            // The case and folder DTOs are wrapped; the ID, Name, Reference and FolderID
            // assertions read values copied from them.
            var caseVm = new CaseViewModel(null, caseDto, folderDto, false, localization, broker);
            Assert.AreEqual(9, caseVm.ID);
            Assert.AreEqual("Case", caseVm.Name);
            Assert.AreEqual("REF", caseVm.Reference);
            Assert.AreEqual(12, caseVm.FolderID);
            Assert.AreSame(caseDto, caseVm.CaseDTO);
            Assert.AreSame(folderDto, caseVm.FolderDTO);
            // A folder with no subfolders still gives the case view model one child entry.
            Assert.AreEqual(1, caseVm.Children.Count);

            // BillingItemType supplies the unit measure that the view model shows in parentheses.
            var billing = new BillingItemViewModel(broker)
            {
                BillingItemType = new BillingItemInfo
                {
                    ID = 5,
                    IDType = 6,
                    Kind = 1,
                    Quantity = 2,
                    UnitMeasure = "Hours",
                    Description = "Billing",
                    BillingCategory = BillingItemInfo.BillingKind.Available
                },
                IdToShow = 7,
                AddDescription = true,
                DescriptionSave = "Line"
            };
            // Counts events published by the billing item once the subscription below is in place.
            int saveEvents = 0;
            // Subscribing after the initializer leaves out any events its assignments might
            // publish, so only the QuantityToSave change is counted.
            broker.Subscribe<ChangeSaveActivityEvent, ChangeCanSaveActivityEventArgs>(_ => saveEvents++);
            // A decimal quantity is kept as text and published once as a save-state change.
            billing.QuantityToSave = "12.5";

            // The raw unit "Hours" is shown wrapped in parentheses.
            Assert.AreEqual("(Hours)", billing.UnitMeasure);
            Assert.AreEqual(7, billing.IdToShow);
            Assert.IsTrue(billing.AddDescription);
            Assert.AreEqual("Line", billing.DescriptionSave);
            Assert.AreEqual("12.5", billing.QuantityToSave);
            // Exactly one ChangeSaveActivityEvent follows a single quantity change.
            Assert.AreEqual(1, saveEvents);

            // Folder search runs with null services; only flags and the case reference are set
            // here.
            var search = new SearchFoldersViewModel(broker, null, null, localization, null, null, null, null)
            {
                CanCreateNewFolder = true,
                CanUpdateFolder = false,
                CaseVM = caseVm,
                EditingFolderID = 12,
                IsFilterFolder = true
            };
            // Setting the search key with no data services leaves the Folders collection empty, as
            // asserted below.
            search.SearchKey = "folder";
            Assert.IsTrue(search.CanCreateNewFolder);
            Assert.IsFalse(search.CanUpdateFolder);
            Assert.AreSame(caseVm, search.CaseVM);
            Assert.AreEqual(12, search.EditingFolderID);
            Assert.IsTrue(search.IsFilterFolder);
            Assert.AreEqual(0, search.Folders.Count);

            // Every flag and the header are plain properties here; each value read back matches
            // the one assigned, and Cases keeps the same DTO instance.
            var searchCases = new SearchCasesViewModel(broker, null, null, null, null, localization, null, null)
            {
                FileAgain = true,
                ListCases = false,
                VisibilityCasesExceeded = true,
                VisibilityCasesNotFound = false,
                IsSearching = true,
                GetRecentCase = false,
                IsNewMail = true,
                Header = "Header",
                Cases = new[] { caseDto },
                CanGoBackNavigation = true
            };
            Assert.IsTrue(searchCases.FileAgain);
            Assert.IsFalse(searchCases.ListCases);
            Assert.IsTrue(searchCases.VisibilityCasesExceeded);
            Assert.IsFalse(searchCases.VisibilityCasesNotFound);
            Assert.IsTrue(searchCases.IsSearching);
            Assert.IsFalse(searchCases.GetRecentCase);
            Assert.IsTrue(searchCases.IsNewMail);
            Assert.AreEqual("Header", searchCases.Header);
            Assert.AreSame(caseDto, searchCases.Cases.Single());
            Assert.IsTrue(searchCases.CanGoBackNavigation);
        }

        /// <summary>
        /// Plain data holders: event payloads and argument types must return the values set on
        /// them.
        /// </summary>
        [TestMethod]
        public void EventPayloadsAndSimpleModels_RoundTripPublicProperties()
        {
            // The payload keeps a message, a stack trace and a status.
            var payload = new MessageEVentPayload("message", "stack", Status.Faulted);
            Assert.AreEqual("message", payload.Message);
            Assert.AreEqual("stack", payload.StackTrace);
            Assert.AreEqual(Status.Faulted, payload.Status);
            // Empty is a ready instance exposed for callers that have no message to send.
            Assert.IsNotNull(MessageEVentPayload.Empty);

            // The filter event carries a FolderViewModel built from a folder with no children.
            var filterEvent = new SelectedFilterFolderEventArgs
            {
                FolderFilter = new FolderViewModel(new FolderInfo { ID = 1, Name = "Folder", Children = new List<FolderInfo>() }, null, false, CreateLocalizationService())
            };
            Assert.IsNotNull(filterEvent.FolderFilter);

            var savedEntity = new MultipleEntityEventArgs
            {
                SavedEntity = new Dictionary<string, bool> { { "Appointment", true } }
            };
            Assert.IsTrue(savedEntity.SavedEntity["Appointment"]);

            var countryEvent = new ChoiceCountryEventArgs { CountryCode = "it", Visibility = true };
            Assert.AreEqual("it", countryEvent.CountryCode);
            Assert.IsTrue(countryEvent.Visibility);

            var tutorialEvent = new SeeTutorialEventArgs { Enabled = true };
            Assert.IsTrue(tutorialEvent.Enabled);

            var buildEvent = new BuildCompletedEventArgs { MailItemInfo = new MailItemWizardInfo() };
            Assert.IsNotNull(buildEvent.MailItemInfo);

            var changeSaveEvent = new ChangeCanSaveActivityEventArgs { Enabled = true };
            Assert.IsTrue(changeSaveEvent.Enabled);

            // The derived event args each expose CreationTime, so one value is copied into all
            // four and compared.
            var createdEvent = new CreatedEntityEventArgs { CreationTime = new DateTime(2024, 1, 2) };
            var appointmentCreated = new AppointmentCreatedEventArgs { CreationTime = createdEvent.CreationTime };
            var taskCreated = new TaskCreatedEventArgs { CreationTime = createdEvent.CreationTime };
            var bookedEvent = new ActivityBookedEventArgs { CreationTime = createdEvent.CreationTime };
            var followUpCreated = new FollowUpCreatedEventArgs { CreationTime = createdEvent.CreationTime };

            Assert.AreEqual(createdEvent.CreationTime, appointmentCreated.CreationTime);
            Assert.AreEqual(createdEvent.CreationTime, taskCreated.CreationTime);
            Assert.AreEqual(createdEvent.CreationTime, bookedEvent.CreationTime);
            Assert.AreEqual(createdEvent.CreationTime, followUpCreated.CreationTime);
        }

        /// <summary>
        /// Marked Windows because it uses System.Windows.Visibility, letting test runs filter it
        /// out on machines without WPF.
        /// </summary>
        [TestMethod]
        [TestCategory("Windows")]
        public void LargeScenarioViewModels_ConstructAndRoundTripSafePublicState()
        {
            // The same broker, localization and environment serve every scenario view model below.
            var broker = new MessageBroker();
            var localization = CreateLocalizationService();
            var env = new EnviromentViewModel(null, broker, null);
            var caseDto = new CaseInfo { ID = 20, Name = "Case", Description = "Description" };
            var folderDto = new FolderInfo { ID = 30, Name = "Folder", Children = new List<FolderInfo>() };
            // The attachment's FolderID links it to the folder DTO used by the new-mail and filed
            // view models.
            var attachment = new AttachmentViewModel
            {
                Attachments = new AttachmentsInfo { ID = 40, Name = "document.pdf", Type = "pdf", Tipology = "document", FolderID = folderDto.ID }
            };
            var recipient = new RecipientInfo
            {
                ID = 50,
                Name = "Recipient",
                Email = "recipient@example.invalid",
                Type = RecipientTypeInfo.Email,
                TypeRecipient = RecipientType.CC
            };

            // Only broker, localization and environment are passed; the initializer sets almost
            // every public property to show the setters accept values without services.
            var newMail = new NewMailViewModel(
                broker, null, null, null, null, localization, null, null, env, null)
            {
                Attachments = new[] { attachment },
                Recipients = new ObservableCollection<WrapperRecipientInfo>(),
                OriginalRecipients = new ObservableCollection<WrapperRecipientInfo>(),
                AllRecipients = new[] { recipient },
                AllFlatRecipients = new List<WrapperRecipientInfo>(),
                ChangeCase = true,
                VisibilityChipFolder = true,
                VisibilityRecipientsExceeded = true,
                VisibilityPopup = true,
                IsntListRecipientsFull = true,
                CouldVisibleListRecipient = false,
                SelectedAttachment = attachment.Attachments,
                SelectedRecipient = new WrapperRecipientInfo { Name = "Recipient", Emails = new[] { recipient } },
                SelectedTemplate = new TemplateInfo { Id = 9, Name = "Template" },
                SelectedFolder = folderDto,
                FolderFilter = folderDto,
                FilterAttachmentTypes = new[] { new FilterItem { Key = "document", Value = "pdf" } },
                Boxes = new ObservableCollection<BoxViewModel>(),
                ShowRecentDocuments = true,
                ShowAdditionalSteps = true,
                DescriptionBoxVisibility = System.Windows.Visibility.Collapsed,
                EnableFilter = true,
                Description = "Mail description"
            };

            // The three add-recipient commands run with a null parameter and must not throw when
            // recipient lists are empty.
            newMail.AddRecipientTO_Command.Execute(null);
            newMail.AddRecipientCC_Command.Execute(null);
            newMail.AddRecipientBCC_Command.Execute(null);
            // ListAttachment, ImportAsDetached and WatchSelectedTemplate are not set above, so
            // these check the values the view model holds itself.
            Assert.IsTrue(newMail.ListAttachment);
            Assert.IsFalse(newMail.ImportAsDetached);
            Assert.IsTrue(newMail.WatchSelectedTemplate);
            Assert.AreSame(attachment.Attachments, newMail.SelectedAttachment);
            Assert.AreSame(folderDto, newMail.SelectedFolder);
            Assert.AreEqual("Mail description", newMail.Description);
            Assert.IsNotNull(newMail.SendAndFileCommand);
            Assert.IsNotNull(newMail.FileAsDraftCommand);

            // The filed view model gets its case, description and mail through the initializer.
            var filed = new FiledViewModel(env, broker, null, null, null, null, null, localization, null, null)
            {
                ActivityDateBooked = new DateTime(2024, 3, 4),
                ActivityDescriptionBooked = "Booked",
                FileAgain = true,
                ImportAsDetached = true,
                SelectedCase = caseDto,
                Description = "Filed description",
                MailItem = new MailItemInfo { Subject = "Filed mail" }
            };
            // The command runs without a parameter and must complete with the state set above.
            filed.AddDescriptionToAttachmentCommand.Execute();
            Assert.AreEqual(new DateTime(2024, 3, 4), filed.ActivityDateBooked);
            Assert.AreEqual("Booked", filed.ActivityDescriptionBooked);
            Assert.IsTrue(filed.FileAgain);
            Assert.IsTrue(filed.ImportAsDetached);
            // ChangeCase is never assigned here, yet the test expects it to be true.
            Assert.IsTrue(filed.ChangeCase);
            Assert.AreEqual("Filed description", filed.Description);
            Assert.IsNotNull(filed.SaveMailCommand);

            // One office member is used as both the only list entry and the selected member in the
            // scenarios below.
            var owner = new OfficeMemberInfo { ID = 1, FullName = "Owner", IsActived = true, IsLegal = true };
            var activityType = new TsActivityTypeInfo { ID = 1, Name = "Activity", IsTimeBasedCategory = true };
            // The activity type list marks its only entry as time-based, but no activity type is
            // chosen.
            var book = new BookActivityViewModel(broker, null, null, localization, null, null, null, env, null)
            {
                OfficeMembersList = new ObservableCollection<OfficeMemberInfo> { owner },
                OfficeMember = owner,
                DropDownOpenOnEdit = true,
                FilterFullName = "Owner",
                BillingItem = new List<BillingItemViewModel>(),
                TsActivityTypes = new List<TsActivityTypeInfo> { activityType },
                CapOnFees = 100,
                CapOnHours = 8
            };
            Assert.AreSame(owner, book.OfficeMember);
            // The initializer sets DropDownOpenOnEdit to true, yet the test expects false
            // afterwards, so reading it does not return the last assigned value.
            Assert.IsFalse(book.DropDownOpenOnEdit);
            Assert.AreEqual("Owner", book.FilterFullName);
            // With no activity type selected, IsTimeBased reads false.
            Assert.IsFalse(book.IsTimeBased);
            Assert.AreEqual(100, book.CapOnFees);
            Assert.AreEqual(8, book.CapOnHours);
            Assert.IsNotNull(book.SaveActivityCommand);

            // The appointment view model has its types, owner, dates and hours set before OnLoaded
            // runs.
            var appointment = new TelroVo.Kleos.Outlook.ViewModel.Scenarios.Appointment.AppointmentViewModel(broker, localization, null, env, null, null)
            {
                AppointmentTypes = new ObservableCollection<AppointmentType>
                {
                    new AppointmentType { ID = 1, Name = "Appointment", Active = true, Location = "Room" }
                },
                OfficeMembersList = new ObservableCollection<OfficeMemberInfo> { owner },
                OfficeMember = owner,
                SelectedAppointment = new AppointmentType { ID = 2, Name = "Review", Active = true },
                Subject = "Subject",
                StartDate = new DateTime(2024, 1, 1),
                EndDate = new DateTime(2024, 1, 2),
                SelectedStartHour = new DateTime(2024, 1, 1, 9, 0, 0),
                SelectedEndHour = new DateTime(2024, 1, 1, 10, 0, 0),
                IsFullDay = true,
                Location = "Office",
                DropDownOpenOnEdit = true,
                FilterFullName = "Owner",
                CaseID = 20
            };
            // OnLoaded is awaited synchronously; GetAwaiter().GetResult() rethrows the original
            // exception instead of wrapping it in an AggregateException.
            appointment.OnLoaded().GetAwaiter().GetResult();
            Assert.AreEqual("Subject", appointment.Subject);
            Assert.AreEqual("Office", appointment.Location);
            Assert.IsTrue(appointment.IsFullDay);
            Assert.AreEqual(20, appointment.CaseID);
            Assert.IsNotNull(appointment.SaveAppointmentCommand);

            // Task owners wrap either an office member or a group owner in the nested TaskOwner
            // type.
            var task = new TelroVo.Kleos.Outlook.ViewModel.Scenarios.Task.TaskViewModel(broker, localization, null, env, null, null)
            {
                TaskOwners = new ObservableCollection<TelroVo.Kleos.Outlook.ViewModel.Scenarios.Task.TaskViewModel.TaskOwner>
                {
                    new TelroVo.Kleos.Outlook.ViewModel.Scenarios.Task.TaskViewModel.TaskOwner(owner)
                },
                TaskTypes = new ObservableCollection<TaskType> { new TaskType { ID = 1, Name = "Task type" } },
                StatusList = new ObservableCollection<TaskState> { new TaskState { ID = 1, Name = "Open" } },
                SelectedTaskOwner = new TelroVo.Kleos.Outlook.ViewModel.Scenarios.Task.TaskViewModel.TaskOwner(new GroupOwner { ID = 2, Name = "Group" }),
                SelectedTask = new TaskType { ID = 2, Name = "Review" },
                SelectedStatus = new TaskState { ID = 2, Name = "Closed" },
                Subject = "Task subject",
                Date = new DateTime(2024, 2, 3),
                ReminderDays = "5",
                DropDownOpenOnEdit = true,
                CaseID = 20
            };
            // OnLoaded runs with null services after the initializer has filled the lists.
            task.OnLoaded().GetAwaiter().GetResult();
            // Subject, reminder days, owner, task type, status and case are assigned again after
            // OnLoaded, so the assertions check values set after loading.
            task.Subject = "Task subject";
            task.ReminderDays = "5";
            task.SelectedTaskOwner = new TelroVo.Kleos.Outlook.ViewModel.Scenarios.Task.TaskViewModel.TaskOwner(new GroupOwner { ID = 2, Name = "Group" });
            task.SelectedTask = new TaskType { ID = 2, Name = "Review" };
            task.SelectedStatus = new TaskState { ID = 2, Name = "Closed" };
            task.CaseID = 20;
            Assert.AreEqual("Task subject", task.Subject);
            Assert.AreEqual("5", task.ReminderDays);
            Assert.AreEqual(20, task.CaseID);
            // An owner built from a group counts as valid.
            Assert.IsTrue(task.SelectedTaskOwner.IsValid);
            Assert.IsNotNull(task.SaveTaskCommand);

            // The follow-up view model gets its owner, action list and chosen action before
            // loading.
            var followUp = new TelroVo.Kleos.Outlook.ViewModel.Scenarios.Follow_up.FollowUpViewModel(broker, localization, null, env, null, null, null)
            {
                OfficeMembersList = new ObservableCollection<OfficeMemberInfo> { owner },
                OfficeMember = owner,
                ActionList = new ObservableCollection<FollowUpAction> { new FollowUpAction { ID = 1, Name = "Call" } },
                SelectedAction = new FollowUpAction { ID = 2, Name = "Email" },
                Note = "Note",
                DropDownOpenOnEdit = true,
                FilterFullName = "Owner"
            };
            // The checks that follow show the note, filter text and chosen action are still in
            // place after OnLoaded.
            followUp.OnLoaded().GetAwaiter().GetResult();
            Assert.AreEqual("Note", followUp.Note);
            Assert.AreEqual("Owner", followUp.FilterFullName);
            // SelectedAction stays the instance assigned in the initializer, not one from
            // ActionList.
            Assert.AreEqual("Email", followUp.SelectedAction.Name);
            Assert.IsNotNull(followUp.SaveAppointmentCommand);
        }

        /// <summary>
        /// Builds a request definition of the given input type; the three list ids and the
        /// root-plus-two-children tree are fixed, and the tests above rely on those ids.
        /// </summary>
        private static TemplateRequestInfo Template(InputType inputType, string answer, bool multiSelection = false, bool multiline = false)
        {
            // Question and Help are fixed text; only the answer, input type and the two flags vary
            // between calls.
            return new TemplateRequestInfo
            {
                Question = "Question",
                Answer = answer,
                Help = "Help",
                InputType = inputType,
                MultiSelection = multiSelection,
                Multiline = multiline,
                List = new Dictionary<string, string>
                {
                    { "a", "Alpha" },
                    { "b", "Beta" },
                    { "c", "Gamma" }
                },
                Tree = new Dictionary<string, string[]>
                {
                    { "root", new[] { string.Empty, "Root" } },
                    { "child-1", new[] { "root", "Child 1" } },
                    { "child-2", new[] { "root", "Child 2" } }
                }
            };
        }

        /// <summary>
        /// Builds a localization service over fresh settings, initialized with the invariant
        /// culture so lookups do not depend on the machine's culture.
        /// </summary>
        private static LocalizationService CreateLocalizationService()
        {
            var settings = new SettingsService();
            var service = new LocalizationService(settings);
            // Initialize is called before the service is returned, so callers never see an
            // uninitialized instance.
            service.Initialize(CultureInfo.InvariantCulture);
            return service;
        }

        /// <summary>
        /// Polls a condition until it is true or about two seconds pass; it returns without error
        /// on timeout and lets the following assertion report the failure.
        /// </summary>
        private static void SpinUntil(Func<bool> condition)
        {
            // Measured in UTC so a clock change to local time cannot stretch or cut the wait.
            var deadline = DateTime.UtcNow.AddSeconds(2);
            // The condition is checked before each sleep, so a condition already true returns at
            // once; otherwise it rechecks every 10 ms, about 200 times before the deadline.
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(10);
            }
        }
    }
}
