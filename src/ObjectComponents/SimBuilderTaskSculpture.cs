/*
 * Builds a sim model from a sim description's current outfit and installs it into a target scene
 * object at a chosen level of detail. Simulate builds once, then waits for the delayed model swap
 * callback. It then sleeps until Stop destroys the task. Stop cleans up once the task is done or
 * failed; otherwise it only sets Abort, and the running Simulate calls Stop itself after its build
 * step.
 */
using System;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ObjectComponents;

public class SimBuilderTaskSculpture : Task
{
    private SimDescription SimDescription;

    private SimBuilder SimBuilder;

    public bool Done;

    private bool Failed;

    private bool Abort;

    private bool mbModelLoaded;

    private Exception FailureException;

    private ObjectGuid TargetObjectID;

    public bool CreatingEnded => Done || Failed || Abort;

    /// <summary>
    /// The private constructor keeps this default of 3; the public constructor replaces it.
    /// </summary>
    private int mLODLevel = 3;

    private SimBuilderTaskSculpture()
    {
    }

    public SimBuilderTaskSculpture(SimDescription simDesc, ObjectGuid targetObjectID, int lodLevel)
    {
        SimDescription = simDesc;
        TargetObjectID = targetObjectID;
        mLODLevel = lodLevel;
    }

    public override void Simulate()
    {
        // Returning here on a repeat call means the builder is created and the model built only
        // once per task.
        if (SimBuilder != null)
        {
            return;
        }
        CASAgeGenderFlags age = SimDescription.Age;
        CASAgeGenderFlags gender = SimDescription.Gender;
        CASAgeGenderFlags species = SimDescription.Species;
        SimBuilder = new SimBuilder();
        // Species starts as Human and takes the description's species only after the outfit is
        // applied and the builder is attached.
        SimBuilder.Species = CASAgeGenderFlags.Human;
        bool attached = false;
        SimBuilder.UseCompression = true;
        try
        {
            if (Abort)
            {
                throw new OperationCanceledException();
            }
            OutfitUtils.SetOutfit(SimBuilder, SimDescription.CreatedSim.CurrentOutfit, null);
            SimBuilder.AttachToSceneObject(TargetObjectID);
            SimBuilder.MorphSpecial = SimDescription.CreatedSim.CurrentOutfit.MorphWeightD;
            SimBuilder.Age = age;
            SimBuilder.Gender = gender;
            SimBuilder.Species = species;
            attached = true;
            SimBuilder.BuildModel(mLODLevel);
        }
        catch (Exception failureException)
        {
            FailureException = failureException;
            Failed = true;
        }
        // Only an attached builder has a target that can receive the model. If the build failed,
        // FinishModelLoad throws ResetException out of Simulate before Done is set.
        if (attached)
        {
            FinishModelLoad();
        }
        Done = true;
        if (Abort)
        {
            Stop();
            return;
        }
        try
        {
            // This parks the task indefinitely; a ResetException ends the sleep quietly.
            Simulator.Sleep(uint.MaxValue);
        }
        catch (ResetException)
        {
        }
    }

    private void FinishModelLoad()
    {
        if (Failed)
        {
            throw new ResetException();
        }
        CASUtils.SwapReadyCallback callback = delegate
        {
            mbModelLoaded = true;
        };
        uint modelHandle = SimBuilder.ModelHandle;
        CASUtils.SetModelInGameObjectDelayed(modelHandle, TargetObjectID, callback);
        // Polls once per tick until the callback reports that the swap has finished.
        while (!mbModelLoaded)
        {
            Simulator.Sleep(1u);
        }
    }

    public override void Stop()
    {
        // A failed build has left Simulate without setting Done, so it is cleaned up here too.
        if (Done || Failed)
        {
            if (SimBuilder != null)
            {
                SimBuilder.Dispose();
                SimBuilder = null;
            }
            Simulator.DestroyObject(base.ObjectId);
        }
        else
        {
            Abort = true;
        }
    }
}
