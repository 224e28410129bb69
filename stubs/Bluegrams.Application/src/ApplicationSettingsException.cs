// Stand-in for Bluegrams.Application.ApplicationSettingsException: raised when the settings store can't be used.
using System;

namespace Bluegrams.Application
{
    public class ApplicationSettingsException : Exception
    {
        public ApplicationSettingsException(string message) : base(message) { }
    }
}
