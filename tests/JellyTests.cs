/*
 * Tests the jelly platformer in GameScene. The player is a soft body of nine bones: eight rim
 * bones and a centre at index 8. Cookie enemies patrol and die when stomped, and a crumb form runs
 * on a timer. The camera follows, tilts and zooms, and the level holds stars, a door, tutorial
 * steps and toasts. Tests drive the game with text commands, direct Input calls, EventManager
 * events and reflective calls into handlers, then read bone rigidbodies, labels, printed lines and
 * GameController fields. The player helpers resolve through TransformationManager on each use, so
 * they still find the player after it is swapped for a crumb.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TigerForge;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The jelly platformer in GameScene: jump, stomp, cookie, crumb mode, camera, tilt, zoom, star, door, tutorial, toast, walk, soft body, listeners.</summary>
public class JellyTests : GameTest
{
    /// <summary>
    /// Printed line that marks a stomp kill; tests wait for it or check it is absent.
    /// </summary>
    const string Killed = "Killed enemy from above!";

    static GameController Game => GameManager.Instance.gameController;
    static TransformationManager Tm => Object.FindAnyObjectByType<TransformationManager>();
    static Jelly Player => Tm.CurrentPlayer();
    static Rigidbody2D Rb(Transform t) => t.GetComponent<Rigidbody2D>();
    static Collider2D Col(Transform t) => t.GetComponent<Collider2D>();
    /// <summary>
    /// Maps eulerAngles.z from 0..360 to -180..180, so a tilt stored as 330 reads as -30.
    /// </summary>
    static float Angle(Transform t) => t.eulerAngles.z > 180 ? t.eulerAngles.z - 360 : t.eulerAngles.z;
    /// <summary>
    /// CrumbLabel shows seconds followed by "c"; the suffix is stripped and the rest parsed in the
    /// current culture, so "30c" gives 30.
    /// </summary>
    static float Crumb() => float.Parse(Label("CrumbLabel").TrimEnd('c'), CultureInfo.CurrentCulture);
    /// <summary>
    /// Positions less than 0.01 apart count as the same.
    /// </summary>
    static bool Near(Vector3 a, Vector3 b) => (a - b).magnitude < 0.01f;

    void Play() => StartIn(TagManager.TAG_GAME_SCENE);

    /// <summary>
    /// Runs up to 150 frames until the condition holds, then asserts it, so a condition still false
    /// after 150 frames fails the test instead of looping.
    /// </summary>
    static void Until(Func<bool> done)
    {
        for (int i = 0; i < 150 && !done(); i++) Engine.Frame();
        Assert.True(done());
    }

    [Fact]
    public void SpaceJumpsCentreFullPowerRimByFactor()
    {
        Play();
        // The jelly starts in the air, so the wait lets it land before the jump.
        Run("wait 1.5");
        Transform[] bones = Player.GetBones();
        Run("key Space");
        // force / mass * dt: 10 / 0.01 * 0.02 = 20 for the centre, 0.3 of it for the rim, less one step of gravity
        Assert.Equal(19.8f, Rb(bones[8]).linearVelocity.y, 0.05f);
        // Take(8) covers only the eight rim bones; the centre, bone 8, was checked just above.
        Assert.All(bones.Take(8), b => Assert.Equal(5.8f, Rb(b).linearVelocity.y, 0.05f));
    }

    [Fact] // Jelly.PlaySound
    public void PlaySoundPlaysTheJellyClip()
    {
        Play();
        Player.PlaySound();
        Assert.Equal(1, Count("audio: jelly"));
    }

    [Fact] // jump only when grounded
    public void NoJumpInTheAir()
    {
        Play();
        Run("key Space");
        // The refused jump is printed and the centre bone keeps falling.
        Assert.Equal(1, Count("Can't jump: not grounded"));
        Assert.True(Player.GetCenterBoneRB().linearVelocity.y < 0);
    }

    [Fact]
    public void FallOnTheCookieKillsItAndGivesCrumbTime()
    {
        Play();
        GameObject cookie = Find("Cookie");
        // Step 2 is already set at startup because the jelly begins inside TutorCookie's trigger.
        Assert.Equal(2, Game.tutorTextIndex);
        // Frames run until the kill is printed; the later waits step through the death: hit effect
        // above zero at 0.25 s, scale shrinking at 0.45 s, object gone at 0.6 s.
        Until(() => Output.Contains(Killed));
        Material material = cookie.GetComponent<SpriteRenderer>().material;
        Run("wait 0.25");
        Assert.True(material.GetFloat(Shader.PropertyToID("_HitEffectBlend")) > 0);
        Run("wait 0.2");
        Assert.InRange(cookie.transform.localScale.y, 0.01f, 0.99f);
        Run("wait 0.15");
        Assert.Null(Find("Cookie"));
        // The kill moves the tutorial to step 3 and gives 30 s of crumb time.
        Assert.Equal(3, Game.tutorTextIndex);
        Assert.Equal(LiteLocalization.Tutor(3), Label("HelperLabel"));
        Assert.Equal(30f, Crumb());
    }

    /// <summary>
    /// Builds a Collision2D by reflection with only the other collider and one contact normal set,
    /// so OnCollisionEnter2D can be called directly without a physics contact.
    /// </summary>
    static Collision2D Contact(Collider2D other, Vector2 normal)
    {
        var hit = new Collision2D();
        typeof(Collision2D).GetProperty("collider").SetValue(hit, other);
        object contact = new ContactPoint2D();
        typeof(ContactPoint2D).GetProperty("normal").SetValue(contact, normal);
        typeof(Collision2D).GetField("contact", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(hit, contact);
        return hit;
    }

    [Fact] // a stomp needs a contact from above and a fall faster than 1
    public void StompNeedsAFastFallFromAbove()
    {
        Play();
        Collider2D cookie = Find("Cookie").GetComponent<Collider2D>();
        Rigidbody2D centre = Player.GetCenterBoneRB();
        // First call: the normal points up but the fall is only 0.9; second call: the fall is 5
        // but the normal leans well off vertical. Neither kills; only the third call, straight up
        // and fast, sets die.
        centre.linearVelocity = new Vector2(0, -0.9f);
        Player.OnCollisionEnter2D(Contact(cookie, Vector2.up));
        centre.linearVelocity = new Vector2(0, -5f);
        Player.OnCollisionEnter2D(Contact(cookie, new Vector2(0.87f, 0.49f)));
        Assert.DoesNotContain(Killed, Output);
        Player.OnCollisionEnter2D(Contact(cookie, Vector2.up));
        Assert.True(cookie.GetComponent<CookieEnemy>().die);
    }

    [Fact]
    public void CookiePatrolsBetweenItsPointsAndFlipsAtEachTurn()
    {
        Play();
        Player.transform.position = new Vector3(0.5f, 3, 0); // lands away from the cookie
        Transform cookie = Find("Cookie").transform;
        float x = cookie.position.x, min = x, max = x, facing = 1;
        int flips = 0, wrongWay = 0;
        for (int i = 0; i < 75; i++)
        {
            Engine.Frame();
            float dx = cookie.position.x - x;
            x = cookie.position.x;
            min = Mathf.Min(min, x);
            max = Mathf.Max(max, x);
            // The cookie never leaves y = 0.5 while patrolling.
            Assert.Equal(0.5f, cookie.position.y, 0.001f);
            // A flip is counted whenever the sign of localScale.x differs from the tracked facing.
            if (Mathf.Sign(cookie.localScale.x) != facing) { flips++; facing = -facing; }
            // A step of more than 0.01 against the current facing counts as wrong-way movement.
            if (Mathf.Abs(dx) > 0.01f && Mathf.Sign(dx) != facing) wrongWay++;
        }
        // The patrol spans x from -2.5 to -1.5.
        Assert.Equal(-2.5f, min, 0.05f);
        Assert.Equal(-1.5f, max, 0.05f);
        Assert.Equal(3, flips); // turns at 0.25, 0.75 and 1.25 s
        Assert.InRange(wrongWay, 0, 3); // at most the one step of each turn
    }

    [Fact]
    public void KeyEturnsIntoACrumbAndBack()
    {
        Play();
        GameManager.Instance.gameData.data.currentLevelID = 0; // the tutorial steps run on level 0
        Run("wait 1.5\nkey Space"); // stomped (30 s), tutor step 3, jumping
        Jelly old = Player;
        Run("key E"); // the old jelly is put away as it is
        // The old jelly's bone velocity and centre are read right after E, before the crumb
        // appears, to compare with the crumb.
        Rigidbody2D oldRb = Rb(old.GetBones()[0]);
        Vector3 oldCentre = old.GetCenterBoneTransform().position;
        Assert.Equal(4, Game.tutorTextIndex);
        // The swap is not immediate; frames run until the current player changes.
        Until(() => Player != old);
        Assert.Equal("CrumbJelly(Clone)", Player.name);
        // The crumb appears at the old centre with the same bone velocity, still rising faster
        // than 1 from the jump.
        Assert.True(Near(oldCentre, Player.transform.position));
        Assert.True(oldRb.linearVelocity.y > 1);
        Assert.Equal(oldRb.linearVelocity, Rb(Player.GetBones()[0]).linearVelocity);
        float before = Crumb();
        Run("wait 1");
        // In crumb mode the time drops about one second per second.
        Assert.Equal(before - 1, Crumb(), 0.15f);
        // With step 5 set, switching back ends the tutorial: the index becomes -1.
        Game.tutorTextIndex = 5;
        Run("wait 1\nkey E\nwait 0.3");
        Assert.False(Tm.IsCrumbMode());
        Assert.Equal("Jelly(Clone)", Player.name);
        Assert.Equal(-1, Game.tutorTextIndex);
        before = Crumb();
        Run("wait 0.5");
        // Outside crumb mode the time stays where it is.
        Assert.Equal(before, Crumb());
    }

    [Fact] // no crumb mode without time; 2 s between switches; back at 0
    public void CrumbModeNeedsTimeAndWaitsBetweenSwitches()
    {
        Play();
        Run("key E"); // no crumb time yet: nothing, but the cooldown starts
        Run("wait 1\nkey E"); // 30 s by now, but within 2 s of the last switch
        Assert.DoesNotContain("Enter Crumb Mode", Output);
        // This E comes 2.2 s after the first, past the 2 s wait, so the switch happens.
        Run("wait 1.2\nkey E\nwait 0.3");
        Assert.True(Tm.IsCrumbMode());
        // Scenes.Set drops the remaining crumb time to 0.1 s, which forces the return to jelly;
        // the label then reads 0.
        Scenes.Set(Tm, "hasCrumbModeTime", 0.1f);
        Run("wait 0.5");
        Assert.False(Tm.IsCrumbMode());
        Assert.Equal(0f, Crumb());

        Run("wait 2");
        Scenes.Set(Tm, "hasCrumbModeTime", 0.1f); // less than the 0.2 s transform
        Run("key E\nwait 0.5");
        Assert.False(Tm.IsCrumbMode());
        // Exactly one Jelly remains under Player, the normal one, so the aborted switch leaves no
        // crumb behind.
        Assert.Equal("Jelly(Clone)", Assert.Single(Find("Player").GetComponentsInChildren<Jelly>()).name);
    }

    [Fact]
    public void CameraFollowsOutsideTheDeadZoneFasterWhenFarAndJumpsPast20()
    {
        Play();
        Run("wait 2");
        Transform cam = Camera.main.transform, centre = Player.GetCenterBoneTransform();
        // Moves the player by dx, runs one frame and returns how far the camera moved left in that
        // frame, so a leftward move gives a positive value.
        float Step(float dx)
        {
            Player.transform.position += new Vector3(dx, 0, 0);
            float x = cam.position.x;
            Engine.Frame();
            return x - cam.position.x;
        }
        // near is the camera's first step after a 4-unit move left.
        float near = Step(-4);
        Run("wait 2");
        Assert.Equal(-1f, centre.position.x - cam.position.x, 0.05f); // stops at the dead zone's edge
        Assert.Equal(0f, Step(1.5f)); // still inside it
        // A 12-unit move must give a first step more than 1.5 times larger.
        float far = Step(-12);
        Assert.True(far > near * 1.5f, $"far {far} near {near}");
        // A 25-unit move is past 20, so the camera snaps onto the centre bone instead of easing.
        Step(-25);
        Assert.Contains("Camera teleported!", Output);
        Assert.Equal(centre.position.x, cam.position.x, 0.001f);
        Assert.Equal(centre.position.y, cam.position.y, 0.001f);
    }

    [Fact]
    public void HoldingAorDTiltsTheCameraUpTo30AndTurnsGravity()
    {
        Play();
        Transform cam = Camera.main.transform;
        Run("hold A 0.2");
        Assert.Equal(-12f, Angle(cam), 0.01f); // 60°/s
        Run("hold A 1");
        // Held longer, the tilt stops at -30°.
        Assert.Equal(-30f, Angle(cam), 0.01f);
        // Gravity turns with the camera: 9.81 × sin 30° = 4.905 sideways and 9.81 × cos 30° ≈
        // 8.496 down.
        Assert.Equal(-4.905f, Physics2D.gravity.x, 0.01f);
        Assert.Equal(-8.496f, Physics2D.gravity.y, 0.01f);
        // Half a second of D at 60°/s turns back 30° to level, and gravity straightens.
        Run("hold D 0.5");
        Assert.Equal(0f, Angle(cam), 0.01f);
        Assert.Equal(0f, Physics2D.gravity.x, 0.01f);
    }

    [Fact]
    public void CameraZoomsOutWithSpeedBackToDefaultAndSetZoomEases()
    {
        Play();
        Camera cam = Camera.main;
        // A drop from y = 15 builds speed; over 100 frames the zoom peaks between 7 and 8.
        Player.transform.position = new Vector3(0.5f, 15, 0);
        float max = 0;
        for (int i = 0; i < 100; i++)
        {
            Engine.Frame();
            max = Mathf.Max(max, cam.orthographicSize);
        }
        Assert.InRange(max, 7f, 8f);
        Run("wait 2");
        // At rest the size returns to 6.
        Assert.Equal(6f, cam.orthographicSize, 0.01f);
        // SetZoom(9, 0.2) eases: at 0.1 s the size is between 6.5 and 8.5, and by 0.3 s it is 9.
        Object.FindAnyObjectByType<DynamicCameraZoom>().SetZoom(9, 0.2f);
        Run("wait 0.1");
        Assert.InRange(cam.orthographicSize, 6.5f, 8.5f);
        Run("wait 0.2");
        Assert.Equal(9f, cam.orthographicSize, 0.01f);
    }

    [Fact]
    public void StarIsCountedRisesVanishesAndRefreshesArrows()
    {
        Play();
        GameObject star = Find("Star");
        float y = star.transform.position.y, top = y;
        // Holding A tilts gravity left, and frames run until the jelly reaches the star.
        Input.SetKey(KeyCode.A, true);
        Until(() => Game.starsCollected > 0);
        Input.SetKey(KeyCode.A, false);
        // Up to 25 frames track the star's highest point; the loop ends once the destroyed star
        // tests false.
        for (int i = 0; i < 25 && star; i++)
        {
            top = Mathf.Max(top, star.transform.position.y);
            Engine.Frame();
        }
        Assert.Equal(1, Game.starsCollected);
        Assert.True(top > y + 0.4f);
        Assert.True(star == null);
        // Collecting the star resets the arrow label to 5/5.
        Assert.Equal("5/5", Find("ArrowsLabel").GetComponent<Text>().text);
    }

    [Fact]
    public void DoorFreezesTheJellyAndCompletesTheLevel()
    {
        Play();
        // Three seconds of A bring the jelly to the door.
        Run("hold A 3\nwait 0.5");
        Assert.True(Game.levelCompleted);
        Assert.NotNull(Find("WinWindow"));
        Transform[] bones = Player.GetBones();
        // Every bone stops simulating, and the centre stays exactly where it was.
        Assert.All(bones, b => Assert.False(Rb(b).simulated));
        Vector3 at = bones[8].position;
        Run("wait 0.5");
        Assert.Equal(at, bones[8].position);
    }

    [Fact] // a star counts once, the door fires once, both only for the player
    public void StarAndDoorTakeOnlyThePlayerOnce()
    {
        Play();
        Star star = Object.FindAnyObjectByType<Star>();
        Door door = Object.FindAnyObjectByType<Door>();
        Collider2D bone = Col(Player.GetBones()[0]);
        // The cookie's collider and then the same bone twice reach both triggers: the cookie is
        // ignored and the repeated bone adds nothing.
        foreach (Collider2D other in new[] { Find("Cookie").GetComponent<Collider2D>(), bone, bone })
        {
            Scenes.Call(star, "OnTriggerEnter2D", other);
            Scenes.Call(door, "OnTriggerEnter2D", other);
        }
        Assert.Equal(1, Game.starsCollected);
        // One "OnLevelCompleted!" line means the door fired once.
        Assert.Equal(1, Count("OnLevelCompleted!"));
    }

    [Fact]
    public void TutorTriggerSetsTheStepAndTheHelperShowsItsText()
    {
        Play(); // the jelly starts inside TutorCookie (step 2)
        Assert.Equal(2, Game.tutorTextIndex);
        Assert.Equal(LiteLocalization.Tutor(2), Label("HelperLabel"));
    }

    [Fact] // a trigger sets its step once; index -1 and HIDE_TUTOR hide the helper
    public void TutorStepOnceAndHiddenByMinusOneOrHideTutor()
    {
        Play();
        Game.tutorTextIndex = 3;
        // Entering TutorCookie again while on step 3 leaves the index at 3.
        Scenes.Call(Find("TutorCookie").GetComponent<TutorStepTrigger>(), "OnTriggerEnter2D", Col(Player.GetBones()[0]));
        Assert.Equal(3, Game.tutorTextIndex);
        Run("drag 900 500 600 400"); // firing emits HIDE_TUTOR
        Assert.Null(Find("HelperLabel"));
        // UPDATE_TUTOR brings the helper back at index 3; with index -1 the same event hides it.
        EventManager.EmitEvent(EventManager.UPDATE_TUTOR);
        Assert.NotNull(Find("HelperLabel"));
        Game.tutorTextIndex = -1;
        EventManager.EmitEvent(EventManager.UPDATE_TUTOR);
        Assert.Null(Find("HelperLabel"));
    }

    [Fact]
    public void ToastSlidesInAndHidesAfter3s()
    {
        Play();
        Transform toast = Find("Toast").transform;
        CanvasGroup group = toast.GetComponent<CanvasGroup>();
        EventManager.EmitEvent(EventManager.SHOW_TOAST, "hello");
        // The toast is in place with its text at 0.6 s, still opaque at 3.4 s, and faded to 0 and
        // back at ToastOff by 4 s.
        Run("wait 0.6");
        Assert.Equal("hello", Label("ToastText"));
        Assert.True(Near(Find("ToastOn").transform.position, toast.position));
        Run("wait 2.8");
        Assert.Equal(1f, group.alpha);
        Run("wait 0.6");
        Assert.Equal(0f, group.alpha);
        Assert.True(Near(Find("ToastOff").transform.position, toast.position));
    }

    [Fact] // a second toast waits for the first
    public void SecondToastWaitsForTheFirst()
    {
        Play();
        EventManager.EmitEvent(EventManager.SHOW_TOAST, "one");
        Run("wait 1");
        // The second toast arrives while the first shows; "one" stays until the first is gone, and
        // "two" is in place and opaque by 2.2 s.
        EventManager.EmitEvent(EventManager.SHOW_TOAST, "two");
        Engine.Frame();
        Assert.Equal("one", Label("ToastText"));
        Run("wait 1.2");
        Assert.Equal("two", Label("ToastText"));
        Assert.True(Near(Find("ToastOn").transform.position, Find("Toast").transform.position));
        Assert.Equal(1f, Find("Toast").GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void EnemyLegsSwingEndlesslyUntilStopWalking()
    {
        Play();
        var walk = Find("Enemy1").GetComponent<EnemyWalkAnimation>();
        Transform left = Field<Transform>(walk, "leftLeg"), right = Field<Transform>(walk, "rightLeg");
        Run("wait 2");
        float max = 0, min = 0;
        // Over 40 frames the left leg swings past +9° and the right leg past -9°.
        for (int i = 0; i < 40; i++)
        {
            Engine.Frame();
            max = Mathf.Max(max, Angle(left));
            min = Mathf.Min(min, Angle(right));
        }
        Assert.True(max > 9 && min < -9, $"{max} {min}");
        // Within 0.5 s of StopWalking both legs are back at 0°.
        walk.StopWalking();
        Run("wait 0.5");
        Assert.Equal(0f, Angle(left), 0.001f);
        Assert.Equal(0f, Angle(right), 0.001f);
    }

    [Fact]
    public void SoftBodyToolsBuildSpringsHingesFreezeAndContinuousBodies()
    {
        Play();
        Jelly jelly = Player;
        Transform[] bones = jelly.GetBones();
        // Each bone has a 0.25 radius circle collider and a mass of 0.01; the tuple compares both
        // at once.
        Assert.All(bones, b => Assert.Equal((0.25f, 0.01f), (b.GetComponent<CircleCollider2D>().radius, Rb(b).mass)));
        foreach (Transform[] ring in new[] { bones, Find("Enemy1").GetComponent<Enemy>().GetBones() })
        {
            SpringJoint2D[] springs = ring[0].GetComponents<SpringJoint2D>();
            // Bone 0 has springs to the centre (8) and to its neighbours 7 and 1, at frequency 5
            // to the centre and 3.5 to the rim; the centre bone owns no springs.
            Assert.Equal(new[] { 8, 7, 1 }, springs.Select(j => Array.IndexOf(ring, j.connectedBody.transform)));
            Assert.Equal(new[] { 5f, 3.5f, 3.5f }, springs.Select(j => j.frequency));
            Assert.Empty(ring[8].GetComponents<SpringJoint2D>());
        }
        // UpdateSpringJoints, called through Scenes.Call, sets all 24 springs of the jelly, three
        // per rim bone, to 5.
        Scenes.Call(jelly, "UpdateSpringJoints");
        Assert.Equal(Enumerable.Repeat(5f, 24), jelly.GetComponentsInChildren<SpringJoint2D>().Select(j => j.frequency));
        // AddFixedJoints yields 8 enabled hinges tied to the centre; RemoveFixedJoints disables
        // those same components.
        jelly.AddFixedJoints();
        HingeJoint2D[] hinges = jelly.GetComponentsInChildren<HingeJoint2D>();
        Assert.Equal(8, hinges.Length);
        Assert.All(hinges, h => Assert.True(h.enabled && h.connectedBody == Rb(bones[8])));
        jelly.RemoveFixedJoints();
        Assert.All(hinges, h => Assert.False(h.enabled));
        // After MakeBetterCollisions and Freeze, every bone uses continuous detection and stops
        // simulating, so the centre holds still.
        jelly.MakeBetterCollisions();
        jelly.Freeze();
        Assert.All(bones, b => Assert.True(Rb(b).collisionDetectionMode == CollisionDetectionMode2D.Continuous && !Rb(b).simulated));
        Vector3 at = bones[8].position;
        Run("wait 0.2");
        Assert.Equal(at, bones[8].position);
    }

    /// <summary>
    /// Records what each listener interface receives: the name of the object hit, or the other
    /// collider's tag and the trigger's name.
    /// </summary>
    class Recorder : IOnCollisionEnter2D, IOnTriggerEnter2D
    {
        public readonly System.Collections.Generic.List<string> heard = new System.Collections.Generic.List<string>();
        public void OnCollisionEnter2D(Collision2D c) => heard.Add(c.gameObject.name);
        public void MyOnTriggerEnter2D(Collider2D other, GameObject sender) => heard.Add(other.tag + " in " + sender.name);
    }

    [Fact]
    public void BoneCollisionsAndTriggersReachTheListenerSetInCode()
    {
        Play();
        var recorder = new Recorder();
        Transform centre = Player.GetCenterBoneTransform();
        // The listener is assigned in code, not set in the scene.
        centre.GetComponent<OnCollisionEnterListener2D>().listener = recorder;
        // Scenes.Make builds a Gate object, which gets a trigger box and the recorder as its
        // listener.
        GameObject gate = Scenes.Make("Gate", null, -2, 1.5f);
        gate.AddComponent<BoxCollider2D>().isTrigger = true;
        gate.AddComponent<OnTriggerEnterListener2D>().listener = recorder;
        Run("wait 1");
        // Within 1 s the centre bone hits the cookie and a player-tagged collider enters the gate.
        Assert.Contains("Cookie", recorder.heard);
        Assert.Contains(TagManager.TAG_PLAYER + " in Gate", recorder.heard);
    }
}
