/*
 * Tests three view-model workflows against the shared BasicMocks: the filed new-mail view, the
 * activity-booking view, and the appointment and task views. Each test runs an async body through
 * RunOnSta and builds its view model from mock services. It awaits OnLoaded, and OnDataLoaded
 * where that view model has one, then drives properties and commands. Results are read from the
 * view model and from the strings the navigation mock records in Navigations. Events published on
 * mocks.Broker check what the view model does when it receives them, and each view model is
 * unloaded at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.Model;
using TelroVo.Kleos.Outlook.View.Shells;
using TelroVo.Kleos.Outlook.ViewModel;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Scenarios.Appointment;
using TelroVo.Kleos.Outlook.ViewModel.Scenarios.NewMail;
using TelroVo.Kleos.Outlook.ViewModel.Scenarios.Task;

namespace AddIn_Test_Project.Tests.ViewModel
{
    public partial class BasicMockedViewModelWorkflowTests
    {
        [TestMethod]
        public void NewMailFiledLoadsMailAndClosesWithBasicSideShellMock()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                // A real SideShellViewModel is built from the same mocks and placed on the
                // navigation mock, so the SideContent check after loading has a side shell to work
                // with.
                mocks.Navigation.SideShell = new SideShellViewModel(
                    mocks.Broker,
                    CultureInfo.InvariantCulture,
                    mocks.Navigation,
                    mocks.Localization,
                    mocks.Environment,
                    mocks.State);
                var window = new MockWindowService();
                var mail = Samples.MailItem();
                // The body has a line holding only a space between two text lines; the later
                // Contains checks expect both text lines to survive the body handling.
                mail.Body = "first" + System.Environment.NewLine + " " + System.Environment.NewLine + "second";
                var viewModel = new NewMailFiledViewModel(mocks.Broker, mocks.Localization, mocks.Navigation, mocks.Environment, window)
                {
                    MailItem = mail
                };

                // Loading copies the mail into the Mail* properties; AreSame expects the sender
                // and attachments to be the very instances from the mail, not copies.
                await viewModel.OnLoaded();

                Assert.AreEqual("Subject", viewModel.MailSubject);
                Assert.AreSame(mail.From, viewModel.MailSender);
                Assert.AreSame(mail.Attachments, viewModel.MailAttachments);
                Assert.IsTrue(viewModel.MailBody.Contains("first"));
                Assert.IsTrue(viewModel.MailBody.Contains("second"));
                Assert.IsNotNull(viewModel.CloseCommand);
                Assert.IsNotNull(viewModel.SideContent);
                // Loading is expected to have navigated to a view whose recorded name contains
                // IMenuViewModel.
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("IMenuViewModel")));

                // Each Mail* setter is set to fresh sample data, and the reads below check that
                // the values are kept as given.
                viewModel.MailDate = "today";
                viewModel.MailSender = Samples.RecipientInfo("sender@example.invalid", 90);
                viewModel.MailRecipients = new List<RecipientInfo> { Samples.RecipientInfo("to@example.invalid", 91) };
                viewModel.MailCC = new List<RecipientInfo> { Samples.RecipientInfo("cc@example.invalid", 92) };
                viewModel.MailBCC = new List<RecipientInfo> { Samples.RecipientInfo("bcc@example.invalid", 93) };
                viewModel.MailAttachments = new List<AttachmentsInfo> { Samples.AttachmentInfo(94, "manual", "txt", "doc", 10) };
                // BodyHandler gets a 1200-character second line, and the assertion expects the
                // returned text to contain the "[...]" marker.
                viewModel.MailBody = viewModel.BodyHandler("alpha" + System.Environment.NewLine + new string('x', 1200));

                Assert.AreEqual("today", viewModel.MailDate);
                Assert.AreEqual("sender@example.invalid", viewModel.MailSender.Email);
                Assert.IsTrue(viewModel.MailBody.Contains("[...]"));

                // Resetting the user info on the environment mock is expected to close the window
                // service passed to the view model, which Closed records.
                mocks.Environment.ResetUserInfo();
                Assert.IsTrue(window.Closed);

                await viewModel.OnUnloaded();
            });
        }

        [TestMethod]
        public void BookActivityFiltersBillingAndNavigationUseBasicMocks()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var viewModel = new BookActivityViewModel(
                    mocks.Broker,
                    mocks.State,
                    mocks.Navigation,
                    mocks.Localization,
                    mocks.Timesheets,
                    mocks.Activities,
                    mocks.Options,
                    mocks.Environment,
                    mocks.Cases)
                {
                    MailItem = Samples.MailItem(true),
                    CaseID = 1
                };
                // The dispatcher is attached before loading, and OnLoaded is awaited before
                // OnDataLoaded, in that order, so the billing items and office members exist for
                // the steps below.
                AttachDispatcher(viewModel);

                await viewModel.OnLoaded();
                await viewModel.OnDataLoaded();

                // ActiveDescriptionCommand sets AddDescription on the first billing item, and
                // RemoveCommand clears the flag and also empties any text typed into
                // DescriptionSave.
                var billing = viewModel.BillingItem.First();
                viewModel.ActiveDescriptionCommand.Execute(billing);
                Assert.IsTrue(billing.AddDescription);
                billing.DescriptionSave = "temporary note";
                viewModel.RemoveCommand.Execute(billing);
                Assert.IsFalse(billing.AddDescription);
                Assert.AreEqual(string.Empty, billing.DescriptionSave);

                // Typing a filter name clears OfficeMember and opens the drop-down. After a member
                // is picked, setting the filter back to empty clears the selection again.
                viewModel.FilterFullName = "Owner Two";
                Assert.IsNull(viewModel.OfficeMember);
                Assert.IsTrue(viewModel.DropDownOpenOnEdit);
                viewModel.OfficeMember = viewModel.OfficeMembersList.First();
                viewModel.FilterFullName = string.Empty;
                Assert.IsNull(viewModel.OfficeMember);

                // A flat, non-time-based activity type with DefaultTime 5 is selected.
                viewModel.SelectedTsActivityType = new TsActivityTypeInfo
                {
                    ID = 12,
                    Name = "Flat",
                    NameLocalized = "Flat localized",
                    IsTimeBasedCategory = false,
                    DefaultTime = 5,
                    BillingItem = new List<BillingItemInfo>
                    {
                        new BillingItemInfo
                        {
                            ID = 12,
                            IDType = 13,
                            Kind = 1,
                            Quantity = 1,
                            UnitMeasure = "Flat",
                            Description = "Flat item",
                            BillingCategory = BillingItemInfo.BillingKind.NEW
                        }
                    }
                };
                viewModel.Description = "Flat localized";
                viewModel.Duration = 2;
                // DrainDispatcher runs before the assertions so they read the state after the
                // dispatcher has been processed.
                DrainDispatcher();
                // With the flat type selected, IsTimeBased is false and the typed Duration of 2 is
                // kept rather than replaced by the default 5, and saving is allowed.
                Assert.IsFalse(viewModel.IsTimeBased);
                Assert.AreEqual(2, viewModel.Duration);
                Assert.IsTrue(viewModel.SaveActivityCommand.CanExecute(null));

                // With Action set, Discard calls it with false. With Action null, Discard is
                // expected to navigate back, recorded as "Back".
                bool? discarded = null;
                viewModel.Action = value => discarded = value;
                viewModel.DiscardCommand.Execute();
                Assert.AreEqual(false, discarded);
                viewModel.Action = null;
                viewModel.DiscardCommand.Execute();
                Assert.IsTrue(mocks.Navigation.Navigations.Contains("Back"));

                // Publishing two mails is expected to store both in MultipleMailItemSelected and
                // to navigate to case search. A single changed mail is expected to navigate to the
                // scenario choice.
                mocks.Broker.Publish<MultipleMailItemSelectedEvent, MailItemInfo[]>(new[] { Samples.MailItem(), Samples.MailItem() });
                Assert.AreEqual(2, viewModel.MultipleMailItemSelected.Length);
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("ISearchCasesViewModel")));
                mocks.Broker.Publish<MailItemChangedEvent, MailItemInfo>(Samples.MailItem());
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("IChoiceScenarioViewModel")));

                await viewModel.OnUnloaded();
            });
        }

        [TestMethod]
        public void AppointmentAndTaskCommandsUseNewMailDefaultsWithBasicMocks()
        {
            RunOnSta(async () =>
            {
                var mocks = new BasicMocks();
                var appointmentMail = Samples.MailItem(true);
                // The appointment mail has ShowAdditionalSteps on and CaseID 2. After loading, the
                // assertions expect appointment type 2 and location "Room B" from the mock data.
                appointmentMail.AdditionalInfo.ShowAdditionalSteps = true;
                var appointment = new AppointmentViewModel(
                    mocks.Broker,
                    mocks.Localization,
                    mocks.Navigation,
                    mocks.Environment,
                    mocks.Activities)
                {
                    MailItem = appointmentMail,
                    CaseID = 2
                };
                AttachDispatcher(appointment);

                await appointment.OnLoaded();
                await appointment.OnDataLoaded();
                Assert.AreEqual(2, appointment.SelectedAppointment.ID);
                Assert.AreEqual("Room B", appointment.Location);
                // The same filter rule as the booking view holds here: a typed name clears
                // OfficeMember and opens the drop-down.
                appointment.FilterFullName = "Owner Two";
                Assert.IsNull(appointment.OfficeMember);
                Assert.IsTrue(appointment.DropDownOpenOnEdit);

                // Location and Subject are emptied before AppointmentTypeChangedCommand runs. For
                // type 1 the command is then expected to fill in "Room A" and "Import
                // appointment".
                appointment.SelectedAppointment = appointment.AppointmentTypes.First(x => x.ID == 1);
                appointment.Location = string.Empty;
                appointment.Subject = string.Empty;
                appointment.AppointmentTypeChangedCommand.Execute();
                Assert.AreEqual("Room A", appointment.Location);
                Assert.AreEqual("Import appointment", appointment.Subject);

                // The start hour is 10:00 and the end hour 9:00 on the same day.
                // StartDateHourChangedCommand must leave the end hour no earlier than the start.
                appointment.StartDate = DateTime.Today;
                appointment.SelectedStartHour = DateTime.Today.AddHours(10);
                appointment.SelectedEndHour = DateTime.Today.AddHours(9);
                appointment.EndDate = DateTime.Today;
                appointment.StartDateHourChangedCommand.Execute();
                Assert.IsTrue(appointment.SelectedEndHour >= appointment.SelectedStartHour);
                // An end date one day before the start is expected to be moved by
                // EndDateChangedCommand to strictly after StartDate.
                appointment.EndDate = DateTime.Today.AddDays(-1);
                appointment.EndDateChangedCommand.Execute();
                Assert.IsTrue(appointment.EndDate > appointment.StartDate);

                bool? appointmentDiscarded = null;
                appointment.Action = value => appointmentDiscarded = value;
                appointment.DiscardCommand.Execute();
                Assert.AreEqual(false, appointmentDiscarded);
                appointment.Action = null;
                appointment.DiscardCommand.Execute();
                // After the second discard, with Action null, the navigation is expected to hold
                // "Back". The published mail change is expected to add a scenario-choice
                // navigation.
                mocks.Broker.Publish<MailItemChangedEvent, MailItemInfo>(Samples.MailItem());
                Assert.IsTrue(mocks.Navigation.Navigations.Contains("Back"));
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("IChoiceScenarioViewModel")));
                await appointment.OnUnloaded();

                var taskMail = Samples.MailItem(true);
                taskMail.AdditionalInfo.ShowAdditionalSteps = true;
                // The task view is only awaited through OnLoaded, and still selects task type 2
                // for CaseID 2.
                var task = new TaskViewModel(
                    mocks.Broker,
                    mocks.Localization,
                    mocks.Navigation,
                    mocks.Environment,
                    mocks.Activities)
                {
                    MailItem = taskMail,
                    CaseID = 2
                };
                AttachDispatcher(task);
                await task.OnLoaded();
                Assert.AreEqual(2, task.SelectedTask.ID);
                // As with the other views, a typed owner filter clears SelectedTaskOwner and opens
                // the drop-down.
                task.FilterFullName = "Owner Two";
                Assert.IsNull(task.SelectedTaskOwner);
                Assert.IsTrue(task.DropDownOpenOnEdit);
                // A TaskOwner built with "Header" is selected. After TaskOwnerChangedCommand, the
                // assertion expects SelectedTaskOwner to be valid.
                task.SelectedTaskOwner = new TaskViewModel.TaskOwner("Header");
                task.TaskOwnerChangedCommand.Execute();
                Assert.IsTrue(task.SelectedTaskOwner.IsValid);
                // Task type 3 with an empty Subject is expected to get "Import" as its subject
                // from TaskTypeChangedCommand.
                task.SelectedTask = task.TaskTypes.First(x => x.ID == 3);
                task.Subject = string.Empty;
                task.TaskTypeChangedCommand.Execute();
                Assert.AreEqual("Import", task.Subject);

                // Discard follows the same two paths as the other views: the Action is called with
                // false when set, and without an Action the view navigates.
                bool? taskDiscarded = null;
                task.Action = value => taskDiscarded = value;
                task.DiscardCommand.Execute();
                Assert.AreEqual(false, taskDiscarded);
                task.Action = null;
                task.DiscardCommand.Execute();
                // The navigations so far are dropped, so the assertion reads what the task does on the event.
                mocks.Navigation.Navigations.Clear();
                mocks.Broker.Publish<MailItemChangedEvent, MailItemInfo>(Samples.MailItem());
                Assert.IsTrue(mocks.Navigation.Navigations.Any(x => x.Contains("IChoiceScenarioViewModel")));
                await task.OnUnloaded();
            });
        }
    }
}
