/*
 * Orders xunit test collections and test cases by ordinal name comparison, and declares the
 * collections whose tests share the in-process game, each with parallel runs turned off. The
 * assembly attributes name ByName by its full type name and the assembly "Tests", so renaming the
 * class, its namespace or the assembly stops the ordering from being applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// A job's game (Game.Play) has a process of its own, so the job tests' classes run side by side. The tests that start
// the game in this process share that one game: their classes (collections "One game: ...") run after those, one after
// another, in a fixed order: by name, then test name.
[assembly: TestCollectionOrderer("Start.Tests.ByName", "Tests")]
[assembly: TestCaseOrderer("Start.Tests.ByName", "Tests")]

namespace Start.Tests
{
    /// <summary>
    /// Each definition's name must match the Collection attribute on its test class character for
    /// character, as MotiveTests and ObjectTests use. The empty class only carries the attribute.
    /// </summary>
    [CollectionDefinition("One game: Sims3.Gameplay.Tests.EnumParserTests", DisableParallelization = true)]
    public class OneGameEnumParserTests { }

    [CollectionDefinition("One game: Sims3.Gameplay.Tests.EventAndAlarmTests", DisableParallelization = true)]
    public class OneGameEventAndAlarmTests { }

    [CollectionDefinition("One game: Sims3.Gameplay.Tests.HouseholdTests", DisableParallelization = true)]
    public class OneGameHouseholdTests { }

    [CollectionDefinition("One game: Sims3.Gameplay.Tests.MotiveTests", DisableParallelization = true)]
    public class OneGameMotiveTests { }

    [CollectionDefinition("One game: Sims3.Gameplay.Tests.RelationshipTests", DisableParallelization = true)]
    public class OneGameRelationshipTests { }

    [CollectionDefinition("One game: Sims3.Gameplay.Tests.SimSystemsTests", DisableParallelization = true)]
    public class OneGameSimSystemsTests { }

    [CollectionDefinition("One game: Start.Tests.FaultTests", DisableParallelization = true)]
    public class OneGameFaultTests { }

    [CollectionDefinition("One game: Start.Tests.GameStateTests", DisableParallelization = true)]
    public class OneGameGameStateTests { }

    [CollectionDefinition("One game: Start.Tests.ObjectTests", DisableParallelization = true)]
    public class OneGameObjectTests { }

    [CollectionDefinition("One game: Start.Tests.SimLifeTests", DisableParallelization = true)]
    public class OneGameSimLifeTests { }

    [CollectionDefinition("One game: Start.Tests.StandInTests", DisableParallelization = true)]
    public class OneGameStandInTests { }

    [CollectionDefinition("One game: Start.Tests.StartTests", DisableParallelization = true)]
    public class OneGameStartTests { }

    /// <summary>
    /// Ordinal order puts "(bills)" before "(time traveler)", since 'b' sorts before 't'.
    /// </summary>
    [CollectionDefinition("One game: Start.Tests.WorldTests (bills)", DisableParallelization = true)]
    public class OneGameWorldTestsBills { }

    [CollectionDefinition("One game: Start.Tests.WorldTests (time traveler)", DisableParallelization = true)]
    public class OneGameWorldTestsTimeTraveler { }

    /// <summary>
    /// One class serves as both orderers, named by both assembly attributes.
    /// </summary>
    public class ByName : ITestCollectionOrderer, ITestCaseOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            // Ordinal comparison does not depend on culture: "One game: Sims3..." comes before
            // "One game: Start..." because 'i' sorts before 't'.
            return collections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
        }

        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> cases) where TTestCase : ITestCase
        {
            // Only the method name is compared, not the class. OrderBy is stable, so cases that
            // share a name keep the order xunit gave them.
            return cases.OrderBy(c => c.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }
}
