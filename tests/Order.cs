using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The tests that start the game in this process (collection "One game in this process") run one after another; a job's
// game (Game.Play) has a process of its own, so their classes run side by side. Each runs in a fixed order: by class, then test name.
[assembly: TestCollectionOrderer("Start.Tests.ByName", "Tests")]
[assembly: TestCaseOrderer("Start.Tests.ByName", "Tests")]

namespace Start.Tests
{
    public class ByName : ITestCollectionOrderer, ITestCaseOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
        }

        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> cases) where TTestCase : ITestCase
        {
            return cases.OrderBy(c => c.TestMethod.TestClass.Class.Name, StringComparer.Ordinal).ThenBy(c => c.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }
}
