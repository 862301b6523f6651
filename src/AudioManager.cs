using UnityEngine;

/// <summary>
/// Plays the back music and the game's sounds at the volumes kept in the save data.
/// </summary>
public class AudioManager : MonoBehaviour
{
    [Header("Sources")]
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioSource soundSource;

    [Header("Clips")]
    [SerializeField] private AudioClip backMusic;
    [SerializeField] private AudioClip bowString;
    [SerializeField] private AudioClip fire;
    [SerializeField] private AudioClip enemyScream;

    public void PlayBackMusic()
    {
        musicSource.clip = backMusic;
        musicSource.loop = true;
        musicSource.volume = GameManager.Instance.gameData.data.musicVolume;
        musicSource.Play();
    }

    public void PlayBowString()
    {
        PlaySound(bowString);
    }

    public void PlayFire()
    {
        PlaySound(fire);
    }

    public void PlayEnemyScream()
    {
        PlaySound(enemyScream);
    }

    private void PlaySound(AudioClip clip)
    {
        soundSource.volume = GameManager.Instance.gameData.data.soundVolume;
        soundSource.PlayOneShot(clip);
    }
}
