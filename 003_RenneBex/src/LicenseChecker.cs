using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace RenneBex
{
    /// <summary>
    /// License checking class.
    /// </summary>
    internal class LicenseChecker : CommonLicenseChecking<LicenseChecker>
    {

    }
}
