/*
 * Verifies that the module uninitializer runs its added handlers in reverse order. It calls the
 * private unload method directly through reflection, so the process need not exit.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CrtImplementationDetails;
using Xunit;

namespace Security.Tests
{
    public class ModuleUninitializerTests
    {
        [Fact]
        public void UnloadRunsTheAddedHandlersLastAddedFirst()
        {
            var order = new List<string>();
            ModuleUninitializer._ModuleUninitializer.AddHandler((sender, e) => order.Add("first"));
            ModuleUninitializer._ModuleUninitializer.AddHandler((sender, e) => order.Add("second"));

            // Invoked as the ProcessExit event invokes it.
            var unload = typeof(ModuleUninitializer).GetMethod("unload", BindingFlags.Instance | BindingFlags.NonPublic);
            unload.Invoke(ModuleUninitializer._ModuleUninitializer, new object[] { AppDomain.CurrentDomain, EventArgs.Empty });

            // Both handlers append to the shared list, so its order records the order in which
            // they ran.
            Assert.Equal(new[] { "second", "first" }, order);
        }
    }
}
