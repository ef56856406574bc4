/*
 * Holds a serialized smoke colour for wheel smoke effects. It also gives derived classes helpers
 * to spawn a particle system as a child of this object and to destroy it, while ClearSmoke is left
 * empty for overrides.
 */
using UnityEngine;

public class BaseWheelSmoke : PelvaLix.BaseScript
{
    public Color smokeColor => m_smokeColor;

    [SerializeField]
    private Color m_smokeColor = Color.white;

    /// <summary>
    /// The colour is stored before the callback runs, so the callback, which receives this
    /// instance, reads the new smokeColor.
    /// </summary>
    public void SetSmokeColor(Color color, System.Action<BaseWheelSmoke> callForPS = null)
    {
        m_smokeColor = color;

        callForPS.Call(this);
    }

    public virtual void ClearSmoke()
    {
    }

    protected ParticleSystem InstantiateParticleSystem(ParticleSystem prefab)
    {
        ParticleSystem particleSystem = Object.Instantiate(prefab);

        // Local position, rotation and scale are reset after parenting, so the effect sits at this
        // object's origin whatever the prefab's transform is.
        particleSystem.transform.parent = transform;
        particleSystem.transform.localPosition = Vector3.zero;
        particleSystem.transform.localRotation = Quaternion.identity;
        particleSystem.transform.localScale = Vector3.one;

        return particleSystem;
    }

    protected void DestroyParticleSystem(ref ParticleSystem particleSystem)
    {
        if (particleSystem)
        {
            Destroy(particleSystem.gameObject);
            particleSystem = null;
        }
    }
}
