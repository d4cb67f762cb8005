// SessionFact: a [Fact] that runs in a load context of its own, with a fresh copy of the game, the stand-ins, the player,
// the server and these tests. A game session leaves statics, singletons and threads behind it (a thread of one session
// may queue work on the main thread of the next); in its own context none of them reaches the next test.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Game.Tests
{
    /// <summary>
    /// The discoverer is found by its type name and assembly name as strings. Renaming either
    /// leaves the attribute with no discoverer.
    /// </summary>
    [XunitTestCaseDiscoverer("Game.Tests.SessionFactDiscoverer", "Game.Tests")]
    public sealed class SessionFactAttribute : FactAttribute
    {
    }

    public sealed class SessionFactDiscoverer : IXunitTestCaseDiscoverer
    {
        readonly IMessageSink diagnosticMessageSink;

        public SessionFactDiscoverer(IMessageSink diagnosticMessageSink)
        {
            this.diagnosticMessageSink = diagnosticMessageSink;
        }

        public IEnumerable<IXunitTestCase> Discover(ITestFrameworkDiscoveryOptions discoveryOptions, ITestMethod testMethod, IAttributeInfo factAttribute)
        {
            yield return new SessionTestCase(diagnosticMessageSink, discoveryOptions.MethodDisplayOrDefault(), discoveryOptions.MethodDisplayOptionsOrDefault(), testMethod);
        }
    }

    public sealed class SessionTestCase : XunitTestCase
    {
        /// <summary>
        /// xunit needs a parameterless constructor to rebuild a serialized test case. The error
        /// flag keeps other code from calling it.
        /// </summary>
        [Obsolete("Called by the de-serializer", true)]
        public SessionTestCase()
        {
        }

        public SessionTestCase(IMessageSink diagnosticMessageSink, TestMethodDisplay methodDisplay, TestMethodDisplayOptions methodDisplayOptions, ITestMethod testMethod)
            : base(diagnosticMessageSink, methodDisplay, methodDisplayOptions, testMethod)
        {
        }

        public override Task<RunSummary> RunAsync(IMessageSink diagnosticMessageSink, IMessageBus messageBus, object[] constructorArguments,
            ExceptionAggregator aggregator, CancellationTokenSource cancellationTokenSource) =>
            new Runner(this, DisplayName, SkipReason, constructorArguments, TestMethodArguments, messageBus, aggregator, cancellationTokenSource).RunAsync();

        /// <summary>
        /// Hands the base runner the test class and method from a fresh load context instead of the
        /// shared ones.
        /// </summary>
        sealed class Runner : XunitTestCaseRunner
        {
            public Runner(IXunitTestCase testCase, string displayName, string skipReason, object[] constructorArguments, object[] testMethodArguments,
                IMessageBus messageBus, ExceptionAggregator aggregator, CancellationTokenSource cancellationTokenSource)
                : base(testCase, displayName, skipReason, constructorArguments, testMethodArguments, messageBus, aggregator, cancellationTokenSource)
            {
            }

            protected override XunitTestRunner CreateTestRunner(ITest test, IMessageBus messageBus, Type testClass, object[] constructorArguments,
                MethodInfo testMethod, object[] testMethodArguments, string skipReason, IReadOnlyList<BeforeAfterTestAttribute> beforeAfterAttributes,
                ExceptionAggregator aggregator, CancellationTokenSource cancellationTokenSource)
            {
                // Each test gets a new context. The class comes from a fresh copy of this
                // assembly, so the listed assemblies it reaches are loaded anew with it.
                var type = new Context().LoadFromAssemblyPath(testClass.Assembly.Location).GetType(testClass.FullName);
                // The method is looked up by name alone, so a session test method must not have
                // overloads.
                return new XunitTestRunner(test, messageBus, type, constructorArguments, type.GetMethod(testMethod.Name), testMethodArguments, skipReason,
                    beforeAfterAttributes, aggregator, cancellationTokenSource);
            }
        }

        // Loads the project's own assemblies afresh; xunit and the framework stay shared.
        sealed class Context : AssemblyLoadContext
        {
            /// <summary>
            /// These are simple assembly names. An assembly missing from this list is shared by
            /// every test.
            /// </summary>
            static readonly string[] own = { "Game", "Stubs", "UnityPlayer", "GameServer", "Game.Tests" };

            /// <summary>
            /// Returning null hands the request to the default context. The files are taken from
            /// the test output folder.
            /// </summary>
            protected override Assembly Load(AssemblyName assemblyName) => own.Contains(assemblyName.Name)
                ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, assemblyName.Name + ".dll"))
                : null;
        }
    }
}
