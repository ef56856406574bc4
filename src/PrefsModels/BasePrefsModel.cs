/*
 * Base for saved preference models. Load fills an instance from a shared, lazily created storage
 * system. Save only queues the instance in a static list, which is written out later. The list is
 * written when UpdateDefferedSaves is polled and SAVE_DELAY_FRAMES frames have passed since the
 * last queued save, or when SaveAllQueries runs it at once or as a coroutine. Each queued model is
 * serialized with the current player id and stored under its model name, then FlushSave runs once.
 * A failed load falls back to Reset, which copies the defaults of a fresh instance of the same
 * type into this one, then runs PostLoad and Start.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using SimpleJSON;
using UnityEngine;

namespace PrefsModels
{
    public abstract class BasePrefsModel
    {
        /// <summary>
        /// Save queues nothing while this is false; Load turns it off while reading and then
        /// restores the earlier value.
        /// </summary>
        [JsonIgnore] public bool isSaveAllowed = false;

        [JsonIgnore]
        public bool isLastLoadFailed
        {
            get => m_isLastLoadFailed;
            set => m_isLastLoadFailed = value;
        }

        #region FlushSave

        /// <summary>
        /// Shared by every subclass; a model already in the list is not added again, so it is
        /// written once per flush however often Save was called.
        /// </summary>
        static List<BasePrefsModel> m_queriesToSave = new List<BasePrefsModel>();

        const int SAVE_DELAY_FRAMES = 10;

        /// <summary>
        /// Frame from which a deferred flush may start; each queued save moves it forward, e.g.
        /// saves at frames 100 and 105 push it to 115.
        /// </summary>
        static int m_frameToNextRealSave = 0;
        static int m_saveQueryCounter = 0;
        static bool m_lockSaves = false;

        #endregion
        private bool m_loadingFromResetByError = false;
        private bool m_isLastLoadFailed = false;

        protected static IStorageSystem m_storageSystem;

        /// <summary>
        /// First access creates both the storage and the reserve system; reserveSystem is null
        /// until then.
        /// </summary>
        public static IStorageSystem storageSystem => m_storageSystem ?? InitSaveSystem();

        protected static PrefsReserveSystem m_reserveSystem;

        public static PrefsReserveSystem reserveSystem => m_reserveSystem;

        static string m_savePath = null;

        public ulong pid = default;

        string m_modelName = null;

        /// <summary>
        /// Computed once and cached, so a name built from field values keeps the values seen on
        /// first use.
        /// </summary>
        public string modelName => m_modelName ?? (m_modelName = GetModelName());


        //-------------------------------------------------
        public virtual void Reset()
        {
            GameLog.Print(AlertLevel.Notify, "GamePrefs", $"Call reset for {GetType().Name}");
            try
            {
                // Needs a parameterless constructor; the fresh instance's serialized fields are
                // parsed onto this object as its defaults, and any failure is only logged.
                var jsonModel = Activator.CreateInstance( GetType() ) as BasePrefsModel;
                string jsonString = SimpleJSON.JSON.Serialize(jsonModel);
                SimpleJSON.JSON.Parse(jsonString, this, simpleParse: false);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error reset {GetType()}: E: {e.Message}");
            }

            // Runs even when the reset above failed, so the model is always initialized
            // afterwards.
            PostLoad();
            Start();
        }

        public void ResetByLoadError()
        {
            // If this is reached again while a reset started here is still running, the recursion
            // stops: the model keeps its current state, is marked failed and is still initialized.
            if (m_loadingFromResetByError)
            {
                isLastLoadFailed = true;
                m_loadingFromResetByError = false;

                GameLog.Print(AlertLevel.FatalError, "System", $"PrefsModel total failure. Data loss!");
                
                PostLoad();
                Start();
                return;
            }

            try
            {
                m_loadingFromResetByError = true;
                Reset();
            }
            finally
            {
                // The flag is cleared and the failure recorded even if Reset throws; the exception
                // still reaches the caller.
                m_loadingFromResetByError = false;
                isLastLoadFailed = true;
            }
        }
        
        /// <summary>
        /// Загружаем данные
        /// </summary>
        public virtual void Load()
        {
            isLastLoadFailed = false;

            //Сохраняем промежуточное состояние записи в модель данных
            bool beforeLoadCached = isSaveAllowed;

            try
            {
                // Deserialize
                isSaveAllowed = false;
                // Any exception while reading leaves the model reset to defaults, with
                // isLastLoadFailed set.
                storageSystem.Read(this);
            }
            catch (Exception e)
            {
                GameLog.Print(AlertLevel.Error, "System", $"Data loss: cant load {GetType().Name} E:{e.Message}");
                ResetByLoadError();
            }

            //Восстанавливаем запись после десериализации данных
            isSaveAllowed = beforeLoadCached;
        }

        public virtual void Restore(string date)
        {
            reserveSystem.Restore(date, this);
        }

        public virtual void MakeBackup(string date)
        {
            reserveSystem.Save(date, this);
        }
        
        //Initialization save system
        public static IStorageSystem InitSaveSystem()
        {
            m_storageSystem = GameOverlay.Overlay.CreateStorageSystem();
            m_reserveSystem = new PrefsReserveSystem();
            return m_storageSystem;
        }


        public virtual void PostLoad() {}

        public virtual void Start() {}

        public virtual void Save()
        {
            try
            {
                // With saving off, nothing is queued and no sync is requested.
                if (!isSaveAllowed)
                    return;
                
                AddQueryToSave();
                GameSync.SetNeedSync();
            }
            catch
            {
                GameLog.Print(AlertLevel.Error, "System", $"Data loss: cant save {GetType().Name}");
            }
        }

        void DoRealSave()
        {
            try
            {
                // Prepare serialize
                pid = GameOverlay.Overlay.playerId.uid;
                string serializeString = SimpleJSON.JSON.Serialize(this);

                // Save serialized data
                DoRealSave(serializeString);
            }
            catch (Exception exception)
            {
                GameLog.Print(AlertLevel.FatalError, "System", $"{GetType().Name} Save error: {exception}");
            }
        }

        protected virtual void DoRealSave(string json)
        {
            storageSystem.Save(this.modelName, json);
        }

        #region SaveQueries

        void AddQueryToSave()
        {
            if (m_queriesToSave.IndexOf(this) == -1)
                m_queriesToSave.Add(this);

            m_saveQueryCounter++;

            UpdateNextRealSaveTime();
        }

        public void AddQueryToSave(BasePrefsModel item)
        {
            if (m_queriesToSave.IndexOf(item) == -1)
                m_queriesToSave.Add(item);

            m_saveQueryCounter++;

            UpdateNextRealSaveTime();
        }

        static void UpdateNextRealSaveTime()
        {
            m_frameToNextRealSave = Time.frameCount + SAVE_DELAY_FRAMES;
        }

        /// <summary>
        /// Meant to be polled each frame; it starts a flush only when saves are unlocked, something
        /// is queued and the delay frame is reached.
        /// </summary>
        public static void UpdateDefferedSaves()
        {
            if (m_lockSaves || m_queriesToSave.Count <= 0)
                return;
            
            if (Time.frameCount < m_frameToNextRealSave)
                return;
            
            TimeController.StartNow(PerformSaveCoroutine());
        }

        public static Coroutine SaveAllQueries(bool inOneFrame)
        {
            if (m_queriesToSave.Count <= 0)
                return null;
            
            // MoveNext is looped so every write and FlushSave finish before returning null; this
            // path ignores the global lock.
            if (inOneFrame)
            {
                var routine = PerformSaveCoroutine();
                while (routine.MoveNext())
                {}
            }
            else
            {
                return TimeController.StartNow(PerformSaveCoroutine());
            }
            
            return null;
        }

        static IEnumerator PerformSaveCoroutine()
        {
            if (m_queriesToSave.Count == 0)
                yield break;

            int queriesCount = 0;
            // For batches above 12 models, StartState.m_saveEnded is lowered until this flush
            // ends.
            if (m_queriesToSave.Count > 12)
            {
                queriesCount = m_queriesToSave.Count;
                StartState.m_saveEnded = false;
            }

            int curIteration = 0;
            while (m_queriesToSave.Count > 0)
            {
                // Taking from the end means the model queued last is written first.
                BasePrefsModel item = m_queriesToSave.Last();
                m_queriesToSave.RemoveAt(m_queriesToSave.Count - 1);

                item.DoRealSave();
                // One write per frame; after the 51st write the loop stops, the rest stay queued
                // for a later flush, and FlushSave below still runs.
                yield return null;
                
                // Защита от зацикливания
                if (++curIteration > 50)
                {
                    GameLog.Print(AlertLevel.Warning, "Save", $"REAL Reached max save iteration {curIteration}! Last saved type {item.GetType()}");
                    break;
                }
            }
            
            yield return null;
            
            // One flush for the whole batch, after every write of this run.
            storageSystem.FlushSave();
            
            yield return null;
            
            m_saveQueryCounter = 0;

            if(queriesCount != 0)
                StartState.m_saveEnded = true;
        }

        public static void LockSaves(bool flag)
        {
            m_lockSaves = flag;
            
            // Locking restarts the delay window from the current frame.
            if(flag)
                UpdateNextRealSaveTime();
            
            GameLog.Print(AlertLevel.Notify, "Save", $"Set GLOBAL Lock: {m_lockSaves}");
        }

        #endregion

        #region Utils

        protected virtual string GetModelName()
        {
            // The storage key comes from the concrete type name, encoded by the storage system.
            return storageSystem.EncodeName(GetType().Name);
        }

        protected virtual bool CompareRecovePrefs(BasePrefsModel reserveModel)
        {
            // By default any reserve model counts as matching; subclasses compare fields.
            return true;
        }
        
        #endregion
    }
}
