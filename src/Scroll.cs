/*
 * Fills the ranking list from BDControl's comma-separated score lines. Awake keeps the first
 * instance as Instance and starts the score request. getScrollEntries writes each line into the
 * "Positions" rows, hides the unused rows and then hides the loading panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class Scroll : MonoBehaviour
{
    private static Scroll instance5;

    public static Scroll Instance { get { return instance5; } }

    void Awake()
    {
        if (instance5 == null)
            instance5 = this;

        BDControl.Instance.startGetScores();
    }

    public void getScrollEntries()
    {
        // Images under "Positions" come in pairs: a row at an even index and its avatar at the
        // next odd one. j walks the odd indices and j-1 is the row whose outline marks the current
        // player.
        int j = 1;
        int scores = -1;
        GameObject entries = GameObject.Find("Positions");
        if (entries != null)
        {
            Image[] entry = entries.GetComponentsInChildren<Image>();
            // The last element of onlineHighscore is never read. Fields 1, 0, 2 and 3 fill the
            // value text, the second text, the avatar sprite and the id check.
            for (int i = 0; i < BDControl.Instance.onlineHighscore.Length - 1; i++)
            {
                string[] stringAux = BDControl.Instance.onlineHighscore[i].Split(',');
                entry[j].GetComponentsInChildren<Text>()[0].text = stringAux[1] + " kWh";
                entry[j].GetComponentsInChildren<Text>()[1].text = stringAux[0];
                entry[j].sprite = Resources.Load<Sprite>("Images/Avatar/" + stringAux[2]);
                string id = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>().getGame().getPlayer().getId();
                if (id == stringAux[3])
                {
                    entry[j-1].GetComponent<Outline>().effectDistance = new Vector2(10f, 10f);
                }
                scores = i;
                j = j + 2;
            }

            // After the loop, j points past the last filled avatar, so minus one gives the next
            // row. Example: ten images and three lines leave j at 7, so rows 6 and 8 are hidden
            // for i = 3 and 4. With no lines, every row is hidden.
            j = j - 1;
            scores = scores + 1;
            for (int i = scores; i < entry.Length / 2; i++)
            {
                entry[j].gameObject.SetActive(false);
                j = j + 2;
            }

            RankingScreen.Instance.hideLoadingP();
        }
        
    }
}
