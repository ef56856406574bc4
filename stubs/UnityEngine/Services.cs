// Stand-in for the Unity engine (UnityEngine.Assertions/Profiling/Networking/Analytics): asserts throw, samples and events are dropped, requests fail.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage)
            : base(string.IsNullOrEmpty(userMessage) ? message : userMessage + "\n" + message)
        {
        }
    }

    public static class Assert
    {
        static void Fail(string message, string userMessage)
        {
            throw new AssertionException(message, userMessage);
        }

        // a destroyed Unity object counts as null, as in Unity
        static bool IsNullValue(object value)
        {
            return value == null || (value is Object obj && obj == null);
        }

        public static void IsNull(object value, string message = null)
        {
            if (!IsNullValue(value))
                Fail($"{value} Expected: null", message);
        }

        public static void AreEqual<T>(T expected, T actual, string message = null)
        {
            if (!EqualityComparer<T>.Default.Equals(actual, expected))
                Fail($"Values are not equal.\nExpected: {expected} == {actual}", message);
        }

        public static void AreNotEqual<T>(T expected, T actual, string message = null)
        {
            if (EqualityComparer<T>.Default.Equals(actual, expected))
                Fail($"Values are equal.\nExpected: {expected} != {actual}", message);
        }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
    }
}

namespace UnityEngine.Networking
{
    // the client side only: every request ends at once with a connection error
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET");
        }

        public void Dispose()
        {
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        NotInitialized,
        AnalyticsDisabled
    }

    // events are counted and dropped
    public static class Analytics
    {
        public static bool initializeOnStartup { get; set; }
        public static bool enabled { get; set; } = true;
        public static int eventsSent { get; private set; }

        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return CustomEvent(customEventName, null);
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (!enabled)
                return AnalyticsResult.AnalyticsDisabled;
            eventsSent++;
            return AnalyticsResult.Ok;
        }
    }
}
