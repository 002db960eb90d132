/*
 * Supplies the Cast Spell menu entry, the availability test and the outcome handlers for an ice
 * blast aimed at a repairable object. Test requires the hidden witch trait, a wand, a Spellcasting
 * level of at least kSpellLevels[5] and a repairable target that is not yet broken. Only an
 * unbreakable target gets a greyed-out tooltip. The success effect handler is where the target is
 * actually broken, alongside the ice effect on the wand; the fail handlers only start effects.
 * OnSpellSuccess changes the caster's Fun and reports the blast, OnSpellEpicFailure adds the
 * SoCold buff, and Cleanup releases the wand and the spell effect.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;


namespace Sims3.Gameplay.Objects.Alchemy
{
    public abstract partial class MagicWand
    {
        public sealed partial class CastIceBlastPlumbing : Interaction<Sim, GameObject>
        {
            /// <summary>
            /// Menu definition placing the entry under a localized Cast Spell path with the
            /// spellcasting trait icon.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, GameObject, CastIceBlastPlumbing>, IOverridesVisualType, IHasTraitIcon, IHasMenuPathIcon
            {
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { MagicWand.LocalizeString(isFemale, "CastSpell", new object[0]) +
                        Localization.Ellipsis };
                }

                protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Checks run in this order, and only the unbreakable case sets a tooltip;
                    // every other failure returns false without one.
                    if (!actor.HasTrait(TraitNames.WitchHiddenTrait))
                    {
                        return false;
                    }

                    if (!MagicWand.HasWand(actor))
                    {
                        return false;
                    }

                    if (target.UpgradableComponent.Unbreakable)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(LocalizeString(actor.IsFemale, "CantBreakWithIceBlast", new object[0]));
                        return false;
                    }

                    if (actor.SkillManager.GetSkillLevel(SkillNames.Spellcasting) < kSpellLevels[5])
                    {
                        return false;
                    }

                    // An object with no Repairable component, or one already broken, has nothing
                    // left for the blast to break.
                    if (target.Repairable == null || target.Repairable.Broken)
                    {
                        return false;
                    }

                    return true;
                }
                public InteractionVisualTypes GetVisualType
                {
                    get { return InteractionVisualTypes.Trait; }
                }
                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
                public ResourceKey GetPathIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("trait_SpellcastingTalent_s", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7));
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            [Tunable]
            [TunableComment("The radius to route to before casting the spell. 0.0+")]
            private static float kRoutingDistance = 2f;

            private void OnSpellSuccess()
            {
                // Fun changes by CastIceBlast's kMotiveDrain as stored, not negated; the
                // kCastIceBlast event then names the target.
                Actor.Motives.ChangeValue(CommodityKind.Fun, CastIceBlast.kMotiveDrain);

                EventTracker.SendEvent(EventTypeId.kCastIceBlast, Actor, Target);
            }

            private void OnSpellEpicFailure()
            {
                // An epic failure gives the caster the SoCold buff, with the spell as its origin.
                Actor.BuffManager.AddElement(BuffNames.SoCold, Origin.FromSpell);
            }

            private void ShowSuccessVfx(StateMachineClient sender, IEvent evt)
            {
                // The break happens in the success animation event handler rather than in
                // OnSpellSuccess, so it occurs when that event fires.
                Target.Repairable.BreakObject(Actor, true);

                mSpellEffect = VisualEffect.Create("ep7WandSpellIce_main");
                // Effects are parented to the wand's right-hand fx slot so they follow it.
                mSpellEffect.ParentTo(mWand, Slot.Handfx_RH);
                mSpellEffect.Start();
            }

            private void ShowFailVfx(StateMachineClient sender, IEvent evt)
            {
                mSpellEffect = VisualEffect.Create("ep7WandFail_main");
                mSpellEffect.ParentTo(mWand, Slot.Handfx_RH);
                mSpellEffect.Start();
            }

            private void ShowEpicFailVfx(StateMachineClient sender, IEvent evt)
            {
                mSpellEffect = VisualEffect.Create("ep7WandSpellIceFail_main");
                mSpellEffect.ParentTo(mWand, Slot.Handfx_RH);
                mSpellEffect.Start();
            }
            /// <summary>
            /// Returns the wand, then stops and disposes the spell effect before the base cleanup;
            /// each handler overwrites mSpellEffect, so only the last effect started is held here.
            /// </summary>
            public override void Cleanup()
            {
                if (mWand != null)
                {
                    mWand.FinishUsing(Actor);
                }

                if (mSpellEffect != null)
                {
                    mSpellEffect.Stop();
                    mSpellEffect.Dispose();
                    mSpellEffect = null;
                }
                base.Cleanup();
            }
        }
    }
}
