/*
 * Drives the game through scripted input and frame stepping to check the splash-to-menu flow,
 * photo loading, the crop mask, cutting, face deformation and saved progress. Both test classes
 * derive from GameTest: they start a scene, send commands through Run (drags in screen pixels,
 * clicks by object name, key presses, waits), advance Engine by seconds or by single frames, then
 * read the scene name, label text, Output log lines and component state. MenuTests writes its own
 * gradient PNG so that cut pixels can be checked by value, and Menu opens the photo scene with
 * that image loaded. ProgressMenuTests takes the private secret from a started GameManager and
 * round-trips GameDataStorage files in Dir.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using TigerForge;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Splash, loading, the photo menu (load, frame, cut), faces, menu buttons.</summary>
public class MenuTests : GameTest
{

    /// <summary>A PNG whose pixel (x, y) has red x/255 and green y/255 (bottom row first).</summary>
    string Png(int w, int h)
    {
        var tex = new Texture2D(w, h);
        var px = new Color[w * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++) px[y * w + x] = new Color(x % 256 / 255f, y % 256 / 255f, 0.5f, 1);
        tex.SetPixels(px);
        // The file name is fixed, so each call overwrites the previous photo in Dir.
        string path = Path.Combine(Dir, "photo.png");
        File.WriteAllBytes(path, tex.EncodeToPNG());
        return path;
    }

    /// <summary>LoadPhotoScene with a 400x300 photo loaded (mask -360,-260,720,520).</summary>
    MaskEditor Menu(bool photo = true)
    {
        StartIn(TagManager.TAG_LOAD_PHOTO_SCENE);
        // The photo is shown at two mask units per pixel: 400x300 spans x -400..400 and y
        // -300..300, and the fitted mask keeps a 40-unit border, giving (-360, -260, 720, 520).
        if (photo) Run("photo " + Png(400, 300));
        return UnityEngine.Object.FindAnyObjectByType<MaskEditor>();
    }

    /// <summary>
    /// Compares each component with a 0.01 tolerance so float rounding from drags does not fail
    /// exact rectangles; the message prints both rectangles.
    /// </summary>
    static void IsRect(float x, float y, float w, float h, Rect r)
    {
        Assert.True(Math.Abs(r.x - x) < 0.01f && Math.Abs(r.y - y) < 0.01f && Math.Abs(r.width - w) < 0.01f && Math.Abs(r.height - h) < 0.01f,
            $"expected ({x}, {y}, {w}, {h}), got ({r.x}, {r.y}, {r.width}, {r.height})");
    }

    [Fact]
    public void Splash_VideoEndOrAnyKey_LoadsLoadingScene()
    {
        Start();
        // The splash must still be up at 1.9 s and gone once 2.02 s have passed, so it ends within
        // that window.
        Engine.Run(1.9f);
        Assert.Equal(Scenes.Splash, Scene);
        Engine.Run(0.12f);
        Assert.Equal(TagManager.TAG_LOADING_SCENE, Scene);

        Start();
        // A fresh start followed by Space skips the splash without any waiting.
        Run("key Space");
        Assert.Equal(TagManager.TAG_LOADING_SCENE, Scene);
    }

    [Fact]
    public void Loading_FillsLabels_KeepsOneGameManager_LoadsProgress_OpensMenu()
    {
        Start(TagManager.TAG_LOADING_SCENE);
        Engine.Frame();
        GameManager.Instance.gameData.data.currentLevelID = 2;
        // Saving here and starting again below shows that the loading scene reads progress from
        // disk, not from the previous GameManager.
        GameManager.Instance.gameData.Save();

        Start(TagManager.TAG_LOADING_SCENE);
        Engine.Frame();
        GameManager manager = GameManager.Instance;
        Assert.Equal("Загрузка...", Label("LoadingLabel"));
        Assert.Equal(" " + Application.version, Label("VersionLabel"));
        Assert.Equal(2, manager.gameData.data.currentLevelID);
        Engine.Run(0.1f);
        Assert.Equal(TagManager.TAG_LOAD_PHOTO_SCENE, Scene);

        // Reloading the loading scene checks that the surviving GameManager is kept and no second
        // one is added to the roots.
        SceneManager.LoadScene(TagManager.TAG_LOADING_SCENE);
        Engine.Run(0.2f);
        Assert.Same(manager, GameManager.Instance);
        Assert.Single(Engine.Roots, go => go.GetComponent<GameManager>() != null);
        Assert.Equal(TagManager.TAG_LOAD_PHOTO_SCENE, Scene);
    }

    [Fact]
    public void LoadPhoto_ShowsPhoto_FitsMask_NextTutor()
    {
        MaskEditor editor = Menu();
        Assert.Equal(400, Find("Photo").GetComponent<RawImage>().texture.width);
        IsRect(-360, -260, 720, 520, editor.GetMaskRect());
        Assert.Equal(LiteLocalization.Jam10Tutor2(), Label("TutorLabel"));
    }

    [Fact]
    public void LoadPhoto_EmptyMissingOrNoImage_WarnsAndChangesNothing()
    {
        MaskEditor editor = Menu();
        // Screen centre (960, 540) maps to mask origin one unit per pixel, so this drag moves the
        // mask by (+40, -20) before the bad loads, to show they do not refit it.
        Run("drag 960 540 1000 520");
        Texture photo = Find("Photo").GetComponent<RawImage>().texture;
        File.WriteAllBytes(Path.Combine(Dir, "empty.png"), new byte[0]);
        File.WriteAllText(Path.Combine(Dir, "text.png"), "no image here");
        Find("TutorLabel").GetComponent<TextMeshProUGUI>().text = "before";

        foreach (string file in new[] { "empty.png", "text.png", "missing.png" })
            Run("photo " + Path.Combine(Dir, file));

        // One warning per file (empty, not an image, absent), counted by line prefix.
        Assert.Equal(3, Output.Split('\n').Count(l => l.StartsWith("warning: Photo not loaded")));
        Assert.Same(photo, Find("Photo").GetComponent<RawImage>().texture);
        IsRect(-320, -280, 720, 520, editor.GetMaskRect());
        Assert.Equal("before", Label("TutorLabel"));
    }

    [Fact]
    public void ResizeMask_TopLeftHandle_RectFollowsCorner()
    {
        MaskEditor editor = Menu();
        // Pressed on the TL handle just outside the drag area (which lies over the handle).
        Run("drag 590 810 640 760");
        // The TL corner (-360, 260) sits at screen (600, 800); the drag moves it by (+50, -50), so
        // xMin becomes -310, the top 210, width 360 - (-310) = 670 and height 210 - (-260) = 470.
        IsRect(-310, -260, 670, 470, editor.GetMaskRect());
    }

    [Fact]
    public void MoveMask_DragInside_MovesKeepingSize()
    {
        MaskEditor editor = Menu();
        Run("drag 960 540 1000 520");
        IsRect(-320, -280, 720, 520, editor.GetMaskRect());
    }

    [Fact]
    public void Mask_ResizeKeepsMinSize_ResizeAndMoveStayInsidePhoto()
    {
        MaskEditor editor = Menu();
        // Dragging TL by (+910, -610) would pass the opposite edges, so the mask collapses to a
        // minSize square while its bottom stays at -260.
        Run("drag 590 810 1500 200");
        IsRect(340, -260, editor.minSize, editor.minSize, editor.GetMaskRect());

        editor = Menu();
        // Dragging TL by (-490, +460) would put xMin at -850 and the top at 720; both are clamped
        // to the photo edges -400 and 300.
        Run("drag 590 810 100 1000");
        Rect r = editor.GetMaskRect();
        Assert.True(r.xMin >= -400 && r.xMax <= 400 && r.yMin >= -300 && r.yMax <= 300, r.ToString());
        Assert.Equal(-400, r.xMin, 2);
        Assert.Equal(300, r.yMax, 2);

        editor = Menu();
        Run("drag 590 270 100 50"); // BL past the photo's bottom left: top and right edges stay
        // Moving BL by (-490, -220) gives xMin -850 and yMin -480, clamped to -400 and -300; with
        // right 360 and top 260 kept, width is 760 and height 560.
        IsRect(-400, -300, 760, 560, editor.GetMaskRect());

        editor = Menu();
        // Moving by (+540, -440) would give x 180 and y -700; the mask keeps 720x520 and is pushed
        // back so that xMax is 400 (x = -320) and yMin is -300.
        Run("drag 960 540 1500 100");
        IsRect(-320, -300, 720, 520, editor.GetMaskRect());
    }

    [Fact]
    public void Cut_CopiesFramedPixels_SavesPng_NextTutor()
    {
        Menu();
        Run("click CutButton");
        Assert.Contains("Вырезана область: 360x260", Output);
        Texture2D cut = PhotoLoader.LoadSavedCutTexture();
        Assert.Equal(360, cut.width);
        Assert.Equal(260, cut.height);
        // The fitted mask starts 40 units in from the photo's left and bottom edges, which is
        // pixel (20, 20) at two units per pixel, so the first cut pixel has red and green 20; the
        // last one is (20 + 359, 20 + 259) = (379, 279), which wraps to 123 and 23.
        Color first = cut.GetPixels(0, 0, 1, 1)[0], last = cut.GetPixels(359, 259, 1, 1)[0];
        Assert.Equal(20, Mathf.RoundToInt(first.r * 255));
        Assert.Equal(20, Mathf.RoundToInt(first.g * 255));
        Assert.Equal(379 % 256, Mathf.RoundToInt(last.r * 255));
        Assert.Equal(279 % 256, Mathf.RoundToInt(last.g * 255));
        Assert.Equal(LiteLocalization.Jam10Tutor3(), Label("TutorLabel"));
    }

    [Fact]
    public void Cut_WithoutPhoto_WarnsAndSavesNothing()
    {
        Menu(photo: false);
        Run("click CutButton");
        Assert.Contains("warning: Нет фото для вырезания!", Output);
        Assert.Null(PhotoLoader.LoadSavedCutTexture());
        Assert.Equal(LiteLocalization.Jam10Tutor1(), Label("TutorLabel"));
    }

    [Fact]
    public void FaceOnEnemies_AfterCut_EachEnemyShowsCutTexture()
    {
        Menu();
        // Cutting first means the game scene has a saved cut texture to put on the enemies' faces.
        Run("click CutButton\nclick PlayButton\nwait 0.2");
        Assert.Equal(TagManager.TAG_GAME_SCENE, Scene);
        foreach (string name in new[] { "Enemy1", "Enemy2" })
        {
            FaceDeformer face = Find(name).GetComponentInChildren<FaceDeformer>();
            // 81 vertices is a 9x9 grid; the texture size proves the cut image, not the source
            // photo, is applied.
            Assert.Equal(81, face.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
            Texture tex = face.GetComponent<MeshRenderer>().sharedMaterial.mainTexture;
            Assert.Equal(360, tex.width);
            Assert.Equal(260, tex.height);
        }
    }

    [Fact]
    public void FaceDeform_JawAndCornerBones_MoveVerticesByWeights()
    {
        StartIn(TagManager.TAG_GAME_SCENE);
        FaceDeformer face = Find("Enemy1").GetComponentInChildren<FaceDeformer>();
        Mesh mesh = face.GetComponent<MeshFilter>().sharedMesh;
        // Vertex 4: bottom centre (0, -0.5); 72: top left (-0.5, 0.5); 80: top right (0.5, 0.5).
        Input.SetKey(KeyCode.J, true);
        // Holding J swings the jaw and moves the chin vertex sideways; releasing it brings the
        // chin back within a single frame.
        Engine.Run(0.3f);
        Assert.True(Math.Abs(mesh.vertices[4].x) > 0.05f);
        Input.SetKey(KeyCode.J, false);
        Engine.Frame();
        Assert.Equal(0, mesh.vertices[4].x, 3);
        Input.SetKey(KeyCode.K, true);
        // Holding K moves the corner bones; once released the TL vertex is back at its rest
        // position after one frame.
        Engine.Run(0.3f);
        Assert.NotEqual(-0.5f, mesh.vertices[72].x, 3);
        Input.SetKey(KeyCode.K, false);
        Engine.Frame();
        Assert.Equal(-0.5f, mesh.vertices[72].x, 3); // corners back at rest
        Assert.Equal(0.5f, mesh.vertices[72].y, 3);

        face.SetJawAngle(30);
        face.SetCornerOffset(0, new Vector2(0.22f, 0.08f));
        Engine.Frame();
        // Jaw weight 0.912 at the chin, the rest on BL/BR; TL takes 0.3 at its own vertex.
        Assert.Equal(0.1824f, mesh.vertices[4].x, 3);
        Assert.Equal(-0.4511f, mesh.vertices[4].y, 3);
        // The TL offset (0.22, 0.08) at weight 0.3 moves vertex 72 by (0.066, 0.024), from (-0.5,
        // 0.5) to (-0.434, 0.524); vertex 80 has no offset and stays put.
        Assert.Equal(-0.434f, mesh.vertices[72].x, 3);
        Assert.Equal(0.524f, mesh.vertices[72].y, 3);
        Assert.Equal(0.5f, mesh.vertices[80].x, 3);
        Assert.Equal(0.5f, mesh.vertices[80].y, 3);

        // Head and four corners, no jaw: each corner vertex follows its own corner, with full weight.
        face.SetJawAngle(0);
        face.SetCornerOffset(0, Vector2.zero);
        face.jawBone = null;
        // Clearing jawBone and calling BuildFace rebuilds the mesh, so the MeshFilter is read
        // again below.
        face.BuildFace();
        face.SetCornerOffset(0, new Vector2(0.22f, 0.08f));
        Engine.Frame();
        mesh = face.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(-0.434f, mesh.vertices[72].x, 3);
        Assert.Equal(0.5f, mesh.vertices[8].x, 3); // bottom right
        Assert.Equal(-0.5f, mesh.vertices[8].y, 3);
    }

    [Fact]
    public void Menu_Play_StartsGame_SettingsAndEscape_Quit()
    {
        Menu(photo: false);
        // The game can be started without a photo or a cut.
        Run("click PlayButton\nwait 0.2");
        Assert.Equal(TagManager.TAG_GAME_SCENE, Scene);

        Menu(photo: false);
        // The SettingsButton click is expected to request quitting, the same as Escape in the
        // menu.
        Run("click SettingsButton");
        Assert.True(Engine.QuitRequested);

        Menu(photo: false);
        Assert.False(Engine.QuitRequested);
        Run("key Escape");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void BackToMenu_EscapeInGame_LoadsPhotoScene()
    {
        StartIn(TagManager.TAG_GAME_SCENE);
        Run("key Escape\nwait 0.2");
        Assert.Equal(TagManager.TAG_LOAD_PHOTO_SCENE, Scene);
    }
}

/// <summary>Progress saving, language, Print, level data and scene loads.</summary>
public class ProgressMenuTests : GameTest
{
    string Secret()
    {
        Start(TagManager.TAG_LOADING_SCENE);
        Engine.Frame();
        // Field reads the private field by reflection; Load needs the same secret for the saved
        // file to read back.
        return Field<string>(GameManager.Instance, "secret");
    }

    [Fact]
    public void ProgressSaving_RoundTripsInEncryptedFile()
    {
        string secret = Secret();
        var saved = new GameDataStorage();
        saved.Load(secret);
        saved.data.money = 42;
        saved.data.highscore = 9;
        saved.data.currentLevelID = 2;
        saved.data.musicVolume = 0.75f;
        saved.Save();
        // The raw file bytes must not contain field names such as "money", so the save is not
        // stored as plain JSON.
        Assert.DoesNotContain("money", Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(Dir, "game_data.dat"))));

        var loaded = new GameDataStorage();
        loaded.Load(secret);
        Assert.Equal(saved.GetJson(), loaded.GetJson());
    }

    [Fact]
    public void ProgressLoad_MissingWrongSecretOrUnreadable_GivesDefaults()
    {
        string secret = Secret();
        string defaults = new GameDataStorage().GetJson();
        var storage = new GameDataStorage();
        storage.data.money = 5;
        // No save file exists yet, so Load resets the data and drops the money set just before.
        storage.Load(secret);
        Assert.Equal(defaults, storage.GetJson());

        storage.data.money = 5;
        storage.Save();
        // A file written under one secret and read with another gives defaults, not partial data.
        storage.Load(secret + "x");
        Assert.Equal(defaults, storage.GetJson());

        File.WriteAllText(Path.Combine(Dir, "game_data.dat"), "garbage that is not a save file at all");
        storage.data.money = 5;
        storage.Load(secret);
        Assert.Equal(defaults, storage.GetJson());
    }

    [Fact]
    public void Storage_MoneyScoreHighscoreRules()
    {
        string secret = Secret();
        var s = new GameDataStorage();
        s.Load(secret);
        int highscoreEvents = 0;
        EventManager.StartListening(EventManager.UPDATE_HIGHSCORE_TEXT_UI, () => highscoreEvents++);

        // AddMoney raises money and moneyAllTime; a spend larger than the balance fails and leaves
        // money unchanged, then spending 4 leaves 10 - 4 = 6 while moneyAllTime stays 10.
        s.AddMoney(10);
        Assert.False(s.SpendMoney(11));
        Assert.True(s.SpendMoney(4));
        Assert.Equal(6, s.data.money);
        Assert.Equal(10, s.data.moneyAllTime);

        // A score above the highscore raises it and fires UPDATE_HIGHSCORE_TEXT_UI once; after
        // ResetScore, adding 3 stays below 7 and fires nothing.
        s.AddScore(7);
        Assert.Equal(7, s.data.highscore);
        Assert.Equal(1, highscoreEvents);
        s.ResetScore();
        s.AddScore(3);
        Assert.Equal(3, s.data.score);
        Assert.Equal(7, s.data.highscore);
        Assert.Equal(1, highscoreEvents);
        // IsNewHighscore counts equal to the highscore as new; UpdateHighscore fails at score 3
        // and succeeds once score reaches 3 + 5 = 8.
        Assert.True(s.IsNewHighscore(7));
        Assert.False(s.IsNewHighscore(6));
        Assert.False(s.UpdateHighscore());
        s.AddScore(5);
        Assert.True(s.UpdateHighscore());
        Assert.Equal(8, s.data.highscore);

        // Reset is saved to disk: the reloaded data has score and highscore at 0 while money keeps
        // 6.
        s.Reset();
        var loaded = new GameDataStorage();
        loaded.Load(secret);
        Assert.Equal(0, loaded.data.score);
        Assert.Equal(0, loaded.data.highscore);
        Assert.Equal(6, loaded.data.money);
    }

    [Fact]
    public void ParseJson_PlainEncryptedEmptyAndGarbage()
    {
        Start();
        string json = "{\"money\":3,\"currentLevelID\":2}";
        Assert.Equal(3, GameDataStorage.ParseJson(json).money);

        // The static Key field is read by reflection to build a payload in the format ParseJson
        // decrypts: base64 of the IV followed by the AES-CBC ciphertext with PKCS7 padding.
        var key = (byte[])typeof(EncryptionHelper).GetField("Key", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        using Aes aes = Aes.Create();
        aes.Key = key;
        byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(json), aes.IV, PaddingMode.PKCS7);
        string encrypted = Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        // Encrypted input parses with or without needEncrypt, just as plain JSON parses above.
        Assert.Equal(2, GameDataStorage.ParseJson(encrypted).currentLevelID);
        Assert.Equal(3, GameDataStorage.ParseJson(encrypted, needEncrypt: true).money);

        // Empty, non-base64 and malformed inputs all return null, and an error line is logged.
        Assert.Null(GameDataStorage.ParseJson(""));
        Assert.Null(GameDataStorage.ParseJson("not base64 at all!"));
        Assert.Null(GameDataStorage.ParseJson("{broken"));
        Assert.Contains("error: ", Output);

        var storage = new GameDataStorage();
        storage.data.money = 9;
        storage.FillDataFromJson("{broken");
        // FillDataFromJson on bad JSON replaces the data with defaults rather than keeping money
        // 9.
        Assert.Equal(new GameDataStorage().GetJson(), storage.GetJson());
    }

    [Fact]
    public void Language_SavedAndRestoredAtLoading()
    {
        Start();
        LiteLocalization.SetLang(LiteLocalization.Lang.EN);
        LiteLocalization.SaveLang();
        LiteLocalization.SetLang(LiteLocalization.Lang.RU);

        // The language saved as EN is restored when the loading scene starts, overriding the RU
        // set just before.
        Start(TagManager.TAG_LOADING_SCENE);
        Engine.Frame();
        Assert.Equal(LiteLocalization.Lang.EN, LiteLocalization.GetLang());
        Assert.Equal("Loading...", Label("LoadingLabel"));
    }

    [Fact]
    public void Localization_StringsPerLanguage_UnknownCodeIsEnglish_TutorOutOfRangeEmpty()
    {
        // A language with its own Loading text still falls back to English for the tutor string.
        LiteLocalization.SetLang("tr");
        Assert.Equal("Yükleniyor...", LiteLocalization.Loading());
        Assert.Equal("Press Space to jump!", LiteLocalization.Tutor(1));
        LiteLocalization.SetLang("ru");
        Assert.Equal("Загрузка...", LiteLocalization.Loading());
        Assert.Equal("Пробел — прыжок!", LiteLocalization.Tutor(1));
        LiteLocalization.SetLang("xx");
        Assert.Equal(LiteLocalization.Lang.EN, LiteLocalization.GetLang());
        Assert.Equal("Loading...", LiteLocalization.Loading());
        // Tutor indexes are zero-based, so index 5 gives the sixth tutor; indexes outside 0..5
        // give an empty string.
        Assert.Equal(LiteLocalization.Tutor6(), LiteLocalization.Tutor(5));
        Assert.Equal("", LiteLocalization.Tutor(-1));
        Assert.Equal("", LiteLocalization.Tutor(6));
    }

    [Fact]
    public void Print_LogsNothingWithoutUseLogs_LogsWithStackWhenCompiledIn()
    {
        Print.Log("print-log", true);
        Print.LogFormat("print-format {0}", 1);
        Assert.DoesNotContain("print-", Output);

        // What a USE_LOGS build runs: the method itself.
        typeof(Print).GetMethod("Log").Invoke(null, new object[] { "print-log", true });
        typeof(Print).GetMethod("LogFormat").Invoke(null, new object[] { "print-format {0}", new object[] { 1 } });
        // The message is the first line and the stack trace follows on lines indented by three
        // spaces.
        string[] lines = Output.Split('\n');
        Assert.Equal("print-log", lines[0].TrimEnd());
        Assert.StartsWith("   ", lines[1]);
        Assert.Contains("print-format 1", Output);
    }

    [Fact]
    public void LevelData_FirstOfIdOrNull_RestartReloads_LoadSceneDelay()
    {
        Start(TagManager.TAG_LOADING_SCENE);
        Engine.Frame();
        GameManager gm = GameManager.Instance;
        // Level 2 has three arrows; an unknown ID gives null.
        Assert.Equal(3, gm.GetLevelDataByID(2).arrowsCount);
        Assert.Null(gm.GetLevelDataByID(99));
        var duplicate = ScriptableObject.CreateInstance<LevelDataSO>();
        // The appended asset does not take over ID 1, which still resolves to the first array
        // entry.
        gm.levels = gm.levels.Append(duplicate).ToArray();
        Assert.Same(gm.levels[0], gm.GetLevelDataByID(1));

        Engine.Run(0.3f); // the menu is open
        gm.gameData.data.currentLevelID = 2;
        // Restart goes through the photo scene first and reaches the game scene about 0.06 s
        // later.
        gm.RestartLevel();
        Engine.Run(0.06f);
        Assert.Equal(TagManager.TAG_LOAD_PHOTO_SCENE, Scene);
        Engine.Run(0.06f);
        Assert.Equal(TagManager.TAG_GAME_SCENE, Scene);

        gm.LoadScene(TagManager.TAG_LOAD_PHOTO_SCENE, 0.05f);
        Engine.Frame();
        Assert.Equal(TagManager.TAG_LOAD_PHOTO_SCENE, Scene);
        // With a 0.5 s delay the scene has not changed at 0.46 s but has by 0.52 s.
        gm.LoadScene(TagManager.TAG_GAME_SCENE, 0.5f);
        Engine.Run(0.46f);
        Assert.Equal(TagManager.TAG_LOAD_PHOTO_SCENE, Scene);
        Engine.Run(0.06f);
        Assert.Equal(TagManager.TAG_GAME_SCENE, Scene);
    }
}
