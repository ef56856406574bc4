/*
 * Tracks which cars, car profiles, tracks and per-car parts the player has unlocked, as sets of
 * ids, where an id missing from a set means locked. The lock queries add other sources on top of
 * these sets: installed DLC, gameplay-event content and the free-content DLC can report an item as
 * unlocked whatever the sets hold. Methods here change the sets through SetLockAndSave, the
 * overwrite and merge methods, or UnlockAll. Changes to car locks and Reset clear the cached best
 * coins factor. After a load, PostLoad re-adds items that are not locked by default and registers
 * a one-call update of the drift stat at engine start.
 */
using System.Collections.Generic;
using DB;
using DB.Meta;
using UnityEngine;
using static TransactionManager;
using GameOverlay;

namespace PrefsModels
{
    public class LocksModel : BasePrefsModel
    {
        /// <summary>
        /// Unlocked part ids for a single car, keyed by car id in carLocks.
        /// </summary>
        public class CarLocksDescriptor
        {
            public HashSet<int> parts = new HashSet<int>();
        }

        /// <summary>
        /// The setter saves on every assignment, including one that repeats the same value.
        /// </summary>
        public bool isOldCarsRestored
        {
            get => m_isOldCarsRestored;
            set
            {
                m_isOldCarsRestored = value;
                Save();
            }
        }
        
        BaseModel m_model;
		GamePrefs m_prefs;
        bool m_isOldCarsRestored;

        /// <summary>
        /// Cache for GetCarCurrentCoinsFactor. The flag is cleared by Reset, SetCarLockState,
        /// UnlockAll, OverwriteLocks and MergeLocks so the next call recomputes.
        /// </summary>
        float m_lastFactor;
        bool m_factorIsActual;

        /// <summary>
        /// Entries are created on demand by GetLocksDescriptor, so a read through
        /// GetCarPartLockState also adds an empty entry for that car.
        /// </summary>
        public Dictionary<int, CarLocksDescriptor> carLocks = new Dictionary<int, CarLocksDescriptor>();

        /// <summary>
        /// Each set holds unlocked ids; GetLock reports an id as locked when it is missing.
        /// </summary>
        public HashSet<int> availableCars = new HashSet<int>();
        public HashSet<int> availableTracks = new HashSet<int>();
        public HashSet<int> availableProfiles = new HashSet<int>();

        /// <summary>
        /// Starting from empty sets, each database entry that is not locked by default is added and
        /// the others are removed. This leaves each set holding exactly the default-unlocked ids.
        /// SetLockAndSave calls Save once per entry.
        /// </summary>
        public LocksModel()
        {
            m_isOldCarsRestored = false;

            m_model = DI.DependencyInjector.Resolve<BaseModel>();
            m_prefs = DI.DependencyInjector.Resolve<GamePrefs>();

            carLocks.Clear();

            foreach (var entry in m_model.QueryAll<PlayerCar>())
            {
                SetLockAndSave(availableCars, entry.id, entry.defaultLocked);
            }

            foreach (var entry in m_model.QueryAll<PlayerCarProfile>())
            {
                SetLockAndSave(availableProfiles, entry.id, entry.defaultLocked);
            }

            foreach (var entry in m_model.QueryAll<Track>())
            {
                SetLockAndSave(availableTracks, entry.id, entry.defaultLocked);
            }
        }

        /// <summary>
        /// The cache flag is cleared before the base reset so the factor is recomputed from the
        /// reset state.
        /// </summary>
        public override void Reset()
        {
            m_factorIsActual = false;
            base.Reset();
        }

        /// <summary>
        /// Starts at 1 and takes the highest coinsFactor among enabled cars that GetCarLockState
        /// reports as unlocked, so a value below 1 is never returned. For unlocked factors 0.8, 1.5
        /// and 1.2 the result is 1.5, which is then reused until the cache is cleared.
        /// </summary>
        public float GetCarCurrentCoinsFactor()
        {
            if (m_factorIsActual)
                return m_lastFactor;

            m_lastFactor = 1f;

            foreach (var entry in m_model.QueryAll<PlayerCar>())
            {
                if (!entry.enabled)
                    continue;

                if (entry.coinsFactor > m_lastFactor && !GetCarLockState(entry.id))
                {
                    m_lastFactor = entry.coinsFactor;
                }
            }

            m_factorIsActual = true;

            return m_lastFactor;
        }

