/*
 * Checks start-up, saving and loading, and the main screen. startGame wakes ServerControl and
 * BDControl with five rooms and five badges. Save, Load and quitting use gameInfo.dat under
 * dataPath, and Load refuses types outside the game. Login opens Introduction or Dashboard
 * depending on the saved game. The coroutine queue runs one routine at a time and skips any
 * routine passed with false.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StartTests : Play
{
    [Fact]
    public void startUpWakesTheControlsWithRoomsBadgesAndTheServerSetting()
    {
        GameControl control = startGame();
        Assert.True(ServerControl.Instance != null && BDControl.Instance != null);
        Game game = control.getGame();
        // The game starts with five rooms and five badges, and the first room has no appliances.
        Assert.Equal(5, game.getRooms().Count);
        Assert.Equal(5, game.getBadges().Count);
        Assert.Empty(game.getRoomAt(0).getAppliances());
        registeredGame(control);
        // Once registered, a captured click is posted with the player id.
        ServerControl.Instance.captureClick("MainScreen", "Login button", System.DateTime.Now);
        waitPosted("ca_dev_inter");
        Assert.Equal("anna", posted("ca_dev_inter")[0]["user_id"]);
    }

    [Fact]
    public void aSavedGameLoadsBackAndQuittingSaves()
    {
        GameControl control = startGame();
        Game game = registeredGame(control);
        game.getMission(2).setUnlocked(true);
        control.Save();
        control.getGame().setPlaying(false);
        // Load replaces the Game object with a new one holding the saved values, so the playing
        // flag cleared after saving comes back true.
        control.Load();
        Assert.NotSame(game, control.getGame());
        Assert.True(control.getGame().getPlaying());
        Assert.Equal("anna", control.getGame().getPlayer().getId());
        Assert.Equal("Maria", control.getGame().getFamilyMember(1).getName());
        Assert.True(control.getGame().getMission(2).isUnlocked());

        // Deleting the file first shows that Application.Quit writes it again.
        File.Delete(dataPath + "/gameInfo.dat");
        Application.Quit();
        Assert.True(Host.quit);
        Assert.True(File.Exists(dataPath + "/gameInfo.dat"));
    }

    [Fact]
    public void theSaveBinderRefusesTypesOutsideTheGame()
    {
        GameControl control = startGame();
        using (FileStream file = File.Create(dataPath + "/gameInfo.dat"))
        {
            new BinaryFormatter().Serialize(file, new Dictionary<string, string> { { "a", "b" } });
        }
        // A file holding a type outside the game makes Load throw instead of loading it.
        Assert.Throws<SerializationException>(() => control.Load());
    }

    private void mainScene()
    {
        GameObject canvas = make("MainScreen", tag: "canvas");
        button("Login button", canvas);
        button("Logout button", canvas);
        panel("Error", canvas);
        canvas.AddComponent<MainScreen>();
    }

    [Fact]
    public void loginOpensIntroductionForANewGameAndDashboardForOneInProgress()
    {
        GameControl control = startGame();
        mainScene();
        click("Login button");
        // A fresh game opens Introduction; once mission 2 is unlocked, Login opens Dashboard.
        sceneLoads("Introduction");

        registeredGame(control).getMission(2).setUnlocked(true);
        mainScene();
        click("Login button");
        sceneLoads("Dashboard");

        // A second start keeps the saved game, and Login opens it.
        control.Save();
        // Host.Reset and a new start must read the saved file back.
        Host.Reset();
        control = startGame();
        mainScene();
        click("Login button");
        sceneLoads("Dashboard");
        Assert.True(control.getGame().getMission(2).isUnlocked());
    }

    [Fact]
    public void loginOfflineShowsTheErrorForThreeSecondsAndLogoutQuits()
    {
        startGame();
        mainScene();
        Host.setReachability(NetworkReachability.NotReachable);
        click("Login button");
        Assert.True(GameObject.Find("Error") != null);
        // The error is still there after 2.5 seconds and gone within 1.5 more, with no scene
        // loaded.
        Host.RunFor(2.5);
        Assert.True(GameObject.Find("Error") != null);
        runUntil(() => GameObject.Find("Error") == null, 1.5);
        Assert.Equal("", SceneManager.GetActiveScene().name);

        // Logout quits and saves the file.
        click("Logout button");
        Assert.True(Host.quit);
        Assert.True(File.Exists(dataPath + "/gameInfo.dat"));
    }

    /// <summary>
    /// Logs its start, yields until the end of the frame, then logs its end, so the log shows
    /// whether routines overlap.
    /// </summary>
    private IEnumerator step(List<string> log, string name)
    {
        log.Add(name + " start");
        yield return new WaitForEndOfFrame();
        log.Add(name + " end");
    }

    [Fact]
    public void theQueueRunsOneCoroutineAtATimeInOrderAndNoneWithAFalseFlag()
    {
        GameControl control = startGame();
        List<string> log = new List<string>();
        control.getCoroutineQ().Run(step(log, "a"), true);
        control.getCoroutineQ().Run(step(log, "b"), false);
        control.getCoroutineQ().Run(step(log, "c"), true);
        // Run starts the first routine immediately; the one passed false never runs, and c starts
        // only after a has ended.
        Assert.Equal(new[] { "a start" }, log);
        frames(3);
        Assert.Equal(new[] { "a start", "a end", "c start", "c end" }, log);
    }
}
