/*
 * Tests mission 1, where the player links an emotion and an appliance for a family member, and the
 * combination list that shows those links. start() makes a registered game with mission 1 on a
 * chosen member, and the scene builders recreate the named objects before adding the screen
 * component last. drag() calls the item's EventTrigger handlers and sends the slot's trigger
 * messages by hand, so a slot takes an item without real physics. The tests check what was added
 * to the member, what was posted and which scene loads.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Mission1Tests : Play
{
    private Game game;

    /// <summary>
    /// Builds a new game on each call, with member as the family index stored as mission 1's
    /// current selection; index 3 is posted as Anna, Usuari.
    /// </summary>
    private Game start(int member)
    {
        game = registeredGame(startGame());
        game.setCurrentMission(1);
        game.getMission(1).setCurrentSelection(member);
        return game;
    }

    /// <summary>
    /// Builds the list canvas with five rows, each holding an Emotion and an Appliance panel, then
    /// adds CombinationListScreen.
    /// </summary>
    private void listScene()
    {
        GameObject canvas = make("CombinationList", tag: "canvas");
        make<Image>("Member image", canvas);
        make<Text>("Label member", canvas);
        for (int i = 1; i <= 5; i++)
        {
            GameObject row = make("Combination" + i, canvas);
            panel("Emotion", row);
            panel("Appliance", row);
        }
        button("Next", canvas);
        button("Previous", canvas);
        canvas.AddComponent<CombinationListScreen>();
    }

    /// <summary>
    /// Index 0 is the emotion text and index 1 the appliance text, following the order in which the
    /// panels were made.
    /// </summary>
    private static string rowText(int row, int index)
    {
        return GameObject.Find("Combination" + row).GetComponentsInChildren<Text>()[index].text;
    }

    /// <summary>
    /// Holds the two slots of the current Mission1 scene, so the tests can drag onto them directly.
    /// </summary>
    private GameObject slotE, slotA;

    // Mission1Screen's scene, with the Earth's motivation fixed once the screen's own check is in.
    private void mission1Scene(float motivation)
    {
        // -1000 is a value the runUntil below waits to see replaced, so the test's motivation is
        // set only after the screen has written its own.
        game.getEarth().setUMotivation(-1000);
        GameObject canvas = make("Mission1", tag: "canvas");
        button("Next", canvas);
        button("Previous", canvas);
        confirmPanel(canvas);
        panel("Error", canvas);
        make<Image>("Member image", canvas);
        make<Text>("Label member", canvas);
        // The third argument is the tag, which is what separates emotion slots and items from
        // appliance ones.
        slotE = make("Slot1", canvas, "slot_emotion");
        slotE.AddComponent<Image>();
        slotE.AddComponent<SlotMission1>();
        slotA = make("Slot2", canvas, "slot_appliance");
        slotA.AddComponent<Image>();
        slotA.AddComponent<SlotMission1>();
        make<Text>("Label emotion", canvas);
        make<Text>("Label appliance", canvas);
        GameObject items = make("Items", canvas);
        items.AddComponent<CanvasGroup>();
        // The Content item is labelled Feliç, so the combination records Feliç as the emotion and
        // Content as its image.
        item("Content", "emotion", "Feliç", items);
        item("Enfadat", "emotion", "Enfadat", items);
        item("Rentadora", "appliance", "Rentadora", items);
        earthChat(canvas);
        canvas.AddComponent<Mission1Screen>();
        runUntil(() => game.getEarth().getUMotivation() != -1000);
        game.getEarth().setUMotivation(motivation);
    }

    private static void item(string name, string tag, string label, GameObject parent)
    {
        GameObject o = make(name, parent, tag);
        // The sprite is loaded from Resources by the item's name, which becomes the image name
        // stored in the combination.
        o.AddComponent<Image>().sprite = Resources.Load<Sprite>("Images/Items/" + name);
        make<Text>("Text", o).text = label;
        o.AddComponent<EventTrigger>();
        o.AddComponent<DragTransform>();
        o.AddComponent<Collider2D>();
    }

    // Drags the item onto the slot: the slot takes it once the drag has ended.
    private static void drag(string name, GameObject slot)
    {
        GameObject o = GameObject.Find(name);
        EventTrigger trigger = o.GetComponent<EventTrigger>();
        Transform home = o.transform.parent;
        // Starting a drag moves the item out of its parent, which the NotSame assertion confirms.
        trigger.OnBeginDrag(new PointerEventData());
        Host.setMousePosition(new Vector3(300, 200, 0));
        trigger.OnDrag(new PointerEventData());
        Assert.NotSame(home, o.transform.parent);
        // OnTriggerEnter2D is sent by hand, so the slot sees the item as overlapping while the
        // drag is still in progress.
        slot.SendMessage("OnTriggerEnter2D", o.GetComponent<Collider2D>());
        frames();
        trigger.OnEndDrag(new PointerEventData());
        // When the drag ends, the item goes back to its original parent, and the slot keeps the
        // image and label it took.
        Assert.Same(home, o.transform.parent);
        frames();
        slot.SendMessage("OnTriggerExit2D", o.GetComponent<Collider2D>());
    }

    private static string label(string name)
    {
        return GameObject.Find(name).GetComponent<Text>().text;
    }

    /// <summary>
    /// Returns null when no Error object is active, because GameObject.Find only finds active
    /// objects.
    /// </summary>
    private static string errorText()
    {
        GameObject error = GameObject.Find("Error");
        return error == null ? null : error.GetComponentInChildren<Text>().text;
    }

    [Fact]
    public void aFeelingAndAnApplianceDraggedInAndConfirmedAreAddedPostedAndListed()
    {
        start(1);
        listScene();
        Assert.Equal("Maria", label("Label member"));
        Assert.Equal("Mare", GameObject.Find("Member image").GetComponent<Image>().sprite.name);
        // With no combinations, the screen removes even the first row.
        Assert.True(GameObject.Find("Combination1") == null);
        click("Next");
        sceneLoads("Mission1");

        // With motivation -100, confirming goes straight back to the list; with 100 in the last
        // test, the Earth chat opens first.
        mission1Scene(-100);
        drag("Content", slotE);
        drag("Rentadora", slotA);
        Assert.Equal("Feliç", label("Label emotion"));
        Assert.Equal("Rentadora", label("Label appliance"));
        Assert.Equal("Rentadora", slotA.GetComponent<Image>().sprite.name);
        click("Next");
        click("Ok");
        sceneLoads("CombinationList");
        // A combination keeps names and image names apart: Feliç with image Content, and Rentadora
        // with image Rentadora.
        Combination c = Assert.Single(game.getFamilyMember(1).getCombinations());
        Assert.Equal(new[] { "Feliç", "Content", "Rentadora", "Rentadora" },
            new[] { c.getEmotionName(), c.getEmotionIm(), c.getApplianceName(), c.getApplianceIm() });
        waitPosted("db_add_combination");
        var post = posted("db_add_combination")[0];
        // Member 1 is posted as anna1, with the names rather than the image names.
        Assert.Equal(new[] { "anna1", "Rentadora", "Feliç" }, new[] { post["id_member"], post["appliance"], post["emotion"] });

        listScene();
        Assert.Equal("Feliç", rowText(1, 0));
        Assert.Equal("Rentadora", rowText(1, 1));
        Assert.Equal("Content", GameObject.Find("Combination1").GetComponentsInChildren<Image>()[0].sprite.name);
        Assert.True(GameObject.Find("Combination2") == null);
    }

    [Fact]
    public void theListLeadsToSelectPersonAtFiveAndOnPrevious()
    {
        start(0);
        // Five combinations reach the limit, so Next goes to SelectPerson instead of Mission1; the
        // last row shows Aparell4.
        for (int i = 0; i < 5; i++) game.getFamilyMember(0).addCombination(new Combination("Feliç", "Content", "Aparell" + i, "App" + i));
        listScene();
        Assert.Equal("Aparell4", rowText(5, 1));
        click("Next");
        sceneLoads("SelectPerson");

        listScene();
        // Previous also leads to SelectPerson, here with four combinations left.
        game.getFamilyMember(0).getCombinations().RemoveAt(0);
        click("Previous");
        sceneLoads("SelectPerson");
    }

    [Fact]
    public void nextWithASlotEmptyShowsTheErrorAndASlotTakesOnlyItsKind()
    {
        start(2);
        mission1Scene(-100);
        // An emotion dropped on the appliance slot is refused, and the appliance label stays
        // empty.
        drag("Content", slotA);
        Assert.Equal("", label("Label appliance"));
        // Next with a slot empty shows the error and no confirmation message.
        click("Next");
        Assert.Equal("Has d'indicar un estat d'ànim i un aparell elèctric!", errorText());
        Assert.True(GameObject.Find("Message") == null);
        drag("Rentadora", slotA);
        click("Next");
        // With only the appliance set, Next still brings no message.
        Assert.True(GameObject.Find("Message") == null);
        drag("Content", slotE);
        click("Next");
        Assert.True(GameObject.Find("Message") != null);
        // Cancel closes the message without adding a combination.
        click("Cancel");
        Assert.True(GameObject.Find("Message") == null);
        Assert.Empty(game.getFamilyMember(2).getCombinations());
    }

    [Fact]
    public void theSameApplianceAgainIsRefusedAndOfflineNothingIsAdded()
    {
        start(0);
        game.getFamilyMember(0).addCombination(new Combination("Feliç", "Content", "Rentadora", "Rentadora"));
        mission1Scene(-100);
        // Rentadora again for the same member: after Ok, the repeat error shows and nothing is
        // added.
        drag("Enfadat", slotE);
        drag("Rentadora", slotA);
        click("Next");
        click("Ok");
        Assert.Equal("Ja has relacionat aquest membre amb aquest aparell anteriorment!", errorText());
        Assert.True(GameObject.Find("Message") == null);
        Assert.Single(game.getFamilyMember(0).getCombinations());

        // Once the earlier combination is cleared, the only error left offline is the connection
        // one. Five frames later no scene has loaded and nothing has been posted.
        game.getFamilyMember(0).getCombinations().Clear();
        Host.setReachability(NetworkReachability.NotReachable);
        click("Next");
        click("Ok");
        Assert.Equal("Comprova la connexió a Internet!", errorText());
        Assert.Empty(game.getFamilyMember(0).getCombinations());
        frames(5);
        Assert.Equal("", SceneManager.GetActiveScene().name);
        Assert.Empty(posted("db_add_combination"));
    }

    [Fact]
    public void afterSavingTheEarthTalksAboutTheCombinationAndClosingReturnsToTheList()
    {
        start(3);
        // Motivation 100 makes the Earth talk about the new combination before returning to the
        // list.
        mission1Scene(100);
        drag("Content", slotE);
        drag("Rentadora", slotA);
        click("Next");
        click("Ok");
        runUntil(() => GameObject.Find("ExitXat") != null);
        var inter = posted("ca_inter")[0];
        // The chat is posted with access point 2 and member 3 as Anna with relation Usuari,
        // together with the emotion and the object.
        Assert.Equal(new[] { "2", "Anna", "Usuari", "Feliç", "Rentadora" },
            new[] { inter["access_point"], inter["person_name"], inter["person_relation"], inter["emotion"], inter["object"] });
        Assert.Contains("Anna (Usuari) se sent feliç amb rentadora", label("EarthText"));
        // The list loads only once ExitXat is clicked, and the combination is already saved by
        // then.
        Assert.Equal("", SceneManager.GetActiveScene().name);
        click("ExitXat");
        sceneLoads("CombinationList");
        Assert.Single(game.getFamilyMember(3).getCombinations());
    }
}
