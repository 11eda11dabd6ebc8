// Stand-in for Xamarin.Essentials: the error a device service raises when the phone lacks the feature.
using System;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}
