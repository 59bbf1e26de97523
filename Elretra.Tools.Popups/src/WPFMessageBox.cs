using System;
using System.Threading.Tasks;
using System.Windows;
using Prism.Events;
using Unity;

namespace Elretra.Tools.Popups.PopupEvents
{
    /// <summary>
    /// The buttons a message box offers.
    /// </summary>
    public enum MBType
    {
        OK,
        YesNo,
        Plain_Close
    }
}

namespace Elretra.Tools.Popups
{
    using PopupEvents;

    /// <summary>
    /// A message box over the application's window, shown on its UI thread. An instance is the
    /// engine's prompt: its type and default are the engine's message box type and answer.
    /// </summary>
    public class WPFMessageBox
    {
        private readonly string _message;
        private readonly string _caption;
        private readonly uint _type;
        private readonly int _default;

        public WPFMessageBox(IUnityContainer container, IEventAggregator eventAggregator, string message, string caption,
            uint type, uint helpId, int defaultResult, string url, bool modal, string checkboxText, Action<bool> checkboxChanged)
        {
            _message = message;
            _caption = caption;
            _type = type;
            _default = defaultResult;
        }

        /// <summary>
        /// The answer, numbered as the engine numbers its message box answers.
        /// </summary>
        public async Task<int> DoModalAsync() =>
            (int)await Show(_message, _caption, (MessageBoxButton)(_type & 0xF), MessageBoxImage.None, (MessageBoxResult)_default);

        public static Task<MessageBoxResult> ShowDialogAsync(IUnityContainer container, IEventAggregator eventAggregator,
            string message, string caption = "", MBType type = MBType.OK, MessageBoxImage image = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None) =>
            Show(message, caption, type == MBType.YesNo ? MessageBoxButton.YesNo : MessageBoxButton.OK, image, defaultResult);

        private static Task<MessageBoxResult> Show(string message, string caption, MessageBoxButton button,
            MessageBoxImage image, MessageBoxResult defaultResult)
        {
            Func<MessageBoxResult> show = () => MessageBox.Show(message, caption, button, image, defaultResult);
            var dispatcher = Application.Current?.Dispatcher;
            return dispatcher != null ? dispatcher.InvokeAsync(show).Task : Task.FromResult(show());
        }
    }
}
