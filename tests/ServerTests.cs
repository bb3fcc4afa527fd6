/*
 * Tests of the server-backed features: the Earth chat opened by a shake, a chat request that
 * fails, ServerControl's need, state and motivation replies, the ranking list, the ca_dev_inter
 * interaction log, and BDControl posts retried while the server is stopped. Scenes are built with
 * the Play helpers. Requests are made to fail by stopping the server object and succeed again by
 * starting it. Results are read through posted and waitPosted by route name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The Earth chat, the ranking, the interaction log and records sent again,
// all against the server stand-in.
public class ServerTests : Play
{
    // The ranking scene: the Earth chat, Previous, the loading panel and, with rows, the
    // Positions list whose Images come in pairs (frame with Outline, row with score and name).
    private RankingScreen rankingScene(int rows = 0)
    {
        GameObject canvas = make("RankingScreen", tag: "canvas");
        earthChat(canvas);
        button("Previous", canvas);
        panel("LoadingP", canvas);
        if (rows > 0)
        {
            GameObject positions = make("Positions", canvas);
            for (int i = 0; i < rows; i++)
            {
                GameObject frame = make("Frame" + i, positions);
                frame.AddComponent<Image>();
                frame.AddComponent<Outline>();
                GameObject row = make<Image>("Row" + i, frame).gameObject;
                make<Text>("Score", row);
                make<Text>("Name", row);
            }
            // Scroll is only added when there are rows to scroll.
            canvas.AddComponent<Scroll>();
        }
        return canvas.AddComponent<RankingScreen>();
    }

    private void badgesScene()
    {
        GameObject canvas = make("BadgesScreen", tag: "canvas");
        earthChat(canvas);
        button("Previous", canvas);
        for (int i = 1; i <= 5; i++) make<Image>("Badge" + i, canvas);
        canvas.AddComponent<BadgesScreen>();
    }

    private static Text text(string name) { return GameObject.Find(name).GetComponent<Text>(); }

    // Shakes from the second frame: the screens read the accelerometer from their 6th Update on.
    private static void shake()
    {
        // Frame 1 runs with no acceleration; frames 2 to 5 hold the shake without opening the
        // chat, and frame 6 opens it. The acceleration is then cleared so no second shake follows.
        frames(1);
        Host.setAcceleration(new Vector3(3, 0, 0));
        frames(4);
        Assert.False(shown("EarthBig"));
        frames(1);
        Host.setAcceleration(Vector3.zero);
    }

    /// <summary>
    /// SendText must clear the input at once; the reply arrives later, so the helper waits for
    /// EarthText to match it.
    /// </summary>
    private void say(string sentence, string reply)
    {
        GameObject.Find("UserT").GetComponent<InputField>().text = sentence;
        click("SendText");
        Assert.Equal("", GameObject.Find("UserT").GetComponent<InputField>().text);
        runUntil(() => text("EarthText").text == reply);
    }

    [Fact]
    public void aShakeOpensTheEarthChatWhichRepliesAndClosesOnGoodbye()
    {
        Game game = registeredGame(startGame());
        rankingScene();
        shake();
        // Right after the shake the big Earth and its panel show with exactly the SmallN trigger,
        // but the input appears only later.
        Assert.True(shown("EarthBig") && shown("BluePanel") && !shown("UserT"));
        Animator anim = GameObject.Find("EarthBig").GetComponent<Animator>();
        Assert.Equal(new[] { "SmallN" }, anim.triggers);
        runUntil(() => shown("UserT") && shown("SendText") && shown("ExitXat"));
        Assert.Equal("Hola! Sóc la Terra.\n\nCom estàs avui?", text("EarthText").text);
        // The opening request sends NULL as its sentence.
        Assert.Equal("NULL", posted("ca_inter")[0]["user_sentence"]);

        // Motivation 70 on the server: the next reply brings mood 0, the change animation and sound.
        ServerControl.Instance.updateMotivation("15");
        AudioSource happy = GameObject.Find("HappySound").GetComponent<AudioSource>();
        AudioSource sad = GameObject.Find("SadSound").GetComponent<AudioSource>();
        // The mood change from this reply shows through the Update integer (100) and the happy
        // sound, without a new trigger.
        int triggers = anim.triggers.Count;
        say("Sí, estic bé", "Que bé!\n\nExplica'm més coses!");
        Assert.Equal(100, anim.integers["Update"]);
        Assert.Equal(0, game.getEarth().getMood());
        Assert.Equal(1, happy.played);
        Assert.Equal(triggers, anim.triggers.Count);

        say("No, malament", "Vaja, em sap greu.\n\nExplica'm més coses!");
        // A sad reply fires Cry and plays the sad sound once.
        Assert.Equal("Cry", anim.triggers.Last());
        Assert.Equal(1, sad.played);

        // The goodbye hides the input on the next frame, keeps the Earth shown for at least 3
        // seconds, removes it within one more second, and then posts ca_cancel.
        say("Adéu", "Adéu!\n\nFins aviat!");
        frames(1);
        Assert.True(game.getEarth().isClosing());
        Assert.False(shown("UserT") || shown("SendText"));
        Host.RunFor(3);
        Assert.True(shown("EarthBig"));
        runUntil(() => !shown("EarthBig") && !shown("BluePanel") && !shown("EarthText"), 1);
        waitPosted("ca_cancel");
        Assert.False(game.getEarth().isOpened() || game.getEarth().isClosing());
    }

    [Fact]
    public void aChatReplyThatFailsSaysSoClosesAndTheNextOpeningCancelsTheTaskFirst()
    {
        Game game = registeredGame(startGame());
        RankingScreen screen = rankingScene();
        frames(1);
        // Stopping the server before toBigEarth makes the opening request fail, which shows the
        // retry message and starts closing.
        server.Stop();
        screen.toBigEarth();
        runUntil(() => game.getEarth().isClosing());
        Assert.Equal("Si us plau, parla amb mi d'aquí uns moments.", text("EarthText").text);
        server.Start();
        // Waits up to 4 seconds for that close to finish before opening again with the server up.
        runUntil(() => !shown("EarthBig"), 4);
        screen.toBigEarth();
        runUntil(() => shown("UserT") && posted("ca_inter").Count == 1 && server.Received().Last().Key == "ca_update_e");
        // The close cancels and lowers motivation; the opening after a failure cancels again first.
        Assert.Equal(new[] { "ca_cancel", "ca_update_e", "ca_cancel", "ca_inter", "ca_update_e" }, server.Received().Select(r => r.Key).TakeLast(5));
        // After the successful reopening the restart counter is back to 0.
        Assert.Equal(0, game.getEarth().getRestart());
    }

    [Fact]
    public void theStateNeedAndMotivationRepliesSetTheEarth()
    {
        Game game = registeredGame(startGame());
        Animator anim = make<Animator>("EarthSmall");
        // A zero interval for ATTENTION lets checkEarthNeed report the need in this run.
        server.setNeedInterval("ATTENTION", TimeSpan.Zero);
        ServerControl.Instance.updateMotivation("-30");
        ServerControl.Instance.updateEarthState(anim);
        ServerControl.Instance.checkEarthNeed("ATTENTION");
        // END_GAME is checked with the end need already set, and the wait below requires it to be
        // cleared.
        game.getEarth().setEndNeed(true);
        ServerControl.Instance.checkEarthNeed("END_GAME");
        runUntil(() => game.getEarth().getNeed() && !game.getEarth().getEndNeed());
        // A motivation of -30 gives mood 2 and the SmallS trigger.
        Assert.Equal(2, game.getEarth().getMood());
        Assert.Equal(new[] { "SmallS" }, anim.triggers);

        game.getEarth().setUMotivation(0);
        // The .5 in this value checks that it is read as a float when checkMotivation copies the
        // server value into uMotivation.
        ServerControl.Instance.updateMotivation("50.5");
        ServerControl.Instance.checkMotivation();
        runUntil(() => game.getEarth().getUMotivation() == 70.5f);
        // updateEarthState accepts a null animator and still sets the mood.
        ServerControl.Instance.updateEarthState(null);
        runUntil(() => game.getEarth().getMood() == 0);
    }

    /// <summary>
    /// Adds another player with a score by posting the form directly to the server's db_add_player
    /// route.
    /// </summary>
    private void postPlayer(string id, string name, int score)
    {
        using HttpClient http = new HttpClient();
        var form = new FormUrlEncodedContent(new Dictionary<string, string> {
            { "user_id", id }, { "user_name", name }, { "user_score", score.ToString() }, { "user_avatar", "Avatar2" } });
        Assert.True(http.PostAsync(url + "db_add_player", form).Result.IsSuccessStatusCode);
    }

    [Fact]
    public void theRankingListsThePlayersHighestFirstAndOutlinesThePlayersOwnRow()
    {
        Game game = registeredGame(startGame());
        // The expected row below shows these 12 points as 120000 kWh.
        game.getPlayer().setPoints(12);
        // The player's own record must be posted before the other two.
        BDControl.Instance.startPostInit();
        waitPosted("db_add_player");
        postPlayer("berta", "Berta", 300000);
        postPlayer("carles", "Carles", 50000);
        rankingScene(5);
        Assert.True(shown("LoadingP"));
        runUntil(() => !shown("LoadingP"));
        GameObject positions = GameObject.Find("Positions");
        // Only three of the five rows are filled; GetComponentsInChildren skips inactive objects
        // by default, so the two unused rows must be hidden.
        Assert.Equal(new[] { "300000 kWh", "Berta", "120000 kWh", "Anna", "50000 kWh", "Carles" },
            positions.GetComponentsInChildren<Text>().Select(t => t.text));
        Assert.Equal(new[] { "Frame0", "Frame1", "Frame2" }, positions.GetComponentsInChildren<Outline>().Select(o => o.name));
        // The player's own row, second by score, has an outline distance of 10; the others have 1.
        Assert.Equal(new[] { 1f, 10f, 1f }, positions.GetComponentsInChildren<Outline>().Select(o => o.effectDistance.x));
        Assert.Equal("Avatar1", GameObject.Find("Row1").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void clicksTouchesAndShakesOfARegisteredPlayerAreLoggedAndNoneWithoutAnId()
    {
        // A device whose locale writes 10,5 and 03.04.05.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fi-FI");
        GameControl control = startGame();
        // The first pass runs with no registered player, the second after registering. Only three
        // entries are expected, so the first pass must log nothing.
        for (int pass = 0; pass < 2; pass++)
        {
            if (pass == 1) registeredGame(control);
            badgesScene();
            shake();
            Assert.True(shown("EarthBig"));
            // A touch that begins at (10.5, 20) and then moves; only its start point appears in
            // the log.
            Host.setTouches(new Touch(TouchPhase.Began, new Vector2(10.5f, 20)), new Touch(TouchPhase.Moved, new Vector2(1, 1)));
            frames(1);
            Host.setTouches();
            click("Previous");
            sceneLoads("Dashboard");
        }
        waitPosted("ca_dev_inter", 3);
        // Extra time shows that no fourth entry arrives.
        Host.RunFor(0.3);
        var log = posted("ca_dev_inter");
        // Type 2 is the shake, 0 the touch and 1 the Previous click, in the order they happened.
        Assert.Equal(new[] { "2", "0", "1" }, log.Select(f => f["type"]));
        Assert.All(log, f => Assert.Equal("anna", f["user_id"]));
        Assert.All(log, f => Assert.Equal("BadgesScreen", f["screen_id"]));
        // Under fi-FI the number and time must still use a dot and the year/month/day pattern, so
        // logging cannot follow the current culture.
        Assert.Equal("10.5", log[1]["x_pos"]);
        Assert.All(log, f => Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d$", f["time"]));
        Assert.Equal("Previous", log[2]["button_id"]);
    }

    [Fact]
    public void aRecordSentWhileTheServerIsDownLandsOnceItIsUp()
    {
        registeredGame(startGame());
        server.Stop();
        BDControl.Instance.startUpdatePlayer();
        BDControl.Instance.startPostMember(2);
        // Nothing may arrive while stopped; both records are sent once the server starts.
        Host.RunFor(0.5);
        Assert.Empty(server.Received());
        server.Start();
        waitPosted("db_add_member");
        Host.RunFor(0.5);
        // Retrying must not duplicate a record. The member id is the player id followed by index
        // 2.
        Assert.Single(posted("db_update_player"));
        Assert.Equal("anna2", Assert.Single(posted("db_add_member"))["member_id"]);
    }
}
