/*
 * Builds a debug "Footprints..." submenu for switching named footprints on and off on the target
 * object. GetDefinition wraps a list of names in a generator. For N names the generator adds 4N +
 * 2 entries: "Enable All" first, four per-name entries, then "Disable All". Each entry carries the
 * full name list plus its own flags. Run reads those flags back from the chosen definition and
 * calls EnableFootprint or DisableFootprint for each name.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.SharedInteractions
{
    public class DEBUG_EnableDisableCustomFootprints : ImmediateInteraction<Sim, GameObject>
    {
        /// <summary>
        /// Menu entry that applies one setting to every footprint in FootprintNames. Its Enable
        /// flag decides whether the label is "Enable All" or "Disable All".
        /// </summary>
        [DoesntRequireTuning]
        private sealed class EnableDisableAllFootprintDefinition : ActorlessInteractionDefinition<Sim, GameObject, DEBUG_EnableDisableCustomFootprints>
        {
            public string[] FootprintNames;
            public bool Enable;

            private EnableDisableAllFootprintDefinition()
            {
            }

            public EnableDisableAllFootprintDefinition(string[] names, bool enable)
            {
                FootprintNames = names;
                Enable = enable;
            }

            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }

            /// <summary>
            /// Both Test overloads pass unconditionally, so the entry always shows and never greys
            /// out.
            /// </summary>
            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return InteractionTestResult.Pass;
            }

            protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
            {
                if (!Enable)
                {
                    return "Disable All";
                }
                else
                {
                    return "Enable All";
                }
            }

            public override string[] GetPath(bool isFemale)
            {
                return new string[] { "Footprints..." };
            }
        }

        /// <summary>
        /// Menu entry for one footprint. Enable says what happens to FootprintName itself. When
        /// Single is false, every other name in FootprintNames gets the opposite setting.
        /// </summary>
        [DoesntRequireTuning]
        private sealed class EnableDisableFootprintDefinition : ActorlessInteractionDefinition<Sim, GameObject, DEBUG_EnableDisableCustomFootprints>
        {
            public string[] FootprintNames;
            public string FootprintName;
            public bool Enable;
            public bool Single;

            private EnableDisableFootprintDefinition()
            {
            }

            public EnableDisableFootprintDefinition(string[] names, string name, bool enable, bool allBut)
            {
                FootprintNames = names;
                FootprintName = name;
                Enable = enable;
                // The fourth constructor argument, allBut, is stored as Single. True means only
                // FootprintName is changed.
                Single = allBut;
            }

            protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
            {
                // The label is the footprint name with every "Shape" removed; for example,
                // "LeftShape" shows as "Left".
                return FootprintName.Replace("Shape", "");
            }

            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }

            public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return InteractionTestResult.Pass;
            }

            public override string[] GetPath(bool isFemale)
            {
                // The submenu follows the effect in Run. Enable with Single gives "Enable...".
                // Enable without Single turns the others off, so it gives "Disable all but...".
                // Neither flag gives "Enable all but...", because the named footprint is disabled
                // and the others enabled.
                string enabling;
                if (Enable)
                {
                    if (Single)
                    {
                        enabling = "Enable...";
                    }
                    else
                    {
                        enabling = "Disable all but...";
                    }
                }
                else if (Single)
                {
                    enabling = "Disable...";
                }
                else
                {
                    enabling = "Enable all but...";
                }
                return new string[] { "Footprints...", enabling };
            }
        }

        /// <summary>
        /// This is the definition returned by GetDefinition. It expands into concrete entries
        /// through AddInteractions.
        /// </summary>
        [DoesntRequireTuning]
		public sealed class EnableDisableFootprintDefinitionGenerator : ActorlessInteractionDefinition<Sim, GameObject, DEBUG_EnableDisableCustomFootprints>
		{
            public string[] FootprintNames;
            protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
			
			protected override void AddInteractions(InteractionObjectPair iop, Sim actor, GameObject target, List<InteractionObjectPair> results)
			{
                // Example: names {"A","B"} produce Enable All, then four entries for A, then four
                // for B, then Disable All: ten entries.
                results.Add(new InteractionObjectPair(new EnableDisableAllFootprintDefinition(FootprintNames, true), target));
                foreach (string name in FootprintNames)
                {
                    // The flag pairs, in order, are (false,false) "Enable all but...", (true,true)
                    // "Enable...", (false,true) "Disable..." and (true,false) "Disable all
                    // but...".
                    results.Add(new InteractionObjectPair(new EnableDisableFootprintDefinition(FootprintNames, name, false, false), target));
                    results.Add(new InteractionObjectPair(new EnableDisableFootprintDefinition(FootprintNames, name, true, true), target));
                    results.Add(new InteractionObjectPair(new EnableDisableFootprintDefinition(FootprintNames, name, false, true), target));
                    results.Add(new InteractionObjectPair(new EnableDisableFootprintDefinition(FootprintNames, name, true, false), target));
                }
                results.Add(new InteractionObjectPair(new EnableDisableAllFootprintDefinition(FootprintNames, false), target));
			}
		}
		
		public static EnableDisableFootprintDefinitionGenerator GetDefinition(params string [] footprintNames)
		{
			// The array is stored as given, not copied. The generator and every entry built from
			// it share this array.
			return new EnableDisableFootprintDefinitionGenerator() { FootprintNames = footprintNames };
		}

        protected override bool Run()
        {
            // Run receives only the chosen definition, so it uses a type check to tell per-name
            // entries from all-footprint entries. If the definition is neither, for example the
            // generator itself, nothing changes and Run still returns true.
            EnableDisableFootprintDefinition def = InteractionDefinition as EnableDisableFootprintDefinition;
            if (def != null)
            {
                if (def.Enable)
                {
                    foreach (string name in def.FootprintNames)
                    {
                        // Names are compared with ordinal string equality. If the list repeats
                        // FootprintName, each copy is treated as the named footprint.
                        if (name == def.FootprintName)
                        {
                            Target.EnableFootprint(name);
                        }
                        else if (!def.Single)
                        {
                            // This branch is reached only for names other than FootprintName when
                            // Single is false. For names {"A","B","C"} with "Disable all but..."
                            // on B, B is enabled and A and C are disabled.
                            Target.DisableFootprint(name);
                        }
                    }
                }
                else
                {
                    foreach (string name in def.FootprintNames)
                    {
                        if (name == def.FootprintName)
                        {
                            Target.DisableFootprint(name);
                        }
                        else if (!def.Single)
                        {
                            // This is the mirror case: with "Enable all but..." on B, B is
                            // disabled and A and C are enabled.
                            Target.EnableFootprint(name);
                        }
                    }
                }
            }
            else
            {
                EnableDisableAllFootprintDefinition def2 = InteractionDefinition as EnableDisableAllFootprintDefinition;
                if (def2 != null)
                {
                    foreach (string name in def2.FootprintNames)
                    {
                        // Enable is the same on every pass, so this loop either turns every listed
                        // footprint on or turns every one off.
                        if (def2.Enable)
                        {
                            Target.EnableFootprint(name);
                        }
                        else
                        {
                            Target.DisableFootprint(name);
                        }
                    }
                }
            }
            return true;
        }
    }
}
