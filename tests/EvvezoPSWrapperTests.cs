/*
 * Checks that EvvezoPSWrapper's private connection-state report throws a COMException naming the
 * Photoshop version for an incompatible instance, and returns quietly for a usable one.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using EllaLor;
using Xunit;

namespace dDo.Tests
{
    public class EvvezoPSWrapperTests
    {
        private static void ReportConnectionState(string State, string ExtendedInfo)
        {
            Type stateType = typeof(EvvezoPSWrapper).GetNestedType("PhotoshopConnectionState", BindingFlags.NonPublic);
            MethodInfo method = typeof(EvvezoPSWrapper).GetMethod("ReportConnectionState", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                // The state is parsed by name into the private nested enum, so a renamed member
                // fails here with an ArgumentException.
                method.Invoke(null, new object[] { Enum.Parse(stateType, State), ExtendedInfo });
            }
            catch (TargetInvocationException e)
            {
                // Rethrowing the inner exception lets Assert.Throws see the COMException instead
                // of the reflection wrapper.
                throw e.InnerException;
            }
        }

        [Fact]
        public void OnlyAnUsableInstanceLetsTheCallGoOn()
        {
            COMException failure = Assert.Throws<COMException>(() => ReportConnectionState("PS_CONNECTION_COMPATIBLE_FAILED", "5.0"));
            Assert.Contains("installed version of Photoshop: 5.0", failure.Message);

            ReportConnectionState("PS_CONNECTION_INSTANCE_OK", ".60(13.0.1)");
        }
    }
}
