/*
 * Turns a target object into a different conjured object with a wand spell. Run gets a wand and
 * brings the target within reach. A target in the inventory is put down first, and a fish there is
 * swapped for a fish bowl before that. Run then plays the shared FireIceBlast animation, drains
 * magic fatigue, pre-creates the result and rolls for success, then epic failure. Only on success
 * does OnSpellSuccess fade the target out, wait for it to be destroyed and place the conjured
 * object, or a bowl holding a conjured fish, at the old position and surface slot. A failed cast
 * destroys the pre-created object.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System;
using System.Text;

namespace Sims3.Gameplay.Objects.Alchemy
{
    public abstract partial class MagicWand{
        public sealed partial class CastConvert: Interaction<Sim, GameObject>
        {
            private const string kFishBowlMedatorName = "FishBowl";

            /// <summary>
            /// Wand chosen in Run; it becomes the animation's wand actor and is drained for magic
            /// fatigue.
            /// </summary>
            private MagicWand mWand;
            private VisualEffect mSpellEffect;
            /// <summary>
            /// Conversion poof played where the target stood; it is created only in OnSpellSuccess.
            /// </summary>
            private VisualEffect mPoofEffect;

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(ResourceKey.CreatePNGKey("w_cast_spell", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP7)), ThumbnailSize.Large);
            }
            protected override bool RunFromInventory()
            {
                return Run();
            }

            protected override bool Run()
            {
                bool casted = true;
                // Ensures the Spellcasting skill exists before it is read back, so the cast below
                // yields a skill object for choosing the wand and for the success roll.
                Actor.SkillManager.AddElement(SkillNames.Spellcasting);

                Sims3.Gameplay.Skills.SpellcastingSkill skill = Actor.SkillManager.GetElement(SkillNames.Spellcasting) as Sims3.Gameplay.Skills.SpellcastingSkill;

                // A null wand ends the interaction before any routing, animation or motive change.
                mWand = MagicWand.GetWandToUse(Actor, skill);

                if (mWand == null)
                {
                    return false;
                }

                mWand.PrepareForUse(Actor);

                //If the object is in our inventory, for now lets just put it down on the same lot, 
                // and drop it near.
                if (Target.InInventory)
                {
                    // An inventory fish is replaced as Target by a new fish bowl holding a fish of
                    // the same type, and the bowl is what gets put down and converted.
                    if (Target is Fish)
                    {
                        Fish fish = Target as Fish;
                        Target = CreateFishBowlAndAddFish(fish.Type);
                        if (Target == null)
                        {
                            return false;
                        }
                        // The old fish is destroyed only if it actually came out of the inventory.
                        if (Actor.Inventory.TryToRemove(fish))
                        {
                            fish.Destroy();
                        }
                    }
                    // The put-down runs to completion here, and its result decides whether the
                    // cast goes on.
                    InteractionInstance instance = PutDown.DisallowCarrySingleton.CreateInstance(Target, Actor, this.GetPriority(), base.Autonomous, base.CancellableByPlayer);
                    casted = instance.RunInteraction();
                }
                //If the object is not in our inventory, we need to walk up to it.
                else
                {
                    // Objects already in the world are approached to within kRoutingDistance;
                    // failing to get there ends the interaction.
                    if (!Actor.RouteToPointRadius(Target.Position, kRoutingDistance))
                    {
                        return false;
                    }
                }

                // These exits happen before StandardEntry, so there are no commodity updates or
                // state machine to close yet.
                if (!casted || Actor.HasExitReason())
                {
                    return false;
                }

                StandardEntry();
                BeginCommodityUpdates();
                // Conversion reuses the FireIceBlast state machine, with the caster in the x role.
                EnterStateMachine("FireIceBlast", "Enter", "x");

                // MagicHands counts as casting without a wand, which the noWand parameter passes
                // to the animation.
                if (mWand is MagicHands)
                {
                    SetParameter("noWand", true);
                }
                else
                {
                    SetParameter("noWand", false);
                }

                SetActor("wand", mWand);

                // isSkilled is true once the skill level reaches kExpertLevel.
                SetParameter("isSkilled", skill.SkillLevel >= kExpertLevel);

                // Animation events 101, 102 and 103 each call their handler at most once, for the
                // success, fail and epic-fail effects.
                AddOneShotScriptEventHandler(101, ShowSuccessVfx);
                AddOneShotScriptEventHandler(102, ShowFailVfx);
                AddOneShotScriptEventHandler(103, ShowEpicFailVfx);

                // Magic fatigue is drained before the roll, so it is paid whatever the outcome.
                DrainMotives();

                bool fishInLooseWater = false;
                // The result is created before the roll so its type and Value can decide whether
                // success is possible at all.
                IGameObject conjuredObject = PreCreateObject();
                // A conjured fish whose target's parent is not a surface, or a FailureObject, is
                // destroyed at once, and the flag keeps the cast out of the success branch.
                if ((conjuredObject is Sims3.Gameplay.Objects.Fishing.Fish && !(Target.Parent is ISurface)) || conjuredObject is FailureObject)
                {
                    fishInLooseWater = true;
                    ((IScriptObject)conjuredObject).Destroy();
                    conjuredObject = null;
                }

                if (conjuredObject != null)
                {
                    // The value cap defaults to kMaxConversionValue[1]. It becomes
                    // kMaxConversionValue at the caster's skill level when that level is at least
                    // kSpellLevels[11] and at most 10; at level 10, with that threshold met, index
                    // 10 is used. An object worth more than the cap forces the non-success path
                    // and is destroyed in the failure cleanup.
                    int maxConversionValue = kMaxConversionValue[1];
                    int skillLevel = Actor.SkillManager.GetSkillLevel(SkillNames.Spellcasting);
                    if (skillLevel >= kSpellLevels[11] && skillLevel <= 10)
                    {
                        maxConversionValue = kMaxConversionValue[skillLevel];
                    }
                    if (conjuredObject.Value > maxConversionValue)
                    {
                        fishInLooseWater = true;
                    }
                }

                // Success needs the flag clear and a passing SuccessChance roll for
                // SpellType.Convert; the epic-fail roll happens only after that. With a success
                // chance of 0.6 and an epic-fail chance of 0.1, epic failure comes out at 0.4 ×
                // 0.1 = 0.04 overall.
                if (!fishInLooseWater
                        && RandomUtil.RandomChance(mWand.SuccessChance(Actor, SpellType.Convert, skill.SkillLevel)))
                {
                    casted = true;
                    // SuccessIdle plays before Success, and OnSpellSuccess runs only after both.
                    AnimateSim("SuccessIdle");
                    AnimateSim("Success");
                    OnSpellSuccess(conjuredObject);
                }
                else if (RandomUtil.RandomChance(mWand.EpicFailChance(Actor)))
                {
                    casted = false;
                    AnimateSim("EpicFail");
                }
                else
                {
                    casted = false;
                    AnimateSim("Fail");
                }

                //Cleanup now if we're failing
                if(!casted && conjuredObject != null) {
                    ((IScriptObject)conjuredObject).Destroy();
                    conjuredObject = null;
                }

                // The generic cast event is sent for every outcome that reached the animation.
                EventTracker.SendEvent(EventTypeId.kCastSpell, Actor);

                EndCommodityUpdates(casted);
                StandardExit();

                return casted;
            }

            /// <summary>
            /// Drains MagicFatigue through the wand by the negated kMotiveDrain.
            /// </summary>
            private void DrainMotives()
            {
                mWand.DrainMotive(Actor, CommodityKind.MagicFatigue, -kMotiveDrain);
            }

            /// <summary>
            /// Replaces Target with conjuredObject in place. Position, facing, parent and surface
            /// slot are captured first because the target is destroyed before the new object is
            /// placed.
            /// </summary>
            private void OnSpellSuccess(IGameObject conjuredObject)
            {
                Vector3 position = Target.Position;
                Vector3 forwardVector = Target.ForwardVector;
                IGameObject parent = Target.Parent;

                SurfaceSlot containingSlot = null;
                if (parent is ISurface)
                {
                    // When the target sits on a surface, its slot is remembered so the new object
                    // can be parented back into it.
                    SurfacePair pair = (parent as ISurface).Surface;
                    containingSlot = pair.GetSurfaceSlotFromContainedObject(Target);
                }

                // The poof plays at the target's spot, oriented by its forward vector with world
                // up.
                mPoofEffect = VisualEffect.Create("ep7WandConversionObject_main");
                mPoofEffect.SetPosAndOrient(position, forwardVector, new Vector3(0, 1, 0));
                mPoofEffect.Start();

                // For a fish bowl, the conversion event carries the fish inside it rather than the
                // bowl.
                if (Target is Fish.IFishBowl)
                {
                    Fish.IFishBowl bowl = Target as Fish.IFishBowl;
                    EventTracker.SendEvent(EventTypeId.kCastConversion, Actor, bowl.FishInBowl);
                }
                else
                {
                    EventTracker.SendEvent(EventTypeId.kCastConversion, Actor, Target);
                }

                // key comes from an Ingredient or a PlantableNonIngredient target; when neither
                // applies it stays null and the plant check is skipped.
                String key = null;
                Ingredient ingredient = Target as Ingredient;
                if (ingredient != null)
                {
                    key = ingredient.Key;
                }

                PlantableNonIngredient plant = Target as PlantableNonIngredient;
                if (plant != null)
                {
                    key = plant.Key;
                }

                if (key != null)
                {
                    // The plant conversion event is sent at most once, on the first entry in
                    // kPlantIngredients that equals the key.
                    foreach (String s in MagicWand.kPlantIngredients)
                    {
                        if (s.Equals(key))
                        {
                            EventTracker.SendEvent(EventTypeId.kCastConversionOnPlant, Actor, Target);
                            break;
                        }
                    }
                }

                // After fading out, this waits one simulator tick at a time until the target's
                // object id is invalid, so the replacement is placed only once the original is
                // gone. It keeps waiting for as long as that id stays valid.
                Target.FadeOut(false, true);
                while (Target != null && Target.ObjectId != ObjectGuid.InvalidObjectGuid)
                {
                    Simulator.Sleep(1u);
                }

                // A conjured fish is never placed loose: it is destroyed and replaced by a new
                // bowl holding a fish of the same type. If that returns null, nothing is placed.
                Fish createFish = conjuredObject as Fish;
                if (createFish != null)
                {
                    FishType type = createFish.Type;

                    ((IScriptObject)conjuredObject).Destroy();
                    conjuredObject = CreateFishBowlAndAddFish(type);
                }
                if (conjuredObject != null)
                {

                    // Placement order is position and facing, then scene and world registration,
                    // then optional re-slotting on the old surface, then fade-in.
                    conjuredObject.SetPosition(position);
                    conjuredObject.SetForward(forwardVector);

                    Sims3.SimIFace.World.AddObjectToScene(((IScriptObject)conjuredObject).ObjectId);
                    conjuredObject.AddToWorld();

                    // The surface is told about the new item before the item is parented into the
                    // containment slot the target used.
                    if (parent is ISurface && containingSlot != null)
                    {
                        (parent as ISurface).Surface.TriggerSlotUsed(containingSlot, conjuredObject, SurfaceAddOn.Action.ItemPlaced);
                        conjuredObject.ParentToSlot(parent, containingSlot.ContainmentSlot);
                    }

                    conjuredObject.FadeIn();
                }
            }
        }
    }
}
