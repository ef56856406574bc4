/*
 * Stores each car's customization settings: visual and vinyl data, tuning profiles, engine swap
 * data, and per-car flags for TC, transmission, wastegate and tandem wheel pressure. Fields marked
 * JsonSerialize travel with the whole model through base.Save. Visual and vinyl data are also
 * split into per-car OneCarSettingsModel records, which are loaded lazily on the first
 * GetVisualForCar for a car, from remote storage or local storage, and then pushed back into the
 * in-memory dictionaries by PostLoadCarModel. Save converts profile controllers to stored values,
 * queues changed per-car records, then runs the base save. m_needWriteToRemote decides whether the
 * zipped JSON also goes to remote storage.
 */
using DB.Meta;
using SyncMultiplayer;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace PrefsModels
{
    public class CarSettingsModel : BasePrefsModel
    {
        /// <summary>
        /// Visual settings keyed by car id. InitVisual adds an entry for every PlayerCar, and
        /// PostLoadCarModel replaces entries with the data of loaded per-car records.
        /// SaveCarsModels compares each entry with its record to detect changes.
        /// </summary>
        private Dictionary<int, CarVisualManager.VisualSettings> m_carVisualSettingsData = new Dictionary<int, CarVisualManager.VisualSettings>();

        /// <summary>
        /// Profile id chosen for each car id. InitProfiles gives every PlayerCar a default entry,
        /// so the indexers in SetProfilePerCar find a key.
        /// </summary>
        [SimpleJSON.JsonSerialize] private Dictionary<int, int> m_profilePerCar = new Dictionary<int, int>();
        /// <summary>
        /// Engine swap state per car id: the current engine id plus the saved data for each engine
        /// used on that car.
        /// </summary>
        [SimpleJSON.JsonSerialize] private Dictionary<int, CarSwapData> m_enginesPerCar = new Dictionary<int, CarSwapData>();
        /// <summary>
        /// Camera settings keyed by string. This class only exposes them through camerasSettings
        /// and never reads or writes them itself.
        /// </summary>
        [SimpleJSON.JsonSerialize] private Dictionary<string, CarCameraSettings> m_camerasSettings = new Dictionary<string, CarCameraSettings>();
        public Dictionary<string, CarCameraSettings> camerasSettings { get { return m_camerasSettings; } }
        /// <summary>
        /// Tuning profiles keyed by profile id. In each profile, controllers holds the working
        /// values and values holds the converted values that StoreValues writes and RestoreValues
        /// reads back.
        /// </summary>
        [SimpleJSON.JsonSerialize] private ProfilesInfo m_profilesInfo = new ProfilesInfo();
        /// <summary>
        /// Vinyl info per car id. GetVinylsInfoForCar adds an empty entry on demand, and
        /// SaveCarsModels copies changed entries into the per-car records.
        /// </summary>
        private Dictionary<int, CarVilylsInfo> m_carVinylPreset = new Dictionary<int, CarVilylsInfo>();

        /// <summary>
        /// Front and rear pressure pair stored per car by SetTandemPressure. A car with no stored
        /// pair reads as null, not as zeros.
        /// </summary>
        public class TandemWheelPressure
        {
            public float frontPressure = 0f;
            public float rearPressure = 0f;
        }

        /// <summary>
        /// TC flag per car id. A missing id reads as false in GetTCForXDS.
        /// </summary>
        [SimpleJSON.JsonSerialize] private Dictionary<int, bool> m_carTCforXDS = new Dictionary<int, bool>();
        /// <summary>
        /// Car ids whose sequential transmission is off for the "Ultimate" setup. Any id not in the
        /// list reads as on.
        /// </summary>
        [SimpleJSON.JsonSerialize] private List<int> m_carNonSeqTransmisionUlt = new List<int>();
        /// <summary>
        /// Car ids whose sequential transmission is off for the "Racing" setup. Any id not in the
        /// list reads as on.
        /// </summary>
        [SimpleJSON.JsonSerialize] private List<int> m_carNonSeqTransmisionRac = new List<int>();
        /// <summary>
        /// Car ids whose wastegate is off. Any id not in the list reads as on.
        /// </summary>
        [SimpleJSON.JsonSerialize] private List<int> m_carNonWastegateUlt = new List<int>();
        [SimpleJSON.JsonSerialize] private Dictionary<int, TandemWheelPressure> m_carWheelPressureForXDS = new Dictionary<int, TandemWheelPressure>();

        /// <summary>
        /// One record per enabled car, created by FillCarModelsIfNeed. Each record's isLoaded,
        /// hasChanged and needWriteToRemote flags decide in SaveCarsModels whether it is queued for
        /// a local save and whether it is written remotely.
        /// </summary>
        private Dictionary<int, OneCarSettingsModel> m_carsModels = new Dictionary<int, OneCarSettingsModel>();
        private DB.BaseModel m_model;
        /// <summary>
        /// Set only by SaveAndWriteToRemote. SetVisualForCar and DoRealSave clear it. While it is
        /// set, both the whole model and the per-car records marked needWriteToRemote are written
        /// to remote storage.
        /// </summary>
        private bool m_needWriteToRemote = false;


        /// <summary>
        /// Together with REMOTE_MODEL_EXT, builds the remote file name "customizationSettings.dat"
        /// in GetRemoteName.
        /// </summary>
        private readonly string REMOTE_MODEL_NAME = "customizationSettings";
        private readonly string REMOTE_MODEL_EXT = ".dat";
        private const char UNDERSCORE = '_';
        private StringBuilder m_sbRemoteName;

        public CarSettingsModel()
        {
            // The resolved model serves every PlayerCar and PlayerCarProfile lookup in this class,
            // so the dependency must be registered before construction.
            m_model = DI.DependencyInjector.Resolve<DB.BaseModel>();
        }

        private void SaveCarsModels()
        {
            // With no records yet, nothing has been lazily loaded, so there is nothing to push
            // out.
            if (m_carsModels.Count <= 0) return;
            // Read once before the loop, because every record needs the same answer.
            var isRemoteAllowed = m_storageSystem.IsRemoteSupported();
            foreach (var it in m_carsModels)
            {
                var carModel = it.Value;
                if (carModel == null)
                {
                    continue;
                }

                // A change is detected by Equals between the live dictionary entry and the record.
                // A record is only touched when the entry differs.
                if (m_carVisualSettingsData.TryGetValue(carModel.carId, out CarVisualManager.VisualSettings visualSettings) && !visualSettings.Equals(carModel.carVisualSettingsData))
                {
                    // Settings still in the old color format are converted using the PlayerCar
                    // before they are stored in the record.
                    if (visualSettings.bodyColor != null && visualSettings.oldColorsFormat)
                    {
                        var playerCar = m_model.GetById<PlayerCar>(carModel.carId);
                        visualSettings.TransformToNewFormat(playerCar);
                    }

                    carModel.carVisualSettingsData = visualSettings.Copy();
                    carModel.hasChanged = true;
                    // A record that was never loaded counts as loaded once it receives visual data
                    // with at least one color, so it becomes eligible for saving below.
                    if (visualSettings.colors.Count > 0 && !carModel.isLoaded)
                    {
                        carModel.isLoaded = true;
                    }
                }

                if (m_carVinylPreset.TryGetValue(carModel.carId, out CarVilylsInfo vinylsInfo) && !vinylsInfo.Equals(carModel.carVinylPreset))
                {
                    var info = vinylsInfo.Copy();
                    carModel.carVinylPreset = info;
                    carModel.hasChanged = true;
                }

                // Unloaded records are never queued, so an empty record cannot overwrite stored
                // data.
                if (carModel.isLoaded)
                {
                    // hasChanged is cleared and needWriteToRemote is raised together. A queued
                    // local save therefore also marks the record for the next remote write.
                    if (carModel.hasChanged)
                    {
                        carModel.hasChanged = false;
                        AddQueryToSave(carModel);
                        carModel.needWriteToRemote = true;
                    }

                    // The per-car remote write needs three things: platform support, the
                    // model-wide flag set by SaveAndWriteToRemote, and the record's own flag.
                    if (isRemoteAllowed && m_needWriteToRemote && carModel.needWriteToRemote)
                    {
                        var json = SimpleJSON.JSON.Serialize(carModel);
                        carModel.WriteToRemote(json);
                        carModel.needWriteToRemote = false;
                    }
                }
            }
        }
        /// <summary>
        /// Runs only while m_carsModels is empty. It creates a record for each enabled car in the
        /// static dictionary asset, so later ids of disabled cars never get a record.
        /// </summary>
        private void FillCarModelsIfNeed()
        {
            if (m_carsModels.Count == 0)
            {
                var holder = ResourcesWrapper.Load<StaticDictionariesAsset>("DB/StaticDictionariesAsset", "").holder;
                var playerCars = holder.playerCars;
                foreach (var car in playerCars)
                {
                    if (!car.enabled)
                    {
                        continue;
                    }

                    if (!m_carsModels.TryGetValue(car.id, out OneCarSettingsModel carModel))
                    {
                        carModel = new OneCarSettingsModel();
                        carModel.carId = car.id;
                        m_carsModels.Add(car.id, carModel);
                    }
                }
            }
        }
        /// <summary>
        /// Reads one car's record from local storage, unless the record is already loaded or the id
        /// has no record even after FillCarModelsIfNeed.
        /// </summary>
        private void LoadCarModels(int id)
        {
            if (!m_carsModels.TryGetValue(id, out OneCarSettingsModel carModel))
            {
                FillCarModelsIfNeed();
                if (!m_carsModels.TryGetValue(id, out carModel))
                {
                    return;
                }
            }

            if (carModel.isLoaded)
            {
                return;
            }

            isLastLoadFailed = false;
            var oldAllowed = isSaveAllowed;
            // Saving is switched off during the read and restored afterwards, on both the success
            // and the caught-error paths.
            isSaveAllowed = false;
            try
            {
                storageSystem.Read(carModel);
                var carSetting = carModel.carVisualSettingsData;
                // The record counts as loaded only if it has a colorId, at least one color, or a
                // vinyl preset. Otherwise isLoaded stays false and TryLoadCarModelIfNeeded handles
                // the empty record.
                if ((carSetting != null && (carSetting.colorId != null || carSetting.colors.Count > 0)) || carModel.carVinylPreset != null)
                {
                    carModel.isLoaded = true;
                    carModel.hasChanged = false;
                }
            }
            catch (Exception ex)
            {
                GameLog.Print(AlertLevel.Error, "System", "Data loss: cant load " + GetType().Name + " E:" + ex.Message);
                ResetByLoadError();
            }
            isSaveAllowed = oldAllowed;
        }
        /// <summary>
        /// Replaces any earlier pair for the car. No Save is called, so the value persists with the
        /// next Save.
        /// </summary>
        public void SetTandemPressure(int carId, float fPressure, float rPressure)
        {
            m_carWheelPressureForXDS[carId] = new TandemWheelPressure() { frontPressure = fPressure, rearPressure = rPressure };
        }

        /// <summary>
        /// Returns the stored instance itself, so changing its fields changes the stored pressures.
        /// </summary>
        public TandemWheelPressure GetTandemWheelPressure(int carId)
        {
            if (m_carWheelPressureForXDS.TryGetValue(carId, out TandemWheelPressure wheelPressure))
            {
                return wheelPressure;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A vinylPresetId of -1 is replaced by the first preset of the car's vinyl info, along
        /// with that preset's layers, and the result is saved through SetVisualForCar. When the car
        /// has no presets, vs is left as it is.
        /// </summary>
        public void CheckAndFixVinylsPreset(int carId, CarVisualManager.VisualSettings vs)
        {
            if (vs.vinylPresetId == -1)
            {
                var vinyls = this.GetVinylsInfoForCar(carId);
                var presetsList = vinyls.GetPresetsList();
                if (presetsList.Count > 0)
                {
                    var preset = presetsList[0];
                    vs.vinylPresetId = preset.id;
                    vs.vinylLayers = preset.layers;
                    this.SetVisualForCar(carId, vs);
                }
            }
        }

        /// <summary>
        /// Never returns null. A missing entry is created empty and kept, without a Save.
        /// </summary>
        public CarVilylsInfo GetVinylsInfoForCar(int carId)
        {
            CarVilylsInfo info = null;
            if (!m_carVinylPreset.TryGetValue(carId, out info))
            {
                info = new CarVilylsInfo();
                m_carVinylPreset.Add(carId, info);
            }
            return info;
        }
        /// <summary>
        /// Loading order for one car: fill the records, try the remote copy, otherwise read
        /// locally. If the record still has no data, it is marked loaded and changed and saved, so
        /// its defaults get written. Last, the record data is copied into the dictionaries.
        /// </summary>
        private void TryLoadCarModelIfNeeded(int carId)
        {
            if (!m_carsModels.TryGetValue(carId, out OneCarSettingsModel carModel) || !carModel.isLoaded)
            {
                FillCarModelsIfNeed();
                // carModel is null here only when the id was missing. The indexer then throws
                // KeyNotFoundException if the id still has no record, for example for a disabled
                // car.
                if (carModel == null)
                {
                    carModel = m_carsModels[carId];
                }

                // A remote read that was attempted ends the load here. ReadFromRemoteIfNeed has
                // already run PostLoadCarModel, and the local read is skipped.
                if (m_storageSystem.IsRemoteSupported() && ReadFromRemoteIfNeed(carModel))
                {
                    return;
                }

                LoadCarModels(carId);

                if (!m_carsModels.TryGetValue(carId, out carModel) || !carModel.isLoaded)
                {
                    carModel.isLoaded = true;
                    carModel.hasChanged = true;
                    Save();
                }

                PostLoadCarModel(carId);
            }
        }


        /// <summary>
        /// Returns true whenever NeedUpdateRemote says the remote copy should be used, even if the
        /// read or the parse then fails. In that case the record stays as it was and no local read
        /// follows.
        /// </summary>
        private bool ReadFromRemoteIfNeed(OneCarSettingsModel carModel)
        {
            if (m_storageSystem.NeedUpdateRemote(carModel, carModel.remoteName))
            {
                byte[] loadedBytes = null;
                try
                {
                    m_storageSystem.ReadFromRemoteStorage(carModel.remoteName, out loadedBytes);
                }
                catch (Exception error)
                {
                    GameLog.Print(AlertLevel.Error, "Save", error.ToString());
                    loadedBytes = null;
                }

                if (loadedBytes != null)
                {
                    try
                    {
                        var model = CustomTypes.DeserializeByJSON<OneCarSettingsModel>(loadedBytes);
                        // A parsed record replaces the existing one only if it carries visual
                        // data. It is marked changed so the next SaveCarsModels queues it locally.
                        // If it has no visual data, Save runs instead.
                        if (model != null && model.carVisualSettingsData != null)
                        {
                            m_carsModels[carModel.carId] = model;
                            m_carsModels[carModel.carId].isLoaded = true;
                            m_carsModels[carModel.carId].hasChanged = true;
                        }
                        else
                        {
                            Save();
                        }
                    }
                    catch (Exception error)
                    {
                        GameLog.Print(AlertLevel.Error, "Save", error.ToString());
                        loadedBytes = null;
                    }
                }
                PostLoadCarModel(carModel.carId);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Merges an exported or remote model into this one. Keys present in the incoming data
        /// overwrite local entries, and other local entries stay. For example, local {1:A, 2:B}
        /// merged with incoming {2:C, 3:D} gives {1:A, 2:C, 3:D}. Engines, TC, transmission and
        /// wastegate lists and camera settings are not merged.
        /// </summary>
        private void DeserializeAndMerge(byte[] bytes)
        {
            CarSettingsModel t = null;
            try
            {
                // Any deserialization error ends the merge silently, with no change to this model.
                t = CustomTypes.DeserializeByJSON<CarSettingsModel>(bytes);
            }
            catch
            {
                t = null;
            }
            if (t == null)
            {
                return;
            }
            var oldAllowed = isSaveAllowed;
            //merge
            if (t.m_carVisualSettingsData != null)
                foreach (var pair in t.m_carVisualSettingsData)
                    m_carVisualSettingsData[pair.Key] = pair.Value;
            if (t.m_profilePerCar != null)
                foreach (var pair in t.m_profilePerCar)
                    m_profilePerCar[pair.Key] = pair.Value;
            if (t.m_profilesInfo != null)
                foreach (var pair in t.m_profilesInfo.profiles)
                    m_profilesInfo.profiles[pair.Key] = pair.Value;
            if (t.m_carVinylPreset != null)
                foreach (var pair in t.m_carVinylPreset)
                    m_carVinylPreset[pair.Key] = pair.Value;
            //save
            isSaveAllowed = true;
            // Save runs with isSaveAllowed forced to true, and the earlier value is restored
            // afterwards. This is the reverse of what LoadCarModels does around its read.
            Save();
            isSaveAllowed = oldAllowed;
            // PostLoad re-runs the visual checks, profile defaults and value restoring on the
            // merged data before Start.
            PostLoad();
            Start();
        }

        /// <summary>
        /// Base64 text of the JSON bytes. DeserializeAndMergeBase accepts this format.
        /// </summary>
        public string SerializeBase()
        {
            return Convert.ToBase64String(CustomTypes.SerializeByJSON<CarSettingsModel>(this));
        }

        public byte[] SerializeByJSON()
        {
            return CustomTypes.SerializeByJSON<CarSettingsModel>(this);
        }

        public void DeserializeAndMergeBase(string codebase)
        {
            // Null or empty text is ignored. Text that is not valid Base64 makes
            // Convert.FromBase64String throw FormatException, and that exception is not caught
            // here.
            if (string.IsNullOrEmpty(codebase))
            {
                return;
            }
            byte[] bytes = Convert.FromBase64String(codebase);
            DeserializeAndMerge(bytes);
        }

        /// <summary>
        /// Only works for ids already in m_carVisualSettingsData. It triggers the lazy per-car
        /// load, then fills missing colors from the PlayerCar. It returns the stored instance, so
        /// callers that change it change the live settings.
        /// </summary>
        public CarVisualManager.VisualSettings GetVisualForCar(int carId)
        {
            if (m_carVisualSettingsData.ContainsKey(carId))
            {
                TryLoadCarModelIfNeeded(carId);
                var visual = m_carVisualSettingsData[carId];
                // With no colors, old-format settings are converted to the new format, and
                // new-format settings get their colors reset from the PlayerCar.
                if (visual.colors.Count <= 0)
                {
                    var playerCar = m_model.GetById<PlayerCar>(carId);
                    if (visual.oldColorsFormat)
                    {
                        visual.TransformToNewFormat(playerCar);
                    }
                    else
                    {
                        visual.ResetColors(playerCar);
                    }
                }
                return visual;
            }
            // An unknown id is logged and yields null.
            Debug.LogError(string.Format("GetVisual wrong carId:{0} for carVisualSettingsData[{1}]", carId, m_carVisualSettingsData.Count));
            return null;
        }

        /// <summary>
        /// Does nothing when the value is unchanged. The message appears only when winter tires are
        /// turned on, and the change is saved through SetVisualForCar.
        /// </summary>
        public void SetWinterTiresForcar(int carId, bool winterTiresEnabled)
        {
            CarVisualManager.VisualSettings visual = GetVisualForCar(carId);
            if (visual.winterTires == winterTiresEnabled)
            {
                return;
            }
            visual.winterTires = winterTiresEnabled;
            if (visual.winterTires)
            {
                GUICommonGodVoice.ShowText(LocalizationKeys.tires_changed_to_winter_type.Localized(), 10);
            }
            SetVisualForCar(carId, visual);
        }

        /// <summary>
        /// Requires a record in m_carsModels, otherwise the indexer throws KeyNotFoundException.
        /// hasChanged is overwritten with vinylsHasChanged, but SaveCarsModels still marks the
        /// record changed if the new settings differ from it. Clearing m_needWriteToRemote keeps
        /// this save local.
        /// </summary>
        public void SetVisualForCar(int carId, CarVisualManager.VisualSettings settings, bool vinylsHasChanged = false)
        {
            m_carsModels[carId].hasChanged = vinylsHasChanged;
            m_carVisualSettingsData[carId] = settings;
            m_needWriteToRemote = false;
            Save();
        }

        /// <summary>
        /// Stores the settings without saving. The next Save picks them up when SaveCarsModels
        /// finds they differ from the record.
        /// </summary>
        public void SetVisualWithoutSave(int carId, CarVisualManager.VisualSettings settings)
        {
            m_carVisualSettingsData[carId] = settings;
        }

        /// <summary>
        /// A missing car id is logged and yields profile id 0.
        /// </summary>
        public int GetProfileIdForCar(int carId)
        {
            if (m_profilePerCar.ContainsKey(carId))
            {
                return m_profilePerCar[carId];
            }
            Debug.LogError(string.Format("GetProfile wrong carId:{0} for profilePerCar[{1}]", carId, m_carVisualSettingsData.Count));
            return 0;
        }

        public void SetProfilePerCar(int carId, int profileId)
        {
            // Reading through the indexer throws KeyNotFoundException for a car id without an
            // entry. A save happens only when the id actually changes.
            if (m_profilePerCar[carId] != profileId)
            {
                m_profilePerCar[carId] = profileId;
                Save();
            }
        }

        /// <summary>
        /// Swap is available once the car has a record with at least one saved engine.
        /// </summary>
        public bool SwapAvailableForCar(int carId)
        {
            return m_enginesPerCar.TryGetValue(carId, out CarSwapData engines) && engines.savedEngines.Count > 0;
        }

        /// <summary>
        /// 0 stands for a car with no swap record.
        /// </summary>
        public int GetEngineIdForCar(int carId)
        {
            if (!m_enginesPerCar.TryGetValue(carId, out CarSwapData currentMchain))
            {
                return 0;
            }

            return currentMchain.currentId;
        }

        /// <summary>
        /// Makes engineId the current engine. An engine seen for the first time gets
        /// CarSwapData.GetDefaultMeta data. A car without a record gets one built from engineId.
        /// Both paths save.
        /// </summary>
        public void SetEngineForCar(int carId, int engineId)
        {
            if (m_enginesPerCar.TryGetValue(carId, out CarSwapData engines))
            {
                engines.currentId = engineId;
                if (!engines.savedEngines.ContainsKey(engineId))
                {
                    engines.savedEngines.Add(engineId, CarSwapData.GetDefaultMeta(engineId));
                }
                Save();
            }
            else
            {
                m_enginesPerCar.Add(carId, new CarSwapData(engineId));
                Save();
            }
        }

        /// <summary>
        /// -1 means the car's current engine. With no record or no entry for that engine, the
        /// default meta is returned. For example, a car with no record and engineId -1 resolves to
        /// engine 0 and gets GetDefaultMeta(0).
        /// </summary>
        public EngineSwapData GetEngineSwapDataForCar(int carId, int engineId = -1)
        {
            if (engineId == -1)
            {
                engineId = GetEngineIdForCar(carId);
            }

            if (m_enginesPerCar.TryGetValue(carId, out CarSwapData engines) && engines.savedEngines.TryGetValue(engineId, out EngineSwapData meta))
            {
                return meta.Copy();
            }
            else
            {
                return CarSwapData.GetDefaultMeta(engineId);
            }
        }

        /// <summary>
        /// Stores the result of swap.Copy() under swap.id and also makes swap.id the current
        /// engine, then saves.
        /// </summary>
        public void SetEngineSwapDataForCar(int carId, EngineSwapData swap)
        {
            if (m_enginesPerCar.TryGetValue(carId, out CarSwapData currentMchain))
            {
                Dictionary<int, EngineSwapData> list = currentMchain.savedEngines;
                currentMchain.currentId = swap.id;
                if (list.ContainsKey(swap.id))
                {
                    list[swap.id] = swap.Copy();
                }
                else
                {
                    list.Add(swap.id, swap.Copy());
                }
                Save();
            }
            else
            {
                m_enginesPerCar.Add(carId, new CarSwapData(swap));
                Save();
            }
        }

        /// <summary>
        /// Like SetEngineSwapDataForCar, but the current engine is left alone. A newly created
        /// record gets currentId 0 instead of swap.id.
        /// </summary>
        public void SaveEngineSwapDataForCar(int carId, EngineSwapData swap)
        {
            if (!m_enginesPerCar.TryGetValue(carId, out CarSwapData currentMchain))
            {
                var t = new CarSwapData(swap);
                t.currentId = 0;
                m_enginesPerCar.Add(carId, t);
                Save();
                return;
            }

            Dictionary<int, EngineSwapData> list = currentMchain.savedEngines;
            if (list.ContainsKey(swap.id))
            {
                list[swap.id] = swap.Copy();
            }
            else
            {
                list.Add(swap.id, swap.Copy());
            }
            Save();
        }

        public bool GetTCForXDS(int carId)
        {
            bool newTCValue;
            if (m_carTCforXDS.TryGetValue(carId, out newTCValue))
            {
                return newTCValue;
            }
            return false;
        }

        /// <summary>
        /// Remove followed by Add overwrites any earlier flag. No Save is called.
        /// </summary>
        public void SetTCForXDS(int carId, bool tcValue)
        {
            m_carTCforXDS.Remove(carId);
            m_carTCforXDS.Add(carId, tcValue);
        }

        /// <summary>
        /// The result depends only on m_carNonWastegateUlt. setup is not read.
        /// </summary>
        public bool GetWastegate(int carId, string setup)
        {
            if (m_carNonWastegateUlt.Contains(carId))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Only the "Ultimate" setup changes the list. Any other or null setup leaves it as it is.
        /// No Save is called.
        /// </summary>
        public void SetWastegate(int carId, bool wastegateValue, string setup)
        {
            if (setup != null && setup == "Ultimate")
            {
                if (wastegateValue == true)
                {
                    m_carNonWastegateUlt.Remove(carId);
                }
                else
                {
                    if (!m_carNonWastegateUlt.Contains(carId))
                    {
                        m_carNonWastegateUlt.Add(carId);
                    }
                }
            }
        }

        /// <summary>
        /// null and "Ultimate" read the Ultimate list, and "Racing" reads the Racing list. Any
        /// other string, for example an empty one, also reads the Ultimate list.
        /// </summary>
        public bool GetSeqTransmision(int carId, string setup)
        {
            if (setup == null || setup == "Ultimate")
            {
                if (m_carNonSeqTransmisionUlt.Contains(carId))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            if (setup == null || setup != "Racing")
            {
                return !m_carNonSeqTransmisionUlt.Contains(carId);

            }
            else
            {
                if (m_carNonSeqTransmisionRac.Contains(carId))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public void SetSeqTransmision(int carId, bool seqTransmisionValue, string setup)
        {
            // Writes to the Racing list only for "Racing" and to the Ultimate list only for
            // "Ultimate". null or any other setup changes nothing, although reads for such setups
            // use the Ultimate list.
            if (setup == null || setup != "Ultimate")
            {
                if (setup != null && setup == "Racing")
                {
                    if (seqTransmisionValue == true)
                    {
                        m_carNonSeqTransmisionRac.Remove(carId);

                    }
                    else
                    {
                        if (!m_carNonSeqTransmisionRac.Contains(carId))
                        {
                            m_carNonSeqTransmisionRac.Add(carId);
                        }

                    }

                }
            }
            else
            {
                if (seqTransmisionValue == true)
                {
                    m_carNonSeqTransmisionUlt.Remove(carId);
                }
                else
                {
                    if (!m_carNonSeqTransmisionUlt.Contains(carId))
                    {
                        m_carNonSeqTransmisionUlt.Add(carId);
                    }

                }
            }
        }

        /// <summary>
        /// A missing profile is created with the requested id and kept without a Save, so this
        /// getter never returns null.
        /// </summary>
        public ProfilesInfo.Profile GetProfileInfo(int profileId)
        {
            ProfilesInfo.Profile profile;
            if (!m_profilesInfo.profiles.TryGetValue(profileId, out profile))
            {
                profile = new ProfilesInfo.Profile(profileId);
                m_profilesInfo.profiles.Add(profileId, profile);
            }
            return profile;
        }

        public void SetProfileInfo(int profileId, ProfilesInfo.Profile info)
        {
            m_profilesInfo.profiles.Remove(profileId);
            // A profile with no controllers gets forceDefault set, which keeps it in the list from
            // CreateProfilesInfoList.
            info.forceDefault = info.controllers.Count == 0;
            m_profilesInfo.profiles.Add(profileId, info);
            Save();
        }

        /// <summary>
        /// Returns a new list holding only profiles with controllers or with forceDefault set.
        /// </summary>
        public List<ProfilesInfo.Profile> CreateProfilesInfoList()
        {
            return new List<ProfilesInfo.Profile>(m_profilesInfo.profiles.Values).FindAll(x => x.controllers.Count > 0 || x.forceDefault);
        }

        /// <summary>
        /// Replaces each profile by its id without saving and without recomputing forceDefault.
        /// </summary>
        public void SetProfilesInfoList(List<ProfilesInfo.Profile> list)
        {
            foreach (var profile in list)
            {
                m_profilesInfo.profiles.Remove(profile.id);
                m_profilesInfo.profiles.Add(profile.id, profile);
            }
        }

        /// <summary>
        /// Order matters here. InitVisual first adds a default entry for every car, and
        /// PostLoadCarModel then overwrites entries from loaded records. RestoreValues needs
        /// InitProfiles to have fixed profile ids first.
        /// </summary>
        public override void PostLoad()
        {
            InitVisual();
            InitProfiles();
            RestoreValues();
            PostLoadCarModel();
        }

        /// <summary>
        /// After base.Reset, a blank record is built for each car and queued for save. Live
        /// dictionary entries for those cars are replaced with blank copies, and remote files are
        /// deleted where supported. Errors are logged and not rethrown.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            try
            {
                int newCount = 0;
                if (m_carsModels != null && m_carsModels.Count > 0)
                {
                    foreach (var item in m_carsModels)
                    {
                        var model = item.Value;
                        if (model == null)
                        {
                            continue;
                        }
                        int carId = model.carId;
                        model = new OneCarSettingsModel();
                        model.carId = carId;
                        model.carVisualSettingsData = new CarVisualManager.VisualSettings();
                        model.carVinylPreset = new CarVilylsInfo();
                        model.isLoaded = false;
                        model.hasChanged = false;
                        if (m_carVisualSettingsData.ContainsKey(carId))
                        {
                            m_carVisualSettingsData[carId] = model.carVisualSettingsData.Copy();
                        }
                        if (m_carVinylPreset.ContainsKey(carId))
                        {
                            m_carVinylPreset[carId] = model.carVinylPreset.Copy();
                        }
                        ++newCount;
                        AddQueryToSave(model);
                        if (m_storageSystem.IsRemoteSupported())
                        {
                            if (Steamworks.SteamRemoteStorage.FileExists(model.remoteName))
                            {
                                Steamworks.SteamRemoteStorage.FileDelete(model.remoteName);
                            }
                            // The whole-model remote file is checked on every iteration, so it is
                            // deleted at most once.
                            if (Steamworks.SteamRemoteStorage.FileExists(remoteName))
                            {
                                Steamworks.SteamRemoteStorage.FileDelete(remoteName);
                            }
                        }
                    }
                }
                // One SaveAllQueries pass per started group of 50 queued records. For example, 120
                // records give ceil(2.4) = 3 passes.
                newCount = Mathf.CeilToInt(((float)newCount) / 50);
                for (int i = 0; i < newCount; ++i)
                {
                    SaveAllQueries(true);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(string.Format("Error reset {0}: E: {1}", GetType(), ex.Message));
            }
        }

        /// <summary>
        /// With id -1, every record is processed. Otherwise only the given one, and only if it is
        /// loaded. Unloaded or null records are skipped.
        /// </summary>
        private void PostLoadCarModel(int id = -1)
        {
            void PostLoad(OneCarSettingsModel carModel)
            {
                if (carModel == null || !carModel.isLoaded)
                {
                    return;
                }
                int carId = carModel.carId;
                CarVisualManager.VisualSettings visual = carModel.carVisualSettingsData;
                if (visual != null)
                {
                    // Visual data with neither colors nor a colorId is not copied, so it cannot
                    // overwrite the default added by InitVisual.
                    if (visual.colors.Count > 0 || visual.colorId != null)
                    {
                        if (m_carVisualSettingsData.ContainsKey(carId))
                        {
                            m_carVisualSettingsData[carId] = visual.Copy();
                        }
                        else
                        {
                            m_carVisualSettingsData.Add(carId, visual.Copy());
                        }
                    }
                }
                if (carModel.carVinylPreset != null)
                {
                    if (m_carVinylPreset.ContainsKey(carId))
                    {
                        m_carVinylPreset[carId] = carModel.carVinylPreset.Copy();
                    }
                    else
                    {
                        m_carVinylPreset.Add(carId, carModel.carVinylPreset.Copy());
                    }
                }
            }
            if (id == -1)
            {
                foreach (var item in m_carsModels)
                {
                    PostLoad(item.Value);
                }
            }
            else
            {
                if (!m_carsModels.TryGetValue(id, out OneCarSettingsModel carModel) || !carModel.isLoaded)
                {
                    return;
                }
                PostLoad(carModel);
            }
        }
        public override void Load()
        {
            base.Load();
        }
        /// <summary>
        /// StoreValues runs first so profile values match the current controllers before
        /// serialization. SaveCarsModels runs before base.Save, so per-car remote writes still see
        /// m_needWriteToRemote set.
        /// </summary>
        public override void Save()
        {
            StoreValues();
            SaveCarsModels();
            base.Save();
        }
        /// <summary>
        /// Migrates old suspension keys, then rebuilds controllers from stored values. Profiles
        /// whose id matches no PlayerCarProfile are skipped. For example,
        /// front_suspension_stiffness = 0.7 becomes front_fast_bump, front_fast_rebound,
        /// front_slow_bump and front_slow_rebound, all 0.7, and the old key is removed.
        /// </summary>
        private void RestoreValues()
        {
            foreach (var pair in m_profilesInfo.profiles)
            {
                PlayerCarProfile playerCar = m_model.GetById<PlayerCarProfile>(pair.Key);

                if (playerCar != null)
                {
                    // The keys are copied into a list first, because the loop adds and removes
                    // dictionary entries.
                    List<string> keys = new List<string>(pair.Value.controllers.Keys);

                    //remove old record!
                    foreach (var key in keys)
                    {
                        if (key == "front_suspension_stiffness")
                        {
                            float stiffness = pair.Value.controllers["front_suspension_stiffness"];
                            pair.Value.controllers["front_fast_bump"] = stiffness;
                            pair.Value.controllers["front_fast_rebound"] = stiffness;
                            pair.Value.controllers["front_slow_bump"] = stiffness;
                            pair.Value.controllers["front_slow_rebound"] = stiffness;
                            pair.Value.controllers.Remove("front_suspension_stiffness");
                            continue;
                        }
                        if (key == "rear_suspension_stiffness")
                        {
                            float stiffness = pair.Value.controllers["rear_suspension_stiffness"];
                            pair.Value.controllers["rear_fast_bump"] = stiffness;
                            pair.Value.controllers["rear_fast_rebound"] = stiffness;
                            pair.Value.controllers["rear_slow_bump"] = stiffness;
                            pair.Value.controllers["rear_slow_rebound"] = stiffness;
                            pair.Value.controllers.Remove("rear_suspension_stiffness");
                        }
                    }

                    foreach (var v in pair.Value.values)
                    {
                        float value = v.Value;
                        // Each stored value is converted through the first changer of the dyno
                        // controller with the same name. Values without such a controller, or
                        // without changers, leave controllers unchanged.
                        CarProfile.CarProfileController controller = playerCar.dynoInfo.controllers.Find(x => x.name.Equals(v.Key));
                        if ((controller != null) && (controller.changers != null) && (controller.changers.Count>0))
                        {
                            float newValue = controller.changers[0].EvaluatePhase(value, controller.isPercent);
                            pair.Value.controllers[v.Key] = newValue;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reverse of RestoreValues. values is cleared and rebuilt from controllers with
        /// EvaluateOriginalValue. Controllers without a matching dyno controller are dropped from
        /// values, and profiles with no PlayerCarProfile end up with empty values.
        /// </summary>
        private void StoreValues()
        {
            foreach (var pair in m_profilesInfo.profiles)
            {
                pair.Value.values.Clear();

                PlayerCarProfile playerCar = m_model.GetById<PlayerCarProfile>(pair.Key);
                if (playerCar != null)
                {
                    foreach (var p in pair.Value.controllers)
                    {
                        float value = p.Value;
                        CarProfile.CarProfileController controller = playerCar.dynoInfo.controllers.Find(x => x.name.Equals(p.Key));
                        if ((controller != null) && (controller.changers != null) && (controller.changers.Count > 0))
                        {
                            float newValue = controller.changers[0].EvaluateOriginalValue (value, controller.isPercent);
                            pair.Value.values.Add(p.Key, newValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// CarPartDatabase is loaded before the per-car checks. Entries whose id matches no
        /// PlayerCar are left unchecked.
        /// </summary>
        private void InitVisual()
        {
            Customization.CarPartDatabase.Load();
            var cars = m_model.QueryAll<PlayerCar>();
            foreach (var car in cars)
            {
                if (!m_carVisualSettingsData.ContainsKey(car.id))
                {
                    m_carVisualSettingsData[car.id] = new CarVisualManager.VisualSettings();
                }
            }

            foreach (var pair in m_carVisualSettingsData)
            {
                var car = this.m_model.GetById<PlayerCar>(pair.Key);
                if (car != null)
                {
                    var item = pair.Value;
                    // Settings that fail IsCorrectForCar are reset in place, and a warning is
                    // logged.
                    if (!item.IsCorrectForCar(car, this.m_model))
                    {
                        GameLog.Print(AlertLevel.Warning, "Prefs", "Wrong visual settings for the car " + pair.Key + ". Resetting.");
                        item.Reset();
                    }

                    if (item.vinylLayers == null)
                    {
                        GameLog.Print(AlertLevel.Warning, "Prefs", "Wrong visual settings for the car " + pair.Key + ". Empty layer list.");
                        item.vinylLayers = new List<VinylSystem.VinylLayer>();
                    }
                    else
                    {
                        int previousCount = item.vinylLayers.Count;
                        // Null layers are removed, and a warning is logged only if any were found.
                        item.vinylLayers.RemoveAll(l => l == null);
                        int newCount = item.vinylLayers.Count;
                        if (previousCount != newCount)
                        {
                            GameLog.Print(AlertLevel.Warning, "Prefs", "Wrong visual settings for the car " + pair.Key + ". Null layers removed.");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// When the remote flag is set, the JSON is zipped and written remotely before the base
        /// write, and the flag is cleared so the next save stays local.
        /// </summary>
        protected override void DoRealSave(string json)
        {
            if (m_needWriteToRemote)
            {
                WriteToRemote(json);
                m_needWriteToRemote = false;
            }
            base.DoRealSave(json);
        }
        /// <summary>
        /// Returns true when the reserve is not a CarSettingsModel. Otherwise the four containers
        /// are compared with ==, which for Dictionary means the same instance, not equal contents.
        /// </summary>
        protected override bool CompareRecovePrefs(BasePrefsModel reserveModel)
        {
            CarSettingsModel cs = reserveModel as CarSettingsModel;
            if (cs == null)
            {
                return true;
            }
            return m_carVisualSettingsData == cs.m_carVisualSettingsData &&
                   m_carVinylPreset == cs.m_carVinylPreset &&
                   m_profilesInfo == cs.m_profilesInfo &&
                   m_profilePerCar == cs.m_profilePerCar;
        }

        private string m_remoteName;
        /// <summary>
        /// Built once and cached on first access.
        /// </summary>
        public string remoteName
        {
            get
            {
                if (m_remoteName == null)
                {
                    m_remoteName = GetRemoteName();
                }
                return m_remoteName;
            }
        }

        private string GetRemoteName()
        {
            if (m_sbRemoteName == null)
            {
                m_sbRemoteName = new StringBuilder();
            }
            m_sbRemoteName.Clear();
            m_sbRemoteName.Append(REMOTE_MODEL_NAME);
            m_sbRemoteName.Append(REMOTE_MODEL_EXT);
            return m_sbRemoteName.ToString();
        }

        /// <summary>
        /// Does nothing when remote storage is unsupported. A zip failure is logged and nothing is
        /// written.
        /// </summary>
        private void WriteToRemote(string json)
        {
            if (!m_storageSystem.IsRemoteSupported())
            {
                return;
            }

            byte[] compressed = null;
            try
            {
                compressed = CustomTypes.Zip(json);
            }
            catch (Exception error)
            {
                GameLog.Print(AlertLevel.Error, "Save", error.ToString());
                compressed = null;
            }

            if (compressed != null)
            {
                m_storageSystem.WriteToRemoteStorage(remoteName, compressed);
            }
        }

        /// <summary>
        /// The only place that sets m_needWriteToRemote, so this is how both the whole model and
        /// the flagged per-car records reach remote storage.
        /// </summary>
        public void SaveAndWriteToRemote()
        {
            m_needWriteToRemote = true;
            Save();
        }

        /// <summary>
        /// Runs only when remote storage is supported and NeedUpdateRemote reports the remote copy
        /// should be used. Read failures are logged, and the bytes found are merged through
        /// DeserializeAndMerge.
        /// </summary>
        public void ReadFromRemote()
        {
            if (!m_storageSystem.IsRemoteSupported())
            {
                return;
            }

            if (!m_storageSystem.NeedUpdateRemote(this, remoteName))
            {
                return;
            }

            byte[] loadedBytes = null;
            try
            {
                m_storageSystem.ReadFromRemoteStorage(remoteName, out loadedBytes);
            }
            catch (Exception error)
            {
                GameLog.Print(AlertLevel.Error, "Save", error.ToString());
                loadedBytes = null;
            }
            if (loadedBytes != null)
            {
                DeserializeAndMerge(loadedBytes);
            }
        }

        /// <summary>
        /// Every PlayerCar without a profile gets its default profile, and a car with none throws.
        /// Profiles whose stored id differs from their key are then fixed to the key.
        /// </summary>
        private void InitProfiles()
        {
            //check profiles
            var box = m_model.QueryAll<PlayerCar>();
            foreach (var item in box)
            {
                if (!m_profilePerCar.ContainsKey(item.id))
                {
                    int? profileId = GetDefaultProfileIdByCar(item.id);
                    if (!profileId.HasValue)
                    {
                        throw new Exception(string.Format("can't find default profile for car id - {0}", item.id));
                    }
                    m_profilePerCar.Add(item.id, profileId.Value);
                }
            }
            //fix for wrong id - error was in saved files!
            foreach (var item in m_profilesInfo.profiles)
            {
                var profile = item.Value;
                var id = item.Key;
                if (id != profile.id)
                {
                    UnityEngine.Debug.LogWarning(string.Format("Wrong profile for id: {0} =! {1}, fixed!", id, profile.id));
                    profile.FixId(id);
                }
            }
        }

        /// <summary>
        /// Prefers the first profile of the car that is not defaultLocked, otherwise takes the
        /// first profile found, and returns null when the car has none. For example, profiles 5
        /// (locked) and 7 (unlocked) give 7, and only 5 (locked) gives 5.
        /// </summary>
        private int? GetDefaultProfileIdByCar(int carId)
        {
            var list = m_model.QueryRecordsByColumnValue<PlayerCarProfile>("carId", carId, x => x.carId == carId);
            foreach (var item in list)
            {
                if (!item.defaultLocked)
                {
                    return item.id;
                }
            }
            foreach (var item in list)
            {
                return item.id;
            }
            return null;
        }
    }
}
