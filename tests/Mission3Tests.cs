/*
 * Drives Mission 3's first part. SelectRoom chooses one of five rooms, and the Mission3 screen
 * takes appliances dragged from a shelf into three slots, or from a slot to the trash. Confirming
 * saves them to the room and posts each one. Drags are simulated by calling the EventTrigger's
 * handlers and sending the trigger messages by name. The tests check the Room model, the slots'
 * tag, sprite and child images, the error texts, and which scene loads next.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Mission 3, part 1: the rooms and the appliances dragged into them.
public class Mission3Tests : Play
{
    private Game game;

    /// <summary>
    /// Each room button holds its own Image at index 0, the Room picture at 1 and the Check at 2.
    /// The tests read these by index after SelectRoomScreen fills in labels and sprites.
    /// </summary>
    private void selectRoomScene()
    {
        GameObject canvas = make("SelectRoom", tag: "canvas");
        for (int i = 1; i <= 5; i++)
        {
            GameObject b = button("Room" + i + " button", canvas).gameObject;
            make<Image>("Room", b);
            make<Image>("Check", b);
        }
        button("Next", canvas);
        button("Previous", canvas);
        panel("Error", canvas);
        canvas.AddComponent<SelectRoomScreen>();
    }

    /// <summary>
    /// Items and slots share one shape. Each has an Image whose sprite is loaded from
    /// Images/Appliances under the object's name, an EventTrigger and DragTransform for dragging,
    /// and a Collider2D that the target receives in the trigger messages.
    /// </summary>
    private static GameObject draggable(string name, GameObject parent, string tag)
    {
        GameObject o = make(name, parent, tag);
        o.AddComponent<Image>().sprite = Resources.Load<Sprite>("Images/Appliances/" + name);
        o.AddComponent<EventTrigger>();
        o.AddComponent<DragTransform>();
        o.AddComponent<Collider2D>();
        return o;
    }

    // The Mission3 scene: two appliances to drag, three slots and the trash; returns the slots.
    private List<GameObject> mission3Scene()
    {
        GameObject canvas = make("Mission3", tag: "canvas");
        make<Image>("Room image", canvas);
        make<Text>("Label room", canvas);
        button("Next", canvas);
        button("Previous", canvas);
        confirmPanel(canvas);
        panel("Error", canvas);
        earthChat(canvas);
        GameObject shelf = make("Appliances", canvas);
        shelf.AddComponent<CanvasGroup>();
        foreach (string name in new[] { "Nevera", "Televisió" })
            make<Text>("Text", draggable(name, shelf, "appliance")).text = name;
        GameObject slots = make("Slots", canvas);
        slots.AddComponent<CanvasGroup>();
        List<GameObject> list = new List<GameObject>();
        for (int i = 0; i < 3; i++)
        {
            GameObject slot = draggable("Slot" + i, slots, "Untagged");
            make<Image>("Plus", slot);
            make<Text>("Text", slot);
            // Slots start with dragging switched off. A filled slot can then be dragged to the
            // trash, and emptying it turns dragging off again, as the trash test checks.
            slot.GetComponent<EventTrigger>().enabled = false;
            slot.GetComponent<DragTransform>().enabled = false;
            slot.AddComponent<SlotMission3>();
            list.Add(slot);
        }
        // The trash is tagged trash and has its own SlotMission3. Its Blank image uses the
        // Transparent sprite, which is the sprite an emptied slot shows afterwards.
        GameObject trash = make("Trash", canvas, "trash");
        trash.AddComponent<Image>();
        make<Image>("Bin", trash);
        make<Image>("Blank", trash).sprite = Resources.Load<Sprite>("Images/Appliances/Transparent");
        trash.AddComponent<Collider2D>();
        trash.AddComponent<SlotMission3>();
        canvas.AddComponent<Mission3Screen>();
        frames();
        return list;
    }

    // A drag as the engine reports it: begin, move, contact with the target, drop; the item goes
    // back to its place, leaving the target.
    private static void drag(GameObject item, GameObject onto)
    {
        EventTrigger t = item.GetComponent<EventTrigger>();
        t.OnBeginDrag(new PointerEventData());
        t.OnDrag(new PointerEventData());
        // The contact is sent while the drag is live, before OnEndDrag. The exit is sent only
        // after a frame has run following the drop.
        onto.SendMessage("OnTriggerEnter2D", item.GetComponent<Collider2D>());
        t.OnEndDrag(new PointerEventData());
        frames();
        onto.SendMessage("OnTriggerExit2D", item.GetComponent<Collider2D>());
    }

    private void start()
    {
        game = registeredGame(startGame());
        game.getMission(3).setUnlocked(true);
    }

    [Fact]
    public void aChosenRoomGetsTheDraggedAppliancesSavedAndPosted()
    {
        start();
        selectRoomScene();
        Assert.Equal("Menjador", GameObject.Find("Room2 button").GetComponentInChildren<Text>().text);
        Assert.Equal("Menjador", GameObject.Find("Room2 button").GetComponentsInChildren<Image>()[1].sprite.name);
        click("Room2 button");
        sceneLoads("Mission3");
        // Room2 button maps to selection 1, which is a zero-based room index.
        Assert.Equal(1, game.getMission(3).getCurrentSelection());

        List<GameObject> slots = mission3Scene();
        Assert.Equal("Menjador", GameObject.Find("Label room").GetComponent<Text>().text);
        drag(GameObject.Find("Nevera"), slots[0]);
        drag(GameObject.Find("Televisió"), slots[1]);
        Assert.Equal("Televisió", slots[1].GetComponentInChildren<Text>().text);
        // A filled slot takes the tag image, shows the appliance's name and hides its Plus image
        // (index 1 after the slot's own Image).
        Assert.Equal("image", slots[1].tag);
        Assert.False(slots[1].GetComponentsInChildren<Image>()[1].enabled);
        click("Next");
        // Next opens the confirm dialog, and Ok saves the room and returns to SelectRoom.
        click("Ok");
        sceneLoads("SelectRoom");

        Room room = game.getRoomAt(1);
        Assert.True(room.isCompleted());
        Assert.Equal(new[] { "Nevera", "Televisió" }, room.getAppliances().ConvertAll(a => a.getName()));
        // Each id joins the room index 1 and the appliance's position, and the posted id puts anna
        // in front of them.
        Assert.Equal(new[] { "10", "11" }, room.getAppliances().ConvertAll(a => a.getId()));
        Assert.Equal("Televisió", room.getAppliance(1).getImage());
        waitPosted("db_add_appliance", 2);
        Assert.Equal("anna11", posted("db_add_appliance")[1]["id_appliance"]);
        Assert.Equal("Menjador", posted("db_add_appliance")[1]["appliance_room"]);

        selectRoomScene();
        Button done = GameObject.Find("Room2 button").GetComponent<Button>();
        // The finished room's button is disabled with its Check shown. Room 1's button stays
        // enabled with its Check hidden.
        Assert.False(done.enabled);
        Assert.True(done.GetComponentsInChildren<Image>()[2].enabled);
        Assert.True(GameObject.Find("Room1 button").GetComponent<Button>().enabled);
        Assert.False(GameObject.Find("Room1 button").GetComponentsInChildren<Image>()[2].enabled);
    }

    [Fact]
    public void aSlotDraggedToTheTrashEmptiesAndFewerThanTwoAreRefused()
    {
        start();
        List<GameObject> slots = mission3Scene();
        drag(GameObject.Find("Nevera"), slots[0]);
        drag(GameObject.Find("Televisió"), slots[1]);
        // Dragging a filled slot onto the trash returns it to the untagged, transparent state with
        // Plus showing and dragging off.
        drag(slots[1], GameObject.Find("Trash"));
        Assert.Equal("Untagged", slots[1].tag);
        Assert.Equal("Transparent", slots[1].GetComponent<Image>().sprite.name);
        Assert.True(slots[1].GetComponentsInChildren<Image>()[1].enabled);
        Assert.False(slots[1].GetComponent<EventTrigger>().enabled);

        click("Next");
        // A single appliance is too few, so no Message dialog opens and only the error text
        // appears.
        Assert.Null(GameObject.Find("Message"));
        Assert.Equal("Has d'indicar almenys 2 aparells elèctrics!", GameObject.Find("Error").GetComponentInChildren<Text>().text);

        // The emptied slot takes an appliance again.
        drag(GameObject.Find("Televisió"), slots[1]);
        Assert.Equal("image", slots[1].tag);
        click("Next");
        // With two filled slots again, Next opens the confirm dialog.
        Assert.NotNull(GameObject.Find("Message"));
    }

    [Fact]
    public void nextNeedsEveryRoomCompletedAndThenOpensTheDays()
    {
        start();
        // Completing rooms 0 to 3 but not room 4 is enough for Next to be refused.
        for (int i = 0; i < 4; i++) game.getRoomAt(i).setCompleted(true);
        selectRoomScene();
        click("Next");
        frames();
        Assert.Equal("Has d'indicar els aparells de totes les habitacions!", GameObject.Find("Error").GetComponentInChildren<Text>().text);
        Assert.False(((Mission3)game.getMission(3)).isPart1Completed());
        // The refusal leaves the active scene unchanged. No scene has been loaded yet, so its name
        // is empty.
        Assert.Equal("", SceneManager.GetActiveScene().name);
        click("Previous");
        sceneLoads("Dashboard");

        // With the fifth room done, Next marks part 1 complete and opens SelectDay.
        game.getRoomAt(4).setCompleted(true);
        selectRoomScene();
        click("Next");
        sceneLoads("SelectDay");
        Assert.True(((Mission3)game.getMission(3)).isPart1Completed());
    }
}
