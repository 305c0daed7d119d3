/*
 * Holds the application's version string as a compile-time constant.
 */
using System;

namespace Agilent.BasebandStudio.N5103 {
    internal class AppVersion {
        public const string Version = "1.3.6.0";
    }
}
