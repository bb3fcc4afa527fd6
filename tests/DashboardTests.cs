/*
 * Drives the Dashboard and its TimePanel through a canvas assembled by hand, then reads marks,
 * texts, the active scene and the posted requests. Each test changes mission or game state before
 * calling dashboard(), because the screen is checked right after it is created. leave() destroys
 * the canvas so that a second dashboard can be built within the same test. Host reachability,
 * simulated time and the server's need interval steer the network, countdown and attention cases.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class DashboardTests : Play
{
    private readonly Game game;

    public DashboardTests()
    {
        game = registeredGame(startGame());
    }

    /// <summary>The Dashboard scene: each mission button has its own Image and six marks, the fourth
    /// being its Time button; the time panel's objects; the Earth chat.</summary>
    private static GameObject dashboard()
    {
        GameObject canvas = make("Dashboard", tag: "canvas");
        make<Image>("Avatar image", canvas);
        foreach (string b in new[] { "Avatar button", "Badges button", "Out button", "Ranking button", "Ok" }) button(b, canvas);
        make<Text>("Duration label", canvas);
        for (int m = 1; m <= 4; m++)
        {
            GameObject mb = button("Mission " + m, canvas).gameObject;
            // The six children are created in order, with the fourth as the Time button, so
            // marks() can address them by position.
            for (int i = 1; i <= 6; i++)
                if (i == 4) button("Time" + m, mb); else make<Image>("Mark", mb);
        }
        button("CloseBadge", panel("Info badge", canvas));
        panel("Error", canvas);
        panel("Info panel", canvas);
        GameObject small = make("EarthSmall", canvas);
        small.AddComponent<Button>();
        small.AddComponent<Animator>();
        small.AddComponent<Outline>();
        earthChat(canvas);
        canvas.AddComponent<DashboardScreen>();
        canvas.AddComponent<TimePanel>();
        return canvas;
    }

    /// <summary>The indices (2-6) of the mission button's marks that are shown.</summary>
    private static string marks(int m)
    {
        Image[] all = GameObject.Find("Mission " + m).GetComponentsInChildren<Image>();
        // Enumerable.Range(2, 5) yields 2 to 6; if marks 2, 4 and 5 are enabled, the result is
        // "245".
        return string.Concat(Enumerable.Range(2, 5).Where(i => all[i].enabled));
    }

    private static string text(string name) { return GameObject.Find(name).GetComponent<Text>().text; }

    /// <summary>
    /// Reads the text under the Info panel, which is where the countdown or the connection error
    /// appears.
    /// </summary>
    private static string info() { return GameObject.Find("Info panel").GetComponentInChildren<Text>().text; }

    /// <summary>
    /// DestroyImmediate removes the canvas at once, so GameObject.Find no longer finds the old
    /// screen's objects when the next dashboard is built.
    /// </summary>
    private void leave() { UnityEngine.Object.DestroyImmediate(GameObject.Find("Dashboard")); }

    /// <summary>
    /// Puts a mission in the finished state: unlocked, completed, and with or without its badge.
    /// </summary>
    private void complete(int m, bool badge)
    {
        game.getMission(m).setUnlocked(true);
        game.getMission(m).setCompleted(true);
        game.getMission(m).setBadge(badge);
    }

    [Fact]
    public void missionButtonsShowTheirStateAndTheDaysLeft()
    {
        game.getMission(2).setUnlocked(true);
        game.getMission(3).setUnlocked(true);
        game.getMission(3).setOnTime(false);
        complete(4, true);
        dashboard();
        // Locked mission 1 shows no mark, and unlocked on-time mission 2 shows 2, 4 (its Time
        // button) and 5. Late mission 3 shows only 2, and mission 4, completed with a badge, shows
        // 3 and 6.
        Assert.Equal("", marks(1));
        Assert.Equal("245", marks(2));
        Assert.Equal("2", marks(3));
        Assert.Equal("36", marks(4));
        Assert.Equal("8", text("Duration label"));
        Assert.False(shown("Info badge") || shown("Error") || shown("EarthBig"));
        leave();
        // Completed without a badge, mission 1 shows only mark 3, so mark 6 is the one tied to the
        // badge.
        complete(1, false);
        dashboard();
        Assert.Equal("3", marks(1));
    }

    /// <summary>
    /// Builds a fresh dashboard and clicks the mission's button. It then checks the scene loaded
    /// and that the game's current mission was set to the one clicked.
    /// </summary>
    private void opens(int mission, string scene)
    {
        dashboard();
        click("Mission " + mission);
        sceneLoads(scene);
        Assert.Equal(mission, game.getCurrentMission());
    }

    [Fact]
    public void missionAndMenuButtonsLeadToTheirScreens()
    {
        // A locked mission opens AcceptMission, and unlocked missions 1 and 4 open SelectPerson.
        // Mission 3 opens SelectRoom until its first part is completed, and SelectDay after that.
        opens(2, "AcceptMission");
        game.getMission(1).setUnlocked(true);
        opens(1, "SelectPerson");
        game.getMission(3).setUnlocked(true);
        opens(3, "SelectRoom");
        ((Mission3)game.getMission(3)).setPart1Completed(true);
        opens(3, "SelectDay");
        game.getMission(4).setUnlocked(true);
        opens(4, "SelectPerson");

        dashboard();
        click("Avatar button");
        sceneLoads("Avatar_girl");
        dashboard();
        click("Badges button");
        sceneLoads("Badges");
        dashboard();
        // Ranking needs the network: offline it shows Error, and two frames later the active scene
        // is still Badges from the previous click.
        Host.setReachability(NetworkReachability.NotReachable);
        click("Ranking button");
        Assert.True(shown("Error"));
        frames(2);
        Assert.Equal("Badges", SceneManager.GetActiveScene().name);
        Host.setReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
        click("Ranking button");
        sceneLoads("Ranking");
        // Both Ranking clicks, the offline one and the online one, are posted as device
        // interactions, which is why the wait expects two.
        runUntil(() => posted("ca_dev_inter").Count(p => p["button_id"] == "Ranking button") == 2);
    }

    [Fact]
    public void aCompletedMissionOpensTheEarthWithItsMessage()
    {
        complete(2, true);
        dashboard();
        frames();
        // A completed mission's button opens the big Earth with that mission's message instead of
        // loading a scene, and the message offers no reply field.
        click("Mission 2");
        Assert.True(shown("EarthBig") && shown("BluePanel"));
        Assert.StartsWith("Ja has completat la missió Detectiu!", text("EarthText"));
        frames(3);
        Assert.Equal("", SceneManager.GetActiveScene().name);
        Assert.False(shown("UserT"));
        leave();

        // Once the game is finished, the message becomes the end-of-game one. Opening it is posted
        // from Dashboard with user_sentence NULL, and the text later changes to one starting with
        // Hola!.
        game.setFinished(true);
        dashboard();
        click("Mission 2");
        Assert.Equal("Ja has completat el joc!", text("EarthText"));
        waitPosted("ca_inter", 1, 5);
        Assert.Equal("Dashboard", posted("ca_inter")[0]["screen_id"]);
        Assert.Equal("NULL", posted("ca_inter")[0]["user_sentence"]);
        runUntil(() => text("EarthText").StartsWith("Hola!"));
    }

    [Fact]
    public void allFourCompletedPlaysTheFarewellAndTheFinalBadgeGivesFivePoints()
    {
        // Missions 1 to 3 are completed with badges and mission 4 without. Building the dashboard
        // marks the game finished and opens the farewell with a red outline.
        for (int m = 1; m <= 4; m++) complete(m, m != 4);
        dashboard();
        Assert.True(game.isFinished());
        Assert.StartsWith("La teva feina aquí ja ha acabat", text("EarthText"));
        Assert.Equal(Color.red.r, GameObject.Find("EarthBig").GetComponent<Outline>().effectColor.r);
        frames();
        // Each click on the big Earth advances the farewell. The fourth click closes it and shows
        // the small Earth, with no badge panel because mission 4 has no badge.
        click("EarthBig");
        Assert.Equal("Ara nomès has d'esperar 8 dies per saber quin agent especial ha recuperat més energia i descobrir si ets tu el guanyador.", text("EarthText"));
        click("EarthBig");
        Assert.StartsWith("Pots entrar a fer un cop d'ull al rànking", text("EarthText"));
        click("EarthBig");
        Assert.Equal("Moltes gràcies i fins una altra!", text("EarthText"));
        click("EarthBig");
        Assert.False(shown("EarthBig"));
        Assert.True(shown("EarthSmall"));
        Assert.False(shown("Info badge"));
        leave();

        // A second dashboard on the finished game does not replay the farewell.
        dashboard();
        Assert.False(shown("EarthBig"));
        leave();

        // With the game unfinished again and all four badges earned, the farewell ends in the
        // badge panel. Closing that panel sets mission 5, queues 5 points and loads Score.
        game.setFinished(false);
        game.getMission(4).setBadge(true);
        dashboard();
        for (int i = 0; i < 4; i++) click("EarthBig");
        Assert.True(shown("Info badge"));
        click("CloseBadge");
        sceneLoads("Score");
        Assert.Equal(5, game.getCurrentMission());
        Assert.Equal(5f, game.getPlayer().getPointsToAdd());
        waitPosted("ca_points_rec");
        Assert.Equal("Dashboard", posted("ca_points_rec")[0]["screen_id"]);

        // Finished more than 48 hours after it began: the panel closes, with no points and no Score.
        typeof(Game).GetField("startDate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, DateTime.Now.AddDays(-3));
        game.setFinished(false);
        game.getPlayer().addPoints(0);
        dashboard();
        for (int i = 0; i < 4; i++) click("EarthBig");
        click("CloseBadge");
        Assert.False(shown("Info badge"));
        frames();
        // The dashboard is still there after a frame, so no scene was loaded.
        Assert.True(shown("Dashboard"));
        Assert.Equal(0f, game.getPlayer().getPointsToAdd());
    }

    [Fact]
    public void theAttentionNeedMakesTheSmallEarthBlinkUntilTheEarthIsOpened()
    {
        dashboard();
        Outline outline = GameObject.Find("EarthSmall").GetComponent<Outline>();
        // The first ATTENTION check is answered with no need, so 0.7 seconds later the Earth has
        // no need and the device has not vibrated.
        runUntil(() => posted("ca_check").Any(p => p["need_id"] == "ATTENTION"));
        Host.RunFor(0.7);
        Assert.False(game.getEarth().getNeed());
        Assert.Equal(0, Host.vibrations);

        // With a zero need interval, the need is raised: the device vibrates and the small Earth's
        // outline red goes from 1 to 0 and back.
        server.setNeedInterval("ATTENTION", TimeSpan.Zero);
        runUntil(() => Host.vibrations > 0);
        Assert.Equal(1f, outline.effectColor.r);
        runUntil(() => outline.effectColor.r == 0f, 1);
        // Opening the Earth clears the need. After 0.6 seconds to settle, a further 1.1 seconds
        // brings no colour change and no more vibrations, so the blinking has stopped.
        click("EarthSmall");
        Assert.False(game.getEarth().getNeed());
        Host.RunFor(0.6);
        Color after = outline.effectColor;
        int vibrations = Host.vibrations;
        Host.RunFor(1.1);
        Assert.Equal(after, outline.effectColor);
        Assert.Equal(vibrations, Host.vibrations);
        Assert.Contains(posted("ca_dev_inter"), p => p["button_id"] == "EarthSmall");
        waitPosted("ca_inter");
    }

    [Fact]
    public void timePanelCountsDownAndMarksAMissionLateWhenItsTimeIsOver()
    {
        game.getMission(2).setUnlocked(true);
        // setDate gives mission 2 a fresh window, so almost all of its time is left; missions 1
        // and 3 are unlocked without it.
        game.getMission(2).setDate();
        game.getMission(1).setUnlocked(true);
        game.getMission(3).setUnlocked(true);
        dashboard();
        Assert.False(shown("Info panel"));
        // Console output is captured during three frames of the running TimePanel and must not
        // contain the word Exception.
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        try { frames(3); } finally { Console.SetOut(console); }
        Assert.DoesNotContain("Exception", log.ToString());
        // A two-day window just after it starts reads 1 day, 23 hours and 59 minutes, since
        // slightly less than 48 hours remain.
        click("Time2");
        Assert.StartsWith("Missió Detectiu\n------------------\n1 dies\n23 hores\n59 minuts\n", info());
        frames(3);
        Assert.True(game.getMission(2).isOnTime());
        click("Ok");
        Assert.False(shown("Info panel"));

        // Offline, the time check shows the connection error and leaves mission 3 on time.
        Host.setReachability(NetworkReachability.NotReachable);
        click("Time3");
        frames(2);
        Assert.Equal("Comprova la connexió a Internet!", info());
        Assert.True(game.getMission(3).isOnTime());
        click("Ok");

        Host.setReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
        // Online, mission 1's check reports that the time is over. It marks the mission late,
        // hides its Time button image and posts mission_on_time as False for anna1.
        click("Time1");
        frames(2);
        Assert.EndsWith("Se t'ha acabat el temps!", info());
        Assert.False(game.getMission(1).isOnTime());
        Assert.False(GameObject.Find("Time1").GetComponent<Image>().enabled);
        waitPosted("db_update_mission");
        Assert.Equal("anna1", posted("db_update_mission")[0]["id_mission"]);
        Assert.Equal("False", posted("db_update_mission")[0]["mission_on_time"]);
    }
}
