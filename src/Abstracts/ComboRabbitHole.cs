/*
 * Defines a rabbit hole that bundles other rabbit holes, created out of world by subclasses
 * through AddComboPiece. Each piece is stored with a localization key. The combo lists a proxy
 * whose AddInteractions collects every piece's interactions and relabels each one under that
 * piece's localized key. Invest, collect, fire and rename are filtered out of the pieces and
 * registered once on the combo itself. Debug interactions are proxied the same way without
 * filtering. Disposing the combo destroys every piece before base disposal.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Tutorial;
using Sims3.SimIFace;
using Sims3.Metadata;
using Sims3.Gameplay.Objects;


namespace Sims3.Gameplay.Abstracts
{
	public abstract class ComboRabbitHole : RabbitHole
    {
        /// <summary>
        /// Keys are the contained rabbit holes and values are the localization keys used as each
        /// piece's pie-menu path prefix. AddComboPiece fills it, the proxies read it, and Dispose
        /// destroys every key.
        /// </summary>
        public PairedListDictionary<RabbitHole, string> ContainedRabbitholes = new PairedListDictionary<RabbitHole, string>();
        
        /// <summary>
        /// Exists only so its definition can expand into the contained holes' interactions; the
        /// pairs it adds carry other definitions.
        /// </summary>
        protected class ComboRabbitholeInteractionProxy : Interaction<Sim, ComboRabbitHole>
        {
            protected override bool Run()
            {
                throw new NotImplementedException("This interaction should never be run");
            }

            [DoesntRequireTuning]
            protected class ProxyDefinition<TInteraction, TTarget> : InteractionDefinition<Sim, ComboRabbitHole, TInteraction>
                where TInteraction : ComboRabbitholeInteractionProxy, new()
                where TTarget : RabbitHole
            {
                /// <summary>
                /// A fixed placeholder; the entries the actor gets come from the pairs built in
                /// AddInteractions, which keep their own definitions.
                /// </summary>
                protected override string GetInteractionName(Sim a, ComboRabbitHole target, InteractionObjectPair interaction)
                {
                    return "NeverVisible!!!";
                }

                /// <summary>
                /// Passes unconditionally, so nothing here blocks the expansion in AddInteractions.
                /// </summary>
                protected override bool Test(Sim a, ComboRabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                /// <summary>
                /// For each piece, asks that hole for all of actor a's interactions and re-adds
                /// each one with the piece's localized key as its prepended path. For example, two
                /// pieces with three interactions each yield six pairs, grouped under two prefixes.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim a, ComboRabbitHole target, List<InteractionObjectPair> results)
                {
                    foreach (KeyValuePair<RabbitHole, string> holeAndString in target.ContainedRabbitholes)
                    {
                        List<InteractionObjectPair> toAdd = holeAndString.Key.GetAllInteractionsForActor(a);

                        foreach (InteractionObjectPair originalPair in toAdd)
                        {
                            InteractionDefinition def = originalPair.InteractionDefinition;

                            // These four are skipped because the combo registers its own
                            // singletons of them in AddInteractions. Without this they would also
                            // appear under every piece.
                            if (def is RabbitHole.InvestInRabbithole.Definition
                                || def is RabbitHole.CollectMoney.Definition
                                || def is RabbitHole.FireWorker.Definition
                                || def is RabbitHole.RenameRabbitHole.Definition)
                            {
                                continue;
                            }

                            // The target stays originalPair.Target, the contained hole, so the
                            // chosen interaction acts on the piece rather than on the combo.
                            IopWithPrependedPath newPair = new IopWithPrependedPath(
                                originalPair.InteractionDefinition,
                                originalPair.Target,
                                Localization.LocalizeString(holeAndString.Value));
                            results.Add(newPair);
                        }
                    }
                }
            }

            /// <summary>
            /// One shared definition, added to every combo by AddInteractions.
            /// </summary>
            public static readonly InteractionDefinition Singleton
                = new ProxyDefinition<ComboRabbitholeInteractionProxy, ComboRabbitHole>();

        }

        /// <summary>
        /// Debug counterpart of the proxy above. It reads each piece's debug interactions and
        /// applies no filter.
        /// </summary>
        protected class ComboRabbitholeDebugInteractionProxy : Interaction<Sim, ComboRabbitHole>
        {
            protected override bool Run()
            {
                throw new NotImplementedException("This interaction should never be run");
            }

            [DoesntRequireTuning]
            protected class ProxyDefinition<TInteraction, TTarget> : InteractionDefinition<Sim, ComboRabbitHole, TInteraction>
                where TInteraction : ComboRabbitholeDebugInteractionProxy, new()
                where TTarget : RabbitHole
            {
                protected override string GetInteractionName(Sim a, ComboRabbitHole target, InteractionObjectPair interaction)
                {
                    return "NeverVisible!!!";
                }

                protected override bool Test(Sim a, ComboRabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim a, ComboRabbitHole target, List<InteractionObjectPair> results)
                {
                    foreach (KeyValuePair<RabbitHole, string> holeAndString in target.ContainedRabbitholes)
                    {
                        // Every debug interaction of every piece is relabelled and listed; unlike
                        // the normal proxy, none are excluded.
                        List<InteractionObjectPair> toAdd = holeAndString.Key.GetAllDebugInteractionsForActor(a);

                        foreach (InteractionObjectPair originalPair in toAdd)
                        {
                            IopWithPrependedPath newPair = new IopWithPrependedPath(
                                        originalPair.InteractionDefinition,
                                        originalPair.Target,
                                        Localization.LocalizeString(holeAndString.Value));
                            results.Add(newPair);
                        }
                    }
                }
            }

            public static readonly InteractionDefinition Singleton
                = new ProxyDefinition<ComboRabbitholeDebugInteractionProxy, ComboRabbitHole>();

        }

        protected void AddComboPiece(string rabbitHoleInstanceName, string locKeyForPieMenu)
        {
            // Defaults the product version to BaseGame.
            AddComboPiece(rabbitHoleInstanceName, ProductVersion.BaseGame, locKeyForPieMenu);
        }
        protected void AddComboPiece(string rabbitHoleInstanceName, ProductVersion rabbitHoleProductVersion, string locKeyForPieMenu)
        {
            ComboInitParams init = new ComboInitParams(this);
            // The init params point back to this combo, so the created piece can read
            // ComboRabbitHoleRef during its creation.
            RabbitHole hole = GlobalFunctions.CreateObjectOutOfWorld(rabbitHoleInstanceName, rabbitHoleProductVersion, null, init) as RabbitHole;
            ContainedRabbitholes.Add(hole, locKeyForPieMenu);
        }

        public override void AddInteractions()
        {
            // The proxy supplies the pieces' interactions; the four ownership interactions that
            // follow are the ones excluded from the pieces.
            this.AddInteraction(ComboRabbitholeInteractionProxy.Singleton);
            this.AddInteraction(Abstracts.RabbitHole.InvestInRabbithole.InvestSingleton);
            this.AddInteraction(Abstracts.RabbitHole.InvestInRabbithole.BuyoutSingleton);
            this.AddInteraction(Abstracts.RabbitHole.CollectMoney.Singleton);
            this.AddInteraction(Abstracts.RabbitHole.FireWorker.Singleton);
            this.AddInteraction(Abstracts.RabbitHole.RenameRabbitHole.Singleton);
        }
        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            // The base debug list comes first, then the proxy, which adds the pieces' debug
            // interactions.
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(ComboRabbitholeDebugInteractionProxy.Singleton);
        }
        /// <summary>
        /// For Tutorial:
        ///		ComboRabbitHole	
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <param name="gameObjectHit"></param>
        public override void OnPick(UIMouseEventArgs eventArgs, GameObjectHit gameObjectHit)
        {
            // The combo lesson is triggered before the normal pick handling runs.
            Tutorialette.TriggerLesson(Lessons.ComboRabbitHole, null);
            base.OnPick(eventArgs, gameObjectHit);
        }

        /// <summary>
        /// Contained venues exist only inside the combo, so they are destroyed with it before
        /// base Dispose runs.
        /// </summary>
        public override void Dispose()
        {
            foreach (RabbitHole hole in ContainedRabbitholes.Keys)
            {
                hole.Destroy();
            }
            base.Dispose();
        }

    }
}
