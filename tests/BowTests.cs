/*
 * Drives the bow game in GameScene end to end and checks what it builds, fires, counts, saves and
 * prints. Each test reaches GameScene through LoadingScene on a chosen level, then feeds it mouse
 * drags, key holds, waits and clicks as text commands. It then checks scene objects,
 * GameController counters, saved data and the printed "audio: " lines. StartLevel writes the level
 * ID into the GameManager's data between the two scenes, so the level is picked in memory without
 * a save. The first test instead saves the level and uses StartIn. Sound checks count printed
 * lines, so each count covers everything printed since the test began.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The bow game in GameScene: level load, hint, aim and fire, arrows, kills, win, lose, pause, sounds.</summary>
public class BowTests : GameTest
{
    const string Shot = "drag 900 500 600 400"; // aims 15° up at full power: the arrow hits Enemy1

    /// <summary>Through LoadingScene into GameScene on the given level; `beforeStart` runs once the scene is built.</summary>
    void StartLevel(int id, System.Action beforeStart = null)
    {
        Start(TagManager.TAG_LOADING_SCENE);
        Engine.Run(0.2f);
        // The level ID is set in memory once LoadingScene has run, so GameScene sees it when it
        // loads; nothing is written to disk here.
        GameManager.Instance.gameData.data.currentLevelID = id;
        SceneManager.LoadScene(TagManager.TAG_GAME_SCENE);
        // beforeStart runs between the two frames, so anything it sets is in place before the
        // second frame; the hint and volume tests use this gap.
        Engine.Frame();
        beforeStart?.Invoke();
        Engine.Frame();
    }

    static GameController Game => GameManager.Instance.gameController;
    static GameDataStorage Data => GameManager.Instance.gameData;

    /// <summary>
    /// Loads the saved file into a fresh GameDataStorage, keyed by the GameManager's "secret"
    /// field, so the result is what Save wrote rather than what is in memory.
    /// </summary>
    int SavedLevel()
    {
        var saved = new GameDataStorage();
        saved.Load(Field<string>(GameManager.Instance, "secret"));
        return saved.data.currentLevelID;
    }

    [Fact]
    public void LevelLoadBuildsTheSavedLevelWithItsCamera()
    {
        Start(TagManager.TAG_LOADING_SCENE);
        Engine.Run(0.2f);
        // StartIn starts LoadingScene again with the same data folder; the saved level 2 is the
        // one GameScene is expected to build.
        Data.data.currentLevelID = 2;
        Data.Save();
        StartIn(TagManager.TAG_GAME_SCENE);

        Transform holder = Find("LevelHolder").transform;
        Assert.Equal(1, holder.childCount);
        Assert.Equal("Level(Clone)", holder.GetChild(0).name);
        Camera camera = Camera.main;
        // Level 2 expects an orthographic size of 7.5 and a camera near (-1, 1); x is compared to
        // 2 decimals, y only to 1.
        Assert.Equal(7.5f, camera.orthographicSize);
        Assert.Equal(-1f, camera.transform.position.x, 2);
        Assert.Equal(1f, camera.transform.position.y, 1);
    }

    [Fact]
    public void HintShownOnFirstLevelAndHiddenOnFire()
    {
        StartLevel(1);
        Assert.NotNull(Find("HintPanel"));
        Assert.Equal(LiteLocalization.Jam10TutorGame1(), Find("HintLabel").GetComponent<Text>().text);

        // Firing the shot is enough for Find to stop returning the hint panel.
        Run(Shot);
        Assert.Null(Find("HintPanel"));
    }

    [Fact] // only level index 0 shows the hint
    public void HintHiddenOnOtherLevelIndexes()
    {
        // Only levelIndex differs from the first hint test: level 1 is loaded, then the index is
        // changed before the second startup frame.
        StartLevel(1, () => Object.FindAnyObjectByType<GameController>().levelIndex = 1);
        Assert.Null(Find("HintPanel"));
    }

    [Fact]
    public void DragAimsAndReleaseFiresTheArrow()
    {
        StartLevel(1);
        Hero hero = Object.FindAnyObjectByType<Hero>();
        LineRenderer line = hero.GetComponent<LineRenderer>();
        // Pressing and running one frame records the drag start before the pointer moves.
        Input.mousePosition = new Vector3(900, 500, 0);
        Input.SetMouseButton(true);
        Engine.Frame();
        Input.mousePosition = new Vector3(600, 400, 0); // 100 px down: 15° up; 300 px left: full power
        Engine.Frame();

        // Expected launch velocity: the unit vector at 15° scaled by the power 15, about (14.49,
        // 3.88).
        Vector2 velocity = new Vector2(Mathf.Cos(15 * Mathf.Deg2Rad), Mathf.Sin(15 * Mathf.Deg2Rad)) * 15f;
        Assert.Equal(15f, hero.CurrentPower, 3);
        // AimDirection is a unit vector, so its y is sin 15°, about 0.259, which is the expected
        // velocity's y divided by 15.
        Assert.Equal(velocity.y / 15f, hero.AimDirection.y, 3);
        Assert.True(line.enabled);
        // Point 10 of the aim line is expected at t = 0.6 s on the ballistic path: tip + v·t +
        // ½·g·t², where 0.36 is 0.6².
        Vector2 point = (Vector2)Field<Transform>(hero, "arrowTip").position + velocity * 0.6f + 0.5f * Physics2D.gravity * 0.36f;
        Assert.Equal(point.x, line.GetPosition(10).x, 2);
        Assert.Equal(point.y, line.GetPosition(10).y, 2);

        // Releasing fires: the arrow body gets the aimed velocity, the line is hidden, two sounds
        // play once each and the arrow label drops from 5/5 to 4/5.
        Input.SetMouseButton(false);
        Engine.Frame();
        Rigidbody2D body = Find("Arrow(Clone)").GetComponent<Rigidbody2D>();
        Assert.Equal(velocity.x, body.linearVelocity.x, 2);
        Assert.Equal(velocity.y, body.linearVelocity.y, 2);
        Assert.False(line.enabled);
        Assert.Equal(1, Count("audio: bow_string"));
        Assert.Equal(1, Count("audio: fire"));
        Assert.Equal("4/5", Find("ArrowsLabel").GetComponent<Text>().text);
    }

    [Fact]
    public void ArrowTurnsAlongItsFlightAndSticksInTheEnemy()
    {
        StartLevel(1);
        Run(Shot + "\nwait 0.3");
        GameObject arrow = Find("Arrow(Clone)");
        Rigidbody2D body = arrow.GetComponent<Rigidbody2D>();
        // The arrow's right axis is compared with its normalised velocity, so a facing that
        // follows the flight matches it.
        Vector2 facing = arrow.transform.right, flight = body.linearVelocity.normalized;
        Assert.Equal(flight.y, facing.y, 1);
        Assert.True(facing.y < 0.15f); // no longer the launch angle (sin 15° = 0.26)
        Assert.Equal(0, Count("audio: scream"));

        Run("wait 1");
        // A stuck arrow sits under a child of Enemy1, so the enemy is its grandparent; it stops
        // simulating, has zero velocity and the enemy screams once.
        Assert.Equal("Enemy1", arrow.transform.parent.parent.name);
        Assert.False(body.simulated);
        Assert.Equal(Vector2.zero, body.linearVelocity);
        Assert.Equal(1, Count("audio: scream"));
    }

    [Fact] // contacts not tagged Enemy are ignored
    public void ArrowFliesThroughTheGround()
    {
        StartLevel(1);
        Run("drag 900 500 600 700\nwait 1"); // 30° down into GroundLeft
        GameObject arrow = Find("Arrow(Clone)");
        // The arrow keeps no parent and stays simulated, ending below y = -1 after passing through
        // the ground.
        Assert.Null(arrow.transform.parent);
        Assert.True(arrow.GetComponent<Rigidbody2D>().simulated);
        Assert.True(arrow.transform.position.y < -1f);
        Assert.Equal(0, Count("audio: scream"));
    }

    [Fact]
    public void KillsCountedOnceWinAdvancesSavesAndNextLoadsLevel2()
    {
        StartLevel(1);
        Run("wait 2.5"); // Enemy2 falls through the gap and stays below -10
        // One kill after 2.5 s means the fallen enemy is counted once, not once per frame below
        // the line; one kill of two opens no win window.
        Assert.Equal(1, Game.enemyKilled);
        Assert.Null(Find("WinWindow"));

        // The second kill completes the level: WinWindow opens and level 2 is both in memory and
        // in the saved file.
        Run("hold D 3"); // Enemy1 slides off the right edge
        Assert.Equal(2, Game.enemyKilled);
        Assert.NotNull(Find("WinWindow"));
        Assert.Equal(2, Data.data.currentLevelID);
        Assert.Equal(2, SavedLevel());

        // NextButton is clicked 1.5 s after the win; the next level then has its 7.5 camera size.
        Run("wait 1.5\nclick NextButton\nwait 0.1");
        Assert.Null(Find("WinWindow"));
        Assert.Equal(7.5f, Camera.main.orthographicSize);
    }

    [Fact] // past the last level → 2; no new aim once won
    public void WinOnLastLevelWrapsToLevel2AndStopsAiming()
    {
        StartLevel(2);
        Run("wait 2"); // Enemy2's fall wins level 2 (enemyCount 1)
        Assert.NotNull(Find("WinWindow"));
        // Winning level 2 does not move the level on: both the in-memory and the saved ID stay 2.
        Assert.Equal(2, Data.data.currentLevelID);
        Assert.Equal(2, SavedLevel());

        // A full drag after the win plays no bow sound, spawns no arrow and leaves arrowsUsed at
        // 0.
        Run(Shot);
        Assert.Equal(0, Count("audio: bow_string"));
        Assert.Null(Find("Arrow(Clone)"));
        Assert.Equal(0, Game.arrowsUsed);
    }

    [Fact]
    public void LastArrowShowsLoseWindowAfter4sAndRestartReloads()
    {
        StartLevel(1);
        // Five shots use every arrow.
        for (int i = 0; i < 5; i++) Run(Shot);
        Assert.Equal("0/5", Find("ArrowsLabel").GetComponent<Text>().text);

        Run("wait 3.5");
        Assert.Null(Find("LoseWindow"));
        // The lose window is still absent at 3.5 s and present at 4.1 s after the last shot.
        Run("wait 0.6");
        Assert.NotNull(Find("LoseWindow"));

        GameController before = Game;
        Run("wait 1.5");
        // Show is called a second time, and the restart button's onClick listener list is read by
        // reflection to check it still holds a single listener.
        Find("LoseWindow").GetComponent<NoArrowsWindow>().Show(); // shown again: one listener still
        Run("wait 1.5");
        var restart = Find("RestartButton").GetComponent<Button>().onClick;
        Assert.Single(Field<System.Collections.IList>(restart, "listeners"));
        Run("click RestartButton\nwait 0.1");
        Assert.Equal(TagManager.TAG_GAME_SCENE, Scene);
        // Restart reloads GameScene with a new GameController and no arrows used.
        Assert.NotSame(before, Game);
        Assert.Null(Find("LoseWindow"));
        Assert.Equal(0, Game.arrowsUsed);
    }

    [Fact] // no new aim once out of arrows; no lose window when won within the 4 s
    public void OutOfArrowsStopsAimingAndAWinCancelsTheLoseWindow()
    {
        StartLevel(2);
        for (int i = 0; i < 4; i++) Run(Shot); // 3 arrows, then one drag too many
        Assert.Equal(3, Count("audio: bow_string"));
        Assert.Equal(3, Game.arrowsUsed);

        Run("wait 4.5"); // Enemy2 falls meanwhile: the level is won
        Assert.NotNull(Find("WinWindow"));
        Assert.Null(Find("LoseWindow"));
    }

    [Fact]
    public void PauseStopsTimeAndResumeRunsItAgain()
    {
        StartLevel(1);
        // Bone 8 of Enemy2 is its centre bone; its height shows whether physics runs.
        Transform centre = Find("Enemy2").GetComponent<Enemy>().GetBones()[8];
        Run("click PauseButton");
        Assert.NotNull(Find("PauseWindow"));
        Assert.Equal(0f, Time.timeScale);
        float y = centre.position.y;
        Run("wait 0.5");
        // With timeScale at 0 the centre bone does not move at all during the wait.
        Assert.Equal(y, centre.position.y);

        Run("click ResumeButton\nwait 0.5");
        Assert.Null(Find("PauseWindow"));
        Assert.Equal(1f, Time.timeScale);
        // After Resume it falls more than 0.1 in 0.5 s.
        Assert.True(centre.position.y < y - 0.1f);
    }

    [Fact]
    public void MusicAndBowSoundsPlayAtTheirVolumes()
    {
        StartLevel(1, () =>
        {
            // The volumes are set between the startup frames, so the music already starts at 0.3.
            Data.data.musicVolume = 0.3f;
            Data.data.soundVolume = 0.7f;
        });
        AudioManager audio = GameManager.Instance.audioManager;
        AudioSource music = Field<AudioSource>(audio, "musicSource");
        Assert.Equal("music", music.clip.name);
        Assert.True(music.loop);
        Assert.Equal(0.3f, music.volume);

        Run(Shot + "\nwait 1");
        Assert.Equal(0.7f, Field<AudioSource>(audio, "soundSource").volume);
        // Keeps only the printed audio lines and checks their order: music at start, then bow
        // string and fire on release, then the scream on the hit.
        string[] sounds = Output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("audio: ")).ToArray();
        Assert.Equal(new[] { "audio: music", "audio: bow_string", "audio: fire", "audio: scream" }, sounds);
    }
}
