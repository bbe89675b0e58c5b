/*
 * Builds fixed sample data for the view model workflow tests: a user context, a mail item with
 * stubbed wrapper callbacks, cases, folders, attachments, templates, recipients, activity types
 * and owners. Each factory returns a new object on every call, so a test can change its copy
 * without touching another test's data. The builders lean on each other: MailItem takes its case
 * from CaseInfo and its folder from Folders, and CaseInfo and TemplateInfo also call Folders, so a
 * change to the folder tree shows up in all of them. CreateTempFile writes real files under the
 * system temp directory for every path the mail item hands out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.ViewModel;

namespace AddIn_Test_Project.Tests.ViewModel
{
    public partial class BasicMockedViewModelWorkflowTests
    {
        private static partial class Samples
        {
            /// <summary>
            /// The only grants are the three object type operations below, with no module grants,
            /// so any permission check in a test sees exactly these strings; the Guid and session
            /// 123 stay the same on every call.
            /// </summary>
            public static WkContext Context() =>
                new WkContext
                {
                    UserName = "tester",
                    Site = "site.example",
                    SessionID = 123,
                    ContextId = Guid.Parse("11111111-1111-1111-1111-111111111111"),
                    Permissions = new WKPermission
                    {
                        ModuleGrants = new List<string>(),
                        ObjectTypeOperationGrants = new List<string>
                        {
                            "calendar/new",
                            "task/new",
                            "timesheet/new"
                        }
                    }
                };

            /// <summary>
            /// newMail is the only input used. Every other field is fixed, so two calls differ only in
            /// IsNewMail and in their temp file paths.
            /// </summary>
            public static MailItemInfo MailItem(bool newMail = false, bool withAttachment = false)
            {
                // Most of these lambdas do nothing or return their argument unchanged. The first
                // one makes a new temp file ending in .eml when the format is MailFormat.Eml and
                // in .msg otherwise. The attachment lambda names its file from the attachment Type
                // and falls back to "tmp" when Type is null, so a Type of "pdf" gives ".pdf". The
                // lambda that takes onMailSent blocks on the returned task, so that callback has
                // finished before the call returns.
                var wrapped = new MailItemWrappedInfo(
                    (format, html) => CreateTempFile(format == MailFormat.Eml ? ".eml" : ".msg"),
                    recipient => { },
                    recipient => { },
                    subject => subject,
                    body => body,
                    () => "<html></html>",
                    propertyName => null,
                    priority => priority,
                    path => { },
                    attachment => CreateTempFile("." + (attachment.Type ?? "tmp")),
                    () => "thread",
                    (mail, onMailSent) => onMailSent(mail).GetAwaiter().GetResult(),
                    propertyName => null,
                    mail => { },
                    (exception, mail) => { },
                    category => category,
                    (word, pdf, path) => { },
                    closeOption => { },
                    mail => { },
                    show => { },
                    (body, constant) => { },
                    () => { });

                // From and the single TO entry are the same recipient, ID 4. The one attachment,
                // ID 3, sits in folder 10, which is the Root folder from Folders and also the
                // FolderID set here, and CaseID 1 matches the CaseInfo(1) attached below.
                var mailItem = new MailItemInfo(wrapped)
                {
                    Subject = "Subject",
                    Body = "Body",
                    BodyHtml = "<html></html>",
                    From = RecipientInfo("recipient@example.invalid", 4),
                    TO = new List<RecipientInfo> { RecipientInfo("recipient@example.invalid", 4) },
                    CC = new List<RecipientInfo>(),
                    BCC = new List<RecipientInfo>(),
                    Attachments = new List<AttachmentsInfo> { AttachmentInfo(3, "document.docx", "docx", "doc", 10) },
                    UserProperties = new List<Tuple<string, object>>(),
                    BoxType = FolderType.Inbox,
                    IsNewMail = newMail,
                    CaseID = 1,
                    FolderID = 10,
                    DocumentId = 9,
                    Description = "Description",
                    EntryId = "entry",
                    NotCheckFollowUp = false
                };

                // Gives the wrapper a real .msg file on disk, so code that reads the mail's path
                // finds a file there; each call creates another one, and nothing in these samples
                // deletes it.
                wrapped.SetPath(CreateTempFile(".msg"));
                // CaseDTO and FolderDTO are set after construction and follow CaseID 1 and
                // FolderID 10. Folders builds a new tree on every call, so FolderDTO is a
                // different instance from the Root folder inside CaseDTO.Folders.
                mailItem.AdditionalInfo.CaseDTO = CaseInfo(1);
                mailItem.AdditionalInfo.FolderDTO = Folders().First();
                return mailItem;
            }

            public static LanguageInfo LanguageInfo() => new LanguageInfo
            {
                ID = 1,
                Culture = "en",
                Description = "English"
            };

            /// <summary>
            /// Name and Reference are built from id, so CaseInfo(2) gives "Case 2" and "REF2";
            /// Folders is copied into a new list for each case.
            /// </summary>
            public static CaseInfo CaseInfo(int id = 1) =>
                new CaseInfo
                {
                    ID = id,
                    Name = $"Case {id}",
                    Description = "Case description",
                    Reference = $"REF{id}",
                    ClientName = "Client",
                    Folders = Folders().ToList(),
                    CapOnFees = 0,
                    CapOnHours = 0
                };

            /// <summary>
            /// Reference is "REF" rather than "REF1", so it does not equal the reference of
            /// CaseInfo(1), although ID, FolderID and FolderName match it.
            /// </summary>
            public static CaseViewModel CaseViewModel() =>
                new CaseViewModel
                {
                    ID = 1,
                    Name = "Case",
                    Reference = "REF",
                    Description = "Case description",
                    FolderID = 10,
                    FolderName = "Root",
                    CapOnFees = 0,
                    CapOnHours = 0
                };

            /// <summary>
            /// Two top-level folders: Root (10) with one child (11), and Archive (20). The array
            /// and every folder in it are created again on each call.
            /// </summary>
            public static IEnumerable<FolderInfo> Folders() => new[]
            {
                new FolderInfo
                {
                    ID = 10,
                    Name = "Root",
                    UnlocalizedName = "Root",
                    BoxType = FolderType.Inbox,
                    IsCaseRelated = true,
                    Children = new List<FolderInfo>
                    {
                        new FolderInfo
                        {
                            // The child points back to Root through ParentID 10; the top-level
                            // folders leave ParentID at its default.
                            ID = 11,
                            ParentID = 10,
                            Name = "Child",
                            UnlocalizedName = "Child",
                            BoxType = FolderType.Inbox,
                            IsCaseRelated = true,
                            Children = new List<FolderInfo>()
                        }
                    }
                },
                new FolderInfo
                {
                    ID = 20,
                    Name = "Archive",
                    UnlocalizedName = "Archive",
                    BoxType = FolderType.Inbox,
                    IsCaseRelated = true,
                    Children = new List<FolderInfo>()
                }
            };

            /// <summary>
            /// LastModified is id minutes before the current UTC time, so id 3 gives three minutes
            /// ago and a higher id looks older. Because it reads the clock, two calls with the same
            /// id can differ.
            /// </summary>
            public static AttachmentsInfo AttachmentInfo(int id = 3, string name = "document.docx", string type = "docx", string tipology = "doc", int folderID = 10) =>
                new AttachmentsInfo
                {
                    ID = id,
                    Name = name,
                    Type = type,
                    Tipology = tipology,
                    FolderID = folderID,
                    Size = 128,
                    LastModified = DateTime.UtcNow.AddMinutes(-id)
                };

            /// <summary>
            /// IsLocal is true only for even ids: TemplateInfo(2, ...) is local and TemplateInfo(1,
            /// ...) is not. DefaultFolder is always a fresh Root folder.
            /// </summary>
            public static TemplateInfo TemplateInfo(int id, string name) =>
                new TemplateInfo
                {
                    Id = id,
                    Name = name,
                    IsLocal = id % 2 == 0,
                    DefaultFolder = Folders().First()
                };

            /// <summary>
            /// Only Multiline depends on inputType. List and Tree are the same for every request,
            /// and the "child" entry's first element is the key "root".
            /// </summary>
            public static TemplateRequestInfo TemplateRequest(InputType inputType, string question, string answer) =>
                new TemplateRequestInfo
                {
                    Question = question,
                    Answer = answer,
                    Help = "Help",
                    InputType = inputType,
                    MultiSelection = false,
                    Multiline = inputType == InputType.Multiline,
                    List = new Dictionary<string, string> { ["1"] = "One", ["2"] = "Two" },
                    Tree = new Dictionary<string, string[]>
                    {
                        ["root"] = new[] { string.Empty, "Root" },
                        ["child"] = new[] { "root", "Child" }
                    }
                };

            /// <summary>
            /// TypeRecipient is CC even though MailItem uses this recipient as From and TO. Name
            /// follows id, so id 5 gives "Recipient 5".
            /// </summary>
            public static RecipientInfo RecipientInfo(string email = "recipient@example.invalid", int id = 4) =>
                new RecipientInfo
                {
                    ID = id,
                    Name = $"Recipient {id}",
                    Email = email,
                    Type = RecipientTypeInfo.Contact,
                    TypeRecipient = RecipientType.CC,
                    CasePartyType = "Client",
                    Children = new List<RecipientInfo>()
                };

            /// <summary>
            /// Two recipients with different ids and emails; the first is the same one the sample
            /// mail item uses.
            /// </summary>
            public static IEnumerable<RecipientInfo> Recipients() => new[]
            {
                RecipientInfo("recipient@example.invalid", 4),
                RecipientInfo("other@example.invalid", 5)
            };

            /// <summary>
            /// One time-based type with a 1.5 default time and a single Fee billing item.
            /// </summary>
            public static TsActivityTypeInfo ActivityType() =>
                new TsActivityTypeInfo
                {
                    ID = 1,
                    Name = "Activity",
                    NameLocalized = "Activity localized",
                    IsTimeBasedCategory = true,
                    DefaultTime = 1.5d,
                    BillingItem = new List<BillingItemInfo>
                    {
                        new BillingItemInfo
                        {
                            ID = 5,
                            IDType = 6,
                            Kind = 1,
                            Quantity = 2,
                            UnitMeasure = "Units",
                            Description = "Billing",
                            BillingCategory = BillingItemInfo.BillingKind.Fee
                        }
                    }
                };

            /// <summary>
            /// Both members are active, and only Owner One is legal.
            /// </summary>
            public static IEnumerable<OfficeMemberInfo> OfficeMembers() => new[]
            {
                new OfficeMemberInfo { ID = 1, FullName = "Owner One", IsActived = true, IsLegal = true },
                new OfficeMemberInfo { ID = 2, FullName = "Owner Two", IsActived = true, IsLegal = false }
            };

            /// <summary>
            /// CurrentUser 1 is Owner One from OfficeMembers, and the only group has ID 10.
            /// </summary>
            public static ActivityOwnersInfos ActivityOwners() =>
                new ActivityOwnersInfos
                {
                    CurrentUser = 1,
                    OfficeMembers = OfficeMembers().ToList(),
                    Groups = new List<GroupOwner> { new GroupOwner { ID = 10, Name = "Group One" } }
                };

            private static string CreateTempFile(string extension)
            {
                // Formatting the Guid with "N" gives 32 hex digits with no hyphens, so each call
                // gets its own file name; the "mail" text keeps the file from being empty.
                var path = Path.Combine(Path.GetTempPath(), "kfo-test-" + Guid.NewGuid().ToString("N") + extension);
                File.WriteAllText(path, "mail");
                return path;
            }
        }
    }
}
