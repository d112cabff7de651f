/*
 * Starts the anti-cheat library's speed-hack detection on Start and, when it fires, posts one
 * "SpeedHack" report to the same report endpoint. reported stops later detections from sending
 * again, and isSendingReport blocks overlapping requests. The form is filled from the game's
 * client player, always includes the chat log, and sends the login saved under "PL" before
 * replacing it with the current login.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using Photon;
using CodeStage.AntiCheat.Detectors;
using UnityEngine.Networking;

namespace Zalritor{
    public class HackOffSpeed : Photon.MonoBehaviour
    {
        public bool reported = false;


        Game g;
        bool isSendingReport = false;


        void Start()
        {
            g = Game.s;
            // OnSpeedHackDetected is the callback run when detection triggers.
            SpeedHackDetector.StartDetection(OnSpeedHackDetected);
        }

        void OnSpeedHackDetected()
        {
            // After one report has started, later detections are ignored.
            if(!reported)
                sendReport("SpeedHack");
        }

        public void sendReport(string type)
        {
            if (isSendingReport)
                return;
            if (gameObject == null)
            {
                print("Speed report ignored because the gameObject HackOffSPeed is attached to does not exist!");
                return;
            }
            isSendingReport = true;
            StartCoroutine(sendingReport(type));
            // Set once the send has started, not when it succeeds.
            reported = true;
        }

        IEnumerator sendingReport(string type)
        {
            if (g == null)
                yield return new WaitForSeconds(0.5f);
            if (g.client == null)
                yield return new WaitForSeconds(0.5f);

            WWWForm postForm = new WWWForm();
            postForm.AddField("login", phpLogin.formLogin);
            postForm.AddField("reportLogin", phpLogin.formLogin);
            postForm.AddField("type", type);
            postForm.AddField("nickname", g.client.nickname);
            postForm.AddField("level", g.client.curLevel);
            // Speed comes from the HackOff component on the client player, its recorded peak
            // average.
            postForm.AddField("reportSpeed", g.client.GetComponent<HackOff>().topAvgSpeed);
            postForm.AddField("reportLevel", g.client.curLevel);
            postForm.AddField("reportXP", g.client.curXP);
            postForm.AddField("game", Game.title);
            // The room field is left out when not in a room.
            if (PhotonNetwork.room != null)
                postForm.AddField("room", PhotonNetwork.room.name);
            postForm.AddField("reportUpgrades", (string)g.client.netPlayer.photonView.owner.customProperties["upgrades"]);
            postForm.AddField("reportNickname", g.client.nickname);

            // The stored login is sent before being overwritten, so the report pairs the previous
            // and current login on this device.
            postForm.AddField("previousLogin", PlayerPrefs.GetString("PL"));
            PlayerPrefs.SetString("PL", phpLogin.formLogin);


            string chat = "";
            for(int i=mgChat.s.messages.Count-1;i>=0;i--)
            {
                chat += mgChat.s.messages[i];
            }
            postForm.AddField("chat",chat);

            UnityWebRequest www = UnityWebRequest.Post(phpLogin.URL_reportPlayer, postForm);
            www.chunkedTransfer = false;
            www.useHttpContinue = false;
            yield return www.SendWebRequest();
            // The response is not inspected; only the busy flag is reset.
            isSendingReport = false;
        }
    }
}
