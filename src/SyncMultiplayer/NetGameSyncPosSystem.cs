/*
 * Keeps remote players' cars in step with their owners over the network. Update sends the local
 * car's state through PH_Controls.ConstructData when the SYNC_HZ keeper fires, adding points and
 * ping when the slower info keeper fires. PH_Controls.Handle receives the same packets from other
 * players, drops stale ones and stores each frame in that player's PosSyncInfo buffer. Early in
 * each tick, PreSimulationCars has each PosSyncInfo read the frame for the current model time,
 * copy its inputs and measure the position and rotation error. The per-frame Update then works
 * that error into the rigidbody a little at a time.
 */
using PelvaLix.Plugins.Core.Collections;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SyncMultiplayer
{
	public class NetGameSyncPosSystem : BaseNetGameSystem
	{
		/// <summary>
		/// Send rate for control packets; times CIRCULAR_BUFFER_SIZE_SEC it also sizes each buffer
		/// (30 × 4 = 120 frames).
		/// </summary>
		private const int SYNC_HZ = 30;
		private const int SYNC_INFO_HZ = 10;
		private const int CIRCULAR_BUFFER_SIZE_SEC = 4;
		private const float CLUTCH_SYNC_SCALE = 0.7f;
		/// <summary>
		/// These are static and shared with the nested classes, which read them without an
		/// instance. Attach fills them, so it must run before any packet is sent or handled.
		/// </summary>
		private static NetGameCollisionManager m_collisions;
		private static NetGameSyncPointsSystem m_points;
		private static NetGameSubroomsSystem m_subrooms;
		private static NetGameSyncTimeSystem m_syncTime;

		private static NetGameSyncSpawnSystem m_spawnSystem;

		private ApproxTimeKeeper m_syncPlayer = new ApproxTimeKeeper(1000 / SYNC_HZ);
		private ApproxTimeKeeper m_syncPlayerInfo = new ApproxTimeKeeper(1000 / SYNC_INFO_HZ);

		private NetworkGame m_game;
		private Dictionary<int, PosSyncInfo> m_SyncInfos = new Dictionary<int, PosSyncInfo>();
		private static long timeBiassMs;

		private class PH_Controls
		{
			/// <summary>
			/// Keys of the packet object and indexes into the PosData array. The indexes must match
			/// the order in which ConstructData adds values.
			/// </summary>
			public class Code
			{
				public static readonly string PosData = "d";
				public static readonly byte PosGeneration = 0;

				public static readonly string PointsData = "p";
				public static readonly string PingData = "s";//Time

				public static readonly byte SentTime = 1;// (float)
				public static readonly byte Position = 2;
				public static readonly byte SentTimeMs = 3; // (long)
			}
			/// <summary>
			/// Negative values are written into player.Ping to show where Handle stopped. A later
			/// code in the same call overwrites an earlier one.
			/// </summary>
			enum DebugPingCode
			{
				Zero = 0,
				FirstPing = -1,
				LocalNotSync = -2,
				PlayerOldPacket = -3,
				UserPelvaLixDisable = -4,
				PositionNaN = -5,
				MustHidePlayer = -6,
				UserCarLoading = -7,
				FinishedPlayer = -8,
				LoadUGCCar = -9,
				NetworkSpawnCar = -10,
				PlayerCarSpawned = -11
			}

			public const PacketId ID = PacketId.Controls;

			private NetGameSyncPosSystem m_syncPos;
			public PH_Controls(NetGameSyncPosSystem syncPos)
			{
				m_syncPos = syncPos;
			}

			/// <summary>
			/// PosData holds four values at indexes 0 to 3: spawn generation, model time in seconds
			/// as a float, the serialized controls, and model time in ms as a long. When there is
			/// no car, the controls are serialized from null.
			/// </summary>
			public static SmartfoxDataPackage ConstructData(NetGameSyncPosSystem syncPos, NetworkPlayer player, RaceCar car)
			{
				SmartfoxDataPackage package = new SmartfoxDataPackage(ID);

				var posGeneration = player.spawnGeneration;

				SFSArray forServer = new SFSArray();
				forServer.AddByte(posGeneration);
				forServer.AddFloat(m_syncTime.GetModelFixedTime());

				if (car == null)
				{
					forServer.AddByteArray(new ByteArray(CustomTypes.SerializePelvalixInputControls(null)));
				}
				else
				{
					forServer.AddByteArray(new ByteArray(CustomTypes.SerializePelvalixInputControls(car)));
				}
				forServer.AddLong(m_syncTime.GetModelFixedTimeMs());// High precision time sync
				package.AddSFSArray(Code.PosData, forServer);

				return package;
			}
			/// <summary>
			/// Runs for each Controls packet from another player.
			/// </summary>
			public void Handle(NetworkPlayer player, SmartfoxDataPackage data)
			{
				// This is a dictionary indexer, so a packet from a NetworkID without a PosSyncInfo
				// throws here.
				NetGameSyncPosSystem.PosSyncInfo posInfo = m_syncPos.GetRAWInfo(player.NetworkID);
				ISFSArray posData = data.Data.GetSFSArray(Code.PosData);

				if (player.Ping == 0)
				{
					DebugPingLogExit(player, data, DebugPingCode.FirstPing, !m_syncTime.initialSyncDone);
				}

				player.spawnGeneration = posData.GetByte(Code.PosGeneration);
				// When index 3 is present, the long ms value is used; otherwise the float seconds
				// are scaled, e.g. 12.345 s becomes 12345 ms.
				long incomeTime = posData.Count > Code.SentTimeMs ? posData.GetLong(Code.SentTimeMs) : (long)(posData.GetFloat(Code.SentTime) * 1000);

				// Nothing is stored before this client's own time sync is done. A packet older
				// than the last accepted one is dropped, but an equal time passes. If both
				// conditions hold, the old-packet code is written last and wins.
				if (!m_syncTime.initialSyncDone || posInfo.lastTimeUpdated > incomeTime)
				{
					DebugPingLogExit(player, data, CodeSyncProblem(), !m_syncTime.initialSyncDone);
					DebugPingLogExit(player, data, DebugPingCode.PlayerOldPacket, posInfo.lastTimeUpdated > incomeTime);
					return;
				}

				// Points and ping are applied even when the car later turns out to be disabled,
				// hidden or still loading.
				if (data.Data.ContainsKey(Code.PointsData))
				{
					m_points.ApplyPackedData(player, data.Data.GetSFSArray(Code.PointsData));
				}
				if (data.Data.ContainsKey(Code.PingData))
				{
					// This is the sender's reported ping; any debug code written later in this
					// call replaces it.
					player.Ping = data.Data.GetInt(Code.PingData);
				}

				if (player.userCar != null && !player.userCar.pelvaLix.enabled)
				{
					player.userCar.gameObject.SetActive(false);
					DebugPingLogExit(player, data, DebugPingCode.UserPelvaLixDisable, true);
					return;
				}

				PosDataFrame netCarState = CustomTypes.DeserializePelvalixInputControls(posData.GetByteArray(Code.Position).Bytes);

				// Only x is tested. Such a frame is never buffered, and lastTimeUpdated keeps its
				// old value.
				if (float.IsNaN(netCarState.position.x) || float.IsInfinity(netCarState.position.x))
				{
					DebugPingLogExit(player, data, DebugPingCode.PositionNaN, true);
					return;
				}

				// These stamps let the buffer order the frame by time and let Sync spot a respawn
				// by its generation.
				netCarState.modelTime = incomeTime;
				netCarState.posGeneration = player.spawnGeneration;

				posInfo.interpolator.AddData(ref netCarState);

				posInfo.lastTimeUpdated = incomeTime;
				player.lastRecivedNetworkPosition = netCarState.position;

				// The frame is kept but flagged Inactive, so Sync hides the car. A later unflagged
				// frame brings it back through Sync's reactivation branch.
				if (m_subrooms.MustHidePlayer(player))
				{
					posInfo.interpolator.MarkLastWithFlags(DataFrameFlags.Inactive);
					DebugPingLogExit(player, data, DebugPingCode.MustHidePlayer, true);
					return;
				}
				posInfo.interpolator.UnmarkLastWithFlags(DataFrameFlags.Inactive);

				if (player.ugcCarReadyForConstruction)
				{
					player.ConstructUGCCar();
					DebugPingLogExit(player, data, DebugPingCode.LoadUGCCar, true);
				}

				// When there is no car and a load is already running, the frame waits for later
				// packets. Otherwise a car is spawned and placed once it attaches.
				if (player.userCar == null)
				{
					if (player.IsCarLoading())
					{
						DebugPingLogExit(player, data, DebugPingCode.UserCarLoading, true);
						return;
					}

					DebugPingLogExit(player, data, DebugPingCode.NetworkSpawnCar, true);
					Action<NetworkPlayer> onCarAttached = null;
					// A one-shot handler that removes itself first. It clears old errors, hooks
					// collision locking and moves the car to the newest buffered frame.
					onCarAttached = (netPlayer) =>
					{
						netPlayer.OnCarAttached -= onCarAttached;

						DebugPingLogExit(netPlayer, data, DebugPingCode.PlayerCarSpawned, true);
						m_collisions.PlayerSpawned(netPlayer);
						posInfo.fwdPosError = Vector3.zero;
						posInfo.sidePosError = Vector3.zero;
						posInfo.syncRotError = Quaternion.identity;

						netPlayer.userCar.OnCollisionEnterEvent += posInfo.HandleCollision;

						netPlayer.userCar.transform.position = posInfo.interpolator.GetLast().position;
						netPlayer.userCar.transform.rotation = posInfo.interpolator.GetLast().rotation;

						// The feature notice is shown only once the freeride loading screen is
						// hidden, with true when more than one player is present.
						if(States.mainCurrent is SyncNetFreerideRaceModeState rs && rs.IsLoadingScreenHided)
						{
							GameOverlay.Overlay.NotifyMPFeature(NetworkController.InstanceGame.Players.Count > 1);
						}
					};
					player.OnCarAttached += onCarAttached;

					player.NetworkSpawn();
				}

				// A finished player in this room is held in place by Sync, and isSyncDirty is left
				// unset.
				if (m_subrooms.IsFinishedPlayerInMyRoom(player))
				{
					DebugPingLogExit(player, data, DebugPingCode.FinishedPlayer, true);

					posInfo.interpolator.MarkLastWithFlags(DataFrameFlags.Finished);
					return;
				}

				// Marks that a new packet arrived, so the next Sync copies inputs and velocities
				// even from an extrapolated frame.
				posInfo.isSyncDirty = true;
			}

			/// <summary>
			/// Packs the time-sync state into a code: -(200 + 10 × frameToSync + lastGenDiff), with
			/// 10 added to a negative lastGenDiff. For frameToSync 2 and lastGenDiff -3 this gives
			/// -(200 + 20 + 7) = -227.
			/// </summary>
			private DebugPingCode CodeSyncProblem()
			{
				return (DebugPingCode)(-(200 + SYNC_INFO_HZ * m_syncTime.frameToSync + (m_syncTime.lastGenDiff >= 0 ? m_syncTime.lastGenDiff : SYNC_INFO_HZ + m_syncTime.lastGenDiff)));
			}

			private void DebugPingLogExit(NetworkPlayer player, SmartfoxDataPackage data, DebugPingCode code, bool condition)
			{
				if (condition)
				{
					player.Ping = (int)code;
				}
			}
		}

		/// <summary>
		/// Per-player sync state: the frame buffer, the last accepted packet time, pending errors
		/// that Update works off over several frames, and a collision lock.
		/// </summary>
		public class PosSyncInfo
		{
			public NetGameCircularInterpolator interpolator;

			public long lastTimeUpdated;
			/// <summary>
			/// Time in ms until which Sync leaves the body to physics after a hard hit with another
			/// car; -1 when unlocked.
			/// </summary>
			public long lockedByCollision;
			public bool isSyncDirty;

			public float syncSteer;
			public Quaternion syncRotError;
			public Vector3 fwdPosError;
			public Vector3 sidePosError;

			/// <summary>
			/// Spawn generation of the last synced frame; when it changes, Sync teleports the car
			/// instead of smoothing.
			/// </summary>
			public int syncGeneration;

			Vector3 m_debugSyncPosition;
			Vector3 m_debugLastPos;

			public NetworkPlayer host;
			RaceCarFromCollderCache m_raceCarCollderCache = new RaceCarFromCollderCache();
			public PosSyncInfo(NetworkPlayer host)
			{
				this.host = host;
				isSyncDirty = false;
				lockedByCollision = -1;
				lastTimeUpdated = -1;
				interpolator = new NetGameCircularInterpolator(host, SYNC_HZ * CIRCULAR_BUFFER_SIZE_SEC) ;
			}

			public void HandleCollision(Collision collInfo)
			{
				// Impact speed along the mean contact normal. For example, two contacts with
				// normal (0,1,0) and relative velocity (0,-3,5) give |-3| = 3, which is above the
				// 2.5 threshold.
				float CalcImpact(Collision col)
				{
					Vector3 avgNormal = Vector3.zero;
					for(int i = 0; i < col.contactCount; i++)
					{
						avgNormal += col.GetContact(i).normal;
					}
					if(col.contactCount >0)
					{
						avgNormal /= col.contactCount;
					}
					return Mathf.Abs(Vector3.Dot(avgNormal, col.relativeVelocity));
				}

				if(collInfo == null)
				{
					return;
				}
				if(CalcImpact(collInfo) < 2.5f)
				{
					return;
				}

				// A lock that is already running is not extended.
				if(lockedByCollision > 0)
				{
					return;
				}

				if (m_raceCarCollderCache.GetCar(collInfo) == null)
				{
					return;
				}

				// The lock ends at the current time plus the time system's last ping plus the
				// owner's ping. Pending errors are cleared so nothing old is applied afterwards.
				lockedByCollision = PreciseTime.unscaledTimeMs + m_syncTime.GetLastPingMs() + host.Ping;
				fwdPosError = Vector3.zero;
				sidePosError = Vector3.zero;
				syncRotError = Quaternion.identity;
			}

			public void Update()
			{
				if(host.IsLocal || host.userCar == null)
				{
					return;
				}
				PelvaLix.Car car = host.userCar.pelvaLix;
				Rigidbody rb = car.getRigidbody;

				float networkAnimation = Time.deltaTime * 10;

				float interpolatedSteer = car.GetSteer();
				car.SetSteer(Mathf.Lerp(interpolatedSteer, syncSteer, networkAnimation), false, Time.deltaTime);

				// Going by the values, each component moves by its own length times a rate: side
				// at 2 per second, forward at 1. For example, a 1 m side error with a dt of 0.02 s
				// moves 0.04 m this frame.
				float fwdPosErrorSqMag = sidePosError.magnitude;
				float sidePosErrorSqMag = fwdPosError.magnitude;

				Vector3 preciseSidePosError = Vector3.MoveTowards(Vector3.zero, sidePosError, 2 * Time.deltaTime * fwdPosErrorSqMag);
				Vector3 preciseFwdPosError = Vector3.MoveTowards(Vector3.zero, fwdPosError, 1 * Time.deltaTime * sidePosErrorSqMag);

				Vector3 syncPosError = preciseSidePosError + preciseFwdPosError;
				// Each frame closes 6 × dt of the remaining rotation error. The else branch
				// removes the applied part from the stored error.
				Quaternion syncRotError = Quaternion.Lerp(Quaternion.identity, this.syncRotError, 6 * Time.deltaTime);

				float sqMag = fwdPosErrorSqMag + sidePosErrorSqMag;

				// Large errors go in at once. For example, 4 m of side and 3 m of forward error
				// sum to 7, which is over 6, so the whole offset and rotation are applied and the
				// stored errors are cleared.
				if (sqMag > 6 || syncPosError.sqrMagnitude > sqMag * sqMag)
				{
					syncPosError = fwdPosError + sidePosError;
					syncRotError = this.syncRotError;
					this.fwdPosError = Vector3.zero;
					this.sidePosError = Vector3.zero;
					this.syncRotError = Quaternion.identity;
				}
				else
				{
					fwdPosError -= preciseFwdPosError;
					sidePosError -= preciseSidePosError;

					this.syncRotError *= Quaternion.Inverse(syncRotError);
				}

				m_debugLastPos = rb.position + syncPosError;
				rb.MovePosition(rb.position + syncPosError);
				// The rotation is skipped when the product has NaN components.
				if (!(rb.rotation * syncRotError).IsRotationHaveNANs())
					rb.MoveRotation(rb.rotation * syncRotError);
			}

			public void OnDrawGizmos()
			{
				if (host.IsLocal || host.userCar == null)
				{
					return;
				}
				Gizmos.color = Color.red;
				Gizmos.DrawLine(m_debugSyncPosition, m_debugLastPos);
				Gizmos.color = Color.cyan;
				Gizmos.DrawSphere(m_debugSyncPosition, 0.25f);
			}

			public void UpdateSync(RaceCar car)
			{
				if (car == null || car.pelvaLix == null)
				{
					return;
				}
				Sync(car, m_syncTime.GetModelFixedTimeMs());
			}

			private void Sync(RaceCar raceCar, long modelFixedTimeMs)
			{
				PelvaLix.Car car = raceCar.pelvaLix;
				// The frame for the current model time comes from the buffer. The frame one fixed
				// step ahead is kept only for the gizmo.
				PosDataFrame frame = interpolator.GetDataFrame(modelFixedTimeMs);
				m_debugSyncPosition = interpolator.GetDataFrame(modelFixedTimeMs + (long)(Time.fixedDeltaTime * 1000)).position;


				if (frame.IsFlaged(DataFrameFlags.Inactive))
				{
					if (host.userCar != null && host.userCar.gameObject.activeSelf)
					{
						host.userCar.gameObject.SetActive(false);
					}
					return;
				}

				// A finished frame holds the car on the handbrake and drops pending errors and the
				// dirty mark.
				if (frame.IsFlaged(DataFrameFlags.Finished))
				{
					if (host.userCar == null)
					{// so we can set inactive while generating car
						return;
					}

					car.handbrake = 1;
					car.accelerate = 0;
					car.brake = 0;

					fwdPosError = Vector3.zero;
					sidePosError = Vector3.zero;
					syncRotError = Quaternion.identity;
					isSyncDirty = false;
					return;
				}

				Rigidbody rb = raceCar.getRigidbody;
				// A car hidden by an Inactive frame, or one with a new spawn generation, is
				// teleported and re-registered with collisions. isSyncDirty stays set, so the next
				// tick copies velocities.
				if (!host.userCar.gameObject.activeSelf)
				{
					syncGeneration = frame.posGeneration;
					InstantRepositionCar(host.userCar, this);

					rb.position = frame.position;
					rb.rotation = frame.rotation;

					m_collisions.PlayerSpawned(host);
					isSyncDirty = true;
					return;
				}
				else if(syncGeneration != frame.posGeneration)
				{
					syncGeneration = frame.posGeneration;
					InstantRepositionCar(host.userCar, this);

					rb.position = frame.position;
					rb.rotation = frame.rotation;
					m_collisions.PlayerSpawned(host);
					isSyncDirty = true;
					return;

				}


				// This equals !lastExtrapolated || isSyncDirty: real frames always refresh inputs,
				// while an extrapolated frame does so only once per new packet.
				if (!interpolator.lastExtrapolated || interpolator.lastExtrapolated && isSyncDirty)
				{// fix for ping 0 spasm
					syncSteer = frame.steer;
					car.accelerate = frame.accelerate;
					car.gear = frame.gear;
					car.brake = frame.brake;
					car.handbrake = frame.handbrake;
					if (frame.processEngineStart)
					{
						// Auto clutch turns on when the frame reports auto without a kick, and
						// turns off on manual or a kick. A kick forces the clutch to 1; otherwise
						// a manual clutch value is copied.
						if (!car.autoClutch && frame.autoClutch && !frame.clutchKick)
						{
							car.autoClutch = true;
						}
						else if (car.autoClutch && !frame.autoClutch || frame.clutchKick)
						{
							car.autoClutch = false;
						}

						if (!car.autoClutch || frame.clutchKick)
						{
							car.clutch = frame.clutchKick ? 1 : frame.clutch;
						}

						raceCar.engineController.SetNetworkIgnition(frame.ignitionEnabled);
						raceCar.engineController.StarterNetwork(frame.starterEnabled, frame.engineStartTime);

						// Above the cut rpm, with ignition on, the engine stopped and not
						// cranking, the engine is forced on. Below the cut rpm and not cranking,
						// it is shut down.
						if (frame.rpm > car.engineCutRPM && raceCar.engineController.isIgnitionOn && !raceCar.engineController.engineWorking && !raceCar.engineController.isStarterOn)
						{
							raceCar.engineController.ForceStartEngine(true);
						}
						else if (frame.rpm < car.engineCutRPM && !raceCar.engineController.isStarterOn)
						{
							raceCar.engineController.ShutdownEngineNetwork();
						}
					}
					else
					{
						// Frames without engine data fall back to auto clutch.
						car.autoClutch = true;
					}

					if (host.userCar.flares)
						host.userCar.flares.flares.SetActive(frame.flares);

					// While the lock runs, only inputs sync. isSyncDirty stays set, so velocities
					// are copied on the first tick after the lock ends.
					if (PreciseTime.fixedUnscaledTimeMs < lockedByCollision)
					{
						return;
					}

					if (lockedByCollision > 0)
					{
						lockedByCollision = -1;
					}

					// Velocities are overwritten once per new packet; between packets, physics
					// carries the car.
					if (isSyncDirty)
					{
						rb.velocity = frame.velocity;
						rb.angularVelocity = frame.angularVelocity;
					}
					isSyncDirty = false;

					// Splits the offset along the frame's velocity. For example, offset (3,0,4)
					// moving along z gives forward (0,0,4) and side (3,0,0). At zero velocity the
					// projection is zero, so all of the offset counts as side error.
					Vector3 posDiff = frame.position - rb.position;
					fwdPosError = Vector3.Project(posDiff, frame.velocity.normalized);
					sidePosError = posDiff - fwdPosError;

					// Chosen so that rb.rotation * syncRotError equals frame.rotation.
					syncRotError = Quaternion.Inverse(rb.rotation) * frame.rotation;
				}
			}
		}


		public override void Attach(NetGameSystemsManager owner)
		{
			base.Attach(owner);
			m_game = owner.host;
			m_points = owner.Get<NetGameSyncPointsSystem>();
			m_subrooms = owner.Get<NetGameSubroomsSystem>();
			m_collisions = owner.Get<NetGameCollisionManager>();
			m_syncTime = owner.Get<NetGameSyncTimeSystem>();

			m_game.packetHandler.Subscribe(PacketId.Controls, new PH_Controls(this).Handle);

			// The command needs one argument; a value that does not parse leaves timeBiassMs
			// unchanged.
			GameConsole.SetCmd("cl_timebiass", () =>
			{
				if (GameConsole.cmdArgs.Length < 2)
					return;

				long val = 0;
				if (long.TryParse(GameConsole.cmdArgs[1], out val))
				{
					timeBiassMs = val;
				}
			});
		}

		public override void OnGameConnect()
		{
			base.OnGameConnect();
			SubscriptionOnPreSimulation();
		}

		/// <summary>
		/// Every player gets a fresh PosSyncInfo, which drops buffered frames, last packet times
		/// and locks.
		/// </summary>
		public override void OnReconnect()
		{
			base.OnReconnect();
			SubscriptionOnPreSimulation();

			m_SyncInfos.Clear();
			foreach (var player in m_game.Players)
			{
				m_SyncInfos.Add(player.NetworkID, new PosSyncInfo(player));
			}
		}

		public override void OnDisconnect()
		{
			base.OnDisconnect();
			TickManager.UnregisterEarlyUpdate(PreSimulationCars);
		}

		public void SetPlayerActive(NetworkPlayer player, bool active)
		{
			PosSyncInfo posInfo;
			if (m_SyncInfos.TryGetValue(player.NetworkID, out posInfo))
			{// Called form data proceed, players could be deleted
				if (active)
					posInfo.interpolator.UnmarkLastWithFlags(DataFrameFlags.Inactive);
				else
					posInfo.interpolator.MarkLastWithFlags(DataFrameFlags.Inactive);
			}
		}

		/// <summary>
		/// Unregistering first keeps a second connect or reconnect from registering the callback
		/// twice.
		/// </summary>
		private void SubscriptionOnPreSimulation()
		{
			TickManager.UnregisterEarlyUpdate(PreSimulationCars);
			TickManager.RegisterEarlyUpdate(PreSimulationCars, 11, "MP_SYNC");
		}

		/// <summary>
		/// Unity's bool check skips destroyed cars, and only network cars are synced.
		/// </summary>
		private void PreSimulationCars()
		{
			foreach (var syncInfo in m_SyncInfos)
			{
				RaceCar raceCar = syncInfo.Value.host.userCar;
				if (raceCar && raceCar.isNetworkCar)
				{
					syncInfo.Value.UpdateSync(raceCar);
				}
			}
		}

		public override void DoPlayerEnter(NetworkPlayer player)
		{
			if (player == null)
			{
				return;
			}
			// Assigning through the indexer replaces any existing entry, so a returning player
			// starts with an empty buffer.
			m_SyncInfos[player.NetworkID] = new PosSyncInfo(player);
		}

		public override void DoPlayerLeave(NetworkPlayer player)
		{
			m_SyncInfos.Remove(player.NetworkID);
		}

		public override void Update()
		{
			//Sync
			if (m_syncPlayer.ShouldExecute(PreciseTime.unscaledDeltaTimeMs / 2) && m_syncTime.initialSyncDone)
			{
				NetworkPlayer syncPlayer = m_game.LocalPlayer;
				SmartfoxDataPackage dataPackage = PH_Controls.ConstructData(this, syncPlayer, syncPlayer.userCar);

				// The info keeper is checked only when a controls packet goes out, so points and
				// ping always ride along with one.
				if (m_syncPlayerInfo.ShouldExecute(PreciseTime.unscaledDeltaTimeMs / 2))
				{
					// This client's own ping is taken as half the round-trip time.
					syncPlayer.Ping = SmartfoxClient.SmartfoxRTT / 2;
					dataPackage.AddSFSArray(PH_Controls.Code.PointsData, m_points.GetPacketData());
					dataPackage.Add(PH_Controls.Code.PingData, syncPlayer.Ping);
					m_syncPlayerInfo.Reset();
				}

				m_game.SendRealtimeData(dataPackage);
				m_syncPlayer.Reset();
			}

			// Smoothing runs every frame; PosSyncInfo.Update skips local players and players
			// without a car.
			foreach (var player in m_SyncInfos)
			{
				player.Value.Update();
			}
		}


		public override void OnDrawGizmos()
		{
			if (m_SyncInfos != null)
			{
				foreach (var posInfo in m_SyncInfos.Values)
				{
					posInfo.OnDrawGizmos();
				}
			}
		}



		public PosSyncInfo GetRAWInfo(int actorID)
		{
			return m_SyncInfos[actorID];
		}


		/// <summary>
		/// Reactivates the car and clears pending errors; callers set position and rotation
		/// afterwards. A null car leaves the errors untouched.
		/// </summary>
		private static void InstantRepositionCar(RaceCar car, PosSyncInfo posInfo)
		{
			if(car == null)
			{
				return;
			}
			car.gameObject.SetActive(true);

			posInfo.fwdPosError = Vector3.zero;
			posInfo.sidePosError = Vector3.zero;
			posInfo.syncRotError = Quaternion.identity;
			return;
		}
	}
}
