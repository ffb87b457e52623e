// Stand-in for Xamarin.CommunityToolkit.Helpers.XCT: Init only makes sure the assembly is loaded, which a call already does.
using System;

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        [Obsolete("Only keeps the assembly referenced.")]
        public static void Init()
        {
        }
    }
}
