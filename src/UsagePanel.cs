/*
 * Shows one appliance of a room as a button and opens the usage dialog for it. Awake takes the
 * room index from the parent ImageControl and idxApp from the Inspector, then loads the
 * appliance's sprite. It locks the button if the appliance already has a usage for mission 3's day
 * type. A click fills usageP with the appliance's picture, its name and a question that depends on
 * the appliance, and tags this button "appliance".
 */
using UnityEngine;
using UnityEngine.UI;

public class UsagePanel : MonoBehaviour
{
    private Game game;
    private int idxRoom;
    public int idxApp;
    public GameObject usageP;
    Appliance appliance;
    Button okB;
    int dayT;

    void Awake()
    {
        game = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>().getGame();
        dayT = ((Mission3)game.getMission(3)).getDayType();
        gameObject.GetComponent<Button>().onClick.AddListener(() => { Clicked(); });
        // The parent must carry ImageControl. Its public index is set in the Inspector, so it can
        // be read here whatever order the two Awake calls run in.
        idxRoom = gameObject.GetComponentInParent<ImageControl>().getIdRoom();
        // An out-of-range room, or an appliance index beyond the room's list, hides the button.
        if (game.getRooms().Count >= idxRoom + 1)
        {
            int ra = game.getRoomAt(idxRoom).getAppliances().Count;
            if (ra >= idxApp + 1)
            {
                appliance = game.getRoomAt(idxRoom).getAppliance(idxApp);
                gameObject.GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/Appliances/" + appliance.getImage());
                // Example: with day type 2 and getUsage(2) of 3, the button is locked and its
                // second Image stays shown. Day types other than 1 and 2 never lock it.
                if ((dayT == 1 && appliance.getUsage(1) > 0) || (dayT == 2 && appliance.getUsage(2) > 0))
                {
                    gameObject.GetComponent<Button>().interactable = false;
                }
                else
                {
                    gameObject.GetComponentsInChildren<Image>()[1].enabled = false;
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public string getRoomName()
    {
        // Reads the room index again from the parent rather than using idxRoom.
        int id = gameObject.GetComponentInParent<ImageControl>().getIdRoom();
        return game.getRoomAt(id).getName();
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void Clicked()
    {
        // usageP is activated first because GetComponentInChildren skips inactive objects by
        // default.
        usageP.SetActive(true);
        // The four always-on appliances need no frequency, so the toggle group is hidden. The two
        // chargeable ones get a plug-in question. For any other appliance, the dialog text is left
        // as it is.
        if (appliance.getName() == "Nevera" || appliance.getName() == "Telèfon" || appliance.getName() == "Despertador" || appliance.getName() == "Wi-Fi")
        {
            usageP.GetComponentInChildren<Text>().text = "Aquest aparell està en marxa les 24 hores del dia, no cal que indiquis la seva freqüència d'ús!";
            usageP.GetComponentInChildren<ToggleGroup>().gameObject.SetActive(false);
        }
        else if (appliance.getName() == "Raspall de dents" || appliance.getName() == "Carregador")
        {
            usageP.GetComponentInChildren<Text>().text = "Quant temps està endollat (en càrrega) aquest aparell?";
        }
        Image apliP = usageP.GetComponentsInChildren<Image>()[2];
        apliP.sprite = Resources.Load<Sprite>("Images/Appliances/" + appliance.getImage());
        apliP.GetComponentInChildren<Text>().text = appliance.getName();
        // SlotMission1 and SlotMission3 act on colliders with this tag.
        gameObject.tag = "appliance";
    }

    public Appliance getApp()
    {
        return appliance;
    }
}
