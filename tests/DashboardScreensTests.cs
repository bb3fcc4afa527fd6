// The screens the Dashboard leads to: accept mission, select person, score and badges.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Exercises the screens reached from the Dashboard through canvases assembled by hand. Each canvas
/// holds the named objects its screen component uses, and the screen component is added last. xUnit
/// creates a new instance for every test, so each test starts from the registered game made in the
/// constructor.
/// </summary>
public class DashboardScreensTests : Play
{
    private readonly Game game;

    public DashboardScreensTests()
    {
        game = registeredGame(startGame());
    }

    /// <summary>
    /// Reads the first Text on the named object or below it, so for a button it returns the caption
    /// held by the button's child Text.
    /// </summary>
    private static string text(string name) { return GameObject.Find(name).GetComponentInChildren<Text>().text; }

    /// <summary>
    /// Every named child is created before AcceptMissionScreen is added, so the screen finds them
    /// when it starts; frames() then runs before the test reads any text.
    /// </summary>
    private static void acceptMission()
    {
        GameObject canvas = make("AcceptMission", tag: "canvas");
        canvas.AddComponent<Image>();
        make<Image>("Info panel", canvas);
        make<Image>("Mission image", canvas);
        make<Text>("Title", canvas);
        button("Ok", canvas);
        button("Cancel", canvas);
        button("Earth", canvas).gameObject.AddComponent<Animator>();
        button("Bubble", canvas);
        earthChat(canvas);
        canvas.AddComponent<AcceptMissionScreen>();
        frames();
    }

    [Fact]
    public void acceptMissionBriefsThenOkUnlocksDatesPostsAndOpensTheFirstScreen()
    {
        game.setCurrentMission(1);
        acceptMission();
        Assert.Equal("Bogeria Energètica - Missió Psicòleg", text("Title"));
        Assert.StartsWith("Infiltra't com a psicòleg/a", text("Bubble"));
        // Ok and Cancel stay hidden while the briefing is still being read, and appear only at the
        // acceptance question.
        Assert.False(shown("Ok") || shown("Cancel"));
        // Clicking the Earth advances the briefing in the same way as clicking the bubble, which
        // the mission 4 case below relies on.
        click("Earth");
        Assert.StartsWith("La teva missió és preguntar", text("Bubble"));
        click("Bubble");
        Assert.StartsWith("Per completar la missió has d'indicar 5 combinacions", text("Bubble"));
        click("Bubble");
        Assert.Equal("Acceptes la missió?\n", text("Bubble"));

        // Offline, Ok only shows the connection message: two frames later the mission is still
        // locked and the active scene name is still empty, so no scene was loaded.
        Host.setReachability(NetworkReachability.NotReachable);
        click("Ok");
        Assert.StartsWith("Si us plau, comprova la connexió a Internet", text("Bubble"));
        frames(2);
        Assert.False(game.getMission(1).isUnlocked());
        Assert.Equal("", SceneManager.GetActiveScene().name);

        Host.setReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
        click("Ok");
        Assert.True(game.getMission(1).isUnlocked());
        // The start date is stamped at the click, within five seconds of it, and the end date is
        // exactly two days after the start, to within one second.
        Assert.True((DateTime.Now - game.getMission(1).getStartDate()).TotalSeconds < 5);
        Assert.Equal(game.getMission(1).getStartDate().AddDays(2), game.getMission(1).getEndDate(), TimeSpan.FromSeconds(1));
        sceneLoads("SelectPerson");
        waitPosted("db_update_mission");
        // The posted mission id is the player id followed by the mission number, so mission 1 of
        // player anna is posted as anna1.
        Assert.Equal("anna1", posted("db_update_mission")[0]["id_mission"]);
        Assert.Equal("True", posted("db_update_mission")[0]["mission_unlocked"]);
    }

    [Fact]
    public void acceptMissionThreeOpensSelectRoomAndCancelGoesBack()
    {
        game.setCurrentMission(3);
        acceptMission();
        // Three bubble clicks take mission 3's briefing to the question, where Ok loads SelectRoom
        // instead of SelectPerson.
        for (int i = 0; i < 3; i++) click("Bubble");
        click("Ok");
        sceneLoads("SelectRoom");

        game.setCurrentMission(4);
        acceptMission();
        for (int i = 0; i < 3; i++) click("Earth");
        click("Cancel");
        sceneLoads("Dashboard");
        // Cancel returns to the Dashboard without unlocking the mission.
        Assert.False(game.getMission(4).isUnlocked());
    }

