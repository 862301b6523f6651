using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Takes the photo chosen in the platform's file picker, shows it for MaskEditor, and saves the
/// cut face as PNG for the enemies to wear.
/// </summary>
public class PhotoLoader : MonoBehaviour
{
    private static string CUT_FILE_NAME = "cut_face.png";

    public Action<Texture2D> OnPhotoLoaded;

    [SerializeField] private MaskEditor maskEditor;

    [Header("UI")]
    [SerializeField] private Button btCut;
    [SerializeField] private TextMeshProUGUI labelTutor;

    private void Start()
    {
        labelTutor.text = LiteLocalization.Jam10Tutor1();
        btCut.onClick.AddListener(Cut);
    }

    /// <summary>
    /// Called by the file picker with the chosen file. A file that cannot be read or is no image
    /// only logs a warning, and the current photo stays.
    /// </summary>
    public void LoadPhoto(string path)
    {
        byte[] bytes;
        try
        {
            bytes = File.ReadAllBytes(path);
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Photo not loaded: {path} ({e.Message})");
            return;
        }

        var tex = new Texture2D(2, 2);
        if (!tex.LoadImage(bytes))
        {
            Debug.LogWarning($"Photo not loaded: {path} is not an image");
            return;
        }

        maskEditor.photoDisplay.texture = tex;
        labelTutor.text = LiteLocalization.Jam10Tutor2();
        OnPhotoLoaded?.Invoke(tex);
    }

    private void Cut()
    {
        Texture2D cut = maskEditor.CutMask();
        if (cut == null) return;

        File.WriteAllBytes(GetCutPath(), cut.EncodeToPNG());
        labelTutor.text = LiteLocalization.Jam10Tutor3();
    }

    /// <summary>
    /// Returns null when no face has been cut yet.
    /// </summary>
    public static Texture2D LoadSavedCutTexture()
    {
        string path = GetCutPath();
        if (!File.Exists(path)) return null;

        var tex = new Texture2D(2, 2);
        if (!tex.LoadImage(File.ReadAllBytes(path))) return null;

        return tex;
    }

    private static string GetCutPath()
    {
        return Path.Combine(Application.persistentDataPath, CUT_FILE_NAME);
    }
}
