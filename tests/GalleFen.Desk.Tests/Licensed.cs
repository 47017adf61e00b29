using System.Reflection;
using GalleFen.NativeMethod;
using Xunit;

// The verifier's state is shared by every test: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalleFen.Desk.Tests
{
    /// <summary>
    /// The engine's stand-in refuses every licence, so tests start behind the check:
    /// this is the tests' own call that sets the verifier's state.
    /// </summary>
    internal static class Licensed
    {
        public static void Grant(bool licensed = true)
        {
            foreach (PropertyInfo property in typeof(CPDFSDKVerifier).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                if (property.PropertyType == typeof(bool))
                    property.SetValue(null, licensed);
            }
            typeof(CPDFSDKVerifier).GetProperty("LicenseState").SetValue(null,
                licensed ? LicenseIncorrectState.CORRECT : LicenseIncorrectState.INCORRECT);
        }
    }
}
