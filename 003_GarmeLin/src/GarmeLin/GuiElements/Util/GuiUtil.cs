/*
 * Defines label placement options and a thin logging interface. Its one implementation forwards
 * each call to a log4net logger.
 */
using log4net;
using System;

namespace GarmeLin.GuiElements.Util
{
    public static class GuiUtil
    {
        public enum LabelPositions
        {
            Left,
            Top,
            None
        }
    }

    public interface IGuiLog
    {
        void Debug(string message);
        void Warn(string message);
        void Error(string message, Exception exception);
    }

    public class GuiLog : IGuiLog
    {
        private readonly ILog _log;

        /// <summary>
        /// Private constructor: instances come only from GetLogger, one for each requested type.
        /// </summary>
        private GuiLog(ILog log)
        {
            _log = log;
        }

        public static IGuiLog GetLogger(Type type) => new GuiLog(LogManager.GetLogger(type));

        public void Debug(string message) => _log.Debug(message);

        public void Warn(string message) => _log.Warn(message);

        public void Error(string message, Exception exception) => _log.Error(message, exception);
    }
}
