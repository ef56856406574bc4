/*
 * Hands out particle system clones, either a fresh one per caller or one clone per prefab shared
 * by all callers with a usage count. InstantiateParticleSystem and DestroyParticleSystem work as a
 * pair: each shared request raises the count and each destroy of that clone lowers it. When the
 * count reaches zero the clone is destroyed and its entry removed. Clones not found in the shared
 * table are destroyed directly.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ParticlesManager
{
    /// <summary>
    /// Entry for one prefab: its shared clone and how many callers hold it.
    /// </summary>
    private class SharedParticleInstance
    {
        public ParticleSystem particleSystem;

        public int usageCount;
    }

    private static readonly Dictionary<ParticleSystem, SharedParticleInstance> m_sharedParticleInstances = new Dictionary<ParticleSystem, SharedParticleInstance>();

    public static ParticleSystem InstantiateParticleSystem(ParticleSystem reference, bool needUniqueInstance, bool initCollision)
    {
        if (needUniqueInstance)
        {
            return CreateParticleInstance(reference, initCollision);
        }
        SharedParticleInstance sharedParticleInstance;
        if (m_sharedParticleInstances.ContainsKey(reference))
        {
            sharedParticleInstance = m_sharedParticleInstances[reference];
            // The clone was destroyed elsewhere, so a new one is made and counting restarts at
            // zero.
            if (sharedParticleInstance.particleSystem == null)
            {
                sharedParticleInstance.particleSystem = CreateParticleInstance(reference, initCollision);
                sharedParticleInstance.usageCount = 0;
            }
        }
        else
        {
            sharedParticleInstance = new SharedParticleInstance
            {
                particleSystem = CreateParticleInstance(reference, initCollision),
                usageCount = 0
            };
            m_sharedParticleInstances.Add(reference, sharedParticleInstance);
        }
        sharedParticleInstance.usageCount++;
        return sharedParticleInstance.particleSystem;
    }

    private static ParticleSystem CreateParticleInstance(ParticleSystem reference, bool initCollision)
    {
        ParticleSystem particleSystem = Object.Instantiate(reference);
        particleSystem.transform.localPosition = Vector3.zero;
        particleSystem.transform.localRotation = Quaternion.identity;
        particleSystem.transform.localScale = Vector3.one;
        // initCollision matters only when a clone is created. Callers that receive an existing
        // shared clone get it as it was first set up.
        if (initCollision)
        {
            InitCollisionModule(particleSystem);
        }
        return particleSystem;
    }

    private static void InitCollisionModule(ParticleSystem particleSystem)
    {
        ParticleSystem.CollisionModule collision = particleSystem.collision;
        collision.enabled = true;
        collision.enableDynamicColliders = true;
        // Sets up world 3D collisions at low quality, with up to four shapes, against the layer
        // mask set below.
        collision.maxCollisionShapes = 4;
        collision.mode = ParticleSystemCollisionMode.Collision3D;
        collision.quality = ParticleSystemCollisionQuality.Low;
        collision.type = ParticleSystemCollisionType.World;
        collision.collidesWith = 8388608;
    }

    public static void DestroyParticleSystem(ref ParticleSystem particleSystem)
    {
        foreach (KeyValuePair<ParticleSystem, SharedParticleInstance> sharedParticleInstance in m_sharedParticleInstances)
        {
            if (!(sharedParticleInstance.Value.particleSystem != particleSystem))
            {
                sharedParticleInstance.Value.usageCount--;
                // Two holders of the same shared clone destroy it only on the second call, when
                // the count goes from 1 to 0.
                if (sharedParticleInstance.Value.usageCount == 0)
                {
                    Object.Destroy(sharedParticleInstance.Value.particleSystem.gameObject);
                    m_sharedParticleInstances.Remove(sharedParticleInstance.Key);
                }
                particleSystem = null;
                // Returning right after Remove stops the loop from continuing over the changed
                // dictionary.
                return;
            }
        }
        if (particleSystem != null)
        {
            Object.Destroy(particleSystem.gameObject);
            particleSystem = null;
        }
    }
}
