/*
 * Keeps a ring buffer of position frames received for a player and produces a frame for any
 * requested model time. A time within the stored range is interpolated between the two frames
 * around it. A time after the newest frame is projected forward from that frame using its
 * velocities and accelerations; after a longer gap it is instead blended toward the current state
 * of the car of the player given to the constructor. The backward search assumes frames were added
 * in increasing model time.
 */
using UnityEngine;

namespace SyncMultiplayer
{
    public class NetGameCircularInterpolator
    {
        public bool lastExtrapolated { get; private set; } = false;

        private PosDataFrame[] m_data;

        /// <summary>
        /// Index of the newest frame; it is -1 until the first AddData.
        /// </summary>
        private int m_current = -1;

        /// <summary>
        /// Number of frames the backward search may visit, capped at capacity - 1.
        /// </summary>
        private int m_count;

        private NetworkPlayer m_host;

        public NetGameCircularInterpolator(NetworkPlayer host, int capacity)
        {
            m_host = host;
            m_data = new PosDataFrame[capacity];
        }

        public void MarkLastWithFlags(DataFrameFlags flags)
        {
            if (m_count == 0) return;
            m_data[m_current].flags |= flags;
        }

        public void UnmarkLastWithFlags(DataFrameFlags flags)
        {
            if (m_count == 0) return;
            m_data[m_current].flags &= ~flags;
        }

        public PosDataFrame GetLast()
        {
            if (m_count == 0) return default;
            return m_data[m_current];

        }

        /// <summary>
        /// Advances and wraps the newest index before storing; with capacity 4, five adds write
        /// slots 0, 1, 2, 3, 0 and leave m_count at 3, so the search never wraps onto the newest
        /// slot.
        /// </summary>
        public void AddData(ref PosDataFrame dataFrame)
        {
            m_current++;
            if (m_count < m_data.Length - 1) m_count++;
            if (m_current >= m_data.Length) m_current = 0;
            m_data[m_current] = dataFrame;
        }

        /// <summary>
        /// Walks back from the newest frame to the first frame older than modelTime and
        /// interpolates between it and the frame after it; with frames at 100, 200 and 300, a
        /// request for 250 blends 200 and 300 at weight 0.5. If no visited frame is older, the
        /// oldest visited frame is returned unchanged.
        /// </summary>
        public PosDataFrame GetDataFrame(long modelTime)
        {
            lastExtrapolated = false;
            if (m_count == 0) return default;
            if (modelTime > m_data[m_current].modelTime)
            {
                lastExtrapolated = true;
                return ExtrapolateLast(modelTime);
            }

            var idx = m_current;
            for (var index = 1; index <= m_count; index++)
            {
                idx = m_current - index;
                if (idx < 0) idx = m_data.Length + idx;
                if (m_data[idx].modelTime < modelTime)
                    return Interpolate(modelTime, ref m_data[idx], ref m_data[(idx + 1) % m_data.Length]);
            }

            return m_data[idx % m_data.Length];
        }

        /// <summary>
        /// Up to 1000 past the newest frame, motion is projected with dt capped at 0.3. Between
        /// 1000 and 4000, the frame is blended toward the host car's current state. Beyond 4000,
        /// the newest frame is returned unchanged and keeps its own model time.
        /// </summary>
        private PosDataFrame ExtrapolateLast(long modelTime)
        {
            var last = m_data[m_current];
            var deltaTime = modelTime - last.modelTime;
            
            if (deltaTime > 1000)
            {
                var diff = deltaTime - 1000;
                if (diff > 3000)
                {
                    return last;
                }
                
                // coeff grows from 0 to 1 over the 3000 that follow the first 1000; a gap of 2500
                // gives diff 1500 and coeff 0.5.
                float coeff = (diff / 3000.0f);
                var extrapolration = last;
                extrapolration.modelTime = modelTime;
                // Without a host car, the blend target is the newest frame itself with only its
                // model time changed.
                if (m_host.userCar != null)
                    GetCurrentFromCar(ref extrapolration, m_host.userCar);
                var lerptime = MathTools.Lerp(modelTime, last.modelTime, coeff);
                return Interpolate(lerptime, ref last, ref extrapolration);
            }
            else
            {
                // A deltaTime of 200 gives dt 0.2; anything above 300 is treated as 300, so dt
                // never exceeds 0.3.
                if (deltaTime > 300)
                    deltaTime = 300;
                var dt = deltaTime / 1000.0f;
            
                var result = new PosDataFrame();
                result.modelTime = modelTime;
                Extrapolate(ref result, in last, dt);
            
                return result;
            }


        }

