/*
 * Payloads of the creation and booking events. Each subtype only tags which kind of entity was
 * made, and all of them share the moment it was created.
 */
using System;

namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    public class CreatedEntityEventArgs
    {
        public DateTime CreationTime { get; set; }
    }

    public class AppointmentCreatedEventArgs : CreatedEntityEventArgs
    {
    }

    public class TaskCreatedEventArgs : CreatedEntityEventArgs
    {
    }

    public class ActivityBookedEventArgs : CreatedEntityEventArgs
    {
    }

    public class FollowUpCreatedEventArgs : CreatedEntityEventArgs
    {
    }
}
