/*
 * Wraps an Outlook item held as a plain object and exposes, as typed properties and methods, the
 * members common to the item types. Each getter, setter and method passes its member name to one
 * of four private helpers. These call Type.InvokeMember on the item's runtime type with the
 * matching binding flags, so the member is looked up by name on each call and the result is cast
 * to the declared type. An item that lacks a member fails only when that member is used.
 */
using System;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;

namespace TelroVo.Core.KleosOutlookAddIn
{
    /// <summary>
    /// Reaches the members that every Outlook item has (mail, appointment, contact, ...) on an item of any
    /// kind, by late binding on the item's own type.
    /// </summary>
    internal class OutlookItem
    {
        /// <summary>
        /// GetProperty, SetProperty and InvokeMethod tell InvokeMember which kind of access to
        /// perform; Public and Instance limit the lookup to public instance members.
        /// </summary>
        private const BindingFlags GetFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty;
        private const BindingFlags SetFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty;
        private const BindingFlags CallFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod;

        /// <summary>
        /// The wrapped item; it is set only by the constructor.
        /// </summary>
        private object m_item;
        private Type m_type;
        /// <summary>
        /// An empty argument array shared by every getter and by each method call that takes no
        /// arguments.
        /// </summary>
        private object[] m_args;

        public OutlookItem(object item)
        {
            m_item = item;
            // A null item throws here, since GetType is called on it; every later lookup uses this
            // runtime type.
            m_type = item.GetType();
            m_args = new object[0];
        }

        public Actions Actions => (Actions)GetPropertyValue("Actions");

        public Application Application => (Application)GetPropertyValue("Application");

        public Attachments Attachments => (Attachments)GetPropertyValue("Attachments");

        public string BillingInformation
        {
            get { return (string)GetPropertyValue("BillingInformation"); }
            set { SetPropertyValue("BillingInformation", value); }
        }

        public string Body
        {
            get { return (string)GetPropertyValue("Body"); }
            set { SetPropertyValue("Body", value); }
        }

        public string Categories
        {
            get { return (string)GetPropertyValue("Categories"); }
            set { SetPropertyValue("Categories", value); }
        }

        /// <summary>
        /// The boxed value from Outlook is cast to the enum; the other enum-typed members work the
        /// same way.
        /// </summary>
        public OlObjectClass Class => (OlObjectClass)GetPropertyValue("Class");

        public string Companies
        {
            get { return (string)GetPropertyValue("Companies"); }
            set { SetPropertyValue("Companies", value); }
        }

        public string ConversationIndex => (string)GetPropertyValue("ConversationIndex");

        public string ConversationTopic => (string)GetPropertyValue("ConversationTopic");

        public DateTime CreationTime => (DateTime)GetPropertyValue("CreationTime");

        public OlDownloadState DownloadState => (OlDownloadState)GetPropertyValue("DownloadState");

        public string EntryID => (string)GetPropertyValue("EntryID");

        public FormDescription FormDescription => (FormDescription)GetPropertyValue("FormDescription");

        /// <summary>
        /// Returns the wrapped object itself, for callers that need the typed item interface.
        /// </summary>
        public object InnerObject => m_item;

        /// <summary>
        /// GetInspector is a property of the item, so it is read like the other properties despite
        /// its name.
        /// </summary>
        public Inspector GetInspector => (Inspector)GetPropertyValue("GetInspector");

        public OlImportance Importance
        {
            get { return (OlImportance)GetPropertyValue("Importance"); }
            set { SetPropertyValue("Importance", value); }
        }

        public bool IsConflict => (bool)GetPropertyValue("IsConflict");

        public ItemProperties ItemProperties => (ItemProperties)GetPropertyValue("ItemProperties");

        public DateTime LastModificationTime => (DateTime)GetPropertyValue("LastModificationTime");

        public Links Links => (Links)GetPropertyValue("Links");

        public OlRemoteStatus MarkForDownload
        {
            get { return (OlRemoteStatus)GetPropertyValue("MarkForDownload"); }
            set { SetPropertyValue("MarkForDownload", value); }
        }

        public string MessageClass
        {
            get { return (string)GetPropertyValue("MessageClass"); }
            set { SetPropertyValue("MessageClass", value); }
        }

        public string Mileage
        {
            get { return (string)GetPropertyValue("Mileage"); }
            set { SetPropertyValue("Mileage", value); }
        }

        public bool NoAging
        {
            get { return (bool)GetPropertyValue("NoAging"); }
            set { SetPropertyValue("NoAging", value); }
        }

        public long OutlookInternalVersion => (long)GetPropertyValue("OutlookInternalVersion");

        public string OutlookVersion => (string)GetPropertyValue("OutlookVersion");

        /// <summary>
        /// Returned as object, without a cast.
        /// </summary>
        public object Parent => GetPropertyValue("Parent");

        public PropertyAccessor PropertyAccessor => (PropertyAccessor)GetPropertyValue("PropertyAccessor");

        public bool Saved => (bool)GetPropertyValue("Saved");

        public OlSensitivity Sensitivity
        {
            get { return (OlSensitivity)GetPropertyValue("Sensitivity"); }
            set { SetPropertyValue("Sensitivity", value); }
        }

        public NameSpace Session => (NameSpace)GetPropertyValue("Session");

        public long Size => (long)GetPropertyValue("Size");

        public string Subject
        {
            get { return (string)GetPropertyValue("Subject"); }
            set { SetPropertyValue("Subject", value); }
        }

        public bool UnRead
        {
            get { return (bool)GetPropertyValue("UnRead"); }
            set { SetPropertyValue("UnRead", value); }
        }

        public UserProperties UserProperties => (UserProperties)GetPropertyValue("UserProperties");

        public void Close(OlInspectorClose SaveMode)
        {
            // Arguments go to InvokeMember in declaration order; SaveMode is boxed into the array.
            CallMethod("Close", new object[] { SaveMode });
        }

        public object Copy()
        {
            return CallMethod("Copy");
        }

        public void Display()
        {
            CallMethod("Display");
        }

        public object Move(MAPIFolder DestFldr)
        {
            return CallMethod("Move", new object[] { DestFldr });
        }

        public void PrintOut()
        {
            CallMethod("PrintOut");
        }

        public void Save()
        {
            CallMethod("Save");
        }

        public void SaveAs(string Path, OlSaveAsType Type)
        {
            CallMethod("SaveAs", new object[] { Path, Type });
        }

        public void ShowCategoriesDialog()
        {
            CallMethod("ShowCategoriesDialog");
        }

        private object GetPropertyValue(string propertyName)
        {
            // m_args is empty because property reads take no arguments.
            return m_type.InvokeMember(propertyName, GetFlags, null, m_item, m_args);
        }

        private void SetPropertyValue(string propertyName, object propertyValue)
        {
            // The value travels as the single element of a new array; a value type such as
            // OlImportance is boxed into it.
            m_type.InvokeMember(propertyName, SetFlags, null, m_item, new[] { propertyValue });
        }

        private object CallMethod(string methodName)
        {
            // Methods without arguments, such as Save and Display, reuse the empty m_args.
            return m_type.InvokeMember(methodName, CallFlags, null, m_item, m_args);
        }

        private object CallMethod(string methodName, object[] args)
        {
            // Used by Close, Move and SaveAs, whose arguments arrive already packed in order.
            return m_type.InvokeMember(methodName, CallFlags, null, m_item, args);
        }
    }
}
