using System.Collections.Generic;
using UnityEngine;

namespace SyncMultiplayer
{
    /// <summary>
    /// Finds the car a collider belongs to, remembering the answer per collider (collisions come every physics
    /// step, the hierarchy search is done once).
    /// </summary>
    public class RaceCarFromCollderCache
    {
        private readonly Dictionary<Collider, RaceCar> m_cars = new Dictionary<Collider, RaceCar>();

        // the car hit in this collision, or null when the other object is not a car
        public RaceCar GetCar(Collision collision)
        {
            if (collision == null)
            {
                return null;
            }
            return GetCar(collision.collider);
        }

        public RaceCar GetCar(Collider collider)
        {
            if (collider == null)
            {
                return null;
            }

            RaceCar car;
            if (m_cars.TryGetValue(collider, out car))
            {
                // a live car, or a collider known not to be one; a car destroyed since is looked up again
                bool destroyedCar = !ReferenceEquals(car, null) && car == null;
                if (!destroyedCar)
                {
                    return car;
                }
                m_cars.Remove(collider);
            }

            RemoveDestroyedColliders();
            car = collider.GetComponentInParent<RaceCar>();
            m_cars[collider] = car;
            return car;
        }

        private void RemoveDestroyedColliders()
        {
            List<Collider> destroyed = null;
            foreach (var collider in m_cars.Keys)
            {
                if (collider == null)
                {
                    if (destroyed == null)
                    {
                        destroyed = new List<Collider>();
                    }
                    destroyed.Add(collider);
                }
            }
            if (destroyed != null)
            {
                foreach (var collider in destroyed)
                {
                    m_cars.Remove(collider);
                }
            }
        }
    }
}
