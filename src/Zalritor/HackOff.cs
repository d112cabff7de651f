/*
 * Samples the attached player's car every half second, turns its horizontal movement into a speed,
 * keeps a ten-sample rolling average and its peak, and posts a "Speeding" report to a web endpoint
 * when the peak exceeds maxSpeed. Start removes the component for bots and starts sampling only
 * when the game's auto-report setting is on. step calls sendReport, which uses isSendingReport to
 * block overlapping requests before starting sendingReport, which builds and posts the form. A
 * "cheating" report type also attaches the chat log and shows a result message.
 */
using UnityEngine;
using System.Collections;
using System;
using Photon;
using UnityEngine.Networking;

namespace Zalritor{
    public class HackOff : Photon.MonoBehaviour
    {
        /// <summary>
        /// Set after the first speeding report and mirrored onto the Player component.
        /// </summary>
        public bool reported = false;

        private int avgSpeed;
        public int topAvgSpeed = 0;
        private float cAvgSpeedTime = 0f;
        private Vector3 prevAvgSpeedPos = Vector3.zero;
        private int cPrevAvgSpeedSamples = 0;
        /// <summary>
        /// Ring buffer of the last ten per-sample speeds in units per second; cPrevAvgSpeedSamples
        /// is the 1-based index of the slot written last, 0 before any sample.
        /// </summary>
        private int[] prevAvgSpeedSamples = new int[10];
        private int prevDistTraveled = 0;
        private int cAvgSpeedTimeSample = 0;
        /// <summary>
        /// Compared with topAvgSpeed on every 20th sample.
        /// </summary>
        public float maxSpeed = 260;

        /// <summary>
        /// Peak already reported; a new report needs a higher peak than this.
        /// </summary>
        float reportedTopAvgSpeed = 0f;

        long timeOfLastSample;
        Player player;
        Game g;
        bool isSendingReport = false;

        void Start()
        {
            g = Game.s;
            player = GetComponent<Player>();
            if (player.isBot)
            {
                // Bots get no checks: the component removes itself and returns before timing or
                // sampling starts.
                Destroy(this);
                return;
            }
            timeOfLastSample = (long)(Time.realtimeSinceStartup * 1000); //ms of the game's clock, as the samples' distances are
            if (g.autoReportHackOff)
                StartCoroutine(step());
        }

        private IEnumerator step()
        {
            yield return new WaitForSeconds(0.5f);
            while (true)
            {
                long curTime = (long)(Time.realtimeSinceStartup * 1000);
                // Elapsed milliseconds since the previous sample, as seconds; for example 500 ms
                // gives 0.5.
                float sampleTime = Mathf.RoundToInt(curTime - timeOfLastSample) * 0.001f;
                Vector3 curAvgSpeedPos = player.drivingCar.tf.position;
                // Height is dropped so only horizontal movement counts.
                curAvgSpeedPos.y = 0;
                // On the first pass prevAvgSpeedPos is still Vector3.zero, so this is the distance
                // from the world origin.
                int distTraveledClean = Mathf.FloorToInt(Vector3.Distance(curAvgSpeedPos, prevAvgSpeedPos));
                // A distance more than 400 above the previous one is treated as a jump and
                // replaced by the previous distance; a first-pass distance of 1000 from the origin
                // becomes 0.
                if (distTraveledClean - prevDistTraveled > 400)
                    distTraveledClean = prevDistTraveled;

                // Cycles the slot index through 1 to 10.
                if (++cPrevAvgSpeedSamples > 10)
                    cPrevAvgSpeedSamples = 1;

                // For example, 30 units in 0.5 s stores 60.
                prevAvgSpeedSamples[cPrevAvgSpeedSamples - 1] = Mathf.FloorToInt(distTraveledClean / sampleTime);
                timeOfLastSample = curTime;

                avgSpeed = 0;
                // All ten slots are summed, including ones still 0, so the average builds up over
                // the first ten samples.
                for (int i = 0; i < 10; i++)
                {
                    avgSpeed += prevAvgSpeedSamples[i];
                }
                // Integer tenth of the sum; a sum of 1205 gives 120.
                avgSpeed = Mathf.FloorToInt(avgSpeed * 0.1f);

                if (topAvgSpeed < avgSpeed)
                    topAvgSpeed = avgSpeed;

                cAvgSpeedTimeSample++;
                // Every 20 samples, about every ten seconds of waits.
                if (cAvgSpeedTimeSample % 20 == 0)
                {
                    // Needs a peak above the limit and above the last reported peak, so an
                    // unchanged peak is not sent twice.
                    if ((topAvgSpeed > maxSpeed) && (reportedTopAvgSpeed < topAvgSpeed))
                    {
                        sendReport("Speeding");
                        reported = true;
                        GetComponent<Player>().reported = true;
                        reportedTopAvgSpeed = topAvgSpeed;
                    }
                }

                prevAvgSpeedPos = curAvgSpeedPos;
                prevDistTraveled = distTraveledClean;
                cAvgSpeedTime = 0f;
                yield return new WaitForSeconds(0.5f);
            }
        }

        public void sendReport(string type)
        {
            // Only one request at a time; a report asked for while one is in flight is dropped,
            // not queued.
            if (isSendingReport)
                return;

            isSendingReport = true;
            StartCoroutine(sendingReport(type));
        }

        IEnumerator sendingReport(string type)
        {
            WWWForm postForm = new WWWForm();
            postForm.AddField("type", type);
            // Uses the IP-based login when it is non-empty, otherwise the form login.
            if (phpLogin.loggedWithIP.Length > 0)
                postForm.AddField("login", phpLogin.loggedWithIP);
            else
                postForm.AddField("login", phpLogin.formLogin);
            postForm.AddField("nickname", g.client.nickname);
            postForm.AddField("level", g.client.curLevel);
            postForm.AddField("reportSpeed", player.GetComponent<HackOff>().topAvgSpeed);
            // Login and upgrades of the reported player come from the custom properties of this
            // photonView's owner.
            postForm.AddField("reportLogin", (string)photonView.owner.CustomProperties["login"]);
            postForm.AddField("reportLevel", player.curLevel);
            postForm.AddField("reportXP", player.curXP);
            postForm.AddField("game", Game.title);
            postForm.AddField("room", PhotonNetwork.room.Name);
            postForm.AddField("reportUpgrades", (string)photonView.owner.CustomProperties["upgrades"]);
            postForm.AddField("reportNickname", player.nickname);
            if (type == "cheating")
            {
                string chat = "";
                // Messages are joined from last to first with no separator.
                for(int i=mgChat.s.messages.Count-1;i>=0;i--)
                {
                    chat += mgChat.s.messages[i];
                }
                postForm.AddField("chat",chat);
            }

            UnityWebRequest www = UnityWebRequest.Post(phpLogin.URL_reportPlayer, postForm);
            www.chunkedTransfer = false;
            www.useHttpContinue = false;
            yield return www.SendWebRequest();
            // Cleared once the request finishes, whether or not it succeeded.
            isSendingReport = false;
            if (www.hasError())
                print("www.error=" + www.error);
            // Counts as success only with no error and a body of exactly "success"; messages are
            // shown only for "cheating".
            if (www.hasError() || !(String.Equals(www.text(), "success")))
            {
                if (type == "cheating")
                    g.inform("** OOPS: Report Failed! **");
            }
            else if (type == "cheating")
                g.inform("Thank You!");
        }

    }
}
