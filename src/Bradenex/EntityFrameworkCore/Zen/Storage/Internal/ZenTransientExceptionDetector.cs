/*
 * Flags an exception as transient only if it is a socket timeout, a refused connection or a
 * TimeoutException. Wrapped exceptions are not inspected here; the caller unwraps them.
 */
using System;
using System.Net.Sockets;
using JetBrains.Annotations;

namespace Bradenex.EntityFrameworkCore.Zen.Storage.Internal
{
    public static class ZenTransientExceptionDetector
    {
        public static bool ShouldRetryOn([NotNull] Exception ex)
        {
            if (ex is SocketException socketException && (
                socketException.ErrorCode == (int)SocketError.TimedOut ||
                socketException.ErrorCode == (int)SocketError.ConnectionRefused))
            {
                return true;
            }

            if (ex is TimeoutException)
            {
                return true;
            }

            return false;
        }
    }
}
