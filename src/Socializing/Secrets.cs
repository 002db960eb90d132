/*
 * Picks the text of a "secret" that one sim tells another in conversation, as either a good or a
 * bad secret. WillShareGoodSecret decides which kind to share, and GetBestGoodSecretTextFor or
 * GetBestBadSecretTextFor builds the text. Each kind of secret is drawn without replacement from
 * static pools that are shared by every sim: per-age lists of localization string indexes, the
 * favourite kinds, and the relationship kinds. A pool is refilled only when the speaker has
 * nothing left to say. The public entry points build any pool that is still null before they use
 * it, and ResetStatics sets every pool back to null. Text keys resolve under one localization
 * prefix, and GetFormatedString fills them with randomly chosen townies.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Socializing
{
    public static class Secrets
    {
        /// <summary>
        /// Sets every pool to null so that the next call to a public entry point rebuilds it from
        /// the current tunable index limits. No pool exists for adult good gossip, because adults
        /// draw good gossip from the game's own gossip system.
        /// </summary>
        public static void ResetStatics()
        {
            sBadGossipsChild = null;
            sBadGossipsTeen = null;
            sBadGossipsAdult = null;

            sBadFlavorsChild = null;
            sBadFlavorsTeen = null;
            sBadFlavorsAdult = null;

            sGoodGossipsChild = null;
            sGoodGossipsTeen = null;

            sGoodFlavorsChild = null;
            sGoodFlavorsTeen = null;
            sGoodFlavorsAdult = null;

            sRelationshipSecrets = null;
            sFavoriteSecrets = null;
        }

        /// <summary>
        /// Resolves a key in this class's string table by joining the prefix and the key name with
        /// a colon; for example "ErrorSecret" becomes "Gameplay/Socializing/Secrets:ErrorSecret".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }
        /// <summary>
        /// Works like the overload above, but also passes per-sim gender flags so that gendered
        /// text can be chosen; callers list the speaker first and the listener second.
        /// </summary>
        private static string LocalizeString(bool[] isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Each kMax index tunable is inclusive, so a pool holds indexes 0 through this value; the
        /// default of 0 gives a pool with the single index 0.
        /// </summary>
        [Tunable]
        [TunableComment("Largest bad child gossip string index.  i.e. Gameplay/Socializing/Secrets:BadGossipChild_0 to _thisnum")]
        public static int kMaxBadGossipChildIndex = 0;

        [Tunable]
        [TunableComment("Largest bad teen gossip string index.  i.e. Gameplay/Socializing/Secrets:BadGossipTeen_0 to _thisnum")]
        public static int kMaxBadGossipTeenIndex = 0;

        [Tunable]
        [TunableComment("Largest bad adult gossip string index.  i.e. Gameplay/Socializing/Secrets:BadGossipAdult_0 to _thisnum")]
        public static int kMaxBadGossipAdultIndex = 0;

        [Tunable]
        [TunableComment("Largest bad child flavor string index.  i.e. Gameplay/Socializing/Secrets:BadFlavorsChild_0 to _thisnum")]
        public static int kMaxBadFlavorsChildIndex = 0;

        [Tunable]
        [TunableComment("Largest bad teen flavor string index.  i.e. Gameplay/Socializing/Secrets:BadFlavorsTeen_0 to _thisnum")]
        public static int kMaxBadFlavorsTeenIndex = 0;

        [Tunable]
        [TunableComment("Largest bad adult flavor string index.  i.e. Gameplay/Socializing/Secrets:BadFlavorsAdult_0 to _thisnum")]
        public static int kMaxBadFlavorsAdultIndex = 0;

        [Tunable]
        [TunableComment("Largest good child gossip string index.  i.e. Gameplay/Socializing/Secrets:GoodGossipChild_0 to _thisnum")]
        public static int kMaxGoodGossipChildIndex = 0;

        [Tunable]
        [TunableComment("Largest good teen gossip string index.  i.e. Gameplay/Socializing/Secrets:GoodGossipTeen_0 to _thisnum")]
        public static int kMaxGoodGossipTeenIndex = 0;

        [Tunable]
        [TunableComment("Largest good child flavor string index.  i.e. Gameplay/Socializing/Secrets:GoodFlavorsChild_0 to _thisnum")]
        public static int kMaxGoodFlavorsChildIndex = 0;

        [Tunable]
        [TunableComment("Largest good teen flavor string index.  i.e. Gameplay/Socializing/Secrets:GoodFlavorsTeen_0 to _thisnum")]
        public static int kMaxGoodFlavorsTeenIndex = 0;

        [Tunable]
        [TunableComment("Largest good adult flavor string index.  i.e. Gameplay/Socializing/Secrets:GoodFlavorsAdult_0 to _thisnum")]
        public static int kMaxGoodFlavorsAdultIndex = 0;

        /// <summary>
        /// Each weighting is the relative weight of one kind of secret in the weighted random
        /// picks. Every default is 0.25, so with no tuning all available kinds are equally
        /// weighted.
        /// </summary>
        [Tunable]
        [TunableComment("Good Gossip weighting")]
        public static float kGoodGossipWeighting = 0.25f;

        [Tunable]
        [TunableComment("Good flavor weighting")]
        public static float kGoodFlavorWeighting = 0.25f;

        [Tunable]
        [TunableComment("Good Relationship weighting")]
        public static float kGoodRelationshipWeighting = 0.25f;

        [Tunable]
        [TunableComment("Favorites weighting")]
        public static float kFavoritesWeighting = 0.25f;

        /// <summary>
        /// Bad gossip for speakers of every age uses this weight, not just child speakers.
        /// </summary>
        [Tunable]
        [TunableComment("Bad Child Gossip weighting")]
        public static float kBadChildGossipWeighting = 0.25f;

        [Tunable]
        [TunableComment("Bad Flavor weighting")]
        public static float kBadFlavorWeighting = 0.25f;

        [Tunable]
        [TunableComment("Bad Relationship weighting")]
        public static float kBadRelationshipWeighting = 0.25f;

        /// <summary>
        /// All string keys are built as this prefix, a colon, and then a key name or a relationship
        /// enum name.
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Socializing/Secrets";

        /// <summary>
        /// The bad index pools hold the string indexes not yet used for each age. PickGossipTextKey
        /// and PickFlavorTextKey remove each index as it is used, so no text repeats until the pool
        /// is refilled.
        /// </summary>
        [PersistableStatic]
        private static List<int> sBadGossipsChild = null;
        [PersistableStatic]
        private static List<int> sBadGossipsTeen = null;
        [PersistableStatic]
        private static List<int> sBadGossipsAdult = null;
        [PersistableStatic]
        private static List<int> sBadFlavorsChild = null;
        [PersistableStatic]
        private static List<int> sBadFlavorsTeen = null;
        [PersistableStatic]
        private static List<int> sBadFlavorsAdult = null;

        /// <summary>
        /// The good pools have no adult gossip list, because adult good gossip comes from the
        /// Gossip class.
        /// </summary>
        [PersistableStatic]
        private static List<int> sGoodGossipsChild = null;
        [PersistableStatic]
        private static List<int> sGoodGossipsTeen = null;
        [PersistableStatic]
        private static List<int> sGoodFlavorsChild = null;
        [PersistableStatic]
        private static List<int> sGoodFlavorsTeen = null;
        [PersistableStatic]
        private static List<int> sGoodFlavorsAdult = null;
        /// <summary>
        /// Holds relationship kinds whose secret text has not yet been revealed, shared by every
        /// pair of sims. Using a kind removes it, and a speaker with nothing else left to say adds
        /// it back.
        /// </summary>
        [PersistableStatic]
        private static List<LongTermRelationshipTypes> sRelationshipSecrets = null;
        /// <summary>
        /// Holds favourite kinds not yet revealed; it is created and refilled only by the
        /// good-secret initialisers.
        /// </summary>
        [PersistableStatic]
        private static List<FavoriteType> sFavoriteSecrets = null;

        /// <summary>
        /// Names the kinds of secret that can win the weighted pick. Favorite is offered only on
        /// the good path.
        /// </summary>
        private enum SecretType : uint
        {
            Gossip,
            Relationship,
            Favorite,
            Flavor
        }

        /// <summary>
        /// Each value is one favourite the speaker can reveal; the initialisers fill
        /// sFavoriteSecrets with all three.
        /// </summary>
        private enum FavoriteType : uint
        {
            Color,
            Food,
            Music
        }

        /// <summary>
        /// Returns true for a good secret and false for a bad one. It sums the weight of every good
        /// kind and every bad kind that the speaker's age can still supply, then makes a weighted
        /// pick between the two totals. With default tuning, a child with every pool non-empty and
        /// no relationship text gets good 0.75 (gossip, flavour, favourites) against bad 0.5
        /// (gossip, flavour).
        /// </summary>
        public static bool WillShareGoodSecret(Sim speaker, Sim listener)
        {
            // All three pool groups must exist before the counts below are read. sFavoriteSecrets
            // is created inside InitGoodSecrets, so this first check also guards the favourites
            // count.
            if (sGoodGossipsChild == null)
            {
                InitGoodSecrets();
            }
            if (sBadGossipsChild == null)
            {
                InitBadSecrets();
            }
            if (sRelationshipSecrets == null)
            {
                PopulateRelationshipSecrets();
            }

            SimDescription speakerDesc = speaker.SimDescription;

            float goodWeight = 0;
            float badWeight = 0;
            // Good gossip is counted only for children and teens here. Adults get that weight
            // later, after the empty-pool check.
            if ((speakerDesc.Child && 0 < sGoodGossipsChild.Count) || (speakerDesc.Teen && 0 < sGoodGossipsTeen.Count))
            {
                goodWeight += Secrets.kGoodGossipWeighting;
            }
            if ((speakerDesc.Child && 0 < sBadGossipsChild.Count) || (speakerDesc.Teen && 0 < sBadGossipsTeen.Count) || (speakerDesc.YoungAdultOrAbove && 0 < sBadGossipsAdult.Count))
            {
                badWeight += Secrets.kBadChildGossipWeighting;
            }
            if ((speakerDesc.Child && 0 < sGoodFlavorsChild.Count) || (speakerDesc.Teen && 0 < sGoodFlavorsTeen.Count) || (speakerDesc.YoungAdultOrAbove && 0 < sGoodFlavorsAdult.Count))
            {
                goodWeight += Secrets.kGoodFlavorWeighting;
            }
            if ((speakerDesc.Child && 0 < sBadFlavorsChild.Count) || (speakerDesc.Teen && 0 < sBadFlavorsTeen.Count) || (speakerDesc.YoungAdultOrAbove && 0 < sBadFlavorsAdult.Count))
            {
                badWeight += Secrets.kBadFlavorWeighting;
            }
            if (0 < sFavoriteSecrets.Count)
            {
                goodWeight += Secrets.kFavoritesWeighting;
            }

            // The relationship adds weight only if the current long-term relationship is not None,
            // has text under this class's prefix, and has not yet been used. A positive
            // relationship adds to the good side, and any other adds to the bad side.
            Relationship rel = Relationship.Get(speaker, listener, false);
            LongTermRelationshipTypes ltr = LongTermRelationshipTypes.None;
            if (null != rel)
            {
                LongTermRelationshipTypes currentLtr = rel.LTR.CurrentLTR;
                if (currentLtr != LongTermRelationshipTypes.None)
                {
                    string key = sLocalizationKey + ":" + currentLtr;
                    if (Localization.HasLocalizationString(key))
                    {
                        ltr = currentLtr;
                        if (sRelationshipSecrets.Contains(ltr))
                        {
                            if (rel.LTR.IsPositive)
                            {
                                goodWeight += Secrets.kGoodRelationshipWeighting;
                            }
                            else
                            {
                                badWeight += Secrets.kBadRelationshipWeighting;
                            }
                        }
                    }
                }
            }

            // Both weights are zero only when the speaker's pools are exhausted. In that case the
            // relationship kind is restored and the speaker's age pools are refilled, and the
            // decision is retried. The good refill always restores all favourites, so the retry
            // ends as long as kFavoritesWeighting is above zero.
            if ((0 == badWeight) && (0 == goodWeight))
            {
                if (ltr != LongTermRelationshipTypes.None)
                {
                    sRelationshipSecrets.Add(ltr);
                }
                // we know it's not in the list, otherwise one weight would be filled
                RepopulateBadSecrets(speakerDesc);
                // Good pools must be refilled here too. Without this step, a speaker whose good
                // side is exhausted would only ever produce bad secrets after the retry.
                RepopulateGoodSecrets(speakerDesc);
                return WillShareGoodSecret(speaker, listener);
            }
            // Added only after the zero check, so an adult's always-available game gossip cannot
            // stop an empty pool from being refilled.
            if (speakerDesc.YoungAdultOrAbove)
            {
                goodWeight += Secrets.kGoodGossipWeighting;
            }

            // The two lists line up by position: weight 0 goes with true (good) and weight 1 goes
            // with false (bad).
            List<float> weights = new List<float>(2);
            List<bool> boolList = new List<bool>(2);
            weights.Add(goodWeight);
            weights.Add(badWeight);
            boolList.Add(true);
            boolList.Add(false);
            float roll;
            return RandomUtil.GetWeightedRandomObjectFromList<bool>(weights, boolList, out roll);
        }

        /// <summary>
        /// Builds one good secret as a quoted string. It collects each available kind with its
        /// weight, makes a weighted pick, and then turns the chosen kind into localized text. The
        /// entries it uses are taken out of the shared pools.
        /// </summary>
        public static string GetBestGoodSecretTextFor(Sim speaker, Sim listener)
        {
            if (sGoodGossipsChild == null)
            {
                InitGoodSecrets();
            }
            if (sRelationshipSecrets == null)
            {
                PopulateRelationshipSecrets();
            }

            SimDescription speakerDesc = speaker.SimDescription;
            SimDescription listenerDesc = listener.SimDescription;

            List<float> weights = new List<float>();

            // Each flag records whether the speaker's age still has entries left in that pool.
            bool canGossip = ((speakerDesc.Child && 0 < sGoodGossipsChild.Count) || (speakerDesc.Teen && 0 < sGoodGossipsTeen.Count));
            bool canFlavor = ((speakerDesc.Child && 0 < sGoodFlavorsChild.Count) || (speakerDesc.Teen && 0 < sGoodFlavorsTeen.Count) || (speakerDesc.YoungAdultOrAbove && 0 < sGoodFlavorsAdult.Count));
            bool canFavorite = 0 < sFavoriteSecrets.Count;
            List<SecretType> types = new List<SecretType>();

            Relationship rel = Relationship.Get(speaker, listener, false);
            LongTermRelationshipTypes ltr = LongTermRelationshipTypes.None;
            // Only a positive relationship can give a good secret, and it must have its own
            // localized text under the class prefix.
            if ((null != rel) && (rel.LTR.IsPositive))
            {
                LongTermRelationshipTypes currentLtr = rel.LTR.CurrentLTR;
                if (currentLtr != LongTermRelationshipTypes.None)
                {
                    string key = sLocalizationKey + ":" + currentLtr;
                    if (Localization.HasLocalizationString(key))
                    {
                        ltr = currentLtr;
                        if (sRelationshipSecrets.Contains(ltr))
                        {
                            // The relationship is offered only while it is still unused.
                            weights.Add( Secrets.kGoodRelationshipWeighting );
                            types.Add( SecretType.Relationship );
                        }
                        else
                        if (false == canGossip)
                        {
                            if (false == canFlavor)
                            {
                                if (false == canFavorite)
                                {
                                    sRelationshipSecrets.Add(ltr);
                                    weights.Add( Secrets.kGoodRelationshipWeighting );
                                    types.Add( SecretType.Relationship );
                                    RepopulateGoodSecrets(speakerDesc);
                                    canGossip = canFlavor = canFavorite = true;
                                }
                            }
                        }
                    }
                }
            }

            // Without a usable relationship, empty good pools are refilled here, so the weighted
            // list never ends up with no kinds in it.
            if (LongTermRelationshipTypes.None == ltr)
            {
                if (false == canGossip)
                {
                    if (false == canFlavor)
                    {
                        if (false == canFavorite)
                        {
                            RepopulateGoodSecrets(speakerDesc);
                            canGossip = canFlavor = canFavorite = true;
                        }
                    }
                }
            }
            if (canFlavor)
            {
                weights.Add( Secrets.kGoodFlavorWeighting );
                types.Add( SecretType.Flavor );
            }
            if (canFavorite)
            {
                weights.Add( Secrets.kFavoritesWeighting );
                types.Add( SecretType.Favorite );
            }
            // Adults are always offered gossip, since theirs comes from the game gossip system
            // instead of an index pool. The gossip entry is always added last, which the fallback
            // below relies on.
            if (speakerDesc.YoungAdultOrAbove || canGossip)
            {
                weights.Add( Secrets.kGoodGossipWeighting );
                types.Add( SecretType.Gossip );
            }

            float roll;
            SecretType type = RandomUtil.GetWeightedRandomObjectFromList<SecretType>(weights, types, out roll);
            if (SecretType.Gossip == type)
            {
                // For an adult, the best gossip element about someone is asked for. If there is
                // none, or its text is empty, gossip is dropped and the pick is redone from the
                // remaining kinds.
                if (true == speakerDesc.YoungAdultOrAbove)
                {
                    GossipElement best = Gossip.GetBestGossipElementFor(speaker, listener, null);
                    if (null != best)
                    {
                        string gossipText = GossipManager.GetGossipText(best, speaker, listener);
                        if (false == string.IsNullOrEmpty(gossipText))
                        {
                            return ("\"" + gossipText + "\"");
                        }
                    }

                    // Gossip was added last, so removing the final weight keeps the weights and
                    // types lists aligned.
                    weights.RemoveAt(weights.Count - 1);
                    types.Remove( SecretType.Gossip );
                    type = RandomUtil.GetWeightedRandomObjectFromList<SecretType>(weights, types, out roll);
                }
            }

            string secret = null;
            FavoriteType ftype;
            switch (type)
            {
            case SecretType.Favorite:
                // The chosen favourite kind is stated with the speaker's own favourite value and
                // then removed, so it is not revealed again until the pool is refilled.
                ftype = RandomUtil.GetRandomObjectFromList<FavoriteType>(sFavoriteSecrets);
                switch (ftype)
                {
                case FavoriteType.Color:
                    secret = LocalizeString(new bool[] { speakerDesc.IsFemale, listenerDesc.IsFemale }, "FavoriteColor", Sims3.UI.CAS.CASCharacter.GetFavoriteColor(speakerDesc.FavoriteColor));
                    break;
                case FavoriteType.Food:
                    secret = LocalizeString(new bool[] { speakerDesc.IsFemale, listenerDesc.IsFemale }, "FavoriteFood", Sims3.UI.CAS.CASCharacter.GetFavoriteFood(speakerDesc.FavoriteFood));
                    break;
                case FavoriteType.Music:
                    secret = LocalizeString(new bool[] { speakerDesc.IsFemale, listenerDesc.IsFemale }, "FavoriteMusic", Sims3.UI.CAS.CASCharacter.GetFavoriteMusic(speakerDesc.FavoriteMusic));
                    break;
                }
                sFavoriteSecrets.Remove( ftype );
                break;

            case SecretType.Flavor:
                // The key is built from a pooled index, for example "GoodFlavorsTeen_3", and
                // filled with random townies; the result is null when the town cannot supply them.
                secret = GetFormatedString(speaker, listener, PickFlavorTextKey(speakerDesc, true));
                break;

            case SecretType.Gossip:
                secret = GetFormatedString(speaker, listener, PickGossipTextKey(speakerDesc, true));
                break;

            case SecretType.Relationship:
                // The key is the prefix plus the relationship name, which is the same key checked
                // earlier. Removing it marks this relationship secret as told.
                secret = Localization.LocalizeString(new bool[] { speakerDesc.IsFemale, listenerDesc.IsFemale }, sLocalizationKey + ":" + ltr, new object[0]);
                sRelationshipSecrets.Remove(ltr);
                break;
            }
            // When the text is null or empty, the game's gossip text is returned unquoted if any
            // exists. Otherwise a generic error secret is used.
            if (string.IsNullOrEmpty(secret))
            {
                secret = Gossip.GetBestGossipTextFor(speaker, listener);
                if (false == string.IsNullOrEmpty(secret))
                {
                    return secret;
                }
                secret = LocalizeString(new bool[] { speakerDesc.IsFemale, listenerDesc.IsFemale }, "ErrorSecret", new object[0]);
            }
            return ("\"" + secret + "\"");
        }

        /// <summary>
        /// Builds a bad secret in the same way as the good path, but with no favourites and with
        /// only non-positive relationships. Gossip for every age comes from index pools here.
        /// </summary>
        public static string GetBestBadSecretTextFor(Sim speaker, Sim listener)
        {
            if (sBadGossipsChild == null)
            {
                InitBadSecrets();
            }
            if (sRelationshipSecrets == null)
            {
                PopulateRelationshipSecrets();
            }

            SimDescription speakerDesc = speaker.SimDescription;
            SimDescription listenerDesc = listener.SimDescription;

            List<float> weights = new List<float>();

            bool canGossip = ((speakerDesc.Child && 0 < sBadGossipsChild.Count) || (speakerDesc.Teen && 0 < sBadGossipsTeen.Count) || (speakerDesc.YoungAdultOrAbove && 0 < sBadGossipsAdult.Count));
            bool canFlavor = ((speakerDesc.Child && 0 < sBadFlavorsChild.Count) || (speakerDesc.Teen && 0 < sBadFlavorsTeen.Count) || (speakerDesc.YoungAdultOrAbove && 0 < sBadFlavorsAdult.Count));
            List<SecretType> types = new List<SecretType>();

            Relationship rel = Relationship.Get(speaker, listener, false);
            LongTermRelationshipTypes ltr = LongTermRelationshipTypes.None;
            // Only a relationship that is not positive can supply a bad secret.
            if ((null != rel) && (false == rel.LTR.IsPositive))
            {
                LongTermRelationshipTypes currentLtr = rel.LTR.CurrentLTR;
                if (currentLtr != LongTermRelationshipTypes.None)
                {
                    string key = sLocalizationKey + ":" + currentLtr;
                    if (Localization.HasLocalizationString(key))
                    {
                        ltr = currentLtr;
                        if (sRelationshipSecrets.Contains(ltr))
                        {
                            weights.Add( Secrets.kBadRelationshipWeighting );
                            types.Add( SecretType.Relationship );
                        }
                        else
                        if (false == canGossip)
                        {
                            if (false == canFlavor)
                            {
                                sRelationshipSecrets.Add(ltr);
                                weights.Add( Secrets.kBadRelationshipWeighting );
                                types.Add( SecretType.Relationship );
                                RepopulateBadSecrets(speakerDesc);
                                canGossip = canFlavor = true;
                            }
                        }
                    }
                }
            }

            // Without a usable relationship, exhausted bad pools are refilled so that at least one
            // kind is offered to the weighted pick.
            if ((LongTermRelationshipTypes.None == ltr) && (false == canGossip) && (false == canFlavor))
            {
                RepopulateBadSecrets(speakerDesc);
                canGossip = canFlavor = true;
            }
            if (canFlavor)
            {
                weights.Add( Secrets.kBadFlavorWeighting );
                types.Add( SecretType.Flavor );
            }
            if (canGossip)
            {
                weights.Add( Secrets.kBadChildGossipWeighting );
                types.Add( SecretType.Gossip );
            }

            float roll;
            SecretType type = RandomUtil.GetWeightedRandomObjectFromList<SecretType>(weights, types, out roll);

            string secret = null;
            switch (type)
            {
            case SecretType.Flavor:
                secret = GetFormatedString(speaker, listener, PickFlavorTextKey(speakerDesc, false));
                break;
            case SecretType.Gossip:
                secret = GetFormatedString(speaker, listener, PickGossipTextKey(speakerDesc, false));
                break;
            case SecretType.Relationship:
                secret = Localization.LocalizeString(new bool[] { speakerDesc.IsFemale, listenerDesc.IsFemale }, sLocalizationKey + ":" + ltr, new object[0]);
                sRelationshipSecrets.Remove(ltr);
                break;
            }
            // The fallback order matches the good path: game gossip text first, returned unquoted,
            // and then the "ErrorSecretBad" string in quotes.
            if (string.IsNullOrEmpty(secret))
            {
                secret = Gossip.GetBestGossipTextFor(speaker, listener);
                if (false == string.IsNullOrEmpty(secret))
                {
                    return secret;
                }
                secret = LocalizeString(new bool[] { speakerDesc.IsFemale, listenerDesc.IsFemale }, "ErrorSecretBad", new object[0]);
            }
            return ("\"" + secret + "\"");
        }

        /// <summary>
        /// Empties the list and refills it with every index from 0 to lastIndex inclusive; for
        /// example, lastIndex 3 gives {0, 1, 2, 3}. A negative lastIndex leaves the list empty. The
        /// list must already exist, because it is cleared in place.
        /// </summary>
        private static void InitIndexList(ref List<int> indexList, int lastIndex)
        {
            indexList.Clear();
            for (int index = 0; index <= lastIndex; index++)
            {
                indexList.Add(index);
            }
        }

        /// <summary>
        /// Ages other than Child and Teen fall through to the adult pool. A random index is drawn
        /// and removed, and a key such as "BadFlavorsAdult_2" is returned. The chosen pool must not
        /// be empty; callers check this through their canFlavor flags.
        /// </summary>
        private static string PickFlavorTextKey(SimDescription sd, bool isGood)
        {
            string prefix = (isGood) ? ("GoodFlavors") : ("BadFlavors");
            string ageStr = "Adult_";
            List<int> whichList = (isGood) ? (sGoodFlavorsAdult) : (sBadFlavorsAdult);
            switch (sd.Age)
            {
            case CASAgeGenderFlags.Child:
                ageStr = "Child_";
                whichList = (isGood) ? (sGoodFlavorsChild) : (sBadFlavorsChild);
                break;
            case CASAgeGenderFlags.Teen:
                ageStr = "Teen_";
                whichList = (isGood) ? (sGoodFlavorsTeen) : (sBadFlavorsTeen);
                break;
            }
            int index = RandomUtil.GetRandomObjectFromList<int>(whichList);
            whichList.Remove(index);
            return(prefix + ageStr + index);
        }

        /// <summary>
        /// The default age here is Child, and young adults, adults and elders are mapped
        /// explicitly. The index is drawn and removed in the same way as for flavour keys.
        /// </summary>
        private static string PickGossipTextKey(SimDescription sd, bool isGood)
        {
            string prefix = (isGood) ? ("GoodGossip") : ("BadGossip");
            string ageStr = "Child_";
            List<int> whichList = (isGood) ? (sGoodGossipsChild) : (sBadGossipsChild);
            switch (sd.Age)
            {
            case CASAgeGenderFlags.Teen:
                ageStr = "Teen_";
                whichList = (isGood) ? (sGoodGossipsTeen) : (sBadGossipsTeen);
                break;
            case CASAgeGenderFlags.YoungAdult:
            case CASAgeGenderFlags.Adult:
            case CASAgeGenderFlags.Elder:
                ageStr = "Adult_";
                whichList = (isGood) ? (sGoodGossipsChild) : (sBadGossipsAdult);
                break;
            }
            int index = RandomUtil.GetRandomObjectFromList<int>(whichList);
            whichList.Remove(index);
            return(prefix + ageStr + index);
        }

        /// <summary>
        /// Creates all six bad pools and fills each from its tunable limit.
        /// </summary>
        private static void InitBadSecrets()
        {
            sBadGossipsChild = new List<int>();
            InitIndexList(ref sBadGossipsChild, kMaxBadGossipChildIndex);
            sBadGossipsTeen = new List<int>();
            InitIndexList(ref sBadGossipsTeen, kMaxBadGossipTeenIndex);
            sBadGossipsAdult = new List<int>();
            InitIndexList(ref sBadGossipsAdult, kMaxBadGossipAdultIndex);

            sBadFlavorsChild = new List<int>();
            InitIndexList(ref sBadFlavorsChild, kMaxBadFlavorsChildIndex);
            sBadFlavorsTeen = new List<int>();
            InitIndexList(ref sBadFlavorsTeen, kMaxBadFlavorsTeenIndex);
            sBadFlavorsAdult = new List<int>();
            InitIndexList(ref sBadFlavorsAdult, kMaxBadFlavorsAdultIndex);
        }

        /// <summary>
        /// Only the speaker's age group is refilled. Other ages keep whatever indexes they have
        /// left.
        /// </summary>
        private static void RepopulateBadSecrets(SimDescription sd)
        {
            switch (sd.Age)
            {
            case CASAgeGenderFlags.Child:
                InitIndexList(ref sBadGossipsChild, kMaxBadGossipChildIndex);
                InitIndexList(ref sBadFlavorsChild, kMaxBadFlavorsChildIndex);
                break;
            case CASAgeGenderFlags.Teen:
                InitIndexList(ref sBadGossipsTeen, kMaxBadGossipTeenIndex);
                InitIndexList(ref sBadFlavorsTeen, kMaxBadFlavorsTeenIndex);
                break;
            default:
                InitIndexList(ref sBadGossipsAdult, kMaxBadGossipAdultIndex);
                InitIndexList(ref sBadFlavorsAdult, kMaxBadFlavorsAdultIndex);
                break;
            }
        }

        /// <summary>
        /// Besides the good index pools, this also creates the favourites pool with every
        /// FavoriteType value.
        /// </summary>
        private static void InitGoodSecrets()
        {
            sGoodGossipsChild = new List<int>();
            InitIndexList(ref sGoodGossipsChild, kMaxGoodGossipChildIndex);
            sGoodGossipsTeen = new List<int>();
            InitIndexList(ref sGoodGossipsTeen, kMaxGoodGossipTeenIndex);

            sGoodFlavorsChild = new List<int>();
            InitIndexList(ref sGoodFlavorsChild, kMaxGoodFlavorsChildIndex);
            sGoodFlavorsTeen = new List<int>();
            InitIndexList(ref sGoodFlavorsTeen, kMaxGoodFlavorsTeenIndex);
            sGoodFlavorsAdult = new List<int>();
            InitIndexList(ref sGoodFlavorsAdult, kMaxGoodFlavorsAdultIndex);

            sFavoriteSecrets = new List<FavoriteType>();
            foreach (FavoriteType ft in Enum.GetValues(typeof(FavoriteType)))
            {
                sFavoriteSecrets.Add(ft);
            }
        }

        /// <summary>
        /// Refills the good pools for the speaker's age. Any age other than Child or Teen refills
        /// only the adult flavour pool, since adult good gossip is not pooled. Favourites are
        /// always fully restored.
        /// </summary>
        private static void RepopulateGoodSecrets(SimDescription sd)
        {
            switch (sd.Age)
            {
            case CASAgeGenderFlags.Child:
                InitIndexList(ref sGoodGossipsChild, kMaxGoodGossipChildIndex);
                InitIndexList(ref sGoodFlavorsChild, kMaxGoodFlavorsChildIndex);
                break;
            case CASAgeGenderFlags.Teen:
                InitIndexList(ref sGoodGossipsTeen, kMaxGoodGossipTeenIndex);
                InitIndexList(ref sGoodFlavorsTeen, kMaxGoodFlavorsTeenIndex);
                break;
            default:
                InitIndexList(ref sGoodFlavorsAdult, kMaxGoodFlavorsAdultIndex);
                break;
            }

            sFavoriteSecrets.Clear();
            foreach (FavoriteType ft in Enum.GetValues(typeof(FavoriteType)))
            {
                sFavoriteSecrets.Add(ft);
            }
        }

        /// <summary>
        /// Adds every LongTermRelationshipTypes value, including None. Callers never use None,
        /// because they skip it before checking this list.
        /// </summary>
        private static void PopulateRelationshipSecrets()
        {
            sRelationshipSecrets = new List<LongTermRelationshipTypes>();
            foreach (LongTermRelationshipTypes ltr in Enum.GetValues(typeof(LongTermRelationshipTypes)))
            {
                sRelationshipSecrets.Add(ltr);
            }
        }

        /// <summary>
        /// Fills a secret string with townies. It returns null if the world has no rabbit hole, or
        /// if it cannot find a child, a teen, an adult, and at least one further sim of any age,
        /// all excluding the speaker and listener.
        /// </summary>
        private static string GetFormatedString(Sim sim1, Sim sim2, string stringKey)
        {
            // A random rabbit hole supplies the place name used as the last format argument.
            List<RabbitHole> holes = new List<RabbitHole>(Queries.GetObjects<RabbitHole>());
            if (0 == holes.Count)
            {
                return null;
            }
            RabbitHole catalogParam = RandomUtil.GetRandomObjectFromList<RabbitHole>(holes);

            SimDescription sim1Desc = sim1.SimDescription;
            SimDescription sim2Desc = sim2.SimDescription;

            List<SimDescription> children = new List<SimDescription>();
            List<SimDescription> teens = new List<SimDescription>();
            List<SimDescription> adults = new List<SimDescription>();
            List<SimDescription> simDescriptions = new List<SimDescription>();
            // Every human at least child age, other than the two talking sims, is counted once in
            // the full list and once in its age list.
            foreach (SimDescription sd in Household.EveryHumanSimDescription())
            {
                if ((sd != sim1Desc) && (sd != sim2Desc))
                {
                    if (sd.ChildOrAbove)
                    {
                        simDescriptions.Add(sd);
                        if (sd.Child)
                        {
                            children.Add(sd);
                        }
                        else if (sd.Teen)
                        {
                            teens.Add(sd);
                        }
                        else
                        {
                            adults.Add(sd);
                        }
                    }
                }
            }
            if (0 == children.Count)
            {
                return null;
            }
            if (0 == teens.Count)
            {
                return null;
            }
            if (0 == adults.Count)
            {
                return null;
            }
            if (0 == simDescriptions.Count)
            {
                return null;
            }
            // The fourth pick comes from the full list and can repeat one of the first three. The
            // sixth is drawn only after all four are removed. Example: with exactly four eligible
            // sims, one of each age plus one more, the fourth pick either takes the extra sim,
            // leaving none so the result is null, or repeats an earlier pick, leaving the extra
            // sim as the sixth.
            SimDescription thirdChild = RandomUtil.GetRandomObjectFromList<SimDescription>(children);
            SimDescription fourthTeen = RandomUtil.GetRandomObjectFromList<SimDescription>(teens);
            SimDescription fifthAdult = RandomUtil.GetRandomObjectFromList<SimDescription>(adults);
            SimDescription thirdFourthFifth = RandomUtil.GetRandomObjectFromList<SimDescription>(simDescriptions);
            simDescriptions.Remove(thirdChild);
            simDescriptions.Remove(fourthTeen);
            simDescriptions.Remove(fifthAdult);
            simDescriptions.Remove(thirdFourthFifth);
            if (0 == simDescriptions.Count)
            {
                return null;
            }
            SimDescription sixth = RandomUtil.GetRandomObjectFromList<SimDescription>(simDescriptions);
            // The eight gender flags cover the five picked sims, a false entry for the place name,
            // and then the speaker and listener. The six format arguments are the five sims
            // followed by the rabbit hole's catalog name.
            return LocalizeString(new bool[] { thirdChild.IsFemale, fourthTeen.IsFemale, fifthAdult.IsFemale, thirdFourthFifth.IsFemale, sixth.IsFemale, false, sim1Desc.IsFemale, sim2Desc.IsFemale }, stringKey, new object[6] { thirdChild, fourthTeen, fifthAdult, thirdFourthFifth, sixth, catalogParam.CatalogName });
        }
    }
}
