/*
 * Drives Mission 4, a questionnaire answered for one family member. There are five shared panels,
 * then three adult panels or one children's panel. On the first two panels, the choice's Sí or No
 * reveals one of two follow-ups. Next refuses while a visible question is unanswered and shows a
 * Warning that clears after about two seconds. The last Next opens the confirm dialog, whose Ok
 * saves, posts and scores the answers unless offline. The helpers address toggles by position
 * among active ToggleGroups, so hidden follow-ups never count.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Mission4Tests : Play
{
    private Game game;

    /// <summary>A question: a ToggleGroup carrying the question's Text, with a Toggle (and its label) per answer.</summary>
    private static void question(GameObject panel, string text, params string[] answers)
    {
        GameObject g = make("Question", panel);
        g.AddComponent<ToggleGroup>();
        g.AddComponent<Text>().text = text;
        foreach (string a in answers)
            make<Text>("Label", make("Toggle", g).AddComponent<Toggle>().gameObject).text = a;
    }

    /// <summary>The Mission4 scene for the family member at idx, as SelectPerson leaves it.</summary>
    private void scene(int idx)
    {
        // idx is stored as the mission's current selection and picks the family member that
        // registeredGame set up.
        game = registeredGame(startGame());
        game.getMission(4).setCurrentSelection(idx);
        GameObject canvas = make("Mission4", tag: "canvas");
        make<Image>("Member image", canvas);
        make<Text>("Label member", canvas);
        for (int n = 1; n <= 2; n++)
        {
            // Shared panels 1 and 2 get three groups: the choice and its yes and no follow-ups.
            // Every other panel gets two. All panels are built active, and the screen decides what
            // to show.
            GameObject p = make("Both questions " + n, canvas);
            question(p, "P" + n, "Sí", "No");
            question(p, "P" + n + " sí", "Molt", "Poc");
            question(p, "P" + n + " no", "Mai", "A vegades");
        }
        foreach (string name in new[] { "Both questions 3", "Both questions 4", "Both questions 5", "Adult questions 1", "Adult questions 2", "Adult questions 3", "Children questions 1" })
        {
            GameObject p = make(name, canvas);
            question(p, name + " a", "Sí", "No");
            question(p, name + " b", "Sí", "No");
        }
        button("Next", canvas);
        button("Previous", canvas);
        confirmPanel(canvas);
        panel("Warning", canvas);
        earthChat(canvas);
        canvas.AddComponent<Mission4Screen>();
        frames();
    }

    private static Toggle toggle(string panelName, int group, int answer)
    {
        // GetComponentsInChildren skips inactive objects, so group and answer count only what is
        // on screen. Group 1 is therefore whichever follow-up the choice revealed.
        return GameObject.Find(panelName).GetComponentsInChildren<ToggleGroup>()[group].GetComponentsInChildren<Toggle>()[answer];
    }

    /// <summary>Answers the panel's first question with the given choice and the next visible one with its first answer.</summary>
    private static void answer(string panelName, int choice = 0)
    {
        toggle(panelName, 0, choice).isOn = true;
        toggle(panelName, 1, 0).isOn = true;
    }

    private static void answerAndNext(params string[] panels)
    {
        foreach (string p in panels)
        {
            answer(p);
            click("Next");
            // The panel's name is the assertion message, identifying which panel's Next warned.
            Assert.False(shown("Warning"), p);
        }
    }

    private static readonly string[] shared = { "Both questions 1", "Both questions 2", "Both questions 3", "Both questions 4", "Both questions 5" };

    [Fact]
    public void anAdultAnswersEightPanelsAndTheAnswersAreSavedPostedAndScored()
    {
        scene(0);
        Assert.Equal("Joan", GameObject.Find("Label member").GetComponent<Text>().text);
        Assert.Equal("Pare", GameObject.Find("Member image").GetComponent<Image>().sprite.name);
        // At the start only the first shared panel is visible.
        Assert.False(shown("Both questions 2") || shown("Adult questions 1") || shown("Children questions 1") || shown("Message"));

        // The first question's choice shows its own follow-up; changing it swaps them.
        toggle("Both questions 1", 0, 0).isOn = true;
        Assert.Equal("P1 sí", GameObject.Find("Both questions 1").GetComponentsInChildren<ToggleGroup>()[1].GetComponent<Text>().text);
        toggle("Both questions 1", 0, 0).isOn = false;
        toggle("Both questions 1", 0, 1).isOn = true;
        string[] visible = GameObject.Find("Both questions 1").GetComponentsInChildren<ToggleGroup>().Select(g => g.GetComponent<Text>().text).ToArray();
        // Switching the choice to No hides P1 sí and shows P1 no.
        Assert.Equal(new[] { "P1", "P1 no" }, visible);
        toggle("Both questions 1", 1, 1).isOn = true;
        click("Next");
        Assert.True(shown("Both questions 2"));
        answer("Both questions 2", 0);
        Assert.Equal("P2 sí", GameObject.Find("Both questions 2").GetComponentsInChildren<ToggleGroup>()[1].GetComponent<Text>().text);
        click("Next");

        answerAndNext("Both questions 3", "Both questions 4", "Both questions 5");
        Assert.True(shown("Adult questions 1"));
        Assert.False(shown("Children questions 1"));
        answerAndNext("Adult questions 1", "Adult questions 2");
        Assert.False(shown("Message"));
        answerAndNext("Adult questions 3");
        Assert.True(shown("Message"));

        click("Ok");
        // Ok sets the 9 points at once, and Score loads over the following frames.
        Assert.Equal(9f, game.getPlayer().getPointsToAdd());
        sceneLoads("Score");
        var answers = game.getFamilyMember(0).getAnswers();
        // Eight panels of two answered questions give 16 answers. The visible follow-up counts as
        // one of each pair, so P1 no is answer 1 and P2 sí is answer 3.
        Assert.Equal(16, answers.Count);
        Assert.Equal("P1 no", answers[1].getQuestion());
        Assert.Equal("A vegades", answers[1].getAnswer());
        Assert.Equal("P2 sí", answers[3].getQuestion());
        Assert.Equal("Adult questions 3 b", answers[15].getQuestion());
        waitPosted("db_add_answer", 16);
        var posts = posted("db_add_answer");
        // id_member is anna followed by the member's index, which is 0 here.
        Assert.All(posts, p => Assert.Equal("anna0", p["id_member"]));
        Assert.Contains(posts, p => p["question"] == "P1" && p["response"] == "No");
        Assert.Contains(posts, p => p["question"] == "P1 no" && p["response"] == "A vegades");
        // Only panels on the adult path are saved, so no children's question is posted.
        Assert.DoesNotContain(posts, p => p["question"].StartsWith("Children"));
        waitPosted("ca_points_rec");
        Assert.Equal("9", posted("ca_points_rec")[0]["points_to_add"]);
    }

    [Fact]
    public void aChildGoesFromTheSharedPanelsToOneChildPanelAndALateMissionGivesFewerPoints()
    {
        scene(2);
        game.getMission(4).setOnTime(false);
        answerAndNext(shared);
        Assert.True(shown("Children questions 1"));
        Assert.False(shown("Adult questions 1"));
        answerAndNext("Children questions 1");
        Assert.True(shown("Message"));

        // Cancel closes the dialog; Previous from the end goes back to the last shared panel.
        click("Cancel");
        Assert.False(shown("Message"));
        click("Previous");
        Assert.False(shown("Children questions 1"));
        Assert.True(shown("Both questions 5"));
        click("Next");
        Assert.True(shown("Children questions 1"));
        click("Next");
        Assert.True(shown("Message"));

        click("Ok");
        // The late child's six panels add 5.4 points.
        Assert.Equal(5.4f, game.getPlayer().getPointsToAdd());
        sceneLoads("Score");
        // Six panels of two give 12 answers, and the last comes from the children's panel.
        Assert.Equal(12, game.getFamilyMember(2).getAnswers().Count);
        Assert.Equal("Children questions 1 b", game.getFamilyMember(2).getAnswers()[11].getQuestion());
        waitPosted("db_add_answer", 12);
        Assert.All(posted("db_add_answer"), p => Assert.Equal("anna2", p["id_member"]));
        Assert.DoesNotContain(posted("db_add_answer"), p => p["question"].StartsWith("Adult"));
    }

    [Fact]
    public void anUnansweredQuestionWarnsForTwoSecondsAndPreviousStepsBackToSelectPerson()
    {
        scene(3);
        click("Next");
        Assert.True(shown("Warning"));
        Assert.Equal("Has de marcar una resposta en totes les preguntes!", GameObject.Find("Warning").GetComponentInChildren<Text>().text);
        Assert.False(shown("Both questions 2"));
        // The warning still shows at 1.5 seconds and is gone within one more second.
        Host.RunFor(1.5);
        Assert.True(shown("Warning"));
        runUntil(() => !shown("Warning"), 1);

        // The choice alone is not enough: its follow-up needs an answer too.
        toggle("Both questions 1", 0, 0).isOn = true;
        click("Next");
        Assert.True(shown("Warning"));
        Assert.False(shown("Both questions 2"));
        toggle("Both questions 1", 1, 0).isOn = true;
        click("Next");
        Assert.True(shown("Both questions 2"));

        // Previous first steps back one panel. From the first panel it leaves for SelectPerson,
        // and the frame in between confirms that has not happened yet.
        click("Previous");
        Assert.False(shown("Both questions 2"));
        Assert.True(shown("Both questions 1"));
        frames();
        Assert.NotEqual("SelectPerson", SceneManager.GetActiveScene().name);
        click("Previous");
        sceneLoads("SelectPerson");
    }

    [Fact]
    public void okOfflineWarnsAndSavesNothing()
    {
        scene(1);
        answerAndNext(shared);
        answerAndNext("Adult questions 1", "Adult questions 2", "Adult questions 3");
        Host.setReachability(NetworkReachability.NotReachable);
        // Offline, Ok closes the dialog and warns about the connection instead of saving.
        click("Ok");
        Assert.False(shown("Message"));
        Assert.Equal("Comprova la connexió a Internet!", GameObject.Find("Warning").GetComponentInChildren<Text>().text);
        // Five frames give any save or post time to appear before the checks that nothing
        // happened.
        frames(5);
        Assert.Empty(game.getFamilyMember(1).getAnswers());
        Assert.Equal(0f, game.getPlayer().getPointsToAdd());
        Assert.NotEqual("Score", SceneManager.GetActiveScene().name);
        Assert.Empty(posted("db_add_answer"));
    }
}
