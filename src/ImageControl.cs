/*
 * Reads the room index set in the Inspector. For index 5, when the game has at least six rooms, it
 * hides RoomPanel and shows that room's image and name. UsagePanel children read the index through
 * getIdRoom.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageControl : MonoBehaviour
{
    private Game game;
    public int idRoom;

    void Awake()
    {
        game = GameObject.FindGameObjectWithTag("game").GetComponent<GameControl>().getGame();
        GameObject RoomPanel = GameObject.Find("RoomPanel");
        if (game.getRooms().Count >= idRoom + 1)
        {
            if (idRoom == 5)
            {
                RoomPanel.SetActive(false);
                gameObject.GetComponent<Image>().sprite = Resources.Load<Sprite>("Images/Rooms/" + game.getRoomAt(5).getImage());
                gameObject.GetComponentInChildren<Text>().text = game.getRoomAt(5).getName();
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public int getIdRoom()
    {
        return idRoom;
    }
}
