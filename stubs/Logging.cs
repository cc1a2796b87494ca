// Stand-in of the host SDK's logger and exceptions: the logger writes each line to the console.
using System;

namespace DataIO.Logger {
    public class DAIOLogger {
        public void Info(string format, params object[] args) {
            Console.WriteLine(args.Length == 0 ? format : string.Format(format, args));
        }
    }

    public static class DAIOLogManager {
        public static DAIOLogger GetCurrentClassLogger() {
            return new DAIOLogger();
        }
    }
}

namespace ViperExceptions {
    public enum ErrorCodes { InvalidResponse, UnexpectedDeviceID, VuDut, VuDevice }

    public class ViperException : Exception {
        public ViperException(ErrorCodes errorCode, string message) : base(message) {
            ErrorCode = errorCode;
        }

        public ErrorCodes ErrorCode { get; }
    }
}
