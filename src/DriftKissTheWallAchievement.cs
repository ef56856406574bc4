/*
 * Awards Kiss the Wall for holding a drift near a wall. A KissTheWallChecker added to the car
 * tests the angle, speed and wall-distance entry conditions, and each drift frame Update starts
 * tracking once they all pass. Tracked time is looked up in the data table. On a match it reports,
 * then pauses new entries with a coroutine for delayAfterAchieve seconds. Leaving the drift state
 * stops tracking, and Reset clears the timer and the pause. Reset runs on the controller's
 * drift-failed event and on hard or forward collisions.
 */
using System.Collections;
using SyncMultiplayer;
using UnityEngine;

public class DriftKissTheWallAchievement : BaseDriftAchievement
{
    private const string KTW_CONFIG_PATH = "KissTheWall/KissTheWallCarConfig";
    private readonly Vector2[] DataTable;

    private KissTheWallCarConfig m_config;
    private KissTheWallChecker m_checker;
    private float m_timer;
    private float m_carRearWheelsOffset;
    private Coroutine m_pauseCoroutine;
    private RaceCar m_raceCar;
    private NetGameSubroomsSystem m_roomsController;

    public DriftKissTheWallAchievement()
    {
        Reset();
    }

    public DriftKissTheWallAchievement(DriftController driftController, Vector2[] data)
    {
        // The config must load before Init, because Init hands it to the checker.
        m_config = ResourcesWrapper.Load<KissTheWallCarConfig>(KTW_CONFIG_PATH, "temp");
        Init(driftController);
        DataTable = data;
        AchieveType = AchievementType.KissTheWall;
        m_driftController.driftFailedEvent += Reset;
        m_raceCar.OnCollisionEnterEvent += CollisionHandler;
        // Used as the local z threshold for forward contacts in CollisionHandler.
        m_carRearWheelsOffset = m_raceCar.GetDesc().rearBaseZ;
    }

    public override void Update(float dt)
    {
        if (m_driftController == null) return;

        // In a network freeride subroom, updates run only in a lobby or challenge subroom.
        if (m_roomsController != null && m_roomsController.myRoom != null && !IsAllowToShowInSubroom(m_roomsController.myRoom)) return;

        if (m_driftController.driftState != DriftController.DriftState.Drift)
        {
            m_timer = 0;
            m_isTracking = false;
            return;
        }

        // Once set, tracking stays on until an award or the end of the drift state. Entry
        // conditions are not rechecked while a post-award pause runs.
        m_isTracking = (m_pauseCoroutine == null && m_checker.CheckAllEntryConditions()) || m_isTracking;

        if (m_isTracking)
        {
            var index = FindIndex(m_timer, DataTable);

            if (index > -1)
            {
                // The index sent is always 1, and the value comes from the matched row.
                onAchievementReceive(AchievementType.KissTheWall, 1, DataTable[index].y);
                m_timer = 0;
                m_pauseCoroutine = m_driftController.StartCoroutine(PauseAchievementCoroutine(m_config.delayAfterAchieve));
                m_isTracking = false;
                return;
            }

            m_timer += dt;
        }
    }

    public override void Reset()
    {
        // The parameterless constructor calls Reset with no controller, so it returns here.
        if (!m_driftController) return;
        
        m_timer = 0;
        // Stops any pause, so entry checks can resume at once after a failed drift or a collision.
        if (m_pauseCoroutine != null)
        {
            m_driftController.StopCoroutine(m_pauseCoroutine);
        }
        m_pauseCoroutine = null;
        base.Reset();
    }

    public override void Init(DriftController driftController)
    {
        base.Init(driftController);
        m_raceCar = m_driftController.raceCar;
        
        // A subroom system is fetched only in network freeride with a live game. In other modes
        // the subroom filter in Update is skipped.
        var mode = States.mainCurrent as BaseRaceModeState;
        var game = NetworkController.InstanceGame;
        if (mode != null && mode.raceMode == RaceMode.NetworkFreeride && game != null)
        { // Network freeride mode
            m_roomsController = game.systems.Get<NetGameSubroomsSystem>();
        }
        
        // The checker needs m_config, and its wall-detection event drives the distance UI.
        m_checker = m_raceCar.gameObject.AddComponent<KissTheWallChecker>();
        m_checker.Init(m_driftController, m_config);
        m_checker.SubscribeWallDetection(ShowWallDetectionUI);
    }

    public void CollisionHandler(Collision collisionInfo)
    {
        // Dividing impulse by 1000 times the physics step gives the average force in kilo units.
        // It is compared squared to skip a square root. For example, 200 N·s over a 0.02 s step
        // gives 10, and 10 squared is 100. With a maxImpactImpulse of 8 the limit is 64, so the
        // collision resets progress.
        if ((collisionInfo.impulse / (1000 * Time.fixedDeltaTime)).sqrMagnitude > m_config.maxImpactImpulseSqr)
        {
            Reset();
            return;
        }

        // For colliders not on layer 8, any contact whose car-local z is beyond rearBaseZ resets
        // progress. Each such contact calls Reset.
        if (collisionInfo.collider.gameObject.layer != 8)
        {
            for (var i = 0; i < collisionInfo.contactCount; i++)
            {
                if (m_raceCar.transform.InverseTransformPoint(collisionInfo.GetContact(i).point).z - m_carRearWheelsOffset > 0) 
                {
                    Reset();
                }
            }
        }
        
    }

    private void ShowWallDetectionUI(Vector3 carPoint, Vector3 wallPoint, float distance)
    {
        UIKissTheWallContext.ShowDistanceToTheWall(carPoint, wallPoint, distance);
    }

    private IEnumerator PauseAchievementCoroutine(float pauseTime)
    {
        var timer = pauseTime;
        // The loop uses >= and so always waits at least one frame, even for a zero pause.
        while (timer >= 0)
        {
            timer -= Time.deltaTime;
            yield return null;
        }

        // Clearing the handle lets Update test entry conditions again.
        m_pauseCoroutine = null;
    }

    private bool IsAllowToShowInSubroom(SubroomInfo subroom)
    {
        // A null subroom never allows updates.
        if (subroom == null) return false;
        return subroom.state == SubroomState.Lobby || subroom.subroomMode == SubroomMode.Challenge;
    }
}
