/*
 * Abstract Unity component whose subclasses supply their underlying spline through GetBaseSpline.
 */
using UnityEngine;

namespace SplineLogic
{
    public abstract class SplineBehaviour : MonoBehaviour
    {
        public abstract ISpline GetBaseSpline();
    }
}