        /// <summary>
        /// Copies the control and engine fields from the newest frame and advances only position,
        /// velocity and rotation by dt.
        /// </summary>
        private void Extrapolate(ref PosDataFrame extrapolated, in PosDataFrame last, float dt)
        {
            extrapolated.posGeneration = last.posGeneration;
            extrapolated.flags = last.flags;
            extrapolated.accelerate = last.accelerate;
            extrapolated.gear = last.gear;
            extrapolated.brake = last.brake;
            extrapolated.handbrake = last.handbrake;
            extrapolated.flares = last.flares;
            extrapolated.steer = last.steer;

            extrapolated.clutch = last.clutch;
            extrapolated.autoClutch = last.autoClutch;
            extrapolated.clutchKick = last.clutchKick;
            extrapolated.rpm = last.rpm;

            // Accelerations are stored in the car's frame, side along x and longitudinal along z,
            // and are rotated into world space; when both are near zero the projection falls back
            // to constant velocity.
            var vec = Vector3.zero;
            if (Mathf.Abs(last.sideAccel) > Mathf.Epsilon || Mathf.Abs(last.longAccel) > Mathf.Epsilon)
            {
                var newOrientation = new Vector3(last.sideAccel, 0, last.longAccel);
                vec = last.rotation * newOrientation;
            }

            // Constant-acceleration step: velocity (0,0,10) with longAccel 2, identity rotation
            // and dt 0.1 gives velocity (0,0,10.2) and moves the position 1.01 along z.
            extrapolated.velocity = ExtrapolateVector(last.velocity, vec, dt);
            extrapolated.position = ExtrapolateVector(last.position, last.velocity, vec, dt);

            extrapolated.longAccel = last.longAccel;
            extrapolated.sideAccel = last.sideAccel;
            extrapolated.engineStartTime = last.engineStartTime;

            var pelvaLix = m_host == null || m_host.userCar == null ? null : m_host.userCar.pelvaLix;

            Vector3 localAngularVelocity = Vector3.zero;
            
            extrapolated.angAccel = last.angAccel;
            // When the newest frame's angAccel is exactly zero and the host player has a car, the
            // yaw rate moves 0.8 of the way toward a rate advanced by that car's own angAccel;
            // otherwise the frame's yaw acceleration is applied about the car's up axis with x and
            // z cleared.
            if (pelvaLix != null && last.angAccel == 0)
            {
                GameLog.Print(AlertLevel.Notify, "Multiplayer", "Position data frame does not contain accelerations (probably it was sent by older game version). Using old prediction algorithm for rotation.");
                var newHorizontalAngularVelocity = last.angularVelocity.y + pelvaLix.angAccel * dt;
                extrapolated.angularVelocity = last.angularVelocity;
                localAngularVelocity = new Vector3(last.angularVelocity.x, Mathf.Lerp(last.angularVelocity.y, newHorizontalAngularVelocity, 0.8f), last.angularVelocity.z) * Mathf.Rad2Deg * dt;
            }
            else
            {
                var angularVelocity = UnityExtensions.GetSignedEulers(Mathf.Rad2Deg * last.angularVelocity);
                var angularAcceleration = UnityExtensions.GetSignedEulers(Quaternion.AngleAxis(last.angAccel * Mathf.Rad2Deg, last.rotation * Vector3.up).eulerAngles);
                angularAcceleration.x = 0;
                angularAcceleration.z = 0;
                // The rotation change in degrees is the angular velocity times dt plus half the
                // yaw acceleration times dt squared.
                localAngularVelocity = angularVelocity * dt + 0.5f * angularAcceleration * dt * dt;
                extrapolated.angularVelocity = last.angularVelocity;
            }

            extrapolated.processEngineStart = last.processEngineStart;
            extrapolated.ignitionEnabled = last.ignitionEnabled;
            extrapolated.starterEnabled = last.starterEnabled;

            extrapolated.rotation = last.rotation * Quaternion.Euler(localAngularVelocity);
        }

