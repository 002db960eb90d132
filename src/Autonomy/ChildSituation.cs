/*
 * Base for a sub-state owned by a typed parent situation: it keeps the parent, uses the parent's
 * lot, passes Initialize's argument to Init cast to T, and is never root.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Autonomy;

public class ChildSituation<T> : Situation where T : Situation
{
    public readonly T Parent;

    public override Lot Lot => Parent.Lot;


    protected ChildSituation()
    {
    }

    public ChildSituation(T parent):base(parent) => Parent = parent;

    public override void Initialize(Situation parent) => Init((T) parent);

    public virtual void Init(T parent)
    {
    }

    protected override void OnParticipantDeleted(Sim participant)
    {
    }

    public override bool IsRoot() => false;
}
