/*
 * Builds one HTML body from one or more robot reports, posts it as a UTF-8 form upload named "log"
 * to the configured server, and reports whether the latest send has finished. SendReport hands the
 * work to a coroutine on the game instance, so the caller returns at once and can read IsSent
 * later.
 */
using System.Text;
using System.Collections;

using UnityEngine;

namespace QuateVia.RobotRunner
{
    public static class RobotReportSender
    {
        static string serverUrl { get { return LaunchConfig.RobotReportServer; } }

        public static bool IsSent { get; private set; }

        static IEnumerator SendReportRoutine(params RobotReport[] reports)
        {
            // Null or empty input ends here before IsSent is touched, so IsSent keeps its earlier
            // value.
            if (reports == null || reports.Length == 0) yield break;

            // Cleared here and set again after the response, so false means a request is in
            // flight.
            IsSent = false;
            string html = string.Empty;

            // Each report's HTML is preceded by two newlines.
            foreach (var report in reports)
                html += "\n\n" + report.ToHTML();

            WWWForm form = new WWWForm();
            form.AddBinaryData("log", Encoding.UTF8.GetBytes(html));

            Debug.Log("Sending robot report to " + serverUrl + "\n\n" + html);

            WWW request = new WWW(serverUrl, form);
            // Yielding the WWW object resumes the coroutine once the request completes.
            yield return request;

            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError("Sending robot report failed: " + request.error);
            }

            // Set even when the request reported an error, so IsSent marks completion, not
            // success.
            IsSent = true;
        }

        public static void SendReport(params RobotReport[] reports)
        {
            // Game.Instance must exist and stay active, since the coroutine runs on it.
            Game.Instance.StartCoroutine(SendReportRoutine(reports));
        }
    }
}
