/*
 * Keeps a per-pair collision table for the cars of up to 16 networked players. Each player gets a
 * slot, and players are grouped by name, where the empty name is the main group. Players in the
 * same group get a true state and players in different groups get false, each with a timer. The
 * table lives in a CollisionMapHolder, which reaches back through a callback to apply a state to
 * the two slots' cars. Slots are rebuilt on connect or reconnect, filled on player enter and freed
 * on leave, and LateUpdate advances the table's timers. The manager only acts when the physics
 * settings let the Car and LocalCar layers collide.
 */
using GameOverlay;
using SyncMultiplayer.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SyncMultiplayer
{
    public class NetGameCollisionManager : BaseNetGameSystem
    {
        public enum CollideState { 
            On,
            Off,
            Suspended
        }

        /// <summary>
        /// Slot indices run 0 to 15. SlotID is stored as a byte and indexes both m_slots and the
        /// collision map.
        /// </summary>
        public const int MAX_SIZE = 16;

        /// <summary>
        /// These timers go to the collision map whenever a pair state is set. The choice follows
        /// the moving player's own group: 15 s when that group is the main one (empty name), 5 s
        /// for any named group.
        /// </summary>
        private const float MAIN_GROUP_NO_COLLISION_TIMER = 15.0f;
        private const float SUBROOM_GROUP_NO_COLLISION_TIMER = 5.0f;

        private CollisionMapHolder m_collisionMapHolder;

        /// <summary>
        /// Maps a slot index to a player, with null marking a free slot. A player's SlotID equals
        /// its index here.
        /// </summary>
        private NetworkPlayer[] m_slots = new NetworkPlayer[MAX_SIZE];
        private NetworkGame m_cachedGameInstance;
        /// <summary>
        /// Maps a group name to its members, with the empty string as the main group.
        /// MovePlayerToColliderGroup strips the player from every list before adding it, which
        /// keeps each player in one list.
        /// </summary>
        private Dictionary<string, List<NetworkPlayer>> m_collideGroups = new Dictionary<string, List<NetworkPlayer>>();

        /// <summary>
        /// Emptied group names are collected here and removed after enumeration ends, because the
        /// dictionary can't be changed while it is being enumerated.
        /// </summary>
        private List<string> m_groupsToRemoveBuffer = new List<string>();
        /// <summary>
        /// Lists of removed groups are cleared and kept here so that new groups reuse them instead
        /// of allocating.
        /// </summary>
        private Stack<List<NetworkPlayer>> m_listsPool = new Stack<List<NetworkPlayer>>();
        private bool m_enabled;

        public override void Attach(NetGameSystemsManager owner)
        {
            base.Attach(owner);

            m_cachedGameInstance = owner.host;

            // The map holder calls back with two slot indices and a state. The lambda resolves
            // each slot to its player's car, which is null for an empty slot or a player with no
            // car, and returns whether the helper applied the state.
            ColliderStateHelper colliderHelper = new ColliderStateHelper(32);
            m_collisionMapHolder = new CollisionMapHolder(
                MAX_SIZE,
                (leftSlotID, rightSlotID, state) =>
                {
                    return (m_slots != null && colliderHelper.ApplyColliderState(m_slots[leftSlotID]?.userCar, m_slots[rightSlotID]?.userCar, state));
                });
        }

        public override void LateUpdate()
        {
            if (!m_enabled) {
                return;
            }

            // Uses unscaled time so that a pause or time scaling doesn't stretch the map's timers.
            m_collisionMapHolder.UpdateSuspendedStates(Time.unscaledDeltaTime);
        }

        public override void OnGameConnect()
        {
            OnReconnect();
        }

        public override void OnReconnect()
        {
            // The manager is enabled only when the layer matrix lets Car and LocalCar collide. If
            // the layers are ignored, nothing is tracked and every query reports On.
            int carLayer = UnityEngine.LayerMask.NameToLayer("Car");
            int localCarLayer = UnityEngine.LayerMask.NameToLayer("LocalCar");
            m_enabled = !UnityEngine.Physics.GetIgnoreLayerCollision(carLayer, localCarLayer);

            // Slots are rebuilt from scratch in the order of the game's player list, so a player's
            // slot ID can change on each reconnect.
            for (int value = 0; value < m_slots.Length; value++)
            {
                m_slots[value] = null;
            }

            int i = 0;
            foreach (var player in m_cachedGameInstance.Players)
            {
                m_slots[i] = player;
                player.SlotID = (byte)i;

                // Puts each player back in the main group, which also removes it from any group
                // left over from before the reconnect.
                MovePlayerToColliderGroup(string.Empty, player);

                i++;
            }
        }

        public override void DoPlayerEnter(NetworkPlayer player)
        {
            // The first free slot wins. When all 16 slots are taken, the loop ends without a slot
            // or group change for the new player.
            for (byte value = 0; value < m_slots.Length; value++)
            {
                if (m_slots[value] == null)
                {
                    m_slots[value] = player;
                    player.SlotID = value;

                    MovePlayerToColliderGroup(string.Empty, player);
                    return;
                }
            }
        }

        public override void DoPlayerLeave(NetworkPlayer player)
        {
            m_groupsToRemoveBuffer.Clear();
            foreach (var kvp in m_collideGroups)
            {
                // Members are matched by PlayerId rather than by reference, so another object for
                // the same player is removed too.
                for (int i = 0; i < kvp.Value.Count; i++)
                {
                    if (player.PlayerId.Equals(kvp.Value[i].PlayerId))
                    {
                        kvp.Value.RemoveAtSwapBack(i);
                        i--;
                    }
                }

                if (kvp.Value.Count == 0)
                {
                    m_groupsToRemoveBuffer.Add(kvp.Key);
                }
            }

            // Clears the pair entries between the leaver's slot and each other occupied slot, so
            // the next player in that slot starts with no leftover state.
            for (int i = 0; i < m_slots.Length; i++)
            {
                if (i != player.SlotID && m_slots[i] != null)
                {
                    m_collisionMapHolder.ClearState(i, player.SlotID);
                }
            }

            foreach (var grToRemove in m_groupsToRemoveBuffer)
            {
                var lst = m_collideGroups[grToRemove];
                lst.Clear();
                m_listsPool.Push(lst);
                m_collideGroups.Remove(grToRemove);
            }

            m_groupsToRemoveBuffer.Clear();

            // Frees the slot only if it still holds this object. After a reconnect rebuild, the
            // slot may belong to someone else.
            if (m_slots[player.SlotID] == player)
            {
                m_slots[player.SlotID] = null;
            }
        }

        public CollideState GetPlayerCollideState(RaceCar car, out float time)
        {
            // A disabled manager, a missing car, or a car without a network player all report On
            // with a time of 0.
            if (!m_enabled || car == null || car.networkPlayer == null) {
                time = 0;
                return CollideState.On;
            }

            // The state is always measured against the local player's slot, and the time comes
            // back from the map holder.
            byte slotA = m_cachedGameInstance.LocalPlayer.SlotID;
            byte slotB = car.networkPlayer.SlotID;
            return m_collisionMapHolder.GetCollideState(slotA, slotB, out time);
        }

        public void PlayerSpawned(NetworkPlayer player) {
            FlushCollideMap(player);
        }

        public void MovePlayerToColliderGroup(string groupName, NetworkPlayer playerToMove)
        {
            if (!m_enabled || playerToMove == null || playerToMove.NetworkID == -1) {
                return;
            }

            // Must be set before the state loop, because both the state and the timer below are
            // read from it.
            playerToMove.collideGroup = groupName;

            foreach (var list in m_collideGroups.Values)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (playerToMove.Equals(list[i]))
                    {
                        list.RemoveAtSwapBack(i);
                        i--; // Player is removed and replaced using last index. Make sure that it's checked too
                    }
                }
            }

            // A new group takes a pooled list when one is available.
            if (!m_collideGroups.TryGetValue(groupName, out var groupList))
            {
                groupList = (m_listsPool.Count > 0)
                    ? m_listsPool.Pop()
                    : new List<NetworkPlayer>();

                m_collideGroups.Add(groupName, groupList);
            }

            groupList.Add(playerToMove);

            // Each member of each group, the mover included, gets a pair state with the mover:
            // true if the group is the mover's new group, false otherwise. For example, if the
            // mover joins "A" where B already is and C sits in "", then (mover, B) is set to true
            // and (mover, C) to false, both with 5 s.
            foreach (var keyValue in m_collideGroups)
            {
                // A list can only be empty here if the mover was its last member.
                if (keyValue.Value.Count == 0)
                {
                    m_groupsToRemoveBuffer.Add(keyValue.Key);
                }
                else
                {
                    foreach (var groupPlayer in keyValue.Value)
                    {
                        bool state = keyValue.Key == playerToMove.collideGroup;
                        float timerValue = string.IsNullOrEmpty(playerToMove.collideGroup) ? MAIN_GROUP_NO_COLLISION_TIMER : SUBROOM_GROUP_NO_COLLISION_TIMER;
                        SetCollideState(playerToMove, groupPlayer, state, timerValue);
                    }
                }
            }

            foreach (var grToRemove in m_groupsToRemoveBuffer)
            {
                var lst = m_collideGroups[grToRemove];
                lst.Clear();
                m_listsPool.Push(lst);
                m_collideGroups.Remove(grToRemove);
            }

            m_groupsToRemoveBuffer.Clear();
        }

        private void SetCollideState(NetworkPlayer lhs, NetworkPlayer rhs, bool state, float timer)
        {
            if (lhs == null || rhs == null) {
                return;
            }

            m_collisionMapHolder.SetCollisionState(lhs.SlotID, rhs.SlotID, state, timer);
        }

        private void FlushCollideMap(NetworkPlayer player) {
            if (player == null) {
                return;
            }

            // Recomputes the player's row from each occupied slot's collideGroup string instead of
            // from the group lists. It pairs the player with every other occupied slot, and the
            // timer follows the player's own group.
            byte lhsSlotId = player.SlotID;
            for (int i = 0; i < m_slots.Length; i++) {
                var opponent = m_slots[i];
                if (lhsSlotId == i || opponent == null) {
                    continue;
                }

                bool state = player.collideGroup == opponent.collideGroup;
                float timerValue = string.IsNullOrEmpty(player.collideGroup) ? MAIN_GROUP_NO_COLLISION_TIMER : SUBROOM_GROUP_NO_COLLISION_TIMER;
                m_collisionMapHolder.SetCollisionState(lhsSlotId, i, state, timerValue);
            }
        }
    }
}
