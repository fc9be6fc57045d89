/*
 * Copies an exception's stack trace, source and message into a plain object chain, following
 * InnerException up to a fixed depth. Instances are created only through CreateFromException,
 * which starts the depth count at 1.
 */
using System;

namespace Spa.Models
{
    public class BaseExceptionModel
    {
        private const int _maxExceptionCount = 4;

        public string StackTrace { get; set; }

        public string Source { get; set; }

        public string Message { get; set; }

        public BaseExceptionModel InnerException { get; set; }

        /// <summary>
        /// Example: the count starts at 1, so levels 1, 2 and 3 are filled. A fourth inner
        /// exception still gets an object, but with every property null, because 4 &lt; 4 is false.
        /// A null exception also yields an empty model.
        /// </summary>
        private BaseExceptionModel(Exception exception, int currentExceptionCount)
        {
            if (exception is not null && currentExceptionCount < _maxExceptionCount)
            {
                StackTrace = exception.StackTrace;
                Source = exception.Source;
                Message = exception.Message;

                if (exception.InnerException is not null)
                {
                    InnerException = new BaseExceptionModel(exception.InnerException, currentExceptionCount + 1);
                }
            }
        }

        public static BaseExceptionModel CreateFromException(Exception exception)
        {
            return new BaseExceptionModel(exception, 1);
        }
    }
}
