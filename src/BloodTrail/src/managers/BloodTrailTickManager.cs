/*
 * Runs one shared 100 ms game tick for every bleeding behaviour instead of one listener per
 * creature. Register adds a behaviour, and the first call queues creation of that listener on the
 * main thread. Each tick walks the list and calls GlobalBleedTick on live entities, logging any
 * exception rather than letting it escape the listener. Unregister drops a behaviour, and Dispose
 * resets the flag, queues removal of the listener and empties the list. All state is static and
 * shared across every entity.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace BloodTrail.src.managers;

public static class BloodTrailTickManager
{
    private static List<BloodTrail.src.Server.EntityBleedingBehavior> activeBehaviors =
        new List<BloodTrail.src.Server.EntityBleedingBehavior>();

    /// <summary>
    /// Set before the queued registration runs, so repeated Register calls queue only one listener.
    /// </summary>
    private static bool tickRegistered = false;
    private static long tickListenerId = -1;

    public static void Register(BloodTrail.src.Server.EntityBleedingBehavior behavior)
    {
        if (behavior?.entity == null || behavior.entity.Api == null) return;

        // The Contains check keeps one entry per behaviour, so registering again after another hit
        // adds nothing.
        if (!activeBehaviors.Contains(behavior)) activeBehaviors.Add(behavior);

        if (!tickRegistered)
        {
            tickRegistered = true;
            Core.Api.Event.EnqueueMainThreadTask(() =>
            {
                // dt is passed to each behaviour, and its accumulator turns it into damage
                // intervals.
                tickListenerId = Core.Api.Event.RegisterGameTickListener(dt =>
                {
                    try
                    {
                        OnGlobalTick(dt);
                    }
                    catch (Exception e)
                    {
                        Core.Api.Logger.Error($"[BloodTrail] Error in game tick listener: {e.Message}");
                        Core.Api.Logger.Error($"[BloodTrail] Stack Trace: {e.StackTrace}");
                    }
                }, 100);
            }, "BloodTrailRegisterTickManager");
        }
    }

    public static void Unregister(BloodTrail.src.Server.EntityBleedingBehavior behavior)
    {
        activeBehaviors.Remove(behavior);
    }

    private static void OnGlobalTick(float dt)
    {
        if (activeBehaviors.Count == 0) return;

        // Iterating backwards means an entry removed during a tick does not shift the entries
        // still to be visited. Dead entities are skipped but stay in the list until they are
        // unregistered.
        for (int i = activeBehaviors.Count - 1; i >= 0; i--)
        {
            var behavior = activeBehaviors[i];
            if (behavior == null || behavior.entity == null || !behavior.entity.Alive) continue;

            behavior.GlobalBleedTick(dt);
        }
    }

    public static void Dispose()
    {
        // A registration still queued sets the id before the removal queued below reads it.
        var listenerQueued = tickRegistered;
        if (tickRegistered)
        {
            // With the flag reset, a later Register creates a fresh listener.
            tickRegistered = false;
        }

        if (listenerQueued || tickListenerId != -1)
        {
            Core.Api.Event.EnqueueMainThreadTask(() =>
            {
                Core.Api.Event.UnregisterGameTickListener(tickListenerId);
            }, "BloodTrailDisposeTickManager");
        }

        activeBehaviors = new();
    }
}
