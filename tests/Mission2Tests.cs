/*
 * Tests mission 2, where the player marks each behaviour of the selected family member as good or
 * bad, confirms, and then talks about that member with the Earth. begin() makes a registered game
 * with the chosen member, and scene() recreates the four behaviour panels and the controls
 * Mission2Screen uses. confirm() and say() drive the confirmation and chat steps. The tests follow
 * the panels shown for a member's value, the saved actions, the real and stated green answers, the
 * points queued for Score and the requests posted.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Mission2Tests : Play
{
    private Game game;

    /// <summary>The game with a registered family, mission 2 on the given member (0 Joan adult, 2 Pau child).</summary>
    private Game begin(int member)
    {
        game = registeredGame(startGame());
        game.getMission(2).setCurrentSelection(member);
        return game;
    }

    /// <summary>A behaviour button: Image, Button, the good sentence (tagged selectedC) and the bad one.</summary>
    private static void behaviour(GameObject panel, string good, string bad)
    {
        GameObject b = make(good, panel);
        b.AddComponent<Image>();
        b.AddComponent<Button>();
        // Only the good sentence starts tagged selectedC; each click swaps the tag and the visible
        // text between the two sentences.
        make<Text>("Good", b, "selectedC").text = good;
        make<Text>("Bad", b).text = bad;
        b.AddComponent<SelectButton>();
    }

    /// <summary>The Mission2 scene: the member, the four panels of behaviours, the buttons, the message, the Earth chat.</summary>
    private static GameObject scene()
    {
        GameObject canvas = make("Mission2Screen", tag: "canvas");
        make<Image>("Member image", canvas);
        make<Text>("Label member", canvas);
        GameObject c1 = make("Children actions", canvas), c2 = make("Children actions 2", canvas);
        GameObject a1 = make("Adult actions", canvas), a2 = make("Adult actions 2", canvas);
        // The children panels hold three behaviours and the adult panels two, so a confirmed child
        // saves three actions and an adult two.
        behaviour(c1, "Apaga el llum", "Deixa el llum encès");
        behaviour(c1, "Tanca la nevera", "Deixa la nevera oberta");
        behaviour(c2, "Apaga la tele", "Deixa la tele encesa");
        behaviour(a1, "Renta amb aigua freda", "Renta amb aigua calenta");
        behaviour(a2, "Apaga l'ordinador", "Deixa l'ordinador encès");
        button("Next", canvas);
        button("Previous", canvas);
        confirmPanel(canvas);
        GameObject green = make("GreenB", canvas);
        make<Text>("QuestionG", green);
        button("End", canvas);
        panel("Error", canvas);
        earthChat(canvas);
        canvas.AddComponent<Mission2Screen>();
        frames();
        return canvas;
    }

    /// <summary>Next to the last panel, Next, Ok: the choices are saved and the Earth opens.</summary>
    private void confirm()
    {
        // Two clicks on Next pass both panels, after which Ok confirms the message.
        click("Next");
        click("Next");
        click("Ok");
        runUntil(() => shown("UserT"));
    }

    private void say(string sentence)
    {
        // Each sentence queues the reply and then a motivation of +5, which runs once the reply is read.
        int before = posted("ca_inter").Count;
        GameObject.Find("UserT").GetComponent<InputField>().text = sentence;
        click("SendText");
        // The wait ends once the +5 motivation updates outnumber the chat posts counted before
        // this sentence was sent.
        runUntil(() => posted("ca_update_e").FindAll(f => f["change"] == "5").Count > before);
    }

    [Fact]
    public void behavioursConfirmedAreSavedAndPostedTheChatRecordsTheGreenAnswerAndEndScores()
    {
        begin(2);
        scene();
        Assert.Equal("Pau", GameObject.Find("Label member").GetComponent<Text>().text);
        Assert.Equal("Germà", GameObject.Find("Member image").GetComponent<Image>().sprite.name);
        // Each click turns a behaviour from good to bad. Here the light and the TV become bad and
        // the fridge stays good, which is one good out of three, so the real green is No.
        click("Apaga el llum");
        click("Next");
        click("Apaga la tele");
        click("Next");
        Assert.True(shown("Message"));
        click("Ok");

        Member pau = game.getFamilyMember(2);
        Assert.Equal(3, pau.getActions().Count);
        Assert.Equal("No", pau.getRealGreen());
        waitPosted("db_add_action", 3);
        // A behaviour turned bad is posted with its bad sentence and correct as False.
        Assert.Contains(posted("db_add_action"), f => f["id_member"] == "anna2" && f["sentence"] == "Deixa la tele encesa" && f["correct"] == "False");
        Assert.Contains(posted("db_add_action"), f => f["sentence"] == "Tanca la nevera" && f["correct"] == "True");
        waitPosted("ca_inter");
        Dictionary<string, string> open = posted("ca_inter")[0];
        // The chat opens at access point 1 with the member's name and relation as shown on screen.
        Assert.Equal("1", open["access_point"]);
        Assert.Equal("Pau", open["person_name"]);
        Assert.Equal("Germà", open["person_relation"]);
        runUntil(() => shown("UserT"));
        Assert.StartsWith("Parlem de Pau", GameObject.Find("EarthText").GetComponent<Text>().text);

        // This sentence records Sí and keeps the whole sentence as the reason.
        say("Sí, perquè apaga els llums");
        Assert.Equal("Sí", pau.getGreen());
        Assert.Equal("Sí, perquè apaga els llums", pau.getWhyGreen());

        click("End");
        sceneLoads("Score");
        // Ending an on-time mission queues 6 points and posts the member's stated and real green
        // answers with the reason.
        Assert.Equal(6f, game.getPlayer().getPointsToAdd());
        waitPosted("db_add_behavior");
        Dictionary<string, string> b = posted("db_add_behavior")[0];
        Assert.Equal(new[] { "anna2", "Sí", "No", "Sí, perquè apaga els llums" }, new[] { b["id_member"], b["green"], b["real_green"], b["why_green"] });
    }

    [Fact]
    public void childrenGetTheChildrenPanelsAdultsTheAdultsAndPreviousGoesBackToSelectPerson()
    {
        begin(0);
        // Values -1, 2 and 3 get the children panels, and every other value gets the adult ones.
        // At start only the first panel shows, with no message or green question.
        foreach (int value in new[] { -1, 0, 1, 2, 3, 4, 5 })
        {
            game.getFamilyMember(0).setValue(value);
            GameObject canvas = scene();
            bool child = value == -1 || value == 2 || value == 3;
            Assert.Equal(child, shown("Children actions"));
            Assert.Equal(!child, shown("Adult actions"));
            Assert.False(shown("Children actions 2") || shown("Adult actions 2") || shown("Message") || shown("GreenB"));
            Object.DestroyImmediate(canvas);
        }
        foreach (string first in new[] { "Children actions", "Adult actions" })
        {
            game.getFamilyMember(0).setValue(first == "Adult actions" ? 0 : 2);
            // The active scene is set to Mission2 so that a Previous which stays within the screen
            // can be told apart from one that loads SelectPerson.
            SceneManager.setActiveScene("Mission2");
            scene();
            click("Next");
            Assert.True(shown(first + " 2") && shown(first));
            click("Next");
            Assert.True(shown("Message"));
            click("Cancel");
            Assert.False(shown("Message"));
            // Previous on the second panel goes back to the first without leaving the scene, and a
            // second Previous loads SelectPerson.
            click("Previous");
            Assert.False(shown(first + " 2"));
            Assert.True(shown(first));
            frames();
            Assert.Equal("Mission2", SceneManager.GetActiveScene().name);
            click("Previous");
            sceneLoads("SelectPerson");
        }
    }

    [Fact]
    public void aBehaviourTogglesBetweenGoodAndBadAndIsDisabledOnceTheMemberHasActions()
    {
        begin(0);
        scene();
        GameObject b = GameObject.Find("Renta amb aigua freda");
        Text[] texts = b.GetComponentsInChildren<Text>();
        // The good text shows first, and each click swaps which text is enabled and moves the tag
        // between selectedC and selectedI.
        Assert.True(texts[0].enabled);
        Assert.False(texts[1].enabled);
        click("Renta amb aigua freda");
        Assert.Equal(new[] { "Untagged", "selectedI" }, new[] { texts[0].tag, texts[1].tag });
        Assert.True(texts[1].enabled && !texts[0].enabled);
        click("Renta amb aigua freda");
        Assert.Equal(new[] { "selectedC", "Untagged" }, new[] { texts[0].tag, texts[1].tag });
        Assert.True(texts[0].enabled && !texts[1].enabled);

        // Member 1 already has an action, so the rebuilt screen disables the behaviour buttons and
        // a click marks nothing as bad.
        game.getFamilyMember(1).addAction(new Action("Apaga el llum", true));
        game.getMission(2).setCurrentSelection(1);
        Object.DestroyImmediate(GameObject.Find("Mission2Screen"));
        scene();
        click("Renta amb aigua freda");
        Assert.False(GameObject.Find("Renta amb aigua freda").GetComponent<Button>().enabled);
        Assert.Empty(GameObject.FindGameObjectsWithTag("selectedI"));
    }

    [Fact]
    public void theRealGreenIsYesForMoreGoodAndHalfForEven()
    {
        // Joan, an adult, keeps both behaviours good; more good than bad gives Sí, and the chat's
        // closing sentence says força responsable.
        begin(0);
        GameObject canvas = scene();
        confirm();
        Assert.Equal("Sí", game.getFamilyMember(0).getRealGreen());
        Assert.Contains("força responsable", posted("ca_inter")[0]["end_sentence"]);
        Object.DestroyImmediate(canvas);

        game.getMission(2).setCurrentSelection(1);
        scene();
        // One of the two behaviours turned bad gives an even split, recorded as Mig.
        click("Renta amb aigua freda");
        confirm();
        Assert.Equal("Mig", game.getFamilyMember(1).getRealGreen());
        Assert.Equal(2, game.getFamilyMember(1).getActions().Count);
    }

    [Fact]
    public void theChatRecordsANoWithItsReasonAndAYesWithoutOneAndClosingItEndsTheMission()
    {
        begin(0);
        scene();
        confirm();
        Member joan = game.getFamilyMember(0);
        say("No, perquè deixa el llum encès");
        Assert.Equal("No", joan.getGreen());
        Assert.Equal("No, perquè deixa el llum encès", joan.getWhyGreen());
        // A yes without a reason changes the answer but leaves the earlier reason in place.
        say("Doncs sí");
        Assert.Equal("Sí", joan.getGreen());
        Assert.Equal("No, perquè deixa el llum encès", joan.getWhyGreen());
        say("no");
        Assert.Equal("No", joan.getGreen());

        // Closing the chat ends the mission like End: it queues 6 points, posts the last answer No
        // with the earlier reason, and posts a ca_update_emax change of -1.
        click("ExitXat");
        sceneLoads("Score");
        Assert.Equal(6f, game.getPlayer().getPointsToAdd());
        waitPosted("db_add_behavior");
        Dictionary<string, string> b = posted("db_add_behavior")[0];
        Assert.Equal(new[] { "anna0", "No", "Sí", "No, perquè deixa el llum encès" }, new[] { b["id_member"], b["green"], b["real_green"], b["why_green"] });
        Assert.Equal("-1", posted("ca_update_emax")[0]["change"]);
    }

    [Fact]
    public void offlineOkAndEndShowTheErrorAndPostNothingLateGivesLessPoints()
    {
        begin(0);
        game.getMission(2).setOnTime(false);
        scene();
        // Offline, the confirmation shows the error instead of the message or the chat, and no
        // actions are saved.
        Host.setReachability(NetworkReachability.NotReachable);
        click("Next");
        click("Next");
        click("Ok");
        Assert.True(shown("Error"));
        Assert.False(shown("Message") || shown("BluePanel"));
        Assert.Empty(game.getFamilyMember(0).getActions());
        // The error hides itself within 3.5 seconds, and End while offline shows it again.
        runUntil(() => !shown("Error"), 3.5);
        click("End");
        Assert.True(shown("Error"));

        Host.setReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
        click("Next");
        click("Ok");
        runUntil(() => shown("UserT"));
        Host.setReachability(NetworkReachability.NotReachable);
        click("End");
        // Offline, End closes the chat but neither loads Score nor queues points.
        Assert.False(shown("BluePanel") || shown("UserT"));
        frames();
        Assert.Equal("", SceneManager.GetActiveScene().name);
        Assert.Equal(0f, game.getPlayer().getPointsToAdd());

        Host.setReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
        click("End");
        sceneLoads("Score");
        // The mission is late, so 3.6 points are queued, 60 percent of the 6 on-time points; one
        // behaviour and the two adult actions are posted.
        Assert.Equal(3.6f, game.getPlayer().getPointsToAdd());
        waitPosted("db_add_behavior");
        Assert.Single(posted("db_add_behavior"));
        Assert.Equal(2, posted("db_add_action").Count);
    }
}
