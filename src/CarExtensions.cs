/*
 * Predicts a car's displacement over a time span and loads car descriptions, either from a lazily
 * loaded profile asset or by deserializing XML. The profile database is cached in one static field
 * shared by GetDescFromAsset and GetCarProfileMass, and a null load result is retried on the next
 * call. ParseDesc tries the BaseCar.Desc format first and falls back to CarDesc. Check then
 * patches defaults before the description is applied.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using PelvaLix;
using UnityEngine;

public static class CarExtensions
{
    private static CarProfilesAsset m_profilesDB;

    public static float CalcPrediction(this BaseCar car, float time, out Vector3 delta)
    {
        Transform getTransform = car.getTransform;
        PelvaLix.Car pelvaLix = car.pelvaLix;
        Vector3 forward = getTransform.forward;
        Vector3 right = getTransform.right;
        // Assumes the current longitudinal and side accelerations stay constant over time.
        Vector3 predictedVelocity = pelvaLix.velocity + (forward * pelvaLix.longAccel + right * pelvaLix.sideAccel) * time;
        // Averaging start and end velocity gives v*t + a*t*t/2. For example, velocity 10 forward,
        // longAccel 2 and time 1 give a delta of 11 and a return value of 11.
        delta = (pelvaLix.velocity + predictedVelocity) * 0.5f * time;
        return Vector3.Dot(delta, forward);
    }

    /// <summary>
    /// Same prediction as CalcPrediction, but it starts from the given velocity instead of the
    /// car's own.
    /// </summary>
    public static float CalcPredictionPosDelta(this BaseCar car, Vector3 velocity, float time, out Vector3 delta)
    {
        Transform getTransform = car.getTransform;
        PelvaLix.Car pelvaLix = car.pelvaLix;
        Vector3 forward = getTransform.forward;
        Vector3 right = getTransform.right;
        Vector3 predictedVelocity = velocity + (forward * pelvaLix.longAccel + right * pelvaLix.sideAccel) * time;
        delta = (velocity + predictedVelocity) * 0.5f * time;
        return Vector3.Dot(delta, forward);
    }

    public static BaseCar.Desc InitDesc(this BaseCar car, string descName)
    {
        if (StaticDictionariesHolder.AssetOnlyMode)
        {
            return car.GetDescFromAsset(descName, true);
        }
        return car.ParseDesc(CarVisualManager.GetProfileData(descName), true);
    }

    private static BaseCar.Desc GetDescFromAsset(this BaseCar car, string descName, bool apply = false)
    {
        if (m_profilesDB == null)
        {
            m_profilesDB = CarProfilesAsset.LoadDB();
        }
        if (m_profilesDB != null)
        {
            BaseCar.Desc desc = m_profilesDB.Find(descName);
            if (desc == null)
            {
                return null;
            }
            if (apply)
            {
                car.SetDesc(desc);
            }
            return desc;
        }
        return null;
    }

    /// <summary>
    /// Returns 0 when the database can't be loaded or has no profile of that name.
    /// </summary>
    public static float GetCarProfileMass(this BaseCar car, string profileName)
    {
        if (m_profilesDB == null)
        {
            m_profilesDB = CarProfilesAsset.LoadDB();
        }
        if (m_profilesDB == null)
        {
            return 0f;
        }
        BaseCar.Desc desc = m_profilesDB.Find(profileName);
        if (desc == null)
        {
            return 0f;
        }
        return desc.pelvaLixDesc.weight.mass;
    }

    public static BaseCar.Desc ParseDesc(this BaseCar car, string data, bool apply = false)
    {
        BaseCar.Desc desc = null;
        if (!string.IsNullOrEmpty(data))
        {
            try
            {
                StringReader textReader = new StringReader(data);
                desc = (BaseCar.Desc)new XmlSerializer(typeof(BaseCar.Desc)).Deserialize(textReader);
            }
            catch (InvalidOperationException)
            {
                try
                {
                    StringReader textReader2 = new StringReader(data);
                    CarDesc carDesc = (CarDesc)new XmlSerializer(typeof(CarDesc)).Deserialize(textReader2);
                    desc = car.GetDesc(carDesc);
                }
                catch (Exception ex)
                {
                    GameLog.Print(AlertLevel.FatalError, "System", "ParseDesc failed: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                GameLog.Print(AlertLevel.FatalError, "System", "ParseDesc failed: " + ex.Message);
            }
        }
        // Null or empty data, or two failed parses, leave desc null, and nothing is applied.
        if (desc != null && apply)
        {
            desc.Check(car?.name);
            car.SetDesc(desc);
        }
        return desc;
    }

    public static void Check(this BaseCar.Desc desc, string sourceName)
    {
        // A zero step is replaced with 300; any other value is kept.
        if (desc.pelvaLixDesc.engine.revLimiterStep == 0f)
        {
            desc.pelvaLixDesc.engine.revLimiterStep = 300f;
        }
    }
}
