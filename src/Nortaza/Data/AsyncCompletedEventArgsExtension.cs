using System;
using System.ComponentModel;

namespace Nortaza.Data
{
    public static class AsyncCompletedEventArgsExtension
    {
        /// <summary>Checks wheter the result of an asynchronous background job is an exception and if so it re-throws the exception.</summary>
        /// <exclude />
        /// <param name="args">The data about the asynchronous background job.</param>
        /// <exception cref="Exception">This exception represents any exception the asynchronous background job has thrown.</exception>
        public static void RaiseExceptionIfNecessary(this AsyncCompletedEventArgs args)
        {
            // The stored exception is rethrown as is, so its stack trace starts at this call.
            // Cancellation without an error does not throw.
            if (args.Error != null) throw args.Error;
        }
    }
}
