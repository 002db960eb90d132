/*
 * Declares the delegate shapes used by dream and promise nodes; each receives the ActiveDreamNode
 * being handled and yields a check result, count text, event feedback, a wrapped feedback outcome
 * or potential start subjects.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using System.Collections.Generic;

namespace Sims3.Gameplay.DreamsAndPromises
{
    public delegate ActiveNodeBase.CheckResult DreamsAndPromisesCheckFunctionDelegate(ActiveDreamNode n);

    public delegate string DreamsAndPromisesCountTextFunctionDelegate(ActiveDreamNode n);

    public delegate FeedbackResult DreamsAndPromisesFeedbackFunctionDelegate(Sims3.Gameplay.EventSystem.Event e, ActiveDreamNode n);

    /// <summary>
    /// The wrapper is handed the feedback delegate itself with the event and node, so it decides
    /// whether and how to invoke it, and it reduces the outcome to a bool instead of a
    /// FeedbackResult.
    /// </summary>
    public delegate bool DreamsAndPromisesFeedbackFunctionWrapperDelegate(Sims3.Gameplay.EventSystem.Event e, ActiveDreamNode n, DreamsAndPromisesFeedbackFunctionDelegate d);

    public delegate List<ActiveNodeBase.NodeSubject> DreamsAndPromisesPotentialStartCheckFunctionDelegate(ActiveDreamNode n);
}
