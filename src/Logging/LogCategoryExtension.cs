/*
 * Adds extension overloads to the XLog Logger for each level from Trace to Fatal. Each level has
 * three forms: a format string with arguments, which is formatted with string.Format and logged
 * under LogCategory.None; a category with a message; and a category with a message and an
 * exception. The category forms pass the LogCategory to the logger as a long.
 */
using System;
using XLog;

namespace SYDENOR.Common.Logging
{
    public static class LogCategoryExtension
    {
        #region Trace

        /// <summary>
        /// The message always goes through string.Format, even with no arguments, so a stray brace
        /// such as "{" throws FormatException before anything is logged. The result is passed to
        /// the category overload with LogCategory.None.
        /// </summary>
        public static void Trace(this Logger logger, string message, params object[] param)
        {
            Trace(logger, LogCategory.None, string.Format(message, param));
        }

        /// <summary>
        /// The category reaches the logger as its numeric value cast to long, and null is passed
        /// for the exception.
        /// </summary>
        public static void Trace(this Logger logger, LogCategory category, string message)
        {
            logger.Trace((long) category, message, null);
        }

        public static void Trace(this Logger logger, LogCategory category, string message, Exception ex)
        {
            logger.Trace((long) category, message, ex);
        }

        #endregion

        #region Info
        /// <summary>
        /// Follows the same format-then-delegate path as the Trace form, at Info level.
        /// </summary>
        public static void Info(this Logger logger, string message, params object[] param)
        {
            Info(logger, LogCategory.None, string.Format(message, param));
        }

        public static void Info(this Logger logger, LogCategory category, string message)
        {
            logger.Info((long) category, message, null);
        }

        public static void Info(this Logger logger, LogCategory category, string message, Exception ex)
        {
            logger.Info((long) category, message, ex);
        }

        #endregion

        #region Debug
        /// <summary>
        /// This is the Debug form of the format overload, logged under LogCategory.None.
        /// </summary>
        public static void Debug(this Logger logger, string message, params object[] param)
        {
            Debug(logger, LogCategory.None, string.Format(message, param));
        }

        public static void Debug(this Logger logger, LogCategory category, string message)
        {
            logger.Debug((long) category, message, null);
        }

        public static void Debug(this Logger logger, LogCategory category, string message, Exception ex)
        {
            logger.Debug((long) category, message, ex);
        }
        #endregion

        #region Warn
        /// <summary>
        /// This is the Warn form of the format overload, and its formatting errors surface here.
        /// </summary>
        public static void Warn(this Logger logger, string message, params object[] param)
        {
            Warn(logger, LogCategory.None, string.Format(message, param));
        }

        public static void Warn(this Logger logger, LogCategory category, string message)
        {
            logger.Warn((long) category, message, null);
        }

        public static void Warn(this Logger logger, LogCategory category, string message, Exception ex)
        {
            logger.Warn((long) category, message, ex);
        }
        #endregion

        #region Error
        /// <summary>
        /// This is the Error form of the format overload, logged under LogCategory.None.
        /// </summary>
        public static void Error(this Logger logger, string message, params object[] param)
        {
            Error(logger, LogCategory.None, string.Format(message, param));
        }

        public static void Error(this Logger logger, LogCategory category, string message)
        {
            logger.Error((long) category, message, null);
        }

        public static void Error(this Logger logger, LogCategory category, string message, Exception ex)
        {
            logger.Error((long) category, message, ex);
        }

        #endregion

        #region Fatal
        /// <summary>
        /// This is the Fatal form of the format overload, and it formats before delegating.
        /// </summary>
        public static void Fatal(this Logger logger, string message, params object[] param)
        {
            Fatal(logger, LogCategory.None, string.Format(message, param));
        }

        public static void Fatal(this Logger logger, LogCategory category, string message)
        {
            logger.Fatal((long) category, message, null);
        }

        public static void Fatal(this Logger logger, LogCategory category, string message, Exception ex)
        {
            logger.Fatal((long) category, message, ex);
        }
        #endregion
    }
}
