/*
 * Drives the introduction, registration and avatar screens through the UI and checks which scene
 * loads, the Game state and the forms posted. Each screen builder creates the canvas and its
 * children with the Play helpers and adds the screen component after them. It then steps frames so
 * the component starts before any click. Every test begins with startGame. registered() writes the
 * mail, gender and three-member family directly, so the avatar tests can run without going through
 * the registration screen.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Introduction, Registration and Avatar, up to the first Dashboard.
public class RegistrationTests : Play
{
    /// <summary>
    /// GameObject.Find only returns active objects, so this throws unless the Error panel is shown
    /// at the time it is called.
    /// </summary>
    private static string errorText() { return GameObject.Find("Error").GetComponentInChildren<Text>().text; }

    /// <summary>
    /// While no scene load has happened the tests expect this name to be empty, which is how they
    /// assert that a click did not navigate.
    /// </summary>
    private static string scene() { return SceneManager.GetActiveScene().name; }

    /// <summary>
    /// Builds eleven bubble buttons plus Bubble11E, which holds the TextMeshPro text the shake
    /// prompt is written into, and an EarthBig with Button and Animator, then runs a frame so
    /// IntroductionScreen starts.
    /// </summary>
    private void introduction()
    {
        GameObject canvas = make("IntroductionScreen", tag: "canvas");
        button("Next", canvas);
        button("Previous", canvas);
        GameObject earth = make("EarthBig", canvas);
        earth.AddComponent<Button>();
        earth.AddComponent<Animator>();
        for (int i = 1; i <= 11; i++) button("Bubble" + i, canvas);
        make<TMPro.TextMeshProUGUI>("Text", button("Bubble11E", canvas).gameObject);
        canvas.AddComponent<IntroductionScreen>();
        frames();
    }

    /// <summary>
    /// Reads the prompt text inside Bubble11E; like errorText it needs that bubble active.
    /// </summary>
    private static string promptText() { return GameObject.Find("Bubble11E").GetComponentInChildren<TMPro.TextMeshProUGUI>().text; }

    [Fact]
    public void introductionStepsToTheShakePromptAndAShakeLeadsToRegistration()
    {
        startGame();
        introduction();
        // Ten Next clicks walk bubbles 2 to 11, each hidden before its click and shown after it.
        for (int i = 2; i <= 11; i++)
        {
            Assert.False(shown("Bubble" + i));
            click("Next");
            Assert.True(shown("Bubble" + i));
        }
        // The eleventh Next click shows the shake prompt instead of a bubble.
        click("Next");
        Assert.True(shown("Bubble11E"));
        Assert.StartsWith("Prova a moure", promptText());
        // Waiting five frames and clicking the prompt itself must neither bring Next back nor load
        // a scene; only a shake does.
        Assert.False(shown("Next"));
        frames(5);
        Assert.False(shown("Next"));
        click("Bubble11E");
        frames(3);
        Assert.False(shown("Next"));
        Assert.Equal("", scene());

        // An x acceleration of 3 counts as a shake; one frame later Next is back and the prompt
        // text has changed.
        Host.setAcceleration(new Vector3(3, 0, 0));
        frames();
        Assert.True(shown("Next"));
        Assert.StartsWith("Molt bé!", promptText());
        click("Next");
        sceneLoads("Registration");
    }

    [Fact]
    public void introductionStepsBackFromTheShakePromptToMainScene()
    {
        GameControl control = startGame();
        introduction();
        // Eleven clicks on Bubble1 reach the shake prompt just as eleven Next clicks do.
        for (int i = 0; i < 11; i++) click("Bubble1");
        Assert.True(shown("Bubble11E") && !shown("Next"));
        // Previous from the prompt returns to bubble 11 with Next shown, and a later shake must
        // not reopen the prompt.
        click("Previous");
        Assert.True(!shown("Bubble11E") && shown("Next") && shown("Bubble11"));
        frames();
        Host.setAcceleration(new Vector3(3, 0, 0));
        frames(3);
        Assert.False(shown("Bubble11E"));
        // Each Previous hides the current bubble and shows the one before it, from 11 down to 1;
        // Previous on bubble 1 then loads MainScene.
        for (int i = 11; i >= 2; i--)
        {
            click("Previous");
            Assert.False(shown("Bubble" + i));
            Assert.True(shown("Bubble" + (i - 1)));
        }
        Assert.Equal("", scene());
        click("Previous");
        sceneLoads("MainScene");

        // MainScene's objects come again: the kept ones stay the only ones.
        startGame();
        // Unity destroys objects at the end of the frame, so the duplicates from the second start
        // are only gone after this frame.
        frames();
        // The surviving GameControl must be the instance from the first start, not the new one.
        Assert.Same(control, Assert.Single(GameObject.FindGameObjectsWithTag("game")).GetComponent<GameControl>());
        Assert.Single(GameObject.FindGameObjectsWithTag("happyAudio"));
        Assert.Single(GameObject.FindGameObjectsWithTag("sadAudio"));
    }

    /// <summary>
    /// Needs at least three names; relation dropdown values 4, 1 and 3 go to members 1 to 3, and
    /// girl turns on Girl and off Boy.
    /// </summary>
    private void registration(string mail, bool girl, params string[] names)
    {
        GameObject canvas = make("RegistrationScreen", tag: "canvas");
        make<InputField>("Mail", canvas).text = mail;
        make<Toggle>("Girl", canvas).isOn = girl;
        make<Toggle>("Boy", canvas).isOn = !girl;
        int[] relations = { 4, 1, 3 };
        for (int i = 0; i < 3; i++)
        {
            make<InputField>("Name" + (i + 1), canvas).text = names[i];
            make<Dropdown>("Relation" + (i + 1), canvas).value = relations[i];
        }
        button("Next", canvas);
        button("Previous", canvas);
        panel("Error", canvas);
        canvas.AddComponent<RegistrationScreen>();
        frames();
    }

    private static void type(string field, string text) { GameObject.Find(field).GetComponent<InputField>().text = text; }

    [Fact]
    public void registrationSetsTheFamilyAndThePlayerAndOpensTheGirlsAvatar()
    {
        Game game = startGame().getGame();
        registration("anna@escola.cat", true, "Joan", "Maria", "Pau");
        click("Next");
        sceneLoads("Avatar_girl");
        // The mail check is the first request, and it carries the mail as typed.
        Assert.Equal("anna@escola.cat", posted("db_check_mail")[0]["user_mail"]);
        Assert.True(game.getRegistering());
        Assert.Equal("anna@escola.cat", game.getPlayer().getMail());
        // The player id is the part of the mail before the @.
        Assert.Equal("anna", game.getPlayer().getId());
        // Girl gives gender 0; the boy case below gives 1.
        Assert.Equal(0, game.getPlayer().getGender());
        // Dropdown values 4, 1 and 3 must come back as these relation labels with the same values.
        string[] names = { "Joan", "Maria", "Pau" }, relations = { "Avi", "Mare", "Germana" };
        int[] values = { 4, 1, 3 };
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(names[i], game.getFamilyMember(i).getName());
            Assert.Equal(relations[i], game.getFamilyMember(i).getRelation());
            Assert.Equal(values[i], game.getFamilyMember(i).getValue());
        }
        // Registration adds exactly three members, so index 3 is out of range.
        Assert.Throws<ArgumentOutOfRangeException>(() => game.getFamilyMember(3));
    }

    [Fact]
    public void registrationRefusesAnEmptyFieldAndAWrongMailThenABoyGoesOn()
    {
        Game game = startGame().getGame();
        registration("pau@escola.cat", false, "Joan", "", "Pau");
        click("Next");
        // An empty name is rejected on the click itself, and no mail check is posted in the next
        // frames.
        Assert.Equal("Omple tots els camps per continuar!", errorText());
        frames(3);
        Assert.Empty(posted("db_check_mail"));
        // The error hides itself within 3.5 seconds.
        runUntil(() => !shown("Error"), 3.5);

        type("Name2", "Maria");
        // A mail without @ gets its message only after the check completes, so the test waits for
        // Error; the player mail stays null and no scene loads.
        type("Mail", "pau.escola.cat");
        click("Next");
        runUntil(() => shown("Error"));
        Assert.Equal("Aquest correu no és vàlid o ja està registrat!", errorText());
        Assert.Null(game.getPlayer().getMail());
        Assert.Equal("", scene());

        type("Mail", "pau@escola.cat");
        click("Next");
        // After the mail is corrected, the Boy toggle sends the player to the boy avatar scene.
        sceneLoads("Avatar_boy");
        Assert.Equal(1, game.getPlayer().getGender());
        Assert.Equal("Maria", game.getFamilyMember(1).getName());
        Assert.Throws<ArgumentOutOfRangeException>(() => game.getFamilyMember(3));
    }

    [Fact]
    public void registrationOfflineOrWithTheServerDownShowsTheConnectionMessage()
    {
        Game game = startGame().getGame();
        registration("anna@escola.cat", true, "Joan", "Maria", "Pau");
        // With no reachability the message appears on the click itself and registering is never
        // set.
        Host.setReachability(NetworkReachability.NotReachable);
        click("Next");
        Assert.Equal("Si us plau, comprova la connexió a Internet.", errorText());
        Assert.False(game.getRegistering());

        Host.setReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
        // Reachable but with the server stopped, the request fails and the same message appears.
        server.Stop();
        // The panel is still shown from the first attempt; hiding it lets runUntil wait for the
        // second message rather than return at once.
        GameObject.Find("Error").SetActive(false);
        click("Next");
        runUntil(() => shown("Error"));
        Assert.Equal("Si us plau, comprova la connexió a Internet.", errorText());
        Assert.Null(game.getPlayer().getMail());
        // Previous from registration goes back to Introduction.
        click("Previous");
        sceneLoads("Introduction");
    }

    /// <summary>
    /// Three avatar buttons with Girl1 to Girl3 sprites, outlines off and ToggleButton, under a
    /// PanelControl panel, and an AvatarScreen with the Avatar image, Name field, Next, Previous
    /// and Error.
    /// </summary>
    private void avatarScene()
    {
        GameObject choose = make("Choose avatar", tag: "panel");
        choose.AddComponent<PanelControl>();
        for (int i = 1; i <= 3; i++)
        {
            Button b = make<Button>("Avatar" + i, choose);
            b.gameObject.AddComponent<Image>().sprite = Resources.Load<Sprite>("Images/Avatar/Girl" + i);
            b.gameObject.AddComponent<Outline>().enabled = false;
            b.gameObject.AddComponent<ToggleButton>();
        }
        GameObject canvas = make("AvatarScreen", tag: "canvas");
        make<Image>("Avatar", canvas, "image");
        make<InputField>("Name", canvas, "name");
        button("Next", canvas);
        button("Previous", canvas);
        panel("Error", canvas);
        canvas.AddComponent<AvatarScreen>();
        frames();
    }

    /// <summary>
    /// An enabled Outline marks the selected avatar; Avatar1 starts selected.
    /// </summary>
    private static bool outlined(string name) { return GameObject.Find(name).GetComponent<Outline>().enabled; }

    /// <summary>
    /// Sets up the mail, gender 0 and three-member family that a finished registration leaves,
    /// without the registration screen.
    /// </summary>
    private Game registered()
    {
        Game game = startGame().getGame();
        game.getPlayer().setUserConf("anna@escola.cat", 0);
        game.setFamily(new Member("Joan", "Avi", 4, "Avi"), new Member("Maria", "Mare", 1, "Mare"), new Member("Pau", "Germana", 3, "Germana"));
        return game;
    }

    [Fact]
    public void avatarAndNamePostTheNewPlayerFamilyMissionsAndEarthThenDashboard()
    {
        Game game = registered();
        avatarScene();
        Assert.True(outlined("Avatar1"));
        // Selecting Avatar2 moves the outline from Avatar1 to it.
        click("Avatar2");
        Assert.True(!outlined("Avatar1") && outlined("Avatar2"));
        type("Name", "Anna");
        click("Next");
        // Playing is set on the click, before the Dashboard load.
        Assert.True(game.getPlaying());
        // The player joins the family as a fourth member at index 3, with value -1 and the chosen
        // sprite name as image; the image name keeps only the digit.
        Member me = game.getFamilyMember(3);
        Assert.Equal("Anna", me.getName());
        Assert.Equal("Girl2", me.getImage());
        Assert.Equal(-1, me.getValue());
        Assert.Equal("Girl2", game.getPlayer().getAvatar());
        Assert.Equal("2", game.getPlayer().getImageName());
        sceneLoads("Dashboard");

        // Waits for new_ca; the checks below expect the player, member and mission posts to have
        // arrived by then.
        waitPosted("new_ca");
        var player = posted("db_add_player")[0];
        Assert.Equal("anna", player["user_id"]);
        Assert.Equal("anna@escola.cat", player["user_mail"]);
        Assert.Equal("Anna", player["user_name"]);
        Assert.Equal("Girl2", player["user_avatar"]);
        var members = posted("db_add_member");
        // Member ids are the player id followed by indexes 0 to 3, while mission ids run from 1 to
        // 4.
        Assert.Equal(new[] { "anna0", "anna1", "anna2", "anna3" }, members.ConvertAll(m => m["member_id"]));
        Assert.Equal(new[] { "Joan", "Maria", "Pau", "Anna" }, members.ConvertAll(m => m["member_name"]));
        Assert.Equal(new[] { "anna1", "anna2", "anna3", "anna4" }, posted("db_add_mission").ConvertAll(m => m["id_mission"]));
        Assert.Equal("anna", posted("new_ca")[0]["user_id"]);
    }

    [Fact]
    public void editingTheProfileRenamesThePlayerAndUpdatesIt()
    {
        // The registered game already has the player as member 3, so the name field starts filled,
        // Previous is hidden, and index 4 must stay out of range after editing.
        Game game = registeredGame(startGame());
        avatarScene();
        Assert.Equal("Anna", GameObject.Find("Name").GetComponent<InputField>().text);
        Assert.False(shown("Previous"));
        Assert.True(outlined("Avatar1"));
        type("Name", "Anna Maria");
        click("Avatar3");
        click("Next");
        Assert.Equal("Anna Maria", game.getFamilyMember(3).getName());
        Assert.Equal("Girl3", game.getFamilyMember(3).getImage());
        Assert.Throws<ArgumentOutOfRangeException>(() => game.getFamilyMember(4));
        sceneLoads("Dashboard");
        // Editing posts an update and never a new player.
        waitPosted("db_update_player");
        var update = posted("db_update_player")[0];
        Assert.Equal("anna", update["id_player"]);
        Assert.Equal("Anna Maria", update["player_name"]);
        Assert.Equal("Girl3", update["player_avatar"]);
        Assert.Empty(posted("db_add_player"));
    }

    [Fact]
    public void anEmptyNameShowsTheErrorAndSendsNothing()
    {
        Game game = registered();
        avatarScene();
        click("Next");
        Assert.Equal("Introdueix el teu nom per continuar!", errorText());
        frames(5);
        Assert.False(game.getPlaying());
        // Only the click log (ca_dev_inter) may reach the server; nothing from the form.
        Assert.Empty(server.Received().FindAll(r => r.Key != "ca_dev_inter"));
        Assert.Equal("", scene());
        // Previous from the avatar screen returns to Registration.
        click("Previous");
        sceneLoads("Registration");
    }
}
