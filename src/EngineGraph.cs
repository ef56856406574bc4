/*
 * Draws a car's engine power and torque curves into UI line renderers over the rectangle spanned
 * by the m_start and m_end transforms, sampling rpm in m_steps steps between limits set in the
 * inspector. SetCar also places markers at both peaks, draws or hides a vertical rev-limiter line,
 * and returns the y-axis maximum used for scaling. Awake enables the three renderers and gives
 * each its own Sprites/Default material.
 */
using PelvaLix;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;

public class EngineGraph : MonoBehaviour
{
    private const float GraphAxisYStep = 500f;

    [SerializeField]
    private UILineRenderer m_torqueRenderer = null;
    [SerializeField]
    private UILineRenderer m_hpRenderer = null;
    [SerializeField]
    private UILineRenderer m_revLimiterRenderer = null;

    [SerializeField]
    private Transform m_hpPeak = null;
    [SerializeField]
    private Transform m_torquePeak = null;

    [SerializeField]
    private Transform m_start = null;
    [SerializeField]
    private Transform m_end = null;

    [SerializeField, Space]
    private float m_rpmMin = 0f;
    [SerializeField]
    private float m_rpmMax = 0f;
    [SerializeField]
    private float m_rpmCutoff = 0f;
    [SerializeField, Space]
    private int m_steps = 0;

    /// <summary>
    /// A zero rpm span or coincident start and end points return an axis of 0 and leave the
    /// renderers untouched.
    /// </summary>
    public void SetCar(Car car, out float maxGraphAxisY)
    {
        if (m_rpmMin == m_rpmMax || (m_start.localPosition - m_end.localPosition).sqrMagnitude < float.Epsilon)
        {
            Debug.LogWarning("EngineGraph -> SetCar: Invalid settings!");
            maxGraphAxisY = 0f;
            return;
        }

        var dispRPM = m_end.localPosition - m_start.localPosition;
        List<Vector2> hp = new List<Vector2>();
        List<Vector2> torque = new List<Vector2>();

        car.CalcMaxPowerMaxTorque(out var maxPower, out var maxPowerRpm, out var maxTorque, out var maxTorqueRpm);

        // Перевод момента из [Н*м] в [фунт*фут]
        maxTorque = PelvaLix.Car.ConvertNMtoLbFt(maxTorque);

        // The axis top is the larger peak rounded up to a multiple of 500, so peaks of 610 and 420
        // give 1000. Zero peaks give 0, and the method returns before drawing.
        maxGraphAxisY = Mathf.Max(maxTorque, maxPower);
        maxGraphAxisY = (float)Math.Ceiling(maxGraphAxisY / GraphAxisYStep) * GraphAxisYStep;

        if (maxGraphAxisY < float.Epsilon)
        {
            return;
        }

        var start = m_start.localPosition;

        for (var i = 0; i < m_steps; i++)
        {
            float engineTorque, engineWork, carRpm, powerAtRPM;
            // With min 1000, max 8000 and 80 steps, the step is 100 and the first sample is 1100.
            // Samples below m_rpmCutoff are skipped.
            var rpm = m_rpmMin + m_rpmMax / m_steps * (i + 1);

            if (rpm < m_rpmCutoff)
            {
                continue;
            }

            // Once a sample passes the rev limiter or m_rpmMax, one last point is added at the
            // lower of the two and sampling stops, so both curves end exactly at that rpm.
            if (rpm > car.engineRevLimiter || rpm > m_rpmMax)
            {
                var rpm_ = Mathf.Min(m_rpmMax, car.engineRevLimiter);

                car.GetDynoGraphAtRPM(rpm_, out engineTorque, out engineWork, out carRpm, out powerAtRPM);
                engineTorque = PelvaLix.Car.ConvertNMtoLbFt(engineTorque);

                // x maps rpm linearly from m_rpmMin..m_rpmMax onto the horizontal span. y divides
                // by maxGraphAxisY, so a value equal to the axis top reaches the end point's
                // height. The hp line plots the carRpm output.
                hp.Add((Vector2)new Vector3(
                    m_start.localPosition.x + (rpm_ - m_rpmMin) / (m_rpmMax - m_rpmMin) * dispRPM.x,
                    start.y + carRpm / maxGraphAxisY * dispRPM.y));
                torque.Add((Vector2)new Vector3(
                    start.x + (rpm_ - m_rpmMin) / (m_rpmMax - m_rpmMin) * dispRPM.x,
                    start.y + engineTorque / maxGraphAxisY * dispRPM.y));
                break;
            }

            car.GetDynoGraphAtRPM(rpm, out engineTorque, out engineWork, out carRpm, out powerAtRPM);
            engineTorque = PelvaLix.Car.ConvertNMtoLbFt(engineTorque);

            hp.Add((Vector2)new Vector3(
                m_start.localPosition.x + (rpm - m_rpmMin) / (m_rpmMax - m_rpmMin) * dispRPM.x,
                start.y + carRpm / maxGraphAxisY * dispRPM.y));
            torque.Add((Vector2)new Vector3(
                start.x + (rpm - m_rpmMin) / (m_rpmMax - m_rpmMin) * dispRPM.x,
                start.y + engineTorque / maxGraphAxisY * dispRPM.y));
        }

        // When the limiter falls within the graph, it is drawn as a full-height vertical line at
        // its rpm; otherwise the renderer is disabled and its points are cleared.
        if (car.engineRevLimiter <= m_rpmMax)
        {
            if (!m_revLimiterRenderer.enabled)
            {
                m_revLimiterRenderer.enabled = true;
            }

            var revLimiterX = start.x + (car.engineRevLimiter - m_rpmMin) / (m_rpmMax - m_rpmMin) * dispRPM.x;
            m_revLimiterRenderer.Points = new[] { new Vector2(revLimiterX, start.y), new Vector2(revLimiterX, m_end.localPosition.y) };
        }
        else
        {
            if (m_revLimiterRenderer.enabled)
            {
                m_revLimiterRenderer.enabled = false;
            }

            m_revLimiterRenderer.Points = Array.Empty<Vector2>();
        }

        // Peak markers use the same mapping as the curves; maxTorque is already in lb-ft here, so
        // its marker matches the torque curve.
        m_hpPeak.localPosition = new Vector2(start.x + (maxPowerRpm - m_rpmMin) / (m_rpmMax - m_rpmMin) * dispRPM.x, start.y + maxPower / maxGraphAxisY * dispRPM.y);
        m_torquePeak.localPosition = new Vector2(start.x + (maxTorqueRpm - m_rpmMin) / (m_rpmMax - m_rpmMin) * dispRPM.x, start.y + maxTorque / maxGraphAxisY * dispRPM.y);
        m_hpRenderer.Points = hp.ToArray();
        m_torqueRenderer.Points = torque.ToArray();
    }

    private void Awake()
    {
        m_torqueRenderer.enabled = true;
        m_hpRenderer.enabled = true;
        m_revLimiterRenderer.enabled = true;
        m_torqueRenderer.material = new Material(Shader.Find("Sprites/Default"));
        m_hpRenderer.material = new Material(Shader.Find("Sprites/Default"));
        m_revLimiterRenderer.material = new Material(Shader.Find("Sprites/Default"));
    }
}
