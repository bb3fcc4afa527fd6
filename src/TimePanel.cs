/*
 * Shows a countdown for one of four missions in the "Info panel". Each Time button calls ShowTime
 * with its mission number; ShowTime logs the click, shows the panel and prints the time left until
 * the mission's end date. Update refreshes that text every frame while the mission is on time.
 * When time runs out and the device has a connection, the mission is marked late, its button image
 * is hidden and the change is sent to the database. Without a connection, it keeps showing a
 * warning and retries every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimePanel : MonoBehaviour
{
    private Game game;
    private Text infoPanel;
    private GameObject panel;
    private System.TimeSpan diff;
    private System.DateTime startDate;
    private System.DateTime endDate;
    private int currentTime;
    private string currentName;

    void Awake()
    {
        currentTime = 0;
        game = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>().getGame();
        infoPanel = GameObject.Find("Info panel").GetComponent<Image>().GetComponentInChildren<Text>();
        GameObject.Find("Ok").GetComponent<Button>().onClick.AddListener(() => { HidePanel(); });
        // GameObject.Find only finds active objects, so both lookups of the panel happen before
        // HidePanel deactivates it.
        panel = GameObject.Find("Info panel");
        HidePanel();

        Button m1 = GameObject.Find("Time1").GetComponent<Button>();
        Button m2 = GameObject.Find("Time2").GetComponent<Button>();
        Button m3 = GameObject.Find("Time3").GetComponent<Button>();
        Button m4 = GameObject.Find("Time4").GetComponent<Button>();
        m1.onClick.AddListener(() => { ShowTime(1); });
        m2.onClick.AddListener(() => { ShowTime(2); });
        m3.onClick.AddListener(() => { ShowTime(3); });
        m4.onClick.AddListener(() => { ShowTime(4); });
    }

    // Update is called once per frame
    void Update()
    {
        // This runs every frame, even while the panel is hidden. With no mission chosen yet it does nothing.
        if (currentTime != 0 && game.getMission(currentTime).isOnTime())
        {
            startDate = System.DateTime.Now;
            diff = endDate.Subtract(startDate);
            // Example: 90061 seconds left prints 1 dies, 1 hores, 1 minuts and 1 segons. Half a
            // second left still counts and prints 0 segons.
            if (diff.TotalSeconds > 0)
            {
                infoPanel.text = "Missió " + currentName + "\n------------------\n" + diff.Days + " dies\n" + diff.Hours + " hores\n" + diff.Minutes + " minuts\n" + diff.Seconds + " segons";
            }
            else
            {
                // The mission stays on time here, so this branch runs again next frame until a
                // connection appears.
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    infoPanel.text = "Comprova la connexió a Internet!";
                }
                else
                {
                    // Clearing the flag stops the countdown from the next frame on, so the button
                    // hiding and the database update happen once.
                    game.getMission(currentTime).setOnTime(false);
                    infoPanel.text = "Missió " + currentName + "\n------------------\n Se t'ha acabat el temps!";
                    HideButton(currentTime);
                    BDControl.Instance.startUpdateMission(currentTime);
                }
            }
        }
    }

    private void ShowTime(int mission)
    {
        ServerControl.Instance.captureClick("DashboardScreen", "Time" + mission.ToString(), System.DateTime.Now);
        currentTime = mission;
        currentName = game.getMission(mission).getName();
        panel.SetActive(true);
        startDate = System.DateTime.Now;
        // The end date is kept for Update, which only tracks the mission picked last.
        endDate = game.getMission(currentTime).getEndDate();
        diff = endDate.Subtract(startDate);
        infoPanel.text = "Missió " + currentName + "\n------------------\n" + diff.Days + " dies\n" + diff.Hours + " hores\n" + diff.Minutes + " minuts\n" + diff.Seconds + " segons";
    }

    private void HidePanel()
    {
        panel.SetActive(false);
    }

    private void HideButton(int cT)
    {
        // Only the button's image is hidden. Values other than 1–4 do nothing.
        switch (cT) 
        {
            case 1:
                GameObject.Find("Time1").GetComponent<Image>().enabled = false;
                break;
            case 2:
                GameObject.Find("Time2").GetComponent<Image>().enabled = false;
                break;
            case 3:
                GameObject.Find("Time3").GetComponent<Image>().enabled = false;
                break;
            case 4:
                GameObject.Find("Time4").GetComponent<Image>().enabled = false;
                break;
        }
    }
}
