/*
 * Drives Mission 3's second part through its screens. SelectDay picks the day type, and the
 * Mission3Part2 screen records each kitchen appliance's usage for that day. Leaving a screen
 * either scores the day or opens the Earth's usage chat. Each test calls start() first, because
 * the scene builders read the rooms and mission it sets up. The tests then click as a player would
 * and check the Game model and the posts the test server received.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Mission 3, part 2: each appliance's usage on a working day and on a holiday, then the usage chat.
public class Mission3Part2Tests : Play
{
    private Game game;
    private Mission3 mission;

    // Part 1 done: the kitchen has a fridge and a television, the other rooms nothing.
    private void start()
    {
        // The appliance ids 00 and 01 follow the pattern of room index then position in the room,
        // the same pattern the part-1 tests assert for room 1 (10, 11).
        game = registeredGame(startGame());
        mission = (Mission3)game.getMission(3);
        mission.setPart1Completed(true);
        game.getRoomAt(0).addAppliance(new Appliance("Nevera", "Nevera", "00"));
        game.getRoomAt(0).addAppliance(new Appliance("Televisió", "Televisió", "01"));
    }

    /// <summary>
    /// Each day button carries a Check image child. The Reflection panel's End button, the Info
    /// badge's Icon and Label, and the Earth chat are the objects the closing tests look for.
    /// SelectDayScreen is added only after all of them exist, and frames() lets it start.
    /// </summary>
    private void selectDayScene()
    {
        GameObject canvas = make("SelectDay", tag: "canvas");
        make<Image>("Check", button("Day1 button", canvas).gameObject);
        make<Image>("Check", button("Day2 button", canvas).gameObject);
        button("Previous", canvas);
        button("End", panel("Reflection", canvas));
        GameObject badge = panel("Info badge", canvas);
        make<Image>("Icon", badge);
        make<Text>("Label", badge);
        earthChat(canvas);
        canvas.AddComponent<SelectDayScreen>();
        frames();
    }

    // The kitchen's panel with a button per appliance, the usage panel and its five toggles.
    private void part2Scene()
    {
        GameObject canvas = make("Mission3Part2", tag: "canvas");
        GameObject usage = panel("Usage", canvas);
        button("Ok", usage);
        // The Text tagged deviceName shows the clicked appliance's name, and the test reads it
        // from there after a click.
        make<Text>("Text", make<Image>("Appliance", usage).gameObject).tag = "deviceName";
        GameObject times = make("Times", usage);
        times.AddComponent<ToggleGroup>();
        // Toggles Time0 to Time4 share one ToggleGroup. Turning on Time2 gives the TV a usage of
        // 3, which is the index plus one.
        for (int i = 0; i < 5; i++) make<Toggle>("Time" + i, times);
        GameObject pack = make("RoomPack1", canvas);
        // Components added while RoomPack1 is inactive get their Awake and OnEnable only when it
        // is activated further down, which is after idxApp and usageP have been assigned.
        pack.SetActive(false);
        GameObject kitchen = make("Kitchen", pack);
        kitchen.AddComponent<ImageControl>().idRoom = 0;
        for (int i = 0; i < 2; i++)
        {
            // Each button is named after its appliance so click() can find it by name. idxApp is
            // the appliance's position in room 0, and usageP is the panel the button opens.
            UsagePanel app = make<UsagePanel>(game.getRoomAt(0).getAppliance(i).getName(), kitchen);
            app.gameObject.AddComponent<Button>();
            app.gameObject.AddComponent<Image>();
            make<Image>("Check", app.gameObject);
            app.idxApp = i;
            app.usageP = usage;
        }
        // A sixth room's button, with no sixth room in the game.
        GameObject extra = make("Extra", pack);
        // idRoom 5 points past the five rooms, and the test expects this button to be hidden.
        extra.AddComponent<ImageControl>().idRoom = 5;
        make<UsagePanel>("Extra appliance", extra).gameObject.AddComponent<Button>();
        pack.SetActive(true);
        make("RoomPack2", canvas);
        make("RoomPack3", canvas);
        make<Text>("Mission label", canvas);
        button("Previous", canvas);
        button("Next", canvas);
        panel("Error", canvas);
        panel("Error2", canvas);
        earthChat(canvas);
        canvas.AddComponent<Mission3P2Screen>();
        frames();
    }

    [Fact]
    public void aDaysUsagesAreSavedPostedAndLockedThenTheDayScores()
    {
        start();
        selectDayScene();
        click("Day1 button");
        sceneLoads("Mission3Part2");
        // Day1 sets day type 1, and usages are then read back with getUsage(1) and posted as
        // usage_labor.
        Assert.Equal(1, mission.getDayType());

        part2Scene();
        Assert.False(shown("Extra appliance"));
        click("Televisió");
        Assert.Equal("Televisió", GameObject.FindGameObjectWithTag("deviceName").GetComponent<Text>().text);
        GameObject.Find("Time2").GetComponent<Toggle>().isOn = true;
        click("Ok");
        Appliance tv = game.getRoomAt(0).getAppliance(1);
        // Choosing Time2 stores 3 for day 1 while day 2 stays 0, so the choice lands only under
        // the current day type.
        Assert.Equal(3, tv.getUsage(1));
        Assert.Equal(0, tv.getUsage(2));
        // A saved appliance's button stops taking clicks, and its Check image is shown. The Check
        // is at index 1, after the button's own Image.
        Assert.False(GameObject.Find("Televisió").GetComponent<Button>().interactable);
        Assert.True(GameObject.Find("Televisió").GetComponentsInChildren<Image>()[1].enabled);
        Assert.Null(GameObject.Find("Usage"));
        waitPosted("db_update_appliance");
        // The posted id is the appliance's id 01 preceded by anna.
        Assert.Equal("anna01", posted("db_update_appliance")[0]["id_appliance"]);
        Assert.Equal("3", posted("db_update_appliance")[0]["usage_labor"]);

        // The fridge is always on: no times to choose, and Ok stores it as such.
        click("Nevera");
        Assert.Null(GameObject.Find("Times"));
        Assert.StartsWith("Aquest aparell està en marxa les 24 hores", GameObject.Find("Usage").GetComponentInChildren<Text>().text);
        click("Ok");
        Assert.Equal(6, game.getRoomAt(0).getAppliance(0).getUsage(1));
        // A count of 2 waits for the fridge's post to follow the TV's, and [1] reads that second
        // post.
        waitPosted("db_update_appliance", 2);
        Assert.Equal("anna00", posted("db_update_appliance")[1]["id_appliance"]);

        // With both kitchen appliances saved, Previous ends the day. Score loads, only day 1 is
        // complete, and the on-time day adds 8 points.
        click("Previous");
        sceneLoads("Score");
        Assert.True(mission.getDayCompleted(1));
        Assert.False(mission.getDayCompleted(2));
        Assert.Equal(8f, game.getPlayer().getPointsToAdd());
    }

    [Fact]
    public void anUnfinishedDayGoesBackToTheDaysAndALateOneScoresLess()
    {
        start();
        // The fridge already has a day-2 usage and the TV has none, so the screen opens with the
        // fridge locked and the day unfinished.
        game.getRoomAt(0).getAppliance(0).setUsage(2, 6);
        mission.setDayType(2);
        part2Scene();
        Assert.False(GameObject.Find("Nevera").GetComponent<Button>().interactable);
        Assert.True(GameObject.Find("Televisió").GetComponent<Button>().interactable);
        // Leaving with an appliance still unset returns to SelectDay and leaves day 2 incomplete.
        click("Previous");
        sceneLoads("SelectDay");
        Assert.False(mission.getDayCompleted(2));

        game.getRoomAt(0).getAppliance(1).setUsage(2, 1);
        mission.setOnTime(false);
        part2Scene();
        click("Previous");
        sceneLoads("Score");
        Assert.True(mission.getDayCompleted(2));
        // With the TV set as well, the late day completes on Previous and adds 4.8 points, which
        // is 0.6 of the 8 the on-time day gets.
        Assert.Equal(4.8f, game.getPlayer().getPointsToAdd());
    }

    // Both days done: SelectDay opens the Earth asking about the usage; the answer is recorded.
    private void usageChatAnswered()
    {
        start();
        mission.setDayType(1);
        // setDayCompleted takes no day, so each call follows a setDayType that picks the day it
        // marks.
        mission.setDayCompleted(true);
        mission.setDayType(2);
        mission.setDayCompleted(true);
        selectDayScene();
        waitPosted("ca_inter");
        // Opening the chat posts access point 5.
        Assert.Equal("5", posted("ca_inter")[0]["access_point"]);
        runUntil(() => GameObject.Find("SendText") != null);
        GameObject.Find("UserT").GetComponent<InputField>().text = "Sí, perquè el cap de setmana som a casa";
        click("SendText");
        // The reply is recorded as the diffUsage Sí and the whole sentence as the reason. The test
        // waits for the diffUsage because the chat answers over frames.
        runUntil(() => game.getPlayer().getDiffUsage() == "Sí");
        Assert.Equal("Sí, perquè el cap de setmana som a casa", game.getPlayer().getWhyUsage());
    }

    [Fact]
    public void closingTheUsageChatPostsTheUsageAndCompletesTheMissionWithItsBadge()
    {
        usageChatAnswered();
        // Closing the chat online completes mission 3 with its badge. It also shows the Info badge
        // labelled with badge index 2's name, and posts both flags and the Sí answer.
        click("ExitXat");
        Assert.True(game.getMission(3).isCompleted());
        Assert.True(game.getMission(3).hasBadge());
        Assert.NotNull(GameObject.Find("Info badge"));
        Assert.Equal(game.getBadgeAt(2).getName(), GameObject.Find("Label").GetComponent<Text>().text);
        waitPosted("db_update_mission");
        Assert.Equal("True", posted("db_update_mission")[0]["mission_completed"]);
        Assert.Equal("True", posted("db_update_mission")[0]["mission_badge"]);
        Assert.Equal("Sí", posted("db_add_usage")[0]["different_use"]);
        click("Previous");
        sceneLoads("Dashboard");
    }

    [Fact]
    public void closingItOfflineCompletesNothingAndALateMissionGetsNoBadge()
    {
        usageChatAnswered();
        // Offline, closing the chat completes nothing but still hides the Earth.
        Host.setReachability(NetworkReachability.NotReachable);
        click("ExitXat");
        Assert.False(game.getMission(3).isCompleted());
        Assert.Null(GameObject.Find("EarthBig"));

        // Leaving reopens the chat; closed online and late, the mission ends without the badge.
        Host.setReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
        game.getMission(3).setOnTime(false);
        click("Previous");
        runUntil(() => GameObject.Find("ExitXat") != null);
        click("ExitXat");
        Assert.True(game.getMission(3).isCompleted());
        Assert.False(game.getMission(3).hasBadge());
        Assert.Null(GameObject.Find("Info badge"));
        waitPosted("db_add_usage");
        // There is a single db_add_usage post across both closings, so the offline closing posted
        // nothing.
        Assert.Single(posted("db_add_usage"));
    }
}
