/*
 * Immutable payload of MessageEvent: a text, its stack trace and a severity, all fixed in the
 * constructor. Empty is one shared instance that holds blank texts and Status.None.
 */
namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    public class MessageEVentPayload
    {
        public static readonly MessageEVentPayload Empty = new MessageEVentPayload(string.Empty, string.Empty, Status.None);

        public MessageEVentPayload(string message, string stackTrace, Status status)
        {
            Message = message;
            StackTrace = stackTrace;
            Status = status;
        }

        public string Message { get; }

        public string StackTrace { get; }

        public Status Status { get; }
    }
}
