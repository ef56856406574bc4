/*
 * Lowers network update quality for remote cars that are far from the main camera, checking one
 * player per Update call in round-robin order so each frame does the same small amount of work.
 */
using UnityEngine;

namespace SyncMultiplayer
{
    public class NetworkLOD
    {
        public NetworkLOD(NetworkGame host)
        {
            m_host = host;
        }

        public void Update()
        {
            if (m_host == null || m_host.Players == null)
            {
                return;
            }

            var players = m_host.Players;
            if (players == null || players.Count == 0)
            {
                return;
            }

            // Wraps the cursor at the end of the list, including when the list has shrunk since
            // the last call.
            if (m_current >= players.Count)
            {
                m_current = 0;
            }

            UpdatePlayer(players[m_current++]);
        }

        private void UpdatePlayer(NetworkPlayer player)
        {
            if (player == null)
                return;

            // The local car is skipped and keeps whatever quality it already has.
            if (player.IsLocal)
                return;

            var car = player.userCar;

            if (car == null || car.gameObject == null || car.getRigidbody == null || !car.gameObject.activeSelf)
                return;

            // The camera transform is cached after the first lookup; if no main camera exists yet,
            // the lookup is retried on a later call.
            if (m_cameraTransform == null)
            {
                var cameraMain = Camera.main;

                if (cameraMain == null)
                {
                    return;
                }

                m_cameraTransform = cameraMain.transform;

                if (m_cameraTransform == null)
                    return;
            }

            Vector3 carPos = car.getRigidbody.position,
                cameraPos = m_cameraTransform.position;
            var sqre_dist = (carPos - cameraPos).sqrMagnitude;

            // Distances are compared squared. Example: a car 250 units away gives 62500, above
            // 40000 but below 90000, so quality becomes 0.5; beyond 300 units it is 0 and within
            // 200 it is 1.
            bool isMediumLod = sqre_dist > 200f * 200f;

            if (sqre_dist > 300f * 300f)
            {
                car.networkQuality = 0;
            }
            else if (isMediumLod)
            {
                car.networkQuality = 0.5f;
            }
            else
            {
                car.networkQuality = 1;
            }
        }

        private NetworkGame m_host;
        private int m_current;
        private Transform m_cameraTransform;
    }
}
