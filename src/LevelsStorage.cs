using TigerForge;

/// <summary>
/// Keeps the levels' progress in a save file of its own. Nothing reads level data yet.
/// </summary>
public class LevelsStorage
{
    private static string FILE_NAME = "levels_data";

    public void LoadLevels(string secret)
    {
        EasyFileSave saver = new EasyFileSave(FILE_NAME);

        if (saver.Load(secret))
        {
            saver.Dispose();
        }
    }
}
