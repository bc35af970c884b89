/*
 * Contract for sending text by SMS, email or WhatsApp; each channel has a property telling whether
 * it can be used.
 */
namespace SYDENOR.Common.Env
{
    public interface ITextCommunicator
    {
        void SendSms(string text);
        void SendEmail(string title, string body);
        void SendWhatsApp(string message);
        bool CanSendSms { get; }
        bool CanSendEmail { get; }
        bool IsWhatsAppSupported { get; }
        bool CanSendWhatsApp { get; }
    }
}