    /// <summary>SelectPerson: each member button has its own Image, an avatar image, a check and a name.</summary>
    private static void selectPerson()
    {
        GameObject canvas = make("SelectPerson", tag: "canvas");
        canvas.AddComponent<Image>();
        foreach (string name in new[] { "Member1 button", "Member2 button", "Member3 button", "User button" })
        {
            // Avatar and Check are created in this order, which fixes the Image indices read
            // below: 0 is the button's own Image, 1 the Avatar and 2 the Check.
            GameObject b = button(name, canvas).gameObject;
            make<Image>("Avatar", b);
            make<Image>("Check", b);
        }
        button("Previous", canvas);
        make<Image>("Mission image", canvas);
        make<Text>("Mission label", canvas);
        make<Text>("Title", canvas);
        GameObject badge = panel("Info badge", canvas);
        make<Image>("Icon", badge);
        make<Text>("Label", badge);
        // Error2 is the panel that an offline Previous shows in the completion test.
        foreach (string e in new[] { "Error1", "Error2", "Error4" }) panel(e, canvas);
        earthChat(canvas);
        canvas.AddComponent<SelectPersonScreen>();
        frames();
    }

    /// <summary>
    /// A member counts as checked when the Check image, index 2 under its button, is enabled.
    /// </summary>
    private static bool checkedMember(string name)
    {
        return GameObject.Find(name).GetComponentsInChildren<Image>()[2].enabled;
    }

    /// <summary>
    /// Builds a fresh SelectPerson screen for the mission and clicks a member. It then checks the
    /// scene that loads and the family index stored as the mission's current selection.
    /// </summary>
    private void opens(int mission, string member, string scene, int selection)
    {
        game.setCurrentMission(mission);
        selectPerson();
        click(member);
        sceneLoads(scene);
        Assert.Equal(selection, game.getMission(mission).getCurrentSelection());
    }

    [Fact]
    public void selectPersonShowsTheFamilyChecksTheDoneAndOpensTheMissionScreen()
    {
        // Family member 1 is shown on the Member2 button. Five combinations are enough for mission
        // 1 to check that member and disable the button.
        for (int i = 0; i < 5; i++) game.getFamilyMember(1).addCombination(new Combination("Feliç", "e", "Rentadora", "a"));
        game.setCurrentMission(1);
        selectPerson();
        Assert.Equal("Maria", text("Member2 button"));
        Assert.Equal("Anna", text("User button"));
        Assert.Equal("Avatar1", GameObject.Find("User button").GetComponentsInChildren<Image>()[1].sprite.name);
        Assert.True(checkedMember("Member2 button"));
        Assert.False(GameObject.Find("Member2 button").GetComponent<Button>().enabled);
        Assert.False(checkedMember("Member1 button") || checkedMember("User button"));
        Assert.True(GameObject.Find("User button").GetComponent<Button>().enabled);
        Assert.False(shown("Info badge"));
        click("Member1 button");
        sceneLoads("CombinationList");
        // The Member1 button stands for family index 0; the calls below show Member3 as index 2
        // and the User button as index 3.
        Assert.Equal(0, game.getMission(1).getCurrentSelection());

        opens(2, "Member3 button", "Mission2", 2);
        opens(4, "User button", "Mission4", 3);

        // Going back from a mission that is not completed loads the Dashboard, and three frames
        // later no mission update has been posted.
        selectPerson();
        click("Previous");
        sceneLoads("Dashboard");
        frames(3);
        Assert.Empty(posted("db_update_mission"));
    }

