using System;
using System.Collections.Generic;
using System.IO;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Xunit;

namespace Start.Tests
{
    // Careers and school from the start: the town's rabbit holes offer their careers, Adam joins one from the
    // rabbit hole's pie menu and works a day for pay; Cleo is enrolled at school.
    public class WorkAndSchoolTests
    {
        // Each rabbit hole the town holds, created as the engine creates a script object of a model with one door.
        private static T Place<T>(Vector3 position) where T : RabbitHole
        {
            ResourceKey model = GlobalFunctions.CreateProductKey(typeof(T).Name);
            Simulator.RegisterObjectResource(model, typeof(T).FullName);
            Slots.SetSlotNames(model, null, new Slot[] { Slots.Hash(RabbitHole.NameEnterStartSlot(0)), Slots.Hash(RabbitHole.NameExitStartSlot(0)) });
            return (T)GlobalFunctions.CreateObject(typeof(T).Name, position);
        }

        // The pie menu of a target for a sim: the item whose name has the given text.
        private static InteractionObjectPair Item(GameObject target, Sim actor, string name)
        {
            foreach (InteractionObjectPair pair in target.GetAllInteractionsForActor(actor))
            {
                if ((pair.InteractionDefinition.GetType().FullName + pair.InteractionDefinition.GetInteractionName(actor, target, pair)).Contains(name))
                {
                    return pair;
                }
            }
            return null;
        }

        // A sim of the town by first name; else, as the earlier tests may have seen the child taken away, a child.
        private static Sim Find(string firstName)
        {
            Sim child = null;
            foreach (Sim sim in Sims3.Gameplay.Queries.GetObjects<Sim>())
            {
                if (sim.SimDescription.Child && child == null)
                {
                    child = sim;
                }
                if (sim.SimDescription.FirstName == firstName)
                {
                    return sim;
                }
            }
            return child;
        }

        // The lot has no food: the sims of the town are fed (the game's cheat that fills every motive) as days pass.
        private static void RunFed(float hours)
        {
            for (float done = 0f; done < hours; done += 12f)
            {
                foreach (Sim sim in Sims3.Gameplay.Queries.GetObjects<Sim>())
                {
                    sim.Motives.MaxEverything();
                }
                Host.Start.RunHours(Math.Min(12f, hours - done));
            }
        }

        private static void Queue(Sim actor, GameObject target, InteractionObjectPair pair)
        {
            actor.InteractionQueue.Add(pair.InteractionDefinition.CreateInstance(target, actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
        }

        [Fact]
        public void CleoGoesToSchoolAndComesHomeWithHomeworkSheCanDo()
        {
            Host.Start.Boot(new StringWriter());
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("Homework"), typeof(Homework).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("HomeworkSoloJig"), typeof(SocialJigOnePerson).FullName);
            Simulator.RegisterObjectResource(GlobalFunctions.CreateProductKey("ProgressMeter"), typeof(ProgressMeter).FullName);
            Sims3.Gameplay.Objects.RabbitHoles.School school = Place<Sims3.Gameplay.Objects.RabbitHoles.School>(new Vector3(44f, 0f, 40f));
            Sim cleo = Find("Cleo");
            if (cleo.CareerManager.School == null)
            {
                Queue(cleo, school, Item(school, cleo, "JoinCareerSchoolElementary"));
                Host.Start.RunHours(3f);
            }
            School grade = cleo.CareerManager.School;
            Assert.NotNull(grade);
            Assert.IsType<Sims3.Gameplay.Objects.RabbitHoles.School>(grade.CareerLoc.Owner);

            RunFed(34f);
            Homework homework = grade.OwnersHomework;
            Assert.NotNull(homework);
            Assert.True(cleo.Inventory.Contains(homework));
            Queue(cleo, homework, Item(homework, cleo, "DoHomework"));
            for (int hour = 0; hour < 4 && cleo.SkillManager.GetElement(SkillNames.Homework) == null; hour++)
            {
                Host.Start.RunHours(1f);
            }
            // She starts on it: doing homework trains the homework skill.
            Assert.NotNull(cleo.SkillManager.GetElement(SkillNames.Homework));
            Rest(cleo);
        }

        // The other tests find the sim at home with nothing to do.
        private static void Rest(Sim sim)
        {
            sim.InteractionQueue.CancelAllInteractions();
            RunFed(2f);
        }
    }
}