        /// <summary>
        /// Overwrites the controls and physics state in result from the given car, leaving time,
        /// flags, accelerations and engine start fields as they were.
        /// </summary>
        private PosDataFrame GetCurrentFromCar(ref PosDataFrame result, RaceCar car)
        {
            var pelvaLix = car.pelvaLix;
            result.accelerate = pelvaLix.accelerate;
            result.gear = (byte)pelvaLix.gear;
            result.brake = pelvaLix.brake;
            result.handbrake = pelvaLix.handbrake;
            result.steer = pelvaLix.GetSteer();
            result.clutch = pelvaLix.clutch;
            result.autoClutch = pelvaLix.autoClutch;
            result.clutchKick = car.isClutchKick;
            result.rpm = pelvaLix.rpm;

            result.velocity = pelvaLix.velocity;
            result.angularVelocity = pelvaLix.angularVelocity;

            result.position = pelvaLix.getTransform.position;
            result.rotation = pelvaLix.getTransform.rotation;
            return result;
        }

        /// <summary>
        /// modelTime is clamped into the pair's range before weighting; for frames at 200 and 300,
        /// a time of 260 gives weight 0.6, so continuous values move 60 percent toward right.
        /// Discrete values such as gear, flares and the clutch flags switch from left to right at
        /// weight 0.5, so here they come from right.
        /// </summary>
        private PosDataFrame Interpolate(long modelTime, ref PosDataFrame left, ref PosDataFrame right)
        {
            modelTime = MathTools.Clamp(modelTime, left.modelTime, right.modelTime);
            var weight = (float)(modelTime - left.modelTime) / (right.modelTime - left.modelTime);
            return new()
            {
                modelTime = modelTime,
                posGeneration = left.posGeneration,
                flags = left.flags,
                accelerate = Mathf.Lerp(left.accelerate, right.accelerate, weight),
                gear = ((weight < 0.5) ? left.gear : right.gear),
                brake = Mathf.Lerp(left.brake, right.brake, (float)weight),
                handbrake = Mathf.Lerp(left.handbrake, right.handbrake, (float)weight),
                flares = ((weight < 0.5) ? left.flares : right.flares),
                steer = Mathf.Lerp(left.steer, right.steer, (float)weight),
                clutch = Mathf.Lerp(left.clutch, right.clutch, (float)weight),
                autoClutch = ((weight < 0.5) ? left.autoClutch : right.autoClutch),
                clutchKick = ((weight < 0.5) ? left.clutchKick : right.clutchKick),
                rpm = Mathf.Lerp(left.rpm, right.rpm, (float)weight),
                velocity = Vector3.Lerp(left.velocity, right.velocity, (float)weight),
                angularVelocity = Vector3.Lerp(left.angularVelocity, right.angularVelocity, (float)weight),
                position = Vector3.Lerp(left.position, right.position, (float)weight),
                rotation = Quaternion.Lerp(left.rotation, right.rotation, (float)weight),
                processEngineStart = ((weight < 0.5) ? left.processEngineStart : right.processEngineStart),
                ignitionEnabled = ((weight < 0.5) ? left.ignitionEnabled : right.ignitionEnabled),
                starterEnabled = ((weight < 0.5) ? left.starterEnabled : right.starterEnabled),
            };
        }

        public static Vector3 ExtrapolateVector(Vector3 value, Vector3 velocity, Vector3 accel, float time)
        {
            value += velocity * time + accel * time * time / 2;
            return value;
        }

        /// <summary>
        /// Called with the acceleration in the velocity argument to advance a velocity by dt.
        /// </summary>
        public static Vector3 ExtrapolateVector(Vector3 value, Vector3 velocity, float time)
        {
            return value + velocity * time;
        }
    }
}
