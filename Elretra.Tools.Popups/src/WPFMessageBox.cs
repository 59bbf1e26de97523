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
    /// A message box over the application's window, shown on its UI thread.
    /// </summary>
    public static class WPFMessageBox
    {
        public static Task<MessageBoxResult> ShowDialogAsync(IUnityContainer container, IEventAggregator eventAggregator,
            string message, string caption = "", MBType type = MBType.OK, MessageBoxImage image = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            var button = type == MBType.YesNo ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            Func<MessageBoxResult> show = () => MessageBox.Show(message, caption, button, image, defaultResult);
            var dispatcher = Application.Current?.Dispatcher;
            return dispatcher != null ? dispatcher.InvokeAsync(show).Task : Task.FromResult(show());
        }
    }
}
