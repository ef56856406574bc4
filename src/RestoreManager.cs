/*
 * Watches the physics-driven objects spawned from a map's placement groups and, once one drifts
 * from its placed position, returns it there through a timed sequence. Initialize and
 * PrepareCacheByPlacement build CacheRestoreObject entries that hold each object's placed
 * transform, Rigidbody, colliders and renderers. Each frame, Update advances the restore state
 * machine for marked entries and then calls ProcessMap, which scans the observed list round-robin
 * within a small time budget and marks entries that have moved. A marked entry waits, turns
 * kinematic with its colliders off, blinks, snaps back, blinks again and then gets a fresh
 * Rigidbody. Sub-scene entries are also kept in their own list, so after ClearCachedPlacement the
 * next Update drops them from both working lists.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using AssetCore;
using Object = UnityEngine.Object;

public class RestoreManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so when several components exist, the last one to wake is the one returned.
    /// </summary>
    public static RestoreManager instance { get; private set; }
    
    
    [SerializeField]
    private float m_maxTimerBlinking = 2.0f;
    
    [SerializeField]
    private float m_maxTimerAfterMoved = 5.0f;
    
    
    private Map m_map;
    
    /// <summary>
    /// Every entry scanned by ProcessMap, including any sub-scene entries appended by
    /// PrepareCacheByPlacement.
    /// </summary>
    private List<CacheRestoreObject> m_observableObjects = new List<CacheRestoreObject>(256);
    /// <summary>
    /// Subset of m_observableObjects that came from PrepareCacheByPlacement, kept so they can be
    /// removed later.
    /// </summary>
    private List<CacheRestoreObject> m_observableObjectsSubScene = new List<CacheRestoreObject>(256);
    /// <summary>
    /// Entries currently being restored; an entry is here exactly while its marked flag is true.
    /// </summary>
    private List<CacheRestoreObject> m_restoreObjects = new List<CacheRestoreObject>(32);
    private Stopwatch m_timer = new Stopwatch();
    /// <summary>
    /// Scan position kept across frames, so a scan cut short by the time budget resumes where it
    /// stopped.
    /// </summary>
    private int m_observeIndex;
    /// <summary>
    /// Flips every 0.25 s, so blinking objects show for 0.25 s and hide for 0.25 s.
    /// </summary>
    private bool m_fastIndicator;
    private bool m_isSubSceneActivated;
    private float m_blinkingTimer;

    
    public enum RestoreState
    {
        Prepare,
        FirstIteration,
        SecondIteration,
        LastIteration,
        Complete
    }

    /// <summary>
    /// Per-object record: the placed transform to return to, plus cached components and restore
    /// progress.
    /// </summary>
    [Serializable]
    public class CacheRestoreObject
    {
        public GameObject target;
        public Transform transform;
        public RestoreState state;
        public Vector3 srcPosition;
        public Quaternion srcRotation;
        public Vector3 srcScale;
        public Rigidbody body;
        public List<Renderer> renderers = new List<Renderer>();
        public List<Collider> colliders = new List<Collider>();
        public bool marked = false;
        public float timer = 0f;
        /// <summary>
        /// Starts true on the assumption that renderers begin enabled; it lets SetRenderers skip
        /// the loop when the state is unchanged.
        /// </summary>
        private bool m_lastRenderersFlag = true;
        public ChangeLayerAfterFirstContact changerLayer;

        public void SetColliders(bool flag)
        {
            foreach (var collider in colliders)
            {
                if (collider != null)
                    collider.enabled = flag;
            }
        }
        public void SetRenderers(bool flag)
        {
            if (flag != m_lastRenderersFlag)
            {
                foreach (var rend in renderers)
                {
                    if (rend != null)
                        rend.enabled = flag;
                }
                m_lastRenderersFlag = flag;
            }
        }

        public void ResetLayer()
        {
            if (changerLayer)
                changerLayer.SetLayer(0); // layer('Default')
        }

        /// <summary>
        /// When the first collider sits on layer 0 and no layer changer exists yet, one is added
        /// and given the same collider list.
        /// </summary>
        public void CacheColliders()
        {
            target.GetComponentsInChildren(colliders);
            // auto setup layer
            if (colliders.Count > 0 && changerLayer == null && colliders[0].gameObject.layer == 0)
            {
                changerLayer = target.AddComponent<ChangeLayerAfterFirstContact>();
                changerLayer.Init(colliders);
            }
        }
        
        public void CacheRenderers()
        {
            target.GetComponentsInChildren(renderers);
        }
    }

    
    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        // Nothing runs until Initialize has supplied a map and at least one object with a
        // Rigidbody was cached.
        if (m_map == null || m_observableObjects.Count == 0)
            return;

        float dt = Time.deltaTime;

        // make indicator for destroyable objects
        m_blinkingTimer += dt;
        if (m_blinkingTimer > 0.25f)
        {
            m_blinkingTimer = 0f;
            m_fastIndicator = !m_fastIndicator;
        }

        if (!m_isSubSceneActivated)
        {
            // The flag is false but sub-scene entries remain, so ClearCachedPlacement was called;
            // their removal happens once, here, because the list is cleared afterwards.
            if (m_observableObjectsSubScene.Count > 0) // was substage
            {
                m_observableObjects.RemoveAll(item => m_observableObjectsSubScene.Contains(item));
                m_restoreObjects.RemoveAll(item => m_observableObjectsSubScene.Contains(item));
                
                m_observableObjectsSubScene.Clear();
                // Resets the scan because the observed list just shrank.
                m_observeIndex = 0;
            }
        }

        // восстановление объектов
        for (int index = m_restoreObjects.Count - 1; index >= 0; index--)
        {
            // The loop walks backwards because LastIteration removes the finished entry from
            // m_restoreObjects during this loop.
            CacheRestoreObject cache = m_restoreObjects[index];
            if (cache.marked)
                ProcessObject(cache, dt);
        }
        
        // перемещение объектов на карте
        ProcessMap();
    }

    public void Initialize(Map map)
    {
        // A null map keeps the current map and cache untouched.
        if (map == null) // можно подменить карту в любой момент
            return;

        m_map = map;
        m_observeIndex = 0;
        
        PrepareCache();
    }

    /// <summary>
    /// The sub-scene list is not cleared here, and clearMap=false keeps the map so PrepareCache can
    /// rebuild from it.
    /// </summary>
    public void Clear(bool clearMap)
    {
        if (clearMap)
            m_map = null;
        
        m_observableObjects.Clear();
        m_restoreObjects.Clear();
    }

    // const - кешируем так как они не могут двигаться. Они просто не сдвинуты
    // non const - не должен быть kinematic - должны быть rigidbody
    private void PrepareCache()
    {
        if (m_map == null)
            return;

        Clear(false);

        for (int i = 0; i < m_map.placementGroups.Length; i++)
        {
            Placement.PlacementGroup pg = m_map.placementGroups[i];

            for (int j = 0; j < pg.instances.Length; ++j)
            {
                GameObject target = pg.instances[j];
                if (target == null)
                    continue;

                // positions, rotations and scales are indexed in step with instances, and these
                // placed values, not the current transform, become the restore target.
                Vector3 position = pg.positions[j];
                Quaternion rotation = pg.rotations[j];
                Vector3 scale = pg.scales[j];
                
                CacheRestoreObject cache = CreateFrom(target, position, rotation, scale);
                if (cache != null) // имеет Rigidbody для перемещения
                {
                    m_observableObjects.Add(cache);
                }
            }
        }
    }

    /// <summary>
    /// Appends the placement's objects to the observed list and remembers them, so
    /// ClearCachedPlacement can later remove them.
    /// </summary>
    public void PrepareCacheByPlacement(Placement placement)
    {
        if (placement == null || placement.placementGroups == null)
            return;
        
        for (int i = 0; i < placement.placementGroups.Length; i++)
        {
            Placement.PlacementGroup pg = placement.placementGroups[i];
            if (pg != null && pg.instances != null)
            {
                for (int j = 0; j < pg.instances.Length; ++j)
                {
                    GameObject target = pg.instances[j];
                    if (target == null)
                        continue;

                    Vector3 position = pg.positions[j];
                    Quaternion rotation = pg.rotations[j];
                    Vector3 scale = pg.scales[j];
                
                    CacheRestoreObject cache = CreateFrom(target, position, rotation, scale);
                    if (cache != null) // имеет Rigidbody для перемещения
                    {
                        m_observableObjectsSubScene.Add(cache);
                    }
                }
            }
        }
        
        m_observableObjects.AddRange(m_observableObjectsSubScene);
        m_isSubSceneActivated = true;
    }

    public void ClearCachedPlacement()
    {
        m_isSubSceneActivated = false;
    }
    
    
    /// <summary>
    /// Returns null when the object itself has no Rigidbody; such objects are never observed.
    /// </summary>
    private CacheRestoreObject CreateFrom(GameObject instance, Vector3 position, Quaternion rotation, Vector3 scale)
    {
        Rigidbody body = instance.GetComponent<Rigidbody>();
        if (body == null)
            return null;

        CacheRestoreObject cache = new CacheRestoreObject()
        {
            srcPosition = position,
            srcRotation = rotation,
            srcScale = scale,
            target = instance,
            transform = instance.transform,
            body = body,
        };
        
        cache.CacheColliders();
        cache.CacheRenderers();

        return cache;
    }
    
    /// <summary>
    /// Visits at most about one pass of the list, or 400 entries. Every 50 visits it checks the
    /// stopwatch and stops once more than 1 ms has passed, so a 1000-object map is covered over
    /// several frames.
    /// </summary>
    private void ProcessMap()
    {
        const int UPDATE_COUNTER_MAX = 50;
        const int OBJECT_COUNTER_MAX = 400;
        const bool FLAG_DUMMY = false;
        
        const float TEST_DELTA_G = 0.01f;

        if (m_observableObjects.Count == 0)
            return;

        m_timer.Restart();

        int loop_counter = 0;
        int restore_size = m_observableObjects.Count;
        int update_counter = UPDATE_COUNTER_MAX;

        while (FLAG_DUMMY || (loop_counter <= restore_size && loop_counter <= OBJECT_COUNTER_MAX))
        {
            if (!FLAG_DUMMY)
            {
                loop_counter++;

                if (--update_counter <= 0)
                {
                    update_counter = UPDATE_COUNTER_MAX;
                    if (m_timer.ElapsedMilliseconds > 1)
                        break;
                }
            }

            // The index is advanced before it is read, so the next scan starts at the entry after
            // the last one checked.
            m_observeIndex++;
            if (m_observeIndex >= restore_size)
                m_observeIndex = 0;
            
            CacheRestoreObject cache = m_observableObjects[m_observeIndex];
            if (cache.marked)
                continue;

            Vector3 dst = cache.transform.localPosition;
            Vector3 src = cache.srcPosition;
            // Each axis is compared separately with a 0.01 tolerance. A move of 0.005 on x is
            // ignored, while 0.02 on any single axis marks the entry.
            if (Mathf.Abs(dst.x - src.x) < TEST_DELTA_G && Mathf.Abs(dst.y - src.y) < TEST_DELTA_G && Mathf.Abs(dst.z - src.z) < TEST_DELTA_G)
                continue;

            // Clearing the timer starts the m_maxTimerAfterMoved wait from this frame.
            cache.timer = 0f;
            cache.marked = true;
            cache.state = RestoreState.Prepare;
            m_restoreObjects.Add(cache);
        }

        m_timer.Stop();
    }

    private void SetupRigidBody(CacheRestoreObject cache)
    {
        // Pushes the snapped-back transform into the physics scene before the body is replaced.
        Physics.SyncTransforms();
        Rigidbody oldBody = cache.body;
        if (oldBody != null)
        {
            var drag = oldBody.drag;
            var angularDrag = oldBody.angularDrag;
            var mass = oldBody.mass;
            var freezeRotation = oldBody.freezeRotation;
            var constraints = oldBody.constraints;
            var collisionDetectionMode = oldBody.collisionDetectionMode;
            var centerOfMass = oldBody.centerOfMass;
            var interpolation = oldBody.interpolation;
            var maxAngularVelocity = oldBody.maxAngularVelocity;
            
            // Destroyed immediately because a GameObject can hold only one Rigidbody, and
            // AddComponent would fail while the old one still existed.
            Object.DestroyImmediate(oldBody);
            
            // Only the listed properties are carried over; everything else, velocity included,
            // takes the new component's defaults, which include useGravity true and isKinematic
            // false.
            cache.body = cache.target.AddComponent<Rigidbody>();
            oldBody = cache.body;
            oldBody.drag = drag;
            oldBody.angularDrag = angularDrag;
            oldBody.mass = mass;
            oldBody.freezeRotation = freezeRotation;
            oldBody.constraints = constraints;
            oldBody.collisionDetectionMode = collisionDetectionMode;
            oldBody.centerOfMass = centerOfMass;
            oldBody.interpolation = interpolation;
            oldBody.maxAngularVelocity = maxAngularVelocity;

            // Put to sleep so the fresh body stays at the restored pose until something wakes it.
            oldBody.Sleep();
        }
    }

    /// <summary>
    /// Complete has no case, so a finished entry does nothing here.
    /// </summary>
    private void ProcessObject(CacheRestoreObject cache, float dt)
    {
        switch (cache.state)
        {
            case RestoreState.Prepare:
                PrepareIteration(cache, dt);
                break;
            case RestoreState.FirstIteration:
                FirstIteration(cache, dt);
                break;
            case RestoreState.SecondIteration:
                SecondIteration(cache, dt);
                break;
            case RestoreState.LastIteration:
                LastIteration(cache);
                break;
        }
    }
    
    private void PrepareIteration(CacheRestoreObject cache, float dt)
    {
        cache.timer += dt;
        // With the default of 5 s, an object marked at t=0 goes kinematic and loses its colliders
        // on the first frame after t=5.
        if (cache.timer > m_maxTimerAfterMoved)
        {
            if (cache.body != null)
            {
                cache.body.isKinematic = true;
                cache.body.useGravity = false;
            }

            cache.SetColliders(false);
            cache.timer = 0f;
            cache.state = RestoreState.FirstIteration;
        }
    }
    
    private void FirstIteration(CacheRestoreObject cache, float dt)
    {
        cache.timer += dt;
        cache.SetRenderers(m_fastIndicator);
        
        // With the default of 2 s, the object is moved back about 2 s after blinking starts, while
        // it is kinematic and cannot collide.
        if (cache.timer >= m_maxTimerBlinking)
        {
            Transform t = cache.target.transform;
            t.localPosition = cache.srcPosition;
            t.localRotation = cache.srcRotation;
            t.localScale = cache.srcScale;

            cache.state = RestoreState.SecondIteration;
            cache.timer = 0f;
        }
    }

    private void SecondIteration(CacheRestoreObject cache, float dt)
    {
        cache.timer += dt;
        // After another m_maxTimerBlinking seconds of blinking, the renderers are forced on. The
        // final step runs on the next frame, about 9 s after marking when defaults are used.
        if (cache.timer <= m_maxTimerBlinking)
        {
            cache.SetRenderers(m_fastIndicator);
        }
        else
        {
            cache.SetRenderers(true);
            cache.state = RestoreState.LastIteration;
        }
    }
    
    private void LastIteration(CacheRestoreObject cache)
    {
        // With a destroyed target the entry stays marked and in m_restoreObjects, so this runs
        // again every frame.
        if (cache.target == null)
            return;
        
        cache.SetColliders(true);
        cache.ResetLayer();
        if (cache.body)
        {
            cache.body.useGravity = true;
            cache.body.isKinematic = false; // костыль или баг
            // This replaces cache.body, so the gravity and kinematic values set just above apply
            // to the body that is about to be destroyed.
            SetupRigidBody(cache);
        }
        
        cache.marked = false;
        cache.timer = 0;
        
        // Unmarked and removed, so ProcessMap can mark the entry again if it moves.
        m_restoreObjects.Remove(cache);
        
        cache.state = RestoreState.Complete;
    }
}