        /// <summary>
        /// Linear search for globals.lastCarId among enabled cars; returns null if the id is
        /// missing or that car is disabled.
        /// </summary>
        public string GetCurrentCarName()
        {
            foreach (var entry in m_model.QueryAll<PlayerCar>())
            {
                if (!entry.enabled)
                    continue;

                if (entry.id == m_prefs.globals.lastCarId)
                {
                    return entry.name;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as GetCurrentCarName, but returns the whole meta record, or null.
        /// </summary>
        public PlayerCar GetCurrentCarMeta()
        {
            foreach (var entry in m_model.QueryAll<PlayerCar>())
            {
                if (!entry.enabled)
                    continue;

                if (entry.id == m_prefs.globals.lastCarId)
                {
                    return entry;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs the default-lock repair with the loaded sets, then registers the drift stat update
        /// with GameEventFlag.OneCall on engine start.
        /// </summary>
        public override void PostLoad()
        {
            ApplyDefaultLockedFix(true);

            GameEvents.OnGameEngineStart.Subscribe(GameEventFlag.OneCall, (_) =>
            {
                ApplyStylishDriftAchievements();
            });
        }

        /// <summary>
        /// Returns true when the reserve is not a LocksModel. Otherwise it is true only if the car,
        /// profile and track sets and every per-car part set match exactly; isOldCarsRestored is
        /// not compared.
        /// </summary>
        protected override bool CompareRecovePrefs(BasePrefsModel reserveModel)
        {
            LocksModel prevModel = reserveModel as LocksModel;
            if (prevModel == null)
                return true;

            bool curFlag = availableCars.SetEquals(prevModel.availableCars);
            curFlag &= availableProfiles.SetEquals(prevModel.availableProfiles);
            curFlag &= availableTracks.SetEquals(prevModel.availableTracks);
            curFlag &= SameCarLocks(carLocks, prevModel.carLocks);

            return curFlag;
        }

        /// <summary>
        /// Because the counts are checked first, checking that every key of a exists in b with
        /// equal parts is enough for the maps to match. An empty descriptor still counts as an
        /// entry.
        /// </summary>
        static bool SameCarLocks(Dictionary<int, CarLocksDescriptor> a, Dictionary<int, CarLocksDescriptor> b)
        {
            if (a.Count != b.Count)
                return false;

            foreach (var kv in a)
            {
                CarLocksDescriptor other;
                if (!b.TryGetValue(kv.Key, out other) || !kv.Value.parts.SetEquals(other.parts))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// With the free-content DLC, the stat becomes the number of enabled cars that
        /// GetCarLockState reports as unlocked. Otherwise a car counts once if any of its unlocked
        /// parts is a known part of type "chassis". The break stops at the first such part, and
        /// unknown ids or null parts are skipped.
        /// </summary>
        public void ApplyStylishDriftAchievements()
        {
            if (Overlay.IsReady() && Overlay.instance.IsDLCInstalled(DLCCode.FreeContent))
            {
                int unlockedAll, allCars;
                GetAvailableAndAllCarsCount(out unlockedAll, out allCars);

                StatsManager.TrySetMaxStat(StatsManager.EStats.StylishDrift, unlockedAll);
                return;
            }

            int unlocked = 0;
            int carDriftStar;

            foreach (var ld in carLocks.Values)
            {
                foreach (var partId in ld.parts)
                {
                    Customization.CarPart carPart;
                    if (!Customization.CarPartDatabase.database.TryGetValue(partId, out carPart))
                        continue;

                    if (carPart == null || carPart.type != "chassis")
                        continue;

                    unlocked++;
                    break;
                }
            }

            carDriftStar = unlocked;
            StatsManager.TrySetMaxStat(StatsManager.EStats.StylishDrift, carDriftStar);
        }

        /// <summary>
        /// Get-or-create: a new descriptor is added to carLocks with no Save, so it is stored only
        /// when something else saves.
        /// </summary>
        CarLocksDescriptor GetLocksDescriptor(int carId)
        {
            CarLocksDescriptor descriptor;

            if (!carLocks.TryGetValue(carId, out descriptor))
            {
                descriptor = new CarLocksDescriptor();
                carLocks.Add(carId, descriptor);
            }

            return descriptor;
        }

        /// <summary>
        /// state true means locked and removes the id; false adds it. Save runs even when the set
        /// did not change.
        /// </summary>
        void SetLockAndSave(HashSet<int> set, int id, bool state)
        {
            if (state)
            {
                set.Remove(id);
            }
            else
            {
                set.Add(id);
            }

            Save();
        }

        /// <summary>
        /// When the overlay is ready and the free-content DLC is installed, everything reports as
        /// unlocked; otherwise an id is locked exactly when it is missing from the set.
        /// </summary>
        bool GetLock(HashSet<int> set, int id)
        {
            if (Overlay.IsReady() && Overlay.instance.IsDLCInstalled(DLCCode.FreeContent))
                return false;

            return !set.Contains(id);
        }

        #region DLC Area

        public void SetTrackLockState(int trackID, bool lockState)
        {
            SetLockAndSave(availableTracks, trackID, lockState);
        }

        /// <summary>
        /// True only for a known track whose dlcCode is not Free and whose DLC is installed. An
        /// unknown id gives false.
        /// </summary>
        public bool IsTrackUnlockedByDLC(int trackID)
        {
            Track trackMeta = m_model.GetById<Track>(trackID);

            return trackMeta != null && trackMeta.dlcCode != DLCCode.Free && Overlay.instance.IsDLCInstalled(trackMeta.dlcCode);
        }

        /// <summary>
        /// DLC ownership wins first; otherwise the set decides, with the free-content override
        /// inside GetLock.
        /// </summary>
        public bool GetTrackLockState(int trackID)
        {
            if (IsTrackUnlockedByDLC(trackID))
                return false;

            return GetLock(availableTracks, trackID);
        }

        /// <summary>
        /// Car unlocks feed GetCarCurrentCoinsFactor, so the cache is cleared before the set
        /// changes.
        /// </summary>
        public void SetCarLockState(int carID, bool lockState)
        {
            m_factorIsActual = false;

            SetLockAndSave(availableCars, carID, lockState);
        }

        /// <summary>
        /// Checks in order: the part database's DLC unlock, then the car meta. A non-Free event
        /// code is decided only by event content availability, and a non-Free DLC code only by
        /// whether that DLC is installed, so the set is ignored in both cases. A car whose
        /// coinsFactor rounds to 1 (1.4 does, 1.6 rounds to 2) is unlocked when the free-content
        /// DLC is installed. Otherwise the availableCars set decides.
        /// </summary>
        public bool GetCarLockState(int carID)
        {
            if (Customization.CarPartDatabase.IsCarUnlockedByDLC(carID))
                return false;

            PlayerCar carMeta = m_model.GetById<PlayerCar>(carID);

            if (carMeta != null)
            {
                if (carMeta.eventCode != GameEventCode.Free)
                {
                    return !GameplayEvents.instance.IsContentAvailable(carMeta.eventCode);
                }
                else if (carMeta.dlcCode != DLCCode.Free)
                {
                    return !Overlay.instance.IsDLCInstalled(carMeta.dlcCode);
                }
                else if (Mathf.RoundToInt(carMeta.coinsFactor) == 1 && Overlay.instance.IsDLCInstalled(DLCCode.FreeContent))
                {
                    return false;
                }
            }

            return GetLock(availableCars, carID);
        }

        public void SetProfileLockState(int profileID, bool lockState)
        {
            SetLockAndSave(availableProfiles, profileID, lockState);
        }

        public bool GetProfileLockState(int profileID)
        {
            return GetLock(availableProfiles, profileID);
        }

        /// <summary>
        /// Part locks are per car; the car's descriptor is created if needed.
        /// </summary>
        public void SetCarPartLockState(int carId, int partId, bool lockState)
        {
            SetLockAndSave(GetLocksDescriptor(carId).parts, partId, lockState);
        }

        /// <summary>
        /// Even this read adds an empty descriptor for an unseen car id.
        /// </summary>
        public bool GetCarPartLockState(int carId, int partId)
        {
            return GetLock(GetLocksDescriptor(carId).parts, partId);
        }

        /// <summary>
        /// Counts only default-locked cars that are now unlocked, judged by GetCarLockState, so DLC
        /// and event unlocks count; disabled cars are not excluded.
        /// </summary>
        public int GetUnlockedCarsCount()
        {
            return m_model.QueryAll<PlayerCar>().Reduce(0, (item, counter) => counter + (item.defaultLocked && !GetCarLockState(item.id) ? 1 : 0));
        }

        /// <summary>
        /// all counts enabled cars; unlocked counts enabled cars that GetCarLockState reports as
        /// unlocked. Both scan the same query result.
        /// </summary>
        public void GetAvailableAndAllCarsCount(out int unlocked, out int all)
        {
            var cars = m_model.QueryAll<PlayerCar>();

            all = cars.Reduce(0, (item, counter) => counter + (item.enabled ? 1 : 0));
            unlocked = cars.Reduce(0, (item, counter) => counter + (item.enabled && !GetCarLockState(item.id) ? 1 : 0));
        }

        /// <summary>
        /// Reads the set directly instead of GetProfileLockState, so the free-content override does
        /// not raise this count.
        /// </summary>
        public int GetUnlockedProfilesCount()
        {
            return m_model.QueryAll<PlayerCarProfile>().Reduce(0, (item, counter) => counter + (item.defaultLocked && availableProfiles.Contains(item.id) ? 1 : 0));
        }

        /// <summary>
        /// Same as the profile count: set membership only, with no DLC check.
        /// </summary>
        public int GetUnlockedTracksCount()
        {
            return m_model.QueryAll<Track>().Reduce(0, (item, counter) => counter + (item.defaultLocked && availableTracks.Contains(item.id) ? 1 : 0));
        }

        /// <summary>
        /// all counts enabled, non-hidden tracks. unlocked counts DLC-unlocked tracks even when
        /// hidden or disabled, plus tracks in the set that are enabled, visible and at or below the
        /// player's level. For example, a hidden DLC track adds to unlocked but not to all.
        /// </summary>
        public void GetAvailableAndAllTracksCount(out int unlocked, out int all)
        {
            var tracks = m_model.QueryAll<Track>();

            all = tracks.Reduce(0, (item, counter) =>
              counter + (item.enabled && !item.hidden ? 1 : 0));

            unlocked = tracks.Reduce(0, (item, counter) =>
              counter + (IsTrackUnlockedByDLC(item.id) || (availableTracks.Contains(item.id) && item.enabled && !item.hidden && item.requiredLevel <= m_prefs.playerProfile.level) ? 1 : 0));
        }

        /// <summary>
        /// Adds every database id of each type, enabled or not. Part sets are left unchanged, and
        /// this method does not call Save itself.
        /// </summary>
        public void UnlockAll()
        {
			m_factorIsActual = false;
			
            UnlockAll<PlayerCar>(availableCars);
            UnlockAll<PlayerCarProfile>(availableProfiles);
            UnlockAll<Track>(availableTracks);
        }

        /// <summary>
        /// Adds every entry id of T to the given set, with no Save and no cache reset.
        /// </summary>
        public void UnlockAll<T>(HashSet<int> set) where T : class, IDBMeta, new()
        {
            foreach (var entry in m_model.QueryAll<T>())
            {
                set.Add(entry.id);
            }
        }

        #endregion

        /// <summary>
        /// Each supported type is recorded as unlocked with lockState false. Car parts are stored
        /// under globals.lastCarId, the current car. Colour types are accepted and ignored, and any
        /// other type throws.
        /// </summary>
        public void RecordUnlock(UnlockType type, int unlockedItemId)
        {
            switch (type)
            {
                case UnlockType.Car:
                    SetCarLockState(unlockedItemId, false);
                    break;
                case UnlockType.Profile:
                    SetProfileLockState(unlockedItemId, false);
                    break;
                case UnlockType.Track:
                    SetTrackLockState(unlockedItemId, false);
                    break;
                case UnlockType.CarPart:
                    SetCarPartLockState(m_prefs.globals.lastCarId, unlockedItemId, false);
                    break;
                case UnlockType.CarColor:
                case UnlockType.WheelRimColor:
                case UnlockType.WheelSpokeColor:
                case UnlockType.SmokeColor:
                case UnlockType.GlassColor:
                    break;
                default:
                    throw new System.Exception($"Unsupported unlock type: {type}");
            }
        }

        /// <summary>
        /// Replaces the set's contents with the given ids; null leaves the set empty. GetByType
        /// throws for types other than car, profile and track before anything changes.
        /// </summary>
        public void OverwriteLocks(UnlockType type, IEnumerable<int> unlockedIds)
        {
            m_factorIsActual = false;

            OverwriteLocks(GetByType(type), unlockedIds);
            Save();
        }

        /// <summary>
        /// Only adds parts and never removes them, creating descriptors for cars not yet present.
        /// locks itself must be non-null for the loop.
        /// </summary>
        public void MergeCarLocks(Dictionary<int, CarLocksDescriptor> locks)
        {
            CarLocksDescriptor store = null;

            foreach (var kv in locks)
            {
                if (!carLocks.TryGetValue(kv.Key, out store))
                {
                    store = new CarLocksDescriptor();
                    carLocks.Add(kv.Key, store);
                }

                store.parts.UnionWith(kv.Value.parts);
            }

            Save();
        }

        /// <summary>
        /// Adds the ids to what is already there; null adds nothing but Save still runs.
        /// </summary>
        public void MergeLocks(UnlockType type, IEnumerable<int> unlockedIds)
        {
            m_factorIsActual = false;

            MergeLocks(GetByType(type), unlockedIds);
            Save();
        }

        /// <summary>
        /// Re-adds every id that is not locked by default but is missing from its set. Only when
        /// something was added does it save and log the counts per kind.
        /// </summary>
        public void ApplyDefaultLockedFix(bool isStartup)
        {
            int tFixed = 0;
            int pFixed = 0;
            int cFixed = 0;

            foreach (var entry in m_model.QueryAll<PlayerCar>())
            {
                if (!entry.defaultLocked)
                {
                    if (!availableCars.Contains(entry.id))
                    {
                        availableCars.Add(entry.id);
                        ++tFixed;
                    }
                }
            }

            foreach (var entry in m_model.QueryAll<PlayerCarProfile>())
            {
                if (!entry.defaultLocked)
                {
                    if (!availableProfiles.Contains(entry.id))
                    {
                        availableProfiles.Add(entry.id);
                        ++pFixed;
                    }
                }
            }

            foreach (var entry in m_model.QueryAll<Track>())
            {
                if (!entry.defaultLocked)
                {
                    if (!availableTracks.Contains(entry.id))
                    {
                        availableTracks.Add(entry.id);
                        ++cFixed;
                    }
                }
            }

            if (tFixed > 0 || pFixed > 0 || cFixed > 0)
            {
                Save();
                GameLog.Print(AlertLevel.Warning, "Prefs", $"Found default locked Error cars - {tFixed}, profiles - {pFixed}, tracks - {cFixed}");
            }
        }

        #region Private Area

        /// <summary>
        /// Maps the three set-backed unlock types to their sets; every other type throws.
        /// </summary>
        HashSet<int> GetByType(UnlockType type)
        {
            switch (type)
            {
                case UnlockType.Car:
                    return availableCars;
                case UnlockType.Profile:
                    return availableProfiles;
                case UnlockType.Track:
                    return availableTracks;
                default:
                    throw new System.Exception($"Unsupported unlock type: {type}");
            }
        }

        /// <summary>
        /// Counts default-locked entries of T whose id is in the given set.
        /// </summary>
        int GetUnlockedCount<T>(HashSet<int> set) where T : CarVisualTuningMeta, new()
        {
            return m_model.QueryAll<T>().Reduce(0, (item, counter) => counter + (item.defaultLocked && set.Contains(item.id) ? 1 : 0));
        }

        /// <summary>
        /// Cleared before the union so that ids absent from the new list end up locked.
        /// </summary>
        void OverwriteLocks(HashSet<int> set, IEnumerable<int> unlockedIds)
        {
            set.Clear();

            if (unlockedIds != null)
            {
                set.UnionWith(unlockedIds);
            }
        }

        /// <summary>
        /// Union only, so existing unlocks are kept; null is a no-op.
        /// </summary>
        void MergeLocks(HashSet<int> set, IEnumerable<int> unlockedIds)
        {
            if (unlockedIds != null)
            {
                set.UnionWith(unlockedIds);
            }
        }
        #endregion
    }
}
