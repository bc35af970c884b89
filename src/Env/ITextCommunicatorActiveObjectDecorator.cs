/*
 * Routes every communicator call except IsWhatsAppSupported through the given TaskScheduler. Send
 * methods queue their work and return immediately, without waiting for it or seeing its
 * exceptions. The Can* queries block the caller until the scheduler has run them, so they wait
 * behind any sends queued ahead of them.
 */
using System.Threading.Tasks;

namespace SYDENOR.Common.Env
{
    public class ITextCommunicatorActiveObjectDecorator : ITextCommunicator
    {
        private readonly TaskFactory _taskFactory;

        private readonly ITextCommunicator _communicator;

        public ITextCommunicatorActiveObjectDecorator(ITextCommunicator communicator, TaskScheduler taskScheduler)
        {
            _taskFactory = new TaskFactory(taskScheduler);
            _communicator = communicator;
        }

        public void SendSms(string text)
        {
            _taskFactory.StartNew(() => _communicator.SendSms(text));
        }

        public void SendEmail(string title, string body)
        {
            _taskFactory.StartNew(() => _communicator.SendEmail(title, body));
        }

        public void SendWhatsApp(string message)
        {
            _taskFactory.StartNew(() => _communicator.SendWhatsApp(message));
        }

        public bool CanSendSms
        {
            get { return _taskFactory.StartNew(() => _communicator.CanSendSms).Result; }
        }

        public bool CanSendEmail
        {
            get { return _taskFactory.StartNew(() => _communicator.CanSendEmail).Result; }
        }

        public bool IsWhatsAppSupported
        {
            // This is read directly on the caller's thread, not through the scheduler.
            get { return _communicator.IsWhatsAppSupported; }
        }

        public bool CanSendWhatsApp
        {
            get { return _taskFactory.StartNew(() => _communicator.CanSendWhatsApp).Result; }
        }
    }
}
