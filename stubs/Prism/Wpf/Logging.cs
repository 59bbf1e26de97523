// Stand-in for Prism (Prism.Logging and Prism.Common), written from its callers.
using System;
using System.Diagnostics;
using System.Windows;

namespace Prism.Logging
{
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }

    public enum Priority
    {
        None,
        High,
        Medium,
        Low
    }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }

    /// <summary>
    /// Logs to the trace listeners.
    /// </summary>
    public class TextLogger : ILoggerFacade
    {
        public void Log(string message, Category category, Priority priority) =>
            Trace.WriteLine($"{DateTime.Now} {category} ({priority}): {message}");
    }
}

namespace Prism.Common
{
    public static class MvvmHelpers
    {
        /// <summary>
        /// Runs the action on the view and on its view model (its DataContext), where they are T.
        /// </summary>
        public static void ViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewAsT)
                action(viewAsT);
            if (view is FrameworkElement element && element.DataContext is T viewModel)
                action(viewModel);
        }
    }
}
