/*
 * Strips gameplay behaviour from a skybox copy. Every component in its hierarchy that matches one
 * of the listed types, subclasses included, is destroyed. Any mesh renderer marked as part of a
 * static batch is destroyed too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gravity;
using UnityEngine;

namespace VolumetricSkyboxes.Components.SkyboxPipeline;

public class RemoveUndesiredComponentsStep : ISkyboxPipelineStep
{
    /// <summary>
    /// Each entry matches by type assignability, so Collider covers every collider kind and
    /// MonoSingleton covers every singleton subclass.
    /// </summary>
    private static readonly HashSet<Type> UndesiredComponents = [
        typeof(Collider),
        typeof(MonoSingleton),
        typeof(HurtZone),
        typeof(Enemy),
        typeof(EnemyIdentifier),
        typeof(AddForce),
        typeof(PortalTravelFlagsSetter),
        typeof(GoreZone),
        typeof(StencilValuesByLayer),
        typeof(AudioReverbZone),
        typeof(GravityVolume)
    ];

    public void Execute(VolumetricSkyboxContainer container, GameObject skybox)
    {
        // The query is evaluated lazily inside the loop. This is workable because Object.Destroy
        // is deferred to the end of the frame, so the hierarchy does not change while it is being
        // enumerated.
        IEnumerable<Component> undesiredComponents = UndesiredComponents
            .SelectMany(componentType => skybox.GetComponentsInChildren(componentType, true));

        foreach (Component component in undesiredComponents)
            UnityEngine.Object.Destroy(component);
        
        foreach (MeshRenderer meshRenderer in skybox.GetComponentsInChildren<MeshRenderer>(true))
            if (meshRenderer.isPartOfStaticBatch)
                UnityEngine.Object.Destroy(meshRenderer);
    }
}