    [Fact]
    public void allFourDoneCompletesTheMissionWithABadgeOnlyOnTimeAndBackPostsIt()
    {
        // One action for each family member, indices 0 to 3, completes mission 2 as soon as the
        // screen opens, and the badge is awarded because the mission is on time.
        for (int i = 0; i < 4; i++) game.getFamilyMember(i).addAction(new Action("Apaga el llum", true));
        game.getMission(2).setUnlocked(true);
        game.setCurrentMission(2);
        selectPerson();
        Assert.True(game.getMission(2).isCompleted() && game.getMission(2).hasBadge());
        Assert.True(shown("Info badge"));
        Assert.Equal("Detectiu", text("Label"));
        Assert.Equal("Badge2", GameObject.Find("Icon").GetComponent<Image>().sprite.name);

        // Offline, Previous shows Error2 and, two frames later, the scene is unchanged.
        Host.setReachability(NetworkReachability.NotReachable);
        click("Previous");
        Assert.True(shown("Error2"));
        frames(2);
        Assert.Equal("", SceneManager.GetActiveScene().name);
        Host.setReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
        click("Previous");
        sceneLoads("Dashboard");
        // Once online, going back posts the completion and the badge of mission 2 under the id
        // anna2.
        waitPosted("db_update_mission");
        Assert.Equal("anna2", posted("db_update_mission")[0]["id_mission"]);
        Assert.Equal("True", posted("db_update_mission")[0]["mission_completed"]);
        Assert.Equal("True", posted("db_update_mission")[0]["mission_badge"]);

        for (int i = 0; i < 4; i++) game.getFamilyMember(i).addAnswer(new Answer("Quants llums hi ha?"));
        // Mission 4 is finished late, so it completes without a badge and the badge panel stays
        // hidden.
        game.getMission(4).setOnTime(false);
        game.setCurrentMission(4);
        selectPerson();
        Assert.True(game.getMission(4).isCompleted());
        Assert.False(game.getMission(4).hasBadge());
        Assert.False(shown("Info badge"));
    }

    [Fact]
    public void scoreBarsGrowFromTheOldPointsToTheNewTotalAndThePlayerIsUpdated()
    {
        // The Finnish culture writes decimals with a comma, so the assertion that the posted
        // points read 11.6 shows they are formatted with a dot whatever the culture.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fi-FI");
        // The player has 5.6 points and gains 6, so the bars go from 5.6 to 11.6.
        game.getPlayer().setPoints(5.6f);
        game.getPlayer().addPoints(6);
        make<Image>("Wizard bar");
        Image bar = make<Image>("Player bar");
        Text mine = make<Text>("ScoreP");
        Text wizard = make<Text>("ScoreW");
        make<ProgressBar>("Score");
        // The bar fill is the points divided by 100, so 5.6 gives 0.056. The labels show points
        // times 10000: 56000 for the player and the remaining 944000 of 1000000 for the wizard.
        Assert.Equal(0.056f, bar.fillAmount, 4);
        Assert.Equal("56000", mine.text);
        Assert.Equal("944000", wizard.text);
        // While the bars still show the old 5.6, the player's points already read 11.6.
        Assert.Equal(11.6f, game.getPlayer().getPoints());
        // After 70 frames the animation has reached the new total: 116000 for the player, 884000
        // for the wizard and a fill of 0.116.
        frames(70);
        Assert.Equal("116000", mine.text);
        Assert.Equal("884000", wizard.text);
        Assert.Equal(0.116f, bar.fillAmount, 2);
        waitPosted("db_update_player");
        Assert.Equal("anna", posted("db_update_player")[0]["id_player"]);
        Assert.Equal("116000", posted("db_update_player")[0]["player_score"]);
        // The end date is posted as dd/dd/dddd dd:dd:dd digits.
        Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d$", posted("db_update_player")[0]["end_date"]);
        waitPosted("ca_points_rec");
        Assert.Equal("ProgressBar", posted("ca_points_rec")[0]["screen_id"]);
        Assert.Equal("11.6", posted("ca_points_rec")[0]["points"]);
    }

    /// <summary>
    /// Builds the Badges canvas with images Badge1 to Badge5 and a Previous button, then adds
    /// BadgesScreen last.
    /// </summary>
    private static void badges()
    {
        GameObject canvas = make("Badges", tag: "canvas");
        for (int i = 1; i <= 5; i++) make<Image>("Badge" + i, canvas);
        button("Previous", canvas);
        earthChat(canvas);
        canvas.AddComponent<BadgesScreen>();
        frames();
    }

    [Fact]
    public void badgesShowOnePerEarnedMissionAndTheFifthOnlyWithAllFour()
    {
        // Missions 1, 3 and 4 have their badges, so each of those images shows, while Badge2 and
        // the fifth badge stay hidden.
        game.getMission(1).setBadge(true);
        game.getMission(3).setBadge(true);
        game.getMission(4).setBadge(true);
        badges();
        Assert.True(shown("Badge1") && shown("Badge3") && shown("Badge4"));
        Assert.False(shown("Badge2") || shown("Badge5"));
        click("Previous");
        sceneLoads("Dashboard");

        // Adding mission 2's badge and rebuilding the screen completes all four, so Badge2 and the
        // fifth badge both appear.
        game.getMission(2).setBadge(true);
        badges();
        Assert.True(shown("Badge2") && shown("Badge5"));
    }
}
