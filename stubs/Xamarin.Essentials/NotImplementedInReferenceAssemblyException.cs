// Replacement of the Xamarin.Essentials package: the exception for a feature this platform lacks.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Raised by a feature that has no implementation on the platform the app runs on.
    /// </summary>
    public class NotImplementedInReferenceAssemblyException : NotImplementedException
    {
        public NotImplementedInReferenceAssemblyException()
            : base("This functionality is not implemented in the portable version of this assembly.")
        {
        }
    }
}
