using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using GarmeLin.GuiElements.Windows;
using GarmeLin.Startup;
using System;
using log4net;

namespace GarmeLin.Utils
{
    /// <summary>
    ///   Appender which writes log lines into a LogWindow for outputting exceptions or other messages during runtime.
    /// </summary>
    public class FormAppender : AppenderSkeleton
    {
        ///<summary>
        ///  Data member holding the log window for this appender.
        ///</summary>
        private readonly LogWindow _window;

        ///<summary>
        ///  Constructor.
        ///</summary>
        public FormAppender()
        {
            _window = new LogWindow();
            // Registers the window so startup code can reach it. Each new appender replaces the
            // previous registration.
            StartupManager.LogWindow = _window;

            if(ConfigUtil.GetBoolConfigParameter("FormLogShowAtStartup", false))
            {
                // Setting the state before Show makes the window open minimized, not flash at
                // normal size.
                _window.WindowState = System.Windows.WindowState.Minimized;
                _window.Show();
            }
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            if(_window != null)
            {
                // Append can run on any logging thread, but WPF controls may only be touched on
                // their dispatcher thread. BeginInvoke queues the work without blocking the
                // logger, so lines can appear after the call returns.
                _window.Dispatcher.BeginInvoke(new Action(delegate
                {
                    //Append logging event
                    _window.AddLogLine(RenderLoggingEvent(loggingEvent));
                }));
            }
        }

        /// <summary>
        ///   Closes the log window.
        /// </summary>
        public void CloseLog()
        {
            if(_window != null)
            {
                _window.Close();
            }
        }

        /// <summary>
        ///   Closes all log windows.
        /// </summary>
        public static void CloseLogWindow()
        {
            foreach(IAppender appender in LogManager.GetRepository().GetAppenders())
            {
                // The type must match exactly, so subclasses of FormAppender are not closed.
                if(appender.GetType() == typeof(FormAppender))
                {
                    ((FormAppender) appender).CloseLog();
                }
            }
        }
    }
}
